// Replacement for Telerik UI for WPF: ViewModelBase, the base class of the view models
// (property-changed notification and disposal). It uses no WPF type, so view models built on it
// load and run without PresentationFramework (under Mono too).
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var body = propertyExpression.Body as MemberExpression
                       ?? (MemberExpression)((UnaryExpression)propertyExpression.Body).Operand;
            OnPropertyChanged(body.Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

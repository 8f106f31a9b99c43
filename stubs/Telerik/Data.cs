// Replacement for Telerik UI for WPF: the data helpers (QueryableCollectionView, a filtered and
// sorted view over a collection; IGroup; EnumerableExtensions.Count). No WPF control type is used,
// so view models holding these views run without PresentationFramework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Telerik.Windows.Data
{
    public interface IGroup
    {
        object Key { get; }

        IEnumerable Items { get; }
    }

    public static class EnumerableExtensions
    {
        /// <summary>The number of items in a sequence of any type.</summary>
        public static int Count(IEnumerable source)
        {
            if (source is ICollection collection)
                return collection.Count;
            var count = 0;
            var enumerator = source.GetEnumerator();
            while (enumerator.MoveNext())
                count++;
            return count;
        }
    }

    /// <summary>
    /// A view over a collection that keeps a current item and applies Filter and
    /// SortDescriptions; it follows the collection's changes when it raises them.
    /// </summary>
    public class QueryableCollectionView : ICollectionView
    {
        private readonly IEnumerable _source;
        private List<object> _view = new List<object>();
        private Predicate<object> _filter;
        private int _deferLevel;

        public QueryableCollectionView(IEnumerable source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            if (source is INotifyCollectionChanged changing)
                changing.CollectionChanged += (s, e) => Refresh();
            ((INotifyCollectionChanged)SortDescriptions).CollectionChanged += (s, e) => Refresh();
            Load();
            CurrentPosition = _view.Count > 0 ? 0 : -1;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentChanged;
        public event CurrentChangingEventHandler CurrentChanging;

        public IEnumerable SourceCollection => _source;

        public CultureInfo Culture { get; set; }

        public Predicate<object> Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                Refresh();
            }
        }

        public bool CanFilter => true;

        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();

        public bool CanSort => true;

        public bool CanGroup => false;

        public ObservableCollection<GroupDescription> GroupDescriptions => null;

        public ReadOnlyObservableCollection<object> Groups => null;

        public bool IsEmpty => _view.Count == 0;

        public object CurrentItem => CurrentPosition >= 0 && CurrentPosition < _view.Count ? _view[CurrentPosition] : null;

        public int CurrentPosition { get; private set; }

        public bool IsCurrentAfterLast => CurrentPosition >= _view.Count;

        public bool IsCurrentBeforeFirst => CurrentPosition < 0;

        public int Count => _view.Count;

        public bool Contains(object item) => _view.Contains(item);

        public IEnumerator GetEnumerator() => _view.GetEnumerator();

        public void Refresh()
        {
            if (_deferLevel > 0)
                return;
            var current = CurrentItem;
            Load();
            var index = current == null ? -1 : _view.IndexOf(current);
            CurrentPosition = index >= 0 ? index : Math.Min(CurrentPosition, _view.Count - 1);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            if (CurrentItem != current)
                CurrentChanged?.Invoke(this, EventArgs.Empty);
        }

        public IDisposable DeferRefresh()
        {
            _deferLevel++;
            return new Deferral(this);
        }

        public bool MoveCurrentTo(object item) => MoveCurrentToPosition(_view.IndexOf(item));

        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);

        public bool MoveCurrentToLast() => MoveCurrentToPosition(_view.Count - 1);

        public bool MoveCurrentToNext() => MoveCurrentToPosition(CurrentPosition + 1);

        public bool MoveCurrentToPrevious() => MoveCurrentToPosition(CurrentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            position = Math.Max(-1, Math.Min(position, _view.Count));
            if (position != CurrentPosition)
            {
                var args = new CurrentChangingEventArgs();
                CurrentChanging?.Invoke(this, args);
                if (args.Cancel)
                    return false;
                CurrentPosition = position;
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
            return CurrentItem != null;
        }

        private void Load()
        {
            IEnumerable<object> items = _source.Cast<object>();
            if (_filter != null)
                items = items.Where(x => _filter(x));
            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptions)
            {
                Func<object, object> key = x => x?.GetType().GetProperty(sort.PropertyName)?.GetValue(x);
                var comparer = Comparer<object>.Default;
                sorted = sorted == null
                    ? (sort.Direction == ListSortDirection.Ascending ? items.OrderBy(key, comparer) : items.OrderByDescending(key, comparer))
                    : (sort.Direction == ListSortDirection.Ascending ? sorted.ThenBy(key, comparer) : sorted.ThenByDescending(key, comparer));
            }
            _view = (sorted ?? items).ToList();
        }

        private sealed class Deferral : IDisposable
        {
            private QueryableCollectionView _owner;

            public Deferral(QueryableCollectionView owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner == null)
                    return;
                _owner._deferLevel--;
                _owner.Refresh();
                _owner = null;
            }
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data;

namespace PAConfig.Converters
{
    /// <summary>
    /// Maps stored values to their labels and back by (value, label) pairs; unknown values give
    /// null.
    /// </summary>
    public abstract class ValueLabelConverter : IValueConverter
    {
        private readonly string[] _pairs;

        /// <param name="pairs">value, label, value, label ...</param>
        protected ValueLabelConverter(params string[] pairs)
        {
            _pairs = pairs;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Find(value?.ToString(), 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Find(value?.ToString(), 1);
        }

        /// <summary>
        /// The other half of the pair whose value (from 0) or label (from 1) is text.
        /// </summary>
        private object Find(string text, int from)
        {
            for (var i = from; i < _pairs.Length; i += 2)
            {
                if (_pairs[i] == text)
                {
                    return _pairs[i + 1 - 2 * from];
                }
            }
            return null;
        }
    }
}

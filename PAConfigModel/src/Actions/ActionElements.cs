using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PAConfigData.Actions
{
    /// <summary>
    /// The settings of an input or output action as configuration elements, by a table of
    /// (element name, property name) pairs.
    /// </summary>
    internal static class ActionElements
    {
        /// <summary>
        /// Adds an element for each setting that is set: one per list entry; a plain (not
        /// nullable) flag only when it is set; an empty activation not at all.
        /// </summary>
        internal static void Write(XElement element, IEnumerable<string[]> pairs, object action)
        {
            foreach (var pair in pairs)
            {
                var property = action.GetType().GetProperty(pair[1]);
                var value = property.GetValue(action);
                if (value is List<string> list)
                {
                    element.Add(list.Select(v => new XElement(pair[0], v)));
                }
                else if (value is bool flag)
                {
                    if (flag || property.PropertyType != typeof(bool))
                    {
                        element.Add(new XElement(pair[0], XmlConvert.ToString(flag)));
                    }
                }
                else if (value != null && !(pair[0] == "activation" && (string)value == string.Empty))
                {
                    element.Add(new XElement(pair[0], value));
                }
            }
        }

        /// <summary>
        /// Sets each setting whose element the source holds: a list from all its non-empty
        /// elements, any other from the first; an empty element leaves a plain value as it is
        /// and clears a nullable one.
        /// </summary>
        internal static void Read(XElement source, IEnumerable<string[]> pairs, object action)
        {
            foreach (var pair in pairs)
            {
                var elements = source.Elements(pair[0]).ToList();
                if (elements.Count == 0)
                {
                    continue;
                }
                var property = action.GetType().GetProperty(pair[1]);
                if (property.PropertyType == typeof(List<string>))
                {
                    property.SetValue(action, elements.Where(e => e.Value.Length > 0).Select(e => e.Value).ToList());
                }
                else
                {
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    var text = elements[0].Value;
                    object value = type == typeof(string) ? text
                        : text.Length == 0 ? null
                        : type == typeof(bool) ? XmlConvert.ToBoolean(text.ToLowerInvariant())
                        : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
                    if (value != null || Nullable.GetUnderlyingType(property.PropertyType) != null)
                    {
                        property.SetValue(action, value);
                    }
                }
            }
        }
    }
}

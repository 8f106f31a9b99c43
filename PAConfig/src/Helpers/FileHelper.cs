using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;

namespace PAConfig.Helpers
{
    /// <summary>
    /// The formats the call and fault logs can be exported in: the names kept in the
    /// DefaultLogExportFormat setting, and the spreadsheet format provider that writes each.
    /// </summary>
    public static class FileHelper
    {
        private static readonly IWorkbookFormatProvider[] FormatProviders = { new XlsxFormatProvider(), new CsvFormatProvider() };

        public static IEnumerable<string> ExportFormats => FormatProviders.Select(provider => provider.Name);

        /// <summary>
        /// The provider for the named format, or null when no provider supports it.
        /// </summary>
        public static IWorkbookFormatProvider GetFormatProvider(string format)
        {
            return FormatProviders.FirstOrDefault(provider => provider.Name == format);
        }
    }
}

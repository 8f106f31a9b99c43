// Replacement for Telerik UI for WPF: the spreadsheet model (Workbook, Worksheet, cells, columns,
// number formats) and its format providers. The xlsx provider hands the workbook on to the
// DocumentFormat.OpenXml package, the csv provider writes text. No WPF type is used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Spreadsheet.Model;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    /// <summary>
    /// Holds spreadsheet cells in memory, keyed by row and column within each worksheet, for the
    /// xlsx and csv providers to write out.
    /// </summary>
    public enum SheetType
    {
        Worksheet
    }

    public class Workbook
    {
        public Workbook()
        {
            Sheets = new SheetCollection(this);
        }

        public SheetCollection Sheets { get; }

        public Worksheet ActiveWorksheet { get; set; }
    }

    public class SheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal SheetCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>Adds a sheet named "Sheet&lt;n&gt;"; the first one added becomes the active sheet.</summary>
        public Worksheet Add(SheetType type)
        {
            var sheet = new Worksheet("Sheet" + (_sheets.Count + 1));
            _sheets.Add(sheet);
            if (_workbook.ActiveWorksheet == null)
                _workbook.ActiveWorksheet = sheet;
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The number format of a cell, as a .NET format string.</summary>
    public class CellValueFormat
    {
        public CellValueFormat(string formatString)
        {
            FormatString = formatString;
        }

        public string FormatString { get; }
    }

    /// <summary>A column width in device-independent pixels.</summary>
    public class ColumnWidth
    {
        public ColumnWidth(double value, bool isCustom)
        {
            Value = value;
            IsCustom = isCustom;
        }

        public double Value { get; }

        public bool IsCustom { get; }
    }

    internal class Cell
    {
        public object Value;
        public CellValueFormat Format;
    }

    public class Worksheet
    {
        internal readonly SortedDictionary<long, Cell> CellData = new SortedDictionary<long, Cell>();
        internal readonly SortedDictionary<int, double> ColumnWidths = new SortedDictionary<int, double>();

        internal Worksheet(string name)
        {
            Name = name;
            Cells = new Cells(this);
            Columns = new Columns(this);
        }

        public string Name { get; set; }

        public Cells Cells { get; }

        public Columns Columns { get; }

        internal static long Key(int row, int column) => ((long)row << 16) | (uint)column;

        internal static int Row(long key) => (int)(key >> 16);

        internal static int Column(long key) => (int)(key & 0xFFFF);

        internal Cell GetCell(int row, int column, bool create)
        {
            if (!CellData.TryGetValue(Key(row, column), out var cell) && create)
                CellData[Key(row, column)] = cell = new Cell();
            return cell;
        }

        /// <summary>The text a cell shows: its value, formatted with its format when it is a date or a number.</summary>
        internal static string Text(Cell cell)
        {
            // The format string goes to .NET's ToString here. In Telerik, a CellValueFormat holds
            // an Excel number format code such as "0.00", and the text shown follows Excel's
            // formatting rules.
            var format = cell.Format == null || cell.Format.FormatString == "General" ? null : cell.Format.FormatString;
            switch (cell.Value)
            {
                case null:
                    return "";
                case DateTime date:
                    return date.ToString(format ?? "G", CultureInfo.CurrentCulture);
                case double number:
                    return number.ToString(format ?? "G", CultureInfo.CurrentCulture);
                case bool flag:
                    return flag ? "TRUE" : "FALSE";
                default:
                    return cell.Value.ToString();
            }
        }
    }

    public class Cells
    {
        private readonly Worksheet _worksheet;

        internal Cells(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(_worksheet, rowIndex, columnIndex, rowIndex, columnIndex);

        public CellSelection this[int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex] =>
            new CellSelection(_worksheet, fromRowIndex, fromColumnIndex, toRowIndex, toColumnIndex);
    }

    /// <summary>A rectangle of cells; each setter applies to all of them.</summary>
    public class CellSelection
    {
        private readonly Worksheet _worksheet;
        private readonly int _fromRow, _fromColumn, _toRow, _toColumn;

        internal CellSelection(Worksheet worksheet, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            _worksheet = worksheet;
            _fromRow = Math.Min(fromRow, toRow);
            _toRow = Math.Max(fromRow, toRow);
            _fromColumn = Math.Min(fromColumn, toColumn);
            _toColumn = Math.Max(fromColumn, toColumn);
        }

        public void SetValue(string value) => Set(cell => cell.Value = value);

        public void SetValue(double value) => Set(cell => cell.Value = value);

        public void SetValue(bool value) => Set(cell => cell.Value = value);

        public void SetValue(DateTime value) => Set(cell => cell.Value = value);

        public void SetFormat(CellValueFormat format) => Set(cell => cell.Format = format);

        private void Set(Action<Cell> change)
        {
            for (var row = _fromRow; row <= _toRow; row++)
                for (var column = _fromColumn; column <= _toColumn; column++)
                    change(_worksheet.GetCell(row, column, true));
        }
    }

    public class Columns
    {
        private readonly Worksheet _worksheet;

        internal Columns(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public ColumnSelection this[int columnIndex] => new ColumnSelection(_worksheet, columnIndex);
    }

    public class ColumnSelection
    {
        private const double CharacterWidth = 7;
        private readonly Worksheet _worksheet;
        private readonly int _column;

        internal ColumnSelection(Worksheet worksheet, int column)
        {
            _worksheet = worksheet;
            _column = column;
        }

        public void SetWidth(ColumnWidth width) => _worksheet.ColumnWidths[_column] = width.Value;

        /// <summary>Widens the column to the widest number or date it holds.</summary>
        public void ExpandToFitNumberValuesWidth()
        {
            var widest = _worksheet.CellData
                .Where(c => Worksheet.Column(c.Key) == _column && (c.Value.Value is double || c.Value.Value is DateTime))
                .Select(c => Worksheet.Text(c.Value).Length)
                .DefaultIfEmpty(0).Max();
            var width = (widest + 2) * CharacterWidth;
            if (widest > 0 && (!_worksheet.ColumnWidths.TryGetValue(_column, out var current) || current < width))
                _worksheet.ColumnWidths[_column] = width;
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    public interface IWorkbookFormatProvider
    {
        string Name { get; }

        IEnumerable<string> SupportedExtensions { get; }

        /// <summary>
        /// Telerik's IWorkbookFormatProvider also has Import and reports whether it can import or
        /// export. This stub has only Export, so these providers cannot read a workbook back.
        /// </summary>
        void Export(Workbook workbook, Stream output);
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    /// <summary>Writes a workbook as an Office Open XML spreadsheet (.xlsx).</summary>
    public class XlsxFormatProvider : IWorkbookFormatProvider
    {
        public string Name => "Xlsx";

        public IEnumerable<string> SupportedExtensions => new[] { ".xlsx" };

        public void Export(Workbook workbook, Stream output)
        {
            using (var document = SpreadsheetDocument.Create(output, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new X.Workbook();
                var sheets = workbookPart.Workbook.AppendChild(new X.Sheets());

                // Style 0 is the default; each distinct number format gets its own style after it.
                var formats = workbook.Sheets.SelectMany(w => w.CellData.Values)
                    .Where(c => c.Format != null && c.Format.FormatString != "General")
                    .Select(c => c.Format.FormatString).Distinct().ToList();
                workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = Stylesheet(formats);

                var worksheets = workbook.Sheets.ToList();
                if (worksheets.Count == 0)
                    worksheets.Add(new Workbook().Sheets.Add(SheetType.Worksheet));
                uint sheetId = 1;
                foreach (var worksheet in worksheets)
                {
                    var part = workbookPart.AddNewPart<WorksheetPart>();
                    var content = new X.Worksheet();
                    if (worksheet.ColumnWidths.Count > 0)
                        content.Append(new X.Columns(worksheet.ColumnWidths.Select(w => new X.Column
                        {
                            Min = (uint)w.Key + 1,
                            Max = (uint)w.Key + 1,
                            Width = Math.Round(w.Value / 7.0, 2),
                            CustomWidth = true
                        })));
                    var data = new X.SheetData();
                    foreach (var row in worksheet.CellData.GroupBy(c => Worksheet.Row(c.Key)))
                        data.Append(new X.Row(row.Select(c => Cell(Worksheet.Row(c.Key), Worksheet.Column(c.Key), c.Value, formats)))
                        {
                            RowIndex = (uint)row.Key + 1
                        });
                    content.Append(data);
                    part.Worksheet = content;
                    sheets.Append(new X.Sheet { Id = workbookPart.GetIdOfPart(part), SheetId = sheetId++, Name = worksheet.Name });
                }
                workbookPart.Workbook.Save();
            }
        }

        private static X.Cell Cell(int row, int column, Cell cell, List<string> formats)
        {
            var result = new X.Cell { CellReference = ColumnName(column) + (row + 1) };
            if (cell.Format != null && formats.Contains(cell.Format.FormatString))
                result.StyleIndex = (uint)formats.IndexOf(cell.Format.FormatString) + 1;
            switch (cell.Value)
            {
                case null:
                    break;
                case double number:
                    result.CellValue = new X.CellValue(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case DateTime date:
                    result.CellValue = new X.CellValue(date.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    break;
                case bool flag:
                    result.DataType = X.CellValues.Boolean;
                    result.CellValue = new X.CellValue(flag ? "1" : "0");
                    break;
                default:
                    result.DataType = X.CellValues.InlineString;
                    result.InlineString = new X.InlineString(new X.Text(cell.Value.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    break;
            }
            return result;
        }

        private static string ColumnName(int column)
        {
            var name = "";
            for (column++; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        private static X.Stylesheet Stylesheet(List<string> formats)
        {
            var cellFormats = new X.CellFormats(new X.CellFormat());
            var numberingFormats = new X.NumberingFormats();
            for (var i = 0; i < formats.Count; i++)
            {
                // Custom number formats start at id 164.
                numberingFormats.Append(new X.NumberingFormat { NumberFormatId = (uint)(164 + i), FormatCode = ExcelFormat(formats[i]) });
                cellFormats.Append(new X.CellFormat { NumberFormatId = (uint)(164 + i), ApplyNumberFormat = true });
            }
            var stylesheet = new X.Stylesheet();
            if (formats.Count > 0)
                stylesheet.Append(numberingFormats);
            stylesheet.Append(
                new X.Fonts(new X.Font()),
                new X.Fills(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }), new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 })),
                new X.Borders(new X.Border()),
                new X.CellStyleFormats(new X.CellFormat()),
                cellFormats);
            return stylesheet;
        }

        /// <summary>Turns a .NET date and time pattern into an Excel number format.</summary>
        private static string ExcelFormat(string pattern)
        {
            var result = new StringBuilder();
            for (var i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                if (c == '\'' || c == '"')
                {
                    var end = pattern.IndexOf(c, i + 1);
                    if (end < 0) end = pattern.Length;
                    result.Append('"').Append(pattern, i + 1, end - i - 1).Append('"');
                    i = end;
                }
                else if (c == 't')
                {
                    while (i + 1 < pattern.Length && pattern[i + 1] == 't') i++;
                    result.Append("AM/PM");
                }
                else if (c == '\\' && i + 1 < pattern.Length)
                    result.Append('\\').Append(pattern[++i]);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv
{
    /// <summary>Writes the active worksheet as comma-separated values, each cell as it shows.</summary>
    public class CsvFormatProvider : IWorkbookFormatProvider
    {
        public string Name => "Csv";

        public IEnumerable<string> SupportedExtensions => new[] { ".csv" };

        public void Export(Workbook workbook, Stream output)
        {
            var writer = new StreamWriter(output, new UTF8Encoding(true));
            var sheet = workbook.ActiveWorksheet;
            if (sheet != null && sheet.CellData.Count > 0)
            {
                var lastColumn = sheet.CellData.Keys.Max(Worksheet.Column);
                foreach (var row in sheet.CellData.GroupBy(c => Worksheet.Row(c.Key)))
                {
                    var cells = row.ToDictionary(c => Worksheet.Column(c.Key), c => Worksheet.Text(c.Value));
                    writer.WriteLine(string.Join(",", Enumerable.Range(0, lastColumn + 1)
                        .Select(column => cells.TryGetValue(column, out var text) ? Quote(text) : "")));
                }
            }
            writer.Flush();
        }

        private static string Quote(string text) =>
            text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}

// Stand-in for Excel (Microsoft.Office.Interop.Excel), which the search opens a .xls attachment
// with: the application, workbook, worksheets and cells that it walks, read from the file by
// ExcelDataReader. _Application, Workbooks and Range are declared by 003 itself (src/Microsoft).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public interface Workbook
    {
        Sheets Worksheets { get; }
        void Close(object SaveChanges = null);
    }

    public interface Sheets : IEnumerable { }

    public interface Worksheet
    {
        Range UsedRange { get; }
    }

    public class Application : _Application
    {
        readonly ExcelWorkbooks workbooks = new ExcelWorkbooks();
        public Workbooks Workbooks { get { return workbooks; } }
        public string _Default { get { return "Microsoft Excel"; } }
    }

    class ExcelWorkbooks : Workbooks
    {
        readonly List<Workbook> opened = new List<Workbook>();

        /// <summary>
        /// Every argument but Filename is ignored, Password and ReadOnly included, though Excel
        /// honours them.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var sheets = new List<Worksheet>();
            using (var stream = File.OpenRead(Filename))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var cells = new List<Range>();
                    while (reader.Read())
                        for (int i = 0; i < reader.FieldCount; i++)
                            if (reader.GetValue(i) != null)
                                cells.Add(new ExcelRange(reader.GetValue(i), null));
                    sheets.Add(new ExcelWorksheet(new ExcelRange(null, cells)));
                } while (reader.NextResult());
            }
            var book = new ExcelWorkbook(sheets, this);
            opened.Add(book);
            return book;
        }

        internal void Closed(Workbook book) { opened.Remove(book); }
        public IEnumerator GetEnumerator() { return opened.ToList().GetEnumerator(); }
    }

    class ExcelWorkbook : Workbook, Sheets
    {
        readonly List<Worksheet> sheets;
        readonly ExcelWorkbooks owner;
        public ExcelWorkbook(List<Worksheet> sheets, ExcelWorkbooks owner) { this.sheets = sheets; this.owner = owner; }
        public Sheets Worksheets { get { return this; } }
        public void Close(object SaveChanges = null) { owner.Closed(this); }
        public IEnumerator GetEnumerator() { return sheets.GetEnumerator(); }
    }

    class ExcelWorksheet : Worksheet
    {
        public ExcelWorksheet(Range used) { UsedRange = used; }
        public Range UsedRange { get; private set; }
    }

    /// <summary> One cell (its value) or a block of cells (enumerated one by one). </summary>
    class ExcelRange : Range
    {
        object value;
        readonly List<Range> cells;
        public ExcelRange(object value, List<Range> cells) { this.value = value; this.cells = cells ?? new List<Range> { this }; }
        public object this[object RangeValueDataType] { get { return value; } set { this.value = value; } }
        public IEnumerator GetEnumerator() { return cells.GetEnumerator(); }
    }
}

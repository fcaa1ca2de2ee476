// Stand-in for Microsoft Excel and its interop assembly, which do not run here (no Excel, no
// COM). It holds only the members that ReporteGrifoPro calls: the cells it is given are kept in
// memory, and Workbook.SaveAs writes them as a real .xlsx file through MiniExcel.
using System;
using System.Collections.Generic;
using System.Linq;
using MiniExcelLibs;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object Template = null)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();

        public void SaveAs(object Filename)
        {
            var sheets = new Dictionary<string, object>();
            foreach (Worksheet sheet in Worksheets.List)
            {
                sheets[sheet.Name] = sheet.Cells.Rows();
            }
            MiniExcel.SaveAs(Convert.ToString(Filename), sheets, printHeader: false, overwriteFile: true);
        }

        public void Close() { }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet> { new Worksheet { Name = "Sheet1" } };

        public int Count => List.Count;

        public object this[object Index] => List[Convert.ToInt32(Index) - 1];

        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var sheet = new Worksheet { Name = "Sheet" + (List.Count + 1) };
            List.Insert(After == null ? 0 : List.IndexOf((Worksheet)After) + 1, sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        public string Name { get; set; }

        public Range Cells { get; } = new Range();
    }

    public class Range
    {
        private readonly Dictionary<Tuple<int, int>, object> cells = new Dictionary<Tuple<int, int>, object>();

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                object value;
                cells.TryGetValue(Key(RowIndex, ColumnIndex), out value);
                return value;
            }
            set { cells[Key(RowIndex, ColumnIndex)] = value is DBNull ? null : value; }
        }

        private static Tuple<int, int> Key(object row, object column)
        {
            return Tuple.Create(Convert.ToInt32(row), Convert.ToInt32(column));
        }

        // One dictionary per row, keyed by column number, from row 1 to the last row written.
        internal List<Dictionary<string, object>> Rows()
        {
            int rows = cells.Keys.Select(k => k.Item1).DefaultIfEmpty(0).Max();
            int columns = cells.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            return Enumerable.Range(1, rows)
                .Select(r => Enumerable.Range(1, columns).ToDictionary(c => c.ToString(), c => this[r, c]))
                .ToList();
        }
    }
}

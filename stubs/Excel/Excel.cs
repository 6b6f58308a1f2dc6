// Stand-in for Excel's COM automation, created by its ProgId: only the members that ExcelManager and
// EditInExcel reach by name. The workbooks themselves are real .xlsx files, handed on to ClosedXML.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Excel
{
	[ProgId("Excel.Application")]
	public class Application
	{
		public Workbooks Workbooks { get; } = new Workbooks();
		/// <summary>
		/// Only stored in this stub; setting it shows no window, unlike Excel.
		/// </summary>
		public bool Visible { get; set; }
	}

	public class Workbooks
	{
		/// <summary>
		/// Opens the file through ClosedXML, so only formats that ClosedXML reads work here, unlike
		/// Excel, which also opens older and other workbook formats.
		/// </summary>
		public Workbook Open(string fileName) => new Workbook(new XLWorkbook(fileName));

		/// <summary>A new workbook, with one sheet as Excel gives it.</summary>
		public Workbook Add()
		{
			var workbook = new XLWorkbook();
			workbook.AddWorksheet("Sheet1");
			return new Workbook(workbook);
		}
	}

	public class Workbook
	{
		private readonly XLWorkbook workbook;
		internal Workbook(XLWorkbook workbook) { this.workbook = workbook; }
		public Sheets Sheets => new Sheets(workbook);
		public void SaveAs(string fileName) => workbook.SaveAs(fileName);
	}

	public class Sheets
	{
		private readonly XLWorkbook workbook;
		internal Sheets(XLWorkbook workbook) { this.workbook = workbook; }
		/// <summary>From 1, as COM collections are.</summary>
		public Worksheet this[int index] => new Worksheet(workbook.Worksheet(index));
	}

	public class Worksheet
	{
		private readonly IXLWorksheet sheet;
		internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }
		public string Name { set => sheet.Name = value; }
		public Range Cells => new Range(sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
		public Range Columns => Cells;
		[IndexerName("Range")]
		public Range this[string address] => new Range(sheet.Range(address));
		public void Protect() => sheet.Protect();
		public void Unprotect() => sheet.Unprotect();
	}

	public class Range
	{
		private readonly IXLRange range;
		internal Range(IXLRange range) { this.range = range; }
		private int FirstColumn => range.RangeAddress.FirstAddress.ColumnNumber;
		private int LastColumn => range.RangeAddress.LastAddress.ColumnNumber;
		/// <summary>A cell of the range, from 1.</summary>
		public Range this[int row, int column] => new Range(range.Cell(row, column).AsRange());
		public object Value { set => range.Value = value; }
		public string NumberFormat { set => range.Style.NumberFormat.Format = value; }
		public bool Locked { set => range.Style.Protection.Locked = value; }
		public Font Font => new Font(range.Style.Font);
		public Range EntireColumn => new Range(range.Worksheet.Range(1, FirstColumn, XLHelper.MaxRowNumber, LastColumn));
		public bool Hidden
		{
			set
			{
				if (value) range.Worksheet.Columns(FirstColumn, LastColumn).Hide();
				else range.Worksheet.Columns(FirstColumn, LastColumn).Unhide();
			}
		}
		public void AutoFit() => range.Worksheet.ColumnsUsed(c => c.ColumnNumber() >= FirstColumn && c.ColumnNumber() <= LastColumn).AdjustToContents();
	}

	public class Font
	{
		private readonly IXLFont font;
		internal Font(IXLFont font) { this.font = font; }
		public bool Bold { set => font.Bold = value; }
	}
}

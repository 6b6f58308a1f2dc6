using System;
using System.Runtime.InteropServices;
using Common;
using Microsoft.VisualBasic;

namespace Welrotix.Lib
{
    /// <summary>
    /// Drives one Excel instance through late binding, as the rest of the code drives COM.
    /// </summary>
    public class ExcelManager : IDisposable
    {
        private readonly object application;
        private readonly object workbooks;

        public ExcelManager()
        {
            application = Interaction.CreateObject("Excel.Application");
            workbooks = LateBinding.GetPropertyValue(application, "Workbooks");
        }

        /// <summary>
        /// The workbook file extension, without the dot.
        /// </summary>
        public string Extension
        {
            get { return "xlsx"; }
        }

        public object OpenWorkbook(string filePath)
        {
            return LateBinding.InvokeMethod(workbooks, "Open", filePath);
        }

        public object CreateWorkbook()
        {
            return LateBinding.InvokeMethod(workbooks, "Add");
        }

        public void ShowExcel()
        {
            LateBinding.SetPropertyValue(application, "Visible", true);
        }

        /// <summary>
        /// Writes a bold, locked cell of the first row.
        /// </summary>
        public void SetHeaderCell(object sheet, int column, string text)
        {
            SetCell(sheet, 1, column, text, true);
            LateBinding.SetPropertyValue(LateBinding.GetPropertyValue(GetCell(sheet, 1, column), "Font"), "Bold", true);
        }

        /// <summary>
        /// Excel locks every cell by default, so the lock is always written; it takes effect once the sheet is
        /// protected.
        /// </summary>
        public void SetCell(object sheet, int row, int column, object value, bool locked = false)
        {
            object cell = GetCell(sheet, row, column);
            LateBinding.SetPropertyValue(cell, "Value", value);
            LateBinding.SetPropertyValue(cell, "Locked", locked);
        }

        public void SetCell(object sheet, int row, int column, object value, string numberFormat, bool locked)
        {
            SetCell(sheet, row, column, value, locked);
            LateBinding.SetPropertyValue(GetCell(sheet, row, column), "NumberFormat", numberFormat);
        }

        public void AutoFitColumns(object sheet)
        {
            LateBinding.InvokeMethod(LateBinding.GetPropertyValue(sheet, "Columns"), "AutoFit");
        }

        public void Dispose()
        {
            // Releases the COM wrappers so Excel is not kept alive by this manager; a .NET object needs no release.
            if (Marshal.IsComObject(application))
            {
                Marshal.ReleaseComObject(workbooks);
                Marshal.ReleaseComObject(application);
            }
        }

        private static object GetCell(object sheet, int row, int column)
        {
            return LateBinding.GetPropertyValue(LateBinding.GetPropertyValue(sheet, "Cells"), "Item", row, column);
        }
    }
}

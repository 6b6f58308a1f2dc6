/*
 * Exports every room of the active project to the first sheet of an Excel workbook that sits
 * beside the project file under the same base name, driving Excel through ExcelManager and
 * late-bound COM calls. An existing workbook is reopened and rewritten; otherwise a new one is
 * created, shown, and saved if the project has a path. The sheet is unprotected for writing, then
 * filled with a header and one row per room. Its room-key column is hidden and the sheet is
 * protected again. Each project folder also gets one lasting file watcher, whose rename events add
 * the matching .rvt path to a shared static list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Common;
using Welrotix.Lib;

namespace Welrotix.Revit.Tools
{
    /// <summary>
    /// In Automatic mode Revit opens a transaction before Execute and commits it afterwards.
    /// </summary>
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Automatic)]
    public class EditInExcel : IExternalCommand
    {
        private const string NUMBER_FORMAT = "0,00";
        /// <summary>
        /// Holds one watcher per project folder. Because the field is static, the watchers outlive
        /// each command run, and nothing in this class removes an entry.
        /// </summary>
        private static readonly Dictionary<string, FileSystemWatcher> fileSystemWatchers = new Dictionary<string, FileSystemWatcher>();
        /// <summary>
        /// Watcher threads add to this list under a lock taken on this same list object.
        /// </summary>
        private static readonly List<string> projectsToUpdate = new List<string>();

        public static List<string> ProjectsToUpdate
        {
            // Returns the live list, not a copy.
            get { return EditInExcel.projectsToUpdate; }
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            bool isNewWorkbook = false;

            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
            using (ExcelManager excelManager = new ExcelManager())
            {
                // For example, a project House.rvt with Extension xlsx gives House.xlsx. An
                // unsaved project has an empty PathName, which ChangeExtension returns unchanged,
                // so File.Exists is false and a new workbook is made.
                string filePath = Path.ChangeExtension(doc.PathName, excelManager.Extension);

                // Open workbook
                object workbook = null;
                object sheets = null;
                object sheet = null;
                if (File.Exists(filePath))
                {
                    workbook = excelManager.OpenWorkbook(filePath);
                }
                else
                {
                    workbook = excelManager.CreateWorkbook();
                    excelManager.ShowExcel();
                    isNewWorkbook = true;
                }

                try
                {
                    sheets = LateBinding.GetPropertyValue(workbook, "Sheets");
                    // Excel collections are 1-based, so Item 1 is the first sheet.
                    sheet = LateBinding.GetPropertyValue(sheets, "Item", 1);
                    // Execute protects the sheet at its end, so a reopened workbook arrives
                    // protected and must be unprotected before any cell is written.
                    LateBinding.InvokeMethod(sheet, "Unprotect");
                    LateBinding.SetPropertyValue(sheet, "Name", Properties.Resources.Rooms);

                    // Header
                    excelManager.SetHeaderCell(sheet, 1, "UID");
                    excelManager.SetHeaderCell(sheet, 2, Properties.Resources.Number);
                    excelManager.SetHeaderCell(sheet, 3, Properties.Resources.Name);
                    excelManager.SetHeaderCell(sheet, 4, Properties.Resources.Perimeter);
                    excelManager.SetHeaderCell(sheet, 5, Properties.Resources.Area);
                    excelManager.SetHeaderCell(sheet, 6, Properties.Resources.Level);

                    // Get rooms
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    ElementCategoryFilter roomCategoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Rooms);
                    IList<Element> elemList = collector.WherePasses(roomCategoryFilter).WhereElementIsNotElementType().ToElements();

                    // Row 1 holds the header, so rooms start at row 2 in collector order.
                    int rowIndex = 2;
                    Room room;
                    foreach (Element elem in elemList)
                    {
                        room = (Room)elem;
                        excelManager.SetCell(sheet, rowIndex, 1, room.UniqueId, true);
                        excelManager.SetCell(sheet, rowIndex, 2, room.Number);
                        excelManager.SetCell(sheet, rowIndex, 3, room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString());
                        excelManager.SetCell(sheet, rowIndex, 4, room.Perimeter, NUMBER_FORMAT, true);
                        excelManager.SetCell(sheet, rowIndex, 5, room.Area, NUMBER_FORMAT, true);
                        excelManager.SetCell(sheet, rowIndex, 6, room.Level.Name, true);
                        rowIndex++;
                    }

                    excelManager.AutoFitColumns(sheet);
                    // Column A holds each room's UniqueId. Hiding it after the autofit keeps the
                    // key in the file without showing it.
                    object range = LateBinding.GetPropertyValue(sheet, "Range", "A:A");
                    object entireColumn = LateBinding.GetPropertyValue(range, "EntireColumn");
                    LateBinding.SetPropertyValue(entireColumn, "Hidden", true);

                    LateBinding.InvokeMethod(sheet, "Protect");

                    if (isNewWorkbook && !string.IsNullOrEmpty(filePath))
                    {
                        // Only a new workbook of a saved project is saved here; an existing workbook
                        // that was opened, or one for a project never saved, is left unsaved.
                        LateBinding.InvokeMethod(workbook, "SaveAs", filePath);
                    }
                }
                finally
                {
                    // Runs whether or not the writes succeeded. Any reference that was never
                    // obtained is still null and is skipped.
                    if (workbook != null)
                    {
                        Marshal.ReleaseComObject(workbook);
                    }

                    if (sheets != null)
                    {
                        Marshal.ReleaseComObject(sheets);
                    }

                    if (sheet != null)
                    {
                        Marshal.ReleaseComObject(sheet);
                    }
                }

                string projectDir = string.IsNullOrEmpty(doc.PathName) ? null : Path.GetDirectoryName(doc.PathName);
                // An unsaved document has no PathName, so projectDir is null and no watcher is
                // created.
                if (projectDir != null && !EditInExcel.fileSystemWatchers.ContainsKey(projectDir))
                {
                    FileSystemWatcher fsw = new FileSystemWatcher(projectDir);
                    // With Extension xlsx the filter is *.xlsx, so only that extension reaches the
                    // handler, which still rechecks it.
                    fsw.Filter = "*." + excelManager.Extension;
                    // FileName notifications cover creation, deletion and renaming, but only
                    // Renamed has a handler.
                    fsw.NotifyFilter = NotifyFilters.FileName;
                    fsw.Renamed += new RenamedEventHandler(this.fsw_Renamed);
                    fsw.EnableRaisingEvents = true;

                    EditInExcel.fileSystemWatchers.Add(projectDir, fsw);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs on a thread-pool thread when a watched file is renamed. Renaming a file to
        /// House.xlsx records House.rvt in the same folder, once, by swapping the extension of the
        /// new full path.
        /// </summary>
        void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            string ext = Path.GetExtension(e.Name);
            // A new name with no extension is ignored. Otherwise only .xls and .xlsx, compared
            // case-insensitively, go on.
            if (string.IsNullOrEmpty(ext))
            {
                return;
            }

            if (!ext.Equals(".xls", StringComparison.OrdinalIgnoreCase) &&
                !ext.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string rvtFilePath = Path.ChangeExtension(e.FullPath, ".rvt");
            // Watchers raise events on pool threads, so the check and the add are done under one lock.
            lock (EditInExcel.projectsToUpdate)
            {
                if (-1 == EditInExcel.ProjectsToUpdate.IndexOf(rvtFilePath))
                {
                    EditInExcel.ProjectsToUpdate.Add(rvtFilePath);
                }
            }
        }
    }
}

/*
 * Exercises the Revit tools on small project files written to fresh temp folders, where each .rvt
 * is plain text with one element per line that Document reads and Save writes back. Run hands
 * keyboard answers to a command through Console.In and calls Execute with an empty ElementSet. The
 * tests cover room deletion, the room selection filter, backup numbering and pruning by
 * MoveBackup, and the room workbook written by EditInExcel.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using Welrotix.Revit.Tools;
using Xunit;

public class RevitToolsTests
{
	/// <summary>
	/// Fields are id;uid;category, then for rooms number;name;perimeter;area;level. Elements 1 and
	/// 2 are rooms, 3 is a wall and 4 has an empty category, giving each test non-rooms to skip.
	/// </summary>
	private const string Project = "1;u-101;Rooms;101;Cuisine;14.5;12.25;Niveau 1\n2;u-102;Rooms;102;Séjour;20;24.5;Niveau 1\n3;u-3;Walls\n4;u-4;\n";

	private static string NewProject()
	{
		string path = Path.Combine(NewFolder(), "Plan.rvt");
		File.WriteAllText(path, Project);
		return path;
	}

	private static string NewFolder()
	{
		// A GUID-named folder per test keeps backup and workbook files from different tests apart.
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		return folder;
	}

	private static Result Run(IExternalCommand command, Document document, string input)
	{
		string message = "";
		Console.SetIn(new StringReader(input));
		return command.Execute(new ExternalCommandData(document), ref message, new ElementSet());
	}

	[Fact]
	public void RemoveRoomDeletesPickedRoomsOnlyAndNothingOnEscape()
	{
		string path = NewProject();
		var document = new Document(path);

		// ESC surfaces as OperationCanceledException rather than a Cancelled result.
		Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => Run(new RemoveRoom(), document, "ESC\n"));
		// Elements 1, 3 and 2 are picked, but only the two rooms are deleted, so wall 3 survives.
		Assert.Equal(Result.Succeeded, Run(new RemoveRoom(), document, "1 3 2\n"));
		document.Save();
		Assert.Equal(new[] {"3;u-3;Walls", "4;u-4;"}, File.ReadAllLines(path));
	}

	[Fact]
	public void RoomSelectionFilterAllowsRoomsOnly()
	{
		string path = NewProject();
		var filter = new RoomSelectionFilter();

		// There is one flag per element in file order: both rooms pass, and the wall and the
		// uncategorised element do not.
		Assert.Equal(new[] {true, true, false, false}, new FilteredElementCollector(new Document(path)).ToElements().Select(filter.AllowElement));
	}

	[Fact]
	public void MoveBackupMovesNumberedCopiesAfterTheLastBackupAndKeepsThree()
	{
		string folder = NewFolder();
		Directory.CreateDirectory(Path.Combine(folder, "Backup"));
		File.WriteAllText(Path.Combine(folder, "Backup", "Plan.0007.rvt"), "7");
		foreach (string name in new[] {"Plan.rvt", "Plan.0001.rvt", "Plan.0002.rvt", "Plan.0003.rvt", "Plan.0004.rvt", "Other.0001.rvt"})
		{
			File.WriteAllText(Path.Combine(folder, name), name);
		}

		// Backup already holds 0007, so copies 0001–0004 become 0008–0011; only the three highest
		// are kept, dropping 0007 and 0008. Plan.rvt and Other.0001 stay.
		new MoveBackup(folder, "Plan").MoveFiles();

		// Ordinal sorting makes the comparison independent of the order GetFiles returns.
		Assert.Equal(new[] {"Other.0001.rvt", "Plan.rvt"}, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		Assert.Equal(new[] {"Plan.0009.rvt", "Plan.0010.rvt", "Plan.0011.rvt"}, Directory.GetFiles(Path.Combine(folder, "Backup")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		// The contents show that 0004 became 0011, so renumbering keeps the copies' order.
		Assert.Equal("Plan.0004.rvt", File.ReadAllText(Path.Combine(folder, "Backup", "Plan.0011.rvt")));
	}

	[Fact]
	public void MoveBackupStartsAtOneInANewBackupFolder()
	{
		string folder = NewFolder();
		File.WriteAllText(Path.Combine(folder, "Plan.0005.rvt"), "");
		File.WriteAllText(Path.Combine(folder, "Plan.0006.rvt"), "");

		// With no Backup folder, numbering restarts at 0001 whatever the source numbers were.
		new MoveBackup(folder, "Plan").MoveFiles();

		Assert.Equal(new[] {"Plan.0001.rvt", "Plan.0002.rvt"}, Directory.GetFiles(Path.Combine(folder, "Backup")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
	}

	[Fact]
	public void EditInExcelWritesAProtectedRoomSheetAndSavesOnlyANewWorkbook()
	{
		string path = NewProject();
		string workbookPath = Path.ChangeExtension(path, "xlsx");

		// Under Mono the command's own Marshal.ReleaseComObject throws once the workbook is written.
		Assert.Throws<ArgumentException>(() => Run(new EditInExcel(), new Document(path), ""));
		// The write time is kept to prove that the second run leaves the file untouched.
		DateTime saved = File.GetLastWriteTimeUtc(workbookPath);

		using (var workbook = new XLWorkbook(workbookPath))
		{
			IXLWorksheet sheet = workbook.Worksheet(1);
			Assert.Equal("Pièces", sheet.Name);
			Assert.True(sheet.Protection.IsProtected);
			// Row 2 locks: UID, Périmètre, Surface and Niveau stay locked; only Numéro and Nom are
			// editable.
			Assert.True(sheet.Column(1).IsHidden);
			Assert.Equal(new[] {"UID", "Numéro", "Nom", "Périmètre", "Surface", "Niveau"}, sheet.Row(1).Cells(1, 6).Select(c => c.GetString()));
			// Rows follow file order after the header, so row 3 is element 2.
			Assert.Equal(new[] {"u-102", "102", "Séjour", "20", "24.5", "Niveau 1"}, sheet.Row(3).Cells(1, 6).Select(c => c.GetString()));
			Assert.Equal(new[] {true, false, false, true, true, true}, sheet.Row(2).Cells(1, 6).Select(c => c.Style.Protection.Locked));
			Assert.Equal("0,00", sheet.Cell(2, 5).Style.NumberFormat.Format);
			// The wall and the uncategorised element add no rows.
			Assert.True(sheet.Row(4).IsEmpty());
		}

		// With the workbook present, a rerun still throws and leaves the write time unchanged, so
		// an existing workbook is not saved over.
		Assert.Throws<ArgumentException>(() => Run(new EditInExcel(), new Document(path), ""));
		Assert.Equal(saved, File.GetLastWriteTimeUtc(workbookPath));
	}
}

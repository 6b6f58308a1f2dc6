// Stand-in for the Revit UI API: only the members the Welrotix add-ins call. Picking reads element ids
// typed on one line of standard input; ESC cancels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public class UIControlledApplication
	{
		public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
		/// <summary>
		/// The name is ignored and the panel is not shown anywhere, whereas Revit adds a named
		/// panel to the ribbon.
		/// </summary>
		public RibbonPanel CreateRibbonPanel(string panelName) => new RibbonPanel();
	}

	public class RibbonPanel
	{
		/// <summary>
		/// The button data is ignored and a PushButton is always returned, whereas Revit builds the
		/// item the data describes.
		/// </summary>
		public RibbonItem AddItem(PushButtonData itemData) => new PushButton();
	}

	public class PushButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) { }
	}

	public class RibbonItem
	{
	}

	public class PushButton : RibbonItem
	{
		public ImageSource LargeImage { get; set; }
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(Document document) { Application = new UIApplication {ActiveUIDocument = new UIDocument {Document = document}}; }
		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		public UIDocument ActiveUIDocument { get; internal set; }
	}

	public class UIDocument
	{
		public Document Document { get; internal set; }
		public Selection.Selection Selection => new Selection.Selection {Document = Document};
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public enum ObjectType { Element }

	public interface ISelectionFilter
	{
		bool AllowElement(Element elem);
		bool AllowReference(Reference reference, XYZ position);
	}

	public class Selection
	{
		internal Document Document;

		public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
		{
			Console.Write(statusPrompt + ": ");
			string answer = (Console.In.ReadLine() ?? "ESC").Trim();
			Console.WriteLine(answer);

			if (answer.Equals("ESC", StringComparison.OrdinalIgnoreCase))
			{
				throw new Exceptions.OperationCanceledException();
			}

			var picked = answer.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries)
				.Select(id => Document.Elements.FirstOrDefault(e => e.Id.IntegerValue.ToString() == id)).ToList();
			picked.Where(e => e != null && !selectionFilter.AllowElement(e)).ToList().ForEach(e => Console.WriteLine("Element {0} can't be picked.", e.Id.IntegerValue));
			return picked.Where(e => e != null && selectionFilter.AllowElement(e)).Select(e => new Reference {ElementId = e.Id}).ToList();
		}
	}
}

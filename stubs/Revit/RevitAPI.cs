// Stand-in for the Revit API: only the members the Welrotix add-ins call. A document is the stand-in's own
// plain text file, one element a line: id;UniqueId;category[;number;name;perimeter;area;level], the last
// five for rooms only, the category a BuiltInCategory name without OST_ (empty for none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Automatic }

	public enum RegenerationOption { Automatic }

	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { }
	}

	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { }
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class OperationCanceledException : Exception
	{
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public class ControlledApplication
	{
		public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
		internal void RaiseDocumentSaved(DB.Document document) => DocumentSaved?.Invoke(this, new DocumentSavedEventArgs {Document = document});
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class DocumentSavedEventArgs : EventArgs
	{
		public Document Document { get; internal set; }
	}
}

namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory { OST_Walls = -2000011, OST_Doors = -2000023, OST_Rooms = -2000160 }

	public enum BuiltInParameter { ROOM_NAME = -1006901 }

	public class ElementId
	{
		public ElementId(int id) { IntegerValue = id; }
		public int IntegerValue { get; }
	}

	public class Category
	{
		public ElementId Id { get; internal set; }
	}

	public class Parameter
	{
		private readonly string value;
		internal Parameter(string value) { this.value = value; }
		public string AsString() => value;
	}

	public class Element
	{
		internal string[] Fields;
		public ElementId Id => new ElementId(int.Parse(Fields[0]));
		public string UniqueId => Fields[1];
		public Category Category => Fields[2].Length == 0 ? null
			: new Category {Id = new ElementId((int) Enum.Parse(typeof(BuiltInCategory), "OST_" + Fields[2]))};
		public string Name { get; internal set; }
		/// <summary>
		/// Every parameter is null on a plain element in this stub, whereas Revit returns an
		/// element's built-in parameters.
		/// </summary>
		public virtual Parameter get_Parameter(BuiltInParameter parameter) => null;
	}

	public class Level : Element
	{
	}

	public class Reference
	{
		public ElementId ElementId { get; internal set; }
	}

	public class XYZ
	{
	}

	public class ElementSet
	{
	}

	public abstract class ElementFilter
	{
		internal abstract bool Passes(Element element);
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly BuiltInCategory category;
		public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }
		internal override bool Passes(Element element) => element.Category != null && element.Category.Id.IntegerValue == (int) category;
	}

	public class FilteredElementCollector
	{
		private IEnumerable<Element> elements;
		public FilteredElementCollector(Document document) { elements = document.Elements; }

		public FilteredElementCollector WherePasses(ElementFilter filter)
		{
			elements = elements.Where(filter.Passes);
			return this;
		}

		/// <summary>The stand-in's documents hold instances only.</summary>
		public FilteredElementCollector WhereElementIsNotElementType() => this;

		public IList<Element> ToElements() => elements.ToList();
	}

	public class Document
	{
		internal readonly List<Element> Elements;

		public Document(string pathName)
		{
			// An empty path is a new project that was never saved.
			PathName = pathName.Length > 0 ? Path.GetFullPath(pathName) : "";
			Elements = (PathName.Length > 0 ? File.ReadAllLines(PathName) : new string[0]).Where(l => l.Trim().Length > 0).Select(l => l.Split(';'))
				.Select(f => f.Length > 3 ? new Room {Fields = f} : new Element {Fields = f}).ToList();
		}

		public string PathName { get; }

		public ICollection<ElementId> Delete(ElementId id)
		{
			// Removes only the element with that id and reports just that id, whereas Revit also
			// deletes the elements that depend on it and returns all deleted ids.
			Elements.RemoveAll(e => e.Id.IntegerValue == id.IntegerValue);
			return new[] {id};
		}

		public bool Save()
		{
			File.WriteAllLines(PathName, Elements.Select(e => string.Join(";", e.Fields)));
			return true;
		}
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Room : Element
	{
		public string Number => Fields[3];
		public double Perimeter => double.Parse(Fields[5], CultureInfo.InvariantCulture);
		public double Area => double.Parse(Fields[6], CultureInfo.InvariantCulture);
		/// <summary>
		/// A detached Level that carries only its name; it has no fields, unlike Revit, where a
		/// room's level is an element of the document with its own id.
		/// </summary>
		public Level Level => new Level {Name = Fields[7]};
		public override Parameter get_Parameter(BuiltInParameter parameter) => parameter == BuiltInParameter.ROOM_NAME ? new Parameter(Fields[4]) : null;
	}
}

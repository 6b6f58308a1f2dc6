// Stand-in for AutoCAD's application, database and runtime services: only the members the Welrotix
// add-ins call. The host's state (the drawing, system variables, the COM menu groups) lives here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}

	[Flags]
	public enum CommandFlags { Modal = 0 }

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags) { GlobalName = globalName; }
		public string GlobalName { get; }
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static class Application
	{
		private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>();
		public static event EventHandler Idle;
		public static DocumentCollection DocumentManager { get; private set; }
		/// <summary>The COM application object, which the add-ins reach through late binding.</summary>
		public static object AcadApplication { get; private set; }
		/// <summary>
		/// Only DRAGP1, RIBBONSTATE and names already passed to SetSystemVariable can be read here;
		/// any other name throws KeyNotFoundException, whereas AutoCAD answers for all of its
		/// system variables.
		/// </summary>
		public static object GetSystemVariable(string name) => systemVariables[name];
		public static void SetSystemVariable(string name, object value) => systemVariables[name] = value;
		internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

		/// <summary>A new drawing and menu bar, as AutoCAD has at start.</summary>
		internal static void Start(short ribbonState)
		{
			DocumentManager = new DocumentCollection();
			AcadApplication = new Interop.AcadApplication();
			systemVariables["DRAGP1"] = (short) 10;
			systemVariables["RIBBONSTATE"] = ribbonState;
		}
	}

	public class DocumentCollection
	{
		public Document MdiActiveDocument { get; } = new Document();
	}

	public class Document
	{
		public Database Database { get; } = new Database();
		public Editor Editor { get; } = new Editor();
	}

	public class HostApplicationServices
	{
		public static readonly HostApplicationServices Current = new HostApplicationServices();
		/// <summary>
		/// Returns one fixed key in this stub, whereas AutoCAD gives the key of the product and
		/// release that is running.
		/// </summary>
		public string RegistryProductRootKey => @"Software\Autodesk\AutoCAD\R24.0\ACAD-5001:409";
	}
}

namespace Autodesk.AutoCAD.Interop
{
	public class AcadApplication
	{
		public AcadMenuGroups MenuGroups { get; } = new AcadMenuGroups();
	}

	public class AcadMenuGroups
	{
		private readonly List<AcadMenuGroup> groups = new List<AcadMenuGroup>();

		public AcadMenuGroup this[string name] => groups.FirstOrDefault(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
			?? throw new ArgumentException("Menu group not loaded: " + name);

		/// <summary>Reads the menu group and its toolbars from the CUI XML inside a .cuix package.</summary>
		public AcadMenuGroup Load(string fileName)
		{
			using (ZipArchive package = ZipFile.OpenRead(fileName))
			using (Stream cui = package.Entries.First(e => e.Name.EndsWith(".cui", StringComparison.OrdinalIgnoreCase)).Open())
			{
				XElement menuGroup = XDocument.Load(cui).Descendants("MenuGroup").First();
				var group = new AcadMenuGroup {Name = (string) menuGroup.Attribute("Name")};
				group.Toolbars.Items.AddRange(menuGroup.Descendants("Toolbar").Select(t => new AcadToolbar {Name = (string) t.Attribute("Name")}));
				groups.Add(group);
				Console.WriteLine("Menu group {0} loaded from {1}", group.Name, Path.GetFileName(fileName));
				return group;
			}
		}
	}

	public class AcadMenuGroup
	{
		public string Name { get; internal set; }
		public AcadToolbars Toolbars { get; } = new AcadToolbars();
	}

	public class AcadToolbars
	{
		internal readonly List<AcadToolbar> Items = new List<AcadToolbar>();
		public int Count => Items.Count;
		/// <summary>From 1 through Count, as COM collections are.</summary>
		public AcadToolbar this[int index] => Items[index - 1];
	}

	public class AcadToolbar
	{
		internal string Name;
		public bool Visible { set { Console.WriteLine("Toolbar {0} {1}", Name, value ? "shown" : "hidden"); } }
	}
}

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum OpenMode { ForRead, ForWrite }

	public struct ObjectId
	{
		internal DBObject Object;
	}

	public abstract class DBObject : IDisposable
	{
		public void Dispose() { }
	}

	public abstract class Entity : DBObject
	{
		/// <summary>
		/// Does nothing in this stub, whereas AutoCAD sets the entity's layer, color, linetype and
		/// similar properties from the database defaults.
		/// </summary>
		public void SetDatabaseDefaults() { }
	}

	public class Polyline : Entity
	{
		private readonly List<Point2d> vertices;
		public Polyline(int vertices) { this.vertices = new List<Point2d>(vertices); }
		public Vector3d Normal { get; set; }
		public bool Closed { get; set; }
		public int NumberOfVertices => vertices.Count;
		/// <summary>
		/// Bulge and widths are ignored here and only the point is kept, unlike AutoCAD, which
		/// stores both for each vertex.
		/// </summary>
		public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth) => vertices.Insert(index, point);
		public void SetPointAt(int index, Point2d point) => vertices[index] = point;

		public override string ToString() => string.Format("Polyline, {0}, {1} vertices:{2}", Closed ? "closed" : "open", vertices.Count,
			string.Concat(vertices.Select(v => string.Format(CultureInfo.InvariantCulture, " ({0:0.####},{1:0.####})", v.X, v.Y))));
	}

	public class BlockTableRecord : DBObject
	{
		internal readonly List<Entity> Entities = new List<Entity>();

		public ObjectId AppendEntity(Entity entity)
		{
			Entities.Add(entity);
			return new ObjectId {Object = entity};
		}
	}

	public class Database
	{
		internal readonly BlockTableRecord ModelSpace = new BlockTableRecord();
		public ObjectId CurrentSpaceId => new ObjectId {Object = ModelSpace};
		public TransactionManager TransactionManager { get; } = new TransactionManager();
	}

	public class TransactionManager
	{
		public Transaction StartTransaction() => new Transaction();
	}

	public class Transaction : IDisposable
	{
		/// <summary>
		/// Hands back the object in the id whatever the mode; Commit and Dispose below do nothing,
		/// so disposing without Commit rolls nothing back, unlike AutoCAD, which aborts an
		/// uncommitted transaction.
		/// </summary>
		public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object;
		public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
		public void Commit() { }
		public void Dispose() { }
	}
}

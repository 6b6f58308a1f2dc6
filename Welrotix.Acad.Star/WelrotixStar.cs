/*
 * Loads the add-in's menu group once AutoCAD goes idle, and drags the star outline that
 * Star.Execute then adds to the drawing. Extension hooks the Idle event and loads a
 * culture-specific cuix file when the WIIPSTAR group lookup fails. When the ribbon is off, it also
 * shows that group's toolbars, then unhooks itself. GetUserInput drives StarJig: each Drag calls
 * Sampler for a point, then Update rebuilds the polyline vertices from the centre, radii and angle
 * through StarGeometry.GetCoords. The first drag fixes outerRadius and outerAngle, which the
 * hollow drag and the typed ratio both reuse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Common;
using Welrotix.Acad.Star.Properties;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;

namespace Welrotix.Acad.Star
{
	#region Extension

	internal class Extension : IExtensionApplication
	{
		private const string MENU_GROUP = "WIIPSTAR";

		private static string AssemblyDirectory
		{
			get { return Path.GetDirectoryName(AssemblyLocation); }
		}

		private static string AssemblyLocation
		{
			get { return Assembly.GetExecutingAssembly().Location; }
		}

		#region IExtensionApplication Members

		public void Initialize()
		{
			// The work is deferred to the Idle event, and the handler unsubscribes itself in its
			// finally block, so it runs once.
			Application.Idle += Application_Idle;
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			try
			{
				var acadApp = Application.AcadApplication;
				var menuGroups = acadApp.GetPropertyValue("MenuGroups");
				object menuGroup;

				try
				{
					// Any exception from this lookup is treated as the group being absent, and the
					// catch block loads the cuix file.
					menuGroup = menuGroups.GetPropertyValue("Item", MENU_GROUP);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
					// The file name is built from the upper-cased LangAbbrev, for example
					// "WelrotixStar-FRA.cuix"; when that file is missing, the ENU file is loaded
					// instead.
					var cuixFullName = Path.Combine(AssemblyDirectory, string.Format("WelrotixStar-{0}.cuix", AutoCAD.LangAbbrev));

					// Le fichier cuix dans la culture actuelle dispose du menu contextuel pour AutoCAD de cette culture
					menuGroup = menuGroups.InvokeMethod("Load", File.Exists(cuixFullName) ? cuixFullName : Path.Combine(AssemblyDirectory, "WelrotixStar-ENU.cuix"));
				}

				var ribState = (short) Application.GetSystemVariable("RIBBONSTATE");

				// Si le ruban est affiché, alors ne pas afficher le menu personnalisé
				if (ribState == 0)
				{
					// Affiche les toolbars
					var toolbars = menuGroup.GetPropertyValue("Toolbars");
					int count = (int) toolbars.GetPropertyValue("Count");

					// The toolbar collection is read by a 1-based index, so the loop runs from 1
					// to Count inclusive.
					for (var i = 1; i <= count; i++)
					{
						var item = toolbars.GetPropertyValue("Item", i);
						item.SetPropertyValue("Visible", true);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
			}
			finally
			{
				// Unsubscribing in finally keeps the setup to a single run, even when loading or
				// showing toolbars throws.
				Application.Idle -= Application_Idle;
			}
		}

		public void Terminate()
		{
		}

		#endregion
	}

	#endregion
        
    #region StarJig

    /// <summary>
    /// Drags a star outline around a fixed centre: first the tip radius and angle, then, in inner
    /// radius mode only, the hollow radius.
    /// </summary>
    internal class StarJig : EntityJig, IDisposable
	{
		#region fields
		private enum Step
		{
			OuterRadius,
			InnerRadius
		}

		/// <summary>
		/// step selects what Update computes. point is the last sampled cursor, which Sampler
		/// compares against to skip repeats. outerRadius and outerAngle are kept from the first
		/// drag for the hollow drag and the ratio path.
		/// </summary>
		private Step step;
		private Point3d point;
		private readonly int branches;
		private Point3d center;
		private readonly Plane xy;
		private readonly Mode mode;
		private double outerRadius;
		private double outerAngle;
		#endregion

		#region properties

		private Polyline Polyline
		{
			get { return (Polyline) Entity; }
		}
		#endregion

		#region ctor

		public StarJig(Polyline polyline, int branches, Point3d center, Mode mode)
			: base(polyline)
		{
			this.branches = branches;
			this.center = center;
			this.mode = mode;

			Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
			// The plane passes through the world origin with the current UCS Z axis as normal, the
			// same normal Star.Execute gives the polyline. Convert2d against it yields the 2D
			// values written to the vertices.
			xy = new Plane(Point3d.Origin, editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Zaxis);
		}
		#endregion
		#region methods

		protected override SamplerStatus Sampler(JigPrompts prompts)
		{
			var prompt = new JigPromptPointOptions(Environment.NewLine + (step == Step.OuterRadius
				? Resources.EndOfTheBranch
				: Resources.EndOfTheHollow));
			// The base point draws a rubber-band line from the centre to the cursor.
			prompt.UseBasePoint = true;
			prompt.BasePoint = center;

			if (step == Step.InnerRadius)
			{
				// Ratio is offered only for the hollow. Typing it ends the drag with Keyword
				// status, which GetUserInput handles.
				prompt.Keywords.Add("Ratio");
			}

			PromptPointResult result = prompts.AcquirePoint(prompt);

			// Returning NoChange for an unchanged point skips a redundant Update.
			if (result.Value.IsEqualTo(point))
			{
				return SamplerStatus.NoChange;
			}

			point = result.Value;

			return SamplerStatus.OK;
		}


		public PromptResult GetUserInput()
		{
			Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
			step = Step.OuterRadius;

			// DRAGP1 is raised by half during the drags, so 10 becomes 15. Finally restores it on
			// every exit, including the early return after a cancelled ratio prompt.
			var dragP1Default = (short)Application.GetSystemVariable("DRAGP1");
			PromptResult result;

			try
			{
				Application.SetSystemVariable("DRAGP1", (short) (dragP1Default*1.5));
				result = editor.Drag(this);

				// Only inner radius mode has a second drag; chain and pentagram end after the
				// first.
				if (mode == Mode.InnerRadius && PromptStatus.Cancel != result.Status)
				{
					step = Step.InnerRadius;
					result = editor.Drag(this);

					if (result.Status == PromptStatus.Keyword)
					{
						var innerRadiusOptions = new PromptDoubleOptions(Environment.NewLine + Resources.OuterRadiusInnerRadius);
						innerRadiusOptions.DefaultValue = 0.5;
						PromptDoubleResult innerRadiusResult = editor.GetDouble(innerRadiusOptions);

						if (PromptStatus.Cancel == innerRadiusResult.Status)
						{
							return innerRadiusResult;
						}

						Point2d center2d = center.Convert2d(xy);
						// The ratio scales the saved outer radius: an outer radius of 10 and the
						// default 0.5 give a hollow radius of 5, drawn at the first drag's tip
						// angle.
						var coords = StarGeometry.GetCoords(center2d.X, center2d.Y, branches, outerRadius*innerRadiusResult.Value, outerRadius, outerAngle);
						int coordsLength = branches*2;

						for (var i = 0; i < coordsLength; i++)
						{
							Polyline.SetPointAt(i, new Point2d(coords[i*2], coords[i*2 + 1]));
						}
					}
				}
			}
			finally
			{
				Application.SetSystemVariable("DRAGP1", dragP1Default);
			}

			return result;
		}

		protected override bool Update()
		{
			// A cursor on the centre gives a zero-length vector with no usable angle, so Update
			// reports no change.
			if (center.IsEqualTo(point))
			{
				return false;
			}

			Point2d center2d = center.Convert2d(xy);
			Point2d point2d = point.Convert2d(xy);
			Vector2d outerVector = center2d.GetVectorTo(point2d);

			double innerRadius;
			double angleStep = Math.PI/(2*branches);
			double angle;

			if (step == Step.OuterRadius)
			{
				outerRadius = outerVector.Length;
				// During the first drag the hollow defaults to half the outer radius; inner
				// radius mode keeps this value.
				innerRadius = outerRadius/2;

				// Outside inner radius mode, the hollow radius follows the sine rule
				// R·sin(π/2n)/sin(3π/2n). For five branches that is R·sin 18°/sin 54°, about
				// 0.382·R, so R = 10 gives about 3.82.
				if (mode != Mode.InnerRadius)
				{
					double angleFirstBranch = 2*Math.PI/(branches*2); //angle prend en compte branches.count*2 parce qu'on va dessiner n petites branches chacune en deux tours..
					double angleExtAct = angleFirstBranch/2;
					innerRadius=(outerRadius*Math.Sin(angleExtAct))/Math.Sin(angleFirstBranch+angleExtAct);
				}
				angle = outerAngle = outerVector.Angle;
			}
			else
			{
				// In the hollow step the cursor distance sets the inner radius. The angle passed
				// on is the cursor angle plus π/n, which is 36° for five branches. outerRadius
				// stays as set by the first drag.
				angle = outerVector.Angle + angleStep*2;
				innerRadius = outerVector.Length;
			}

			var coords = StarGeometry.GetCoords(center2d.X, center2d.Y, branches, innerRadius, outerRadius, angle);

			// The first Update adds the vertices and closes the polyline; later calls only move
			// existing vertices.
			bool isNew = Polyline.NumberOfVertices == 0;

			if (mode == Mode.Pentagram)
			{
				// Only as many points as there are branches are placed, with the index stepping
				// forward by 4 or back by 6. With ten coordinate points (indexMax 10), the visited
				// indices are 0, 4, 8, 2, 6.
				int count = branches;
				int index = 0;
				int indexMax = coords.Length/2;

				for (var i = 0; i < count; i++)
				{
					var pt = new Point2d(coords[index*2], coords[index*2 + 1]);

					if (isNew)
					{
						Polyline.AddVertexAt(i, pt, 0, 0, 0);
					}
					else
					{
						Polyline.SetPointAt(i, pt);
					}

					if (index + 4 > indexMax)
					{
						index -= 6;
					}
					else
					{
						index += 4;
					}
				}

				if (isNew)
				{
					Polyline.Closed = true;
				}
			}
			else
			{
				// All 2n coordinate points are used, in order.
				int count = branches*2;

				for (var i = 0; i < count; i++)
				{
					var pt = new Point2d(coords[i*2], coords[i*2 + 1]);

					if (isNew)
					{
						Polyline.AddVertexAt(i, pt, 0, 0, 0);
					}
					else
					{
						Polyline.SetPointAt(i, pt);
					}
				}

				if (isNew)
				{
					Polyline.Closed = true;
				}
			}

			return true;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only the plane is disposed here; Star.Execute either disposes the polyline or appends
		/// it.
		/// </summary>
		public void Dispose()
		{
			if (null != xy)
			{
				xy.Dispose();
			}
		}

		#endregion
	}
	#endregion
}

using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Common;
using Welrotix.Acad.Star.Properties;
using Exception = System.Exception;

namespace Welrotix.Acad.Star
{
	#region Star

	/// <summary>
	/// Cette classe offre la possibilité de dessiner une étoile de façon interactive.
	/// </summary>
	public class Star
	{
		/// <summary>
		/// Static, so the last branch count is kept as the default for later runs within the same
		/// session.
		/// </summary>
		private static int branches = 5;

		/// <summary>
		/// Asks for the mode, the branch count and the centre, then drags the shape and adds it to
		/// the current space unless the user cancels.
		/// </summary>
		public void Execute()
		{
			Document document = Application.DocumentManager.MdiActiveDocument;
			Database database = document.Database;
			Editor editor = document.Editor;

			var modeOptions = new PromptKeywordOptions(Environment.NewLine + Resources.SpecifyMode);
			modeOptions.Keywords.Add("Inner radius", "Rayon intérieur");
			modeOptions.Keywords.Add("Chain", "Chaîne");
			modeOptions.Keywords.Add("Pentagram", "Pentagramme");
			modeOptions.Keywords.Default = "Inner radius";
			PromptResult modeResult = editor.GetKeywords(modeOptions);

			if (PromptStatus.Cancel == modeResult.Status)
			{
				return;
			}

			Mode mode;

			switch (modeResult.StringResult)
			{
				case "Chain":
					mode = Mode.Chain;
					break;
				case "Pentagram":
					mode = Mode.Pentagram;
					break;
				default:
					mode = Mode.InnerRadius;
					break;
			}

			if (mode != Mode.Pentagram)
			{
				// Demande le nombre de branches
				var branchesOptions = new PromptIntegerOptions(Environment.NewLine + Resources.NumberOfBranches);
				// Fewer than 2 branches would not form a closed star outline.
				branchesOptions.LowerLimit = 2;
				branchesOptions.DefaultValue = branches;
				PromptIntegerResult branchesResult = editor.GetInteger(branchesOptions);

				if (PromptStatus.Cancel == branchesResult.Status)
				{
					return;
				}

				branches = branchesResult.Value;
			}
			else
			{
				// Pentagram mode always uses 5 branches and skips the branch-count prompt.
				branches = 5;
			}

			// Demande le centre de l'étoile
			var pointOptions = new PromptPointOptions(Environment.NewLine + (mode == Mode.Pentagram ? Resources.PentagramCenter : Resources.StarCenter));
			PromptPointResult pointResult = editor.GetPoint(pointOptions);

			if (PromptStatus.Cancel == pointResult.Status)
			{
				return;
			}

			// The picked point is in UCS coordinates and is converted to WCS, which is what the
			// jig expects.
			Point3d center = pointResult.Value.TransformBy(editor.CurrentUserCoordinateSystem);

			// Crée une étoile
			using (Transaction transaction = database.TransactionManager.StartTransaction())
			{
				// Initial capacity matches the vertex count Update creates: the tips alone for a
				// pentagram, tips plus hollows otherwise.
				var polyline = new Polyline(mode == Mode.Pentagram ? branches : branches*2);
				// The normal is set to the UCS Z axis so the polyline lies in the same plane the
				// jig projects onto.
				polyline.Normal = editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Zaxis;
				polyline.SetDatabaseDefaults();

				PromptResult jigResult;

				using (var jig = new StarJig(polyline, branches, center, mode))
				{
					jigResult = jig.GetUserInput();
				}

				// Only Cancel discards the polyline; any other status, including a keyword entry,
				// appends it to the drawing.
				if (PromptStatus.Cancel == jigResult.Status)
				{
					// The polyline was never added to the database, so it is disposed here instead
					// of being owned by the transaction.
					polyline.Dispose();
					transaction.Commit();
					return;
				}

				var spaceBlock = (BlockTableRecord) transaction.GetObject(database.CurrentSpaceId, OpenMode.ForWrite);
				spaceBlock.AppendEntity(polyline);
				transaction.AddNewlyCreatedDBObject(polyline, true);
				transaction.Commit();
			}
		}
	}
	#endregion

	#region Cmds

	/// <summary>
	/// Conteneur des méthodes pouvant être appelées par les commandes AutoCAD, lesquelles peuvent être utilisées au sein du ruban de Welrotix.
	/// </summary>
	public class Cmds
	{
		public const string CMD_GRP = "WELROTIX";

		public const string RDS = CMD_GRP;

		#region Star

		/// <returns>
		/// Représente la commande exécutée par l'application Welrotix.Acad.Star.<para/>
		/// Cette méthode démarre l'exécution de l'application Welrotix Star, qui sert à dessiner une étoile de façon interactive.
		/// </returns>
		[CommandMethod(CMD_GRP, "WIIPSTAR", "Star", CommandFlags.Modal)]
		public void Star()
		{
			var star = new Star();
			star.Execute();
		}
		#endregion
	}
	#endregion

	#region AutoCAD
	/// <summary>
	/// Conteneur des méthode pouvant être appelées pour récupérer des informations des registres d'AutoCAD.
	/// </summary>
	public static class AutoCAD
	{
		private const string PRODUCT_KEY_NOT_FOUND = "La clé produit d'AutoCAD n'a pas été trouvée dans le registre.";

		#region LangAbbrev

		/// <returns>
		/// Représente le LangID du produit AutoCAD courant, en lettres majuscules.
		/// </returns>
		public static string LangAbbrev
		{
			get
			{
				string productKey = HostApplicationServices.Current.RegistryProductRootKey;

				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(productKey))
				{
					if (key == null)
					{
						throw new ApplicationException(PRODUCT_KEY_NOT_FOUND);
					}

					// The upper-cased registry value selects the matching cuix file name.
					return ((string) key.GetValue("LangAbbrev")).ToUpperInvariant();
				}
			}
		}
		#endregion
	}
	#endregion
}

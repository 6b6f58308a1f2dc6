// Stand-in Revit host: reads an add-in manifest, starts each Application it names, opens a project, then reads
// typed lines: a command's full class name runs it on the project, "save" saves the project; the end of input
// shuts the applications down. Usage: Revit.exe MANIFEST.addin [PROJECT]; without PROJECT, a new unsaved project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var application = new UIControlledApplication();
			var assemblies = new List<Assembly>();
			var applications = new List<IExternalApplication>();

			foreach (XElement addIn in XDocument.Load(args[0]).Root.Elements("AddIn"))
			{
				Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), (string) addIn.Element("Assembly")));
				string className = (string) addIn.Element("FullClassName");
				assemblies.Add(assembly);

				if ((string) addIn.Attribute("Type") == "Application")
				{
					try
					{
						var started = (IExternalApplication) assembly.CreateInstance(className);
						Console.WriteLine("{0} started: {1}", className, started.OnStartup(application));
						applications.Add(started);
					}
					catch (Exception e)
					{
						Console.WriteLine("{0} failed to start: {1}", className, e.GetBaseException().Message);
					}
				}
			}

			var document = new Document(args.Length > 1 ? args[1] : "");

			for (string line; (line = Console.In.ReadLine()?.Trim()) != null;)
			{
				Type command = assemblies.Select(a => a.GetType(line)).FirstOrDefault(t => t != null);
				string message = "";

				if (line == "save")
				{
					document.Save();
					Console.WriteLine("Saved {0}", document.PathName);
					application.ControlledApplication.RaiseDocumentSaved(document);
				}
				else if (command == null)
				{
					Console.WriteLine("No command {0}", line);
				}
				else
				{
					try
					{
						Console.WriteLine("{0}: {1} {2}", command.FullName, ((IExternalCommand) Activator.CreateInstance(command)).Execute(new ExternalCommandData(document), ref message, new ElementSet()), message);
					}
					catch (Exceptions.OperationCanceledException)
					{
						Console.WriteLine("{0}: cancelled", command.FullName);
					}
					catch (Exception e)
					{
						Console.WriteLine("{0} failed: {1}: {2}", command.FullName, e.GetBaseException().GetType().Name, e.GetBaseException().Message);
					}
				}
			}

			applications.ForEach(a => a.OnShutdown(application));
		}
	}
}

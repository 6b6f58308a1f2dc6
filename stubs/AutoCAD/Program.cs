// Stand-in AutoCAD host: writes its product key to the registry as an install would, loads an add-in as
// NETLOAD does, starts its IExtensionApplication, raises Idle, then runs the commands typed on standard input.
// Usage: acad.exe ADDIN.dll [RIBBONSTATE=0|1] [LANGABBREV=ENU]
using System;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;

namespace Autodesk.AutoCAD
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var settings = args.Skip(1).Select(a => a.Split('=')).ToDictionary(s => s[0].ToUpperInvariant(), s => s[1]);
			string value;

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HostApplicationServices.Current.RegistryProductRootKey))
			{
				key.SetValue("LangAbbrev", settings.TryGetValue("LANGABBREV", out value) ? value : "ENU");
			}

			Application.Start(short.Parse(settings.TryGetValue("RIBBONSTATE", out value) ? value : "1"));
			Assembly addIn = Assembly.LoadFrom(args[0]);
			var extensions = addIn.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t))
				.Select(t => (IExtensionApplication) Activator.CreateInstance(t)).ToList();
			extensions.ForEach(e => e.Initialize());
			var commands = addIn.GetTypes().SelectMany(t => t.GetMethods())
				.Where(m => m.IsDefined(typeof(CommandMethodAttribute), false))
				.ToDictionary(m => m.GetCustomAttribute<CommandMethodAttribute>().GlobalName.ToUpperInvariant());

			while (true)
			{
				Application.RaiseIdle();
				Console.Write("Command: ");
				string line = Console.In.ReadLine();
				MethodInfo command;

				if (line == null)
				{
					break;
				}

				Console.WriteLine(line);

				if (!commands.TryGetValue(line.Trim().ToUpperInvariant(), out command))
				{
					Console.WriteLine("Unknown command \"{0}\".", line.Trim());
					continue;
				}

				var entities = Application.DocumentManager.MdiActiveDocument.Database.ModelSpace.Entities;
				int count = entities.Count;
				// A new instance of the declaring class is made for each run, whereas AutoCAD
				// keeps one instance per document for a non-static command method.
				command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
				entities.Skip(count).ToList().ForEach(e => Console.WriteLine("Added: " + e));
			}

			extensions.ForEach(e => e.Terminate());
		}
	}
}

// Stand-in for AutoCAD's command line: prompts are printed and answered from standard input.
// An empty answer takes the default; ESC, or the end of input, cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { OK, Cancel, Keyword }

	public enum SamplerStatus { OK, NoChange }

	public class KeywordCollection
	{
		private readonly List<string[]> keywords = new List<string[]>();
		public string Default { get; set; }
		public void Add(string globalName) => Add(globalName, globalName);
		public void Add(string globalName, string localName) => keywords.Add(new[] {globalName, localName});

		internal string Describe() => keywords.Count == 0 ? "" : " [" + string.Join("/", keywords.Select(k => k[1])) + "]"
			+ string.Concat(keywords.Where(k => k[0] == Default).Select(k => " <" + k[1] + ">"));

		/// <summary>The global name of the one keyword whose global or local name starts with the answer, or null.</summary>
		internal string Find(string answer)
		{
			var found = keywords.Where(k => answer.Length > 0 && k.Any(name => name.StartsWith(answer, StringComparison.OrdinalIgnoreCase))).ToList();
			return found.Count == 1 ? found[0][0] : null;
		}
	}

	public class PromptOptions
	{
		public PromptOptions(string message) { Message = message; }
		internal string Message { get; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
	}

	public class PromptKeywordOptions : PromptOptions
	{
		public PromptKeywordOptions(string message) : base(message) { }
	}

	public class PromptIntegerOptions : PromptOptions
	{
		public PromptIntegerOptions(string message) : base(message) { }
		public int LowerLimit { get; set; } = int.MinValue;
		public int? DefaultValue { get; set; }
	}

	public class PromptDoubleOptions : PromptOptions
	{
		public PromptDoubleOptions(string message) : base(message) { }
		public double? DefaultValue { get; set; }
	}

	public class PromptPointOptions : PromptOptions
	{
		public PromptPointOptions(string message) : base(message) { }
	}

	public class JigPromptPointOptions : PromptPointOptions
	{
		public JigPromptPointOptions(string message) : base(message) { }
		public bool UseBasePoint { get; set; }
		public Point3d BasePoint { get; set; }
	}

	public class PromptResult
	{
		public PromptStatus Status { get; internal set; }
		public string StringResult { get; internal set; }
	}

	public class PromptResult<T> : PromptResult
	{
		public T Value { get; internal set; }
	}

	public class PromptIntegerResult : PromptResult<int> { }

	public class PromptDoubleResult : PromptResult<double> { }

	public class PromptPointResult : PromptResult<Point3d> { }

	public class JigPrompts
	{
		internal PromptPointResult Result { get; private set; }
		public PromptPointResult AcquirePoint(JigPromptPointOptions options) => Result = Editor.AskPoint(options);
	}

	/// <summary>A drag ends on one typed point, which goes through Sampler then Update, or on a keyword.</summary>
	public abstract class EntityJig
	{
		protected EntityJig(Entity entity) { Entity = entity; }
		protected Entity Entity { get; }
		protected abstract SamplerStatus Sampler(JigPrompts prompts);
		protected abstract bool Update();

		internal PromptResult Drag()
		{
			var prompts = new JigPrompts();

			// Sampler and Update each run once here, on the one typed point, whereas AutoCAD calls
			// them again on every cursor move while the drag lasts.
			if (Sampler(prompts) == SamplerStatus.OK && prompts.Result.Status == PromptStatus.OK)
			{
				Update();
			}

			return prompts.Result;
		}
	}

	public class Editor
	{
		/// <summary>
		/// Always the identity in this stub, whereas AutoCAD returns the UCS that is current in the
		/// drawing.
		/// </summary>
		public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

		public PromptResult GetKeywords(PromptKeywordOptions options) => Ask<PromptResult<int>, int>(options, null, a => null, "Invalid option keyword.");

		public PromptIntegerResult GetInteger(PromptIntegerOptions options) => Ask<PromptIntegerResult, int>(options, options.DefaultValue,
			a => int.TryParse(a, out int v) && v >= options.LowerLimit ? v : (int?) null, "Requires an integer of at least " + options.LowerLimit + ".");

		public PromptDoubleResult GetDouble(PromptDoubleOptions options) => Ask<PromptDoubleResult, double>(options, options.DefaultValue,
			a => double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : (double?) null, "Requires a number.");

		public PromptPointResult GetPoint(PromptPointOptions options) => AskPoint(options);

		public PromptResult Drag(EntityJig jig) => jig.Drag();

		/// <summary>A point typed as x,y or x,y,z.</summary>
		internal static PromptPointResult AskPoint(PromptPointOptions options) => Ask<PromptPointResult, Point3d>(options, null, a =>
		{
			// Only absolute x,y or x,y,z in invariant culture is taken here; AutoCAD also accepts
			// relative and polar input and points picked on screen.
			double[] xyz = a.Split(',').Select(c => double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
			return xyz.Length > 1 && xyz.Length < 4 && !xyz.Any(double.IsNaN) ? new Point3d(xyz[0], xyz[1], xyz.Length == 3 ? xyz[2] : 0) : (Point3d?) null;
		}, "Invalid point.");

		/// <summary>Asks until the answer is ESC, a keyword, empty with a default, or a value that parse accepts.</summary>
		private static TResult Ask<TResult, T>(PromptOptions options, T? defaultValue, Func<string, T?> parse, string error)
			where TResult : PromptResult<T>, new() where T : struct
		{
			while (true)
			{
				Console.Write(options.Message + options.Keywords.Describe() + (defaultValue.HasValue ? string.Format(CultureInfo.InvariantCulture, " <{0}>", defaultValue) : "") + ": ");
				string answer = Console.In.ReadLine() ?? "ESC";
				// Echoed so that a transcript of piped answers reads as a session.
				Console.WriteLine(answer);
				answer = answer.Trim();
				string keyword = answer.Length == 0 ? options.Keywords.Default : options.Keywords.Find(answer);
				T? value = answer.Length == 0 ? defaultValue : parse(answer);

				if (answer.Equals("ESC", StringComparison.OrdinalIgnoreCase))
				{
					return new TResult {Status = PromptStatus.Cancel};
				}

				if (keyword != null)
				{
					return new TResult {Status = options is PromptKeywordOptions ? PromptStatus.OK : PromptStatus.Keyword, StringResult = keyword};
				}

				if (value.HasValue)
				{
					return new TResult {Value = value.Value};
				}

				Console.WriteLine(error);
			}
		}
	}
}

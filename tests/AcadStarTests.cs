/*
 * Drives the star add-in end to end by feeding typed commands through the console into
 * Autodesk.AutoCAD.Program.Main and reading back what it prints. Run captures that output, and
 * Polylines turns the printed coordinates of each closed polyline into distance and angle from a
 * chosen centre. The tests then check prompts, refusals and vertex layouts. Two tests call
 * StarGeometry.GetCoords and the AutoCAD.LangAbbrev property directly instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Common;
using Microsoft.Win32;
using Welrotix.Acad.Star;
using Xunit;

public class AcadStarTests
{
	/// <summary>Runs the stand-in AutoCAD on the add-in with typed input and returns what it printed.</summary>
	internal static string Run(string input, params string[] settings)
	{
		// Console.Out is restored in finally so that a failing run does not leave later tests
		// writing into this StringWriter.
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetIn(new StringReader(input));
		Console.SetOut(output);

		try
		{
			// The add-in assembly path comes first, followed by each NAME=VALUE setting.
			Autodesk.AutoCAD.Program.Main(new[] {typeof(Cmds).Assembly.Location}.Concat(settings).ToArray());
		}
		finally
		{
			Console.SetOut(console);
		}

		return output.ToString();
	}

	/// <summary>The vertices of each polyline added, as distances and angles (degrees) from the centre.</summary>
	private static double[][][] Polylines(string output, double x, double y)
	{
		// Group 1 holds the rest of the line after the vertex count, and the inner regex takes
		// every (x,y) pair from it, giving one array per polyline in output order.
		return Regex.Matches(output, "Added: Polyline, closed, \\d+ vertices:(.*)").Cast<Match>()
			.Select(m => Regex.Matches(m.Groups[1].Value, "\\(([-\\d.]+),([-\\d.]+)\\)").Cast<Match>().Select(v =>
			{
				double dx = double.Parse(v.Groups[1].Value, CultureInfo.InvariantCulture) - x;
				double dy = double.Parse(v.Groups[2].Value, CultureInfo.InvariantCulture) - y;
				// Rounding to 3 and 2 places lets exact Assert.Equal work; adding 360 before % 360
				// maps Atan2's (-180,180] into [0,360), e.g. straight below the centre gives
				// -90+360 = 270.
				return new[] {Math.Round(Math.Sqrt(dx*dx + dy*dy), 3), Math.Round((Math.Atan2(dy, dx)*180/Math.PI + 360)%360, 2)};
			}).ToArray()).ToArray();
	}

	[Fact]
	public void StartLoadsTheMenuOnceAndShowsToolbarsOnlyWithTheRibbonClosed()
	{
		// The command is run and cancelled in the same session, yet the menu group and toolbar
		// must each appear exactly once.
		string closed = Run("WIIPSTAR\nESC\n", "RIBBONSTATE=0", "LANGABBREV=FRA");
		Assert.Single(Regex.Matches(closed, "Menu group WIIPSTAR loaded from WelrotixStar-ENU.cuix"));
		Assert.Single(Regex.Matches(closed, "Toolbar Welrotix Star shown"));

		// Empty input still loads the menu group, but an open ribbon suppresses every toolbar
		// line.
		string open = Run("", "RIBBONSTATE=1");
		Assert.Contains("Menu group WIIPSTAR loaded", open);
		Assert.DoesNotContain("Toolbar", open);
	}

	[Fact]
	public void InnerRadiusStarHasTipsOnTheBranchAndHollowsOnTheHollowOrRatio()
	{
		// First star: default option, 5 branches, centre (1,1), tip (11,1) at radius 10, then
		// (4,1) at radius 3. Second: Inner radius, 4 branches, tip (1,11), ratio 0.25, so hollows
		// lie at 10*0.25 = 2.5.
		double[][][] stars = Polylines(Run("WIIPSTAR\n\n5\n1,1\n11,1\n4,1\nWIIPSTAR\nInner radius\n4\n1,1\n1,11\nRatio\n0.25\n"), 1, 1);

		Assert.Equal(10, stars[0].Length);
		Assert.All(stars[0].Where((v, i) => i%2 == 0), v => Assert.Equal(10, v[0]));
		Assert.All(stars[0].Where((v, i) => i%2 == 1), v => Assert.Equal(3, v[0]));
		Assert.Contains(stars[0], v => v[1] == 0 && v[0] == 3);
		Assert.Equal(8, stars[1].Length);
		Assert.Equal(new double[] {10, 90}, stars[1][0]);
		Assert.All(stars[1].Where((v, i) => i%2 == 1), v => Assert.Equal(2.5, v[0]));
	}

	[Fact]
	public void ChainHollowsLieOnTheLinesJoiningTips()
	{
		double[][] chain = Polylines(Run("WIIPSTAR\nChaîne\n6\n0,0\n10,0\n"), 0, 0)[0];
		// Law of sines in the triangle centre, tip and hollow: 30° at the centre, 15° at the tip
		// and 135° at the hollow give 10·sin15°/sin135° ≈ 3.660.
		double hollow = Math.Round(10*Math.Sin(Math.PI/12)/Math.Sin(3*Math.PI/12), 3);

		Assert.Equal(12, chain.Length);
		Assert.All(chain.Where((v, i) => i%2 == 1), v => Assert.Equal(hollow, v[0]));
	}

	[Fact]
	public void PentagramTakesTheTipsInStarOrderWithoutAskingBranches()
	{
		string output = Run("WIIPSTAR\nPentagram\n0,0\n10,0\n");
		double[][] pentagram = Polylines(output, 0, 0)[0];

		Assert.DoesNotContain("branches", output);
		// Each tip is two 72° steps past the last, so angles rise by 144° modulo 360.
		Assert.Equal(new double[] {0, 144, 288, 72, 216}, pentagram.Select(v => v[1]));
		Assert.All(pentagram, v => Assert.Equal(10, v[0]));
	}

	[Fact]
	public void MistakesAreRefusedAndCancelDrawsNothing()
	{
		// First session refuses 1, accepts 7 and draws; later sessions cancel at the hollow,
		// option, branch and ratio prompts, with empty answers taking defaults.
		string output = Run("WIIPSTAR\n\n1\n7\n0,0\n10,0\n5,0\nWIIPSTAR\n\n\n0,0\n10,0\nESC\nWIIPSTAR\nESC\nWIIPSTAR\n\n\nESC\nWIIPSTAR\n\n\n0,0\n10,0\nRatio\nESC\n");

		Assert.Contains("Requires an integer of at least 2.", output);
		// The branch prompt offers the 7 given earlier as its default.
		Assert.Contains("Nombre de branches <7>: ", output);
		Assert.Single(Polylines(output, 0, 0));
		Assert.Equal(14, Polylines(output, 0, 0)[0].Length);
	}

	[Fact]
	public void StarPointsAlternateTipAndHollowAroundTheCircle()
	{
		// Centre (1,2), radius 2 at π/2 gives (1,4); the next point, 60° on at radius 1, is
		// (1−cos30°, 2.5). Rounding to 9 places absorbs float error.
		double[] coords = StarGeometry.GetCoords(1, 2, 3, 1, 2, Math.PI/2);

		Assert.Equal(12, coords.Length);
		Assert.Equal(new double[] {1, 4}, coords.Take(2).Select(c => Math.Round(c, 9)));
		Assert.Equal(new[] {Math.Round(1 - Math.Cos(Math.PI/6), 9), 2.5}, coords.Skip(2).Take(2).Select(c => Math.Round(c, 9)));
		Assert.Empty(StarGeometry.GetCoords(0, 0, 0, 1, 2, 0));
	}

	[Fact]
	public void MissingProductKeyIsReported()
	{
		// Passing false keeps DeleteSubKeyTree from throwing when the key is already absent.
		Registry.LocalMachine.DeleteSubKeyTree(HostApplicationServices.Current.RegistryProductRootKey, false);

		Assert.Throws<ApplicationException>(() => Welrotix.Acad.Star.AutoCAD.LangAbbrev);
	}
}

// Stand-in for AutoCAD's geometry library: only the members the Welrotix add-ins call, computed for real.
using System;

namespace Autodesk.AutoCAD.Geometry
{
	public struct Vector2d
	{
		public readonly double X, Y;
		public Vector2d(double x, double y) { X = x; Y = y; }
		public double Length => Math.Sqrt(X*X + Y*Y);
		/// <summary>Angle from the X axis, from 0 up to 2π.</summary>
		public double Angle => (Math.Atan2(Y, X) + 2*Math.PI)%(2*Math.PI);
	}

	public struct Point2d
	{
		public readonly double X, Y;
		public Point2d(double x, double y) { X = x; Y = y; }
		public Vector2d GetVectorTo(Point2d point) => new Vector2d(point.X - X, point.Y - Y);
	}

	public struct Vector3d
	{
		public readonly double X, Y, Z;
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		internal double DotProduct(Vector3d v) => X*v.X + Y*v.Y + Z*v.Z;
		internal Vector3d CrossProduct(Vector3d v) => new Vector3d(Y*v.Z - Z*v.Y, Z*v.X - X*v.Z, X*v.Y - Y*v.X);
		internal Vector3d GetNormal() => new Vector3d(X/Math.Sqrt(DotProduct(this)), Y/Math.Sqrt(DotProduct(this)), Z/Math.Sqrt(DotProduct(this)));
	}

	public struct Point3d
	{
		public static readonly Point3d Origin = new Point3d(0, 0, 0);
		public readonly double X, Y, Z;
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public bool IsEqualTo(Point3d point) => Math.Abs(X - point.X) + Math.Abs(Y - point.Y) + Math.Abs(Z - point.Z) < 1e-10;

		public Point3d TransformBy(Matrix3d matrix)
		{
			double[] m = matrix.Elements;
			return new Point3d(m[0]*X + m[1]*Y + m[2]*Z + m[3], m[4]*X + m[5]*Y + m[6]*Z + m[7], m[8]*X + m[9]*Y + m[10]*Z + m[11]);
		}

		/// <summary>Coordinates in the plane's own axes, chosen from its normal by the arbitrary axis rule.</summary>
		public Point2d Convert2d(Plane plane)
		{
			Vector3d n = plane.Normal;
			Vector3d xAxis = (Math.Abs(n.X) < 1.0/64 && Math.Abs(n.Y) < 1.0/64 ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1)).CrossProduct(n).GetNormal();
			var v = new Vector3d(X - plane.Origin.X, Y - plane.Origin.Y, Z - plane.Origin.Z);
			return new Point2d(v.DotProduct(xAxis), v.DotProduct(n.CrossProduct(xAxis)));
		}
	}

	/// <summary>A 4×4 affine matrix, row by row.</summary>
	public struct Matrix3d
	{
		public static readonly Matrix3d Identity = new Matrix3d {Elements = new double[] {1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1}};
		internal double[] Elements;
		/// <summary>
		/// Only Zaxis is filled in here, whereas AutoCAD's coordinate system also gives its origin
		/// and X and Y axes.
		/// </summary>
		public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d {Zaxis = new Vector3d(Elements[2], Elements[6], Elements[10]).GetNormal()};
	}

	public struct CoordinateSystem3d
	{
		public Vector3d Zaxis { get; internal set; }
	}

	public class Plane : IDisposable
	{
		internal readonly Point3d Origin;
		internal readonly Vector3d Normal;
		public Plane(Point3d origin, Vector3d normal) { Origin = origin; Normal = normal.GetNormal(); }
		/// <summary>
		/// Does nothing in this stub, whereas AutoCAD's Plane frees its native object on Dispose.
		/// </summary>
		public void Dispose() { }
	}
}

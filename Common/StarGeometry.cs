using System;

namespace Common
{
    public static class StarGeometry
    {
        /// <summary>
        /// Returns a flat array of star point coordinates as [x, y, x, y, ...].
        /// All branches*2 points are returned: even indices are outer radius, odd are inner radius.
        /// </summary>
        public static double[] GetCoords(double centerX, double centerY, int branches,
                                         double innerRadius, double outerRadius, double rotation)
        {
            // Two doubles per point and two points per branch, so 3 branches give 12 entries; zero
            // branches give an empty array, and a negative count throws.
            var result = new double[branches * 4];
            // Half a turn per point: with 5 branches the step is 36 degrees, so points alternate
            // outer and inner around the full circle.
            double step = Math.PI / branches;
            for (int i = 0; i < branches * 2; i++)
            {
                // Rotation is in radians and is added to every point, turning the whole star.
                double angle = i * step + rotation;
                double r = (i % 2 == 0) ? outerRadius : innerRadius;
                result[i * 2]     = centerX + Math.Cos(angle) * r;
                result[i * 2 + 1] = centerY + Math.Sin(angle) * r;
            }
            return result;
        }
    }
}

// Stand-in for the sensor device: the fit with which it calibrates from a calibration's points
// (BelveTor sends the TrianglePlane fit type, for four or more points): the perspective mapping
// from pixel to real-world points fitted to them by least squares, which four points fix exactly
// and more points over-determine; the scale it gives (real-world units per pixel, at the centre
// of the pixel points); and each point's error, the distance between its real-world point and
// where the mapping puts its pixel point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SensorStandIn
{
    public class CalibrationFit
    {
        /// <summary>Real-world units per pixel, at the centre of the pixel points.</summary>
        public float Scale;

        /// <summary>Each point's error, in real-world units.</summary>
        public float[] Errors;

        /// <summary>
        /// The fit to the points (each its real-world X and Y, then its pixel X and Y), or null
        /// when they fix no mapping (fewer than four, or too many of them on one line).
        /// </summary>
        public static CalibrationFit Of(IList<float[]> points)
        {
            if (points.Count < 4)
                return null;
            // Both sets of points are taken from their centre, in their mean distance from it,
            // which keeps the equations well conditioned: X = (ax + by + c) / (gx + hy + 1) and
            // Y = (dx + ey + f) / (gx + hy + 1), their normal equations for a to h solved in place.
            double[] real = Centre(points, 0), pixel = Centre(points, 2);
            double[,] normal = new double[8, 9];
            foreach (float[] point in points)
            {
                double x = (point[2] - pixel[0]) / pixel[2], y = (point[3] - pixel[1]) / pixel[2];
                double X = (point[0] - real[0]) / real[2], Y = (point[1] - real[1]) / real[2];
                foreach (double[] row in new[] { new[] { x, y, 1, 0, 0, 0, -x * X, -y * X, X }, new[] { 0, 0, 0, x, y, 1, -x * Y, -y * Y, Y } })
                    for (int i = 0; i < 8; i++)
                        for (int j = 0; j < 9; j++)
                            normal[i, j] += row[i] * row[j];
            }
            for (int column = 0; column < 8; column++)
            {
                int pivot = Enumerable.Range(column, 8 - column).OrderByDescending(row => Math.Abs(normal[row, column])).First();
                if (!(Math.Abs(normal[pivot, column]) >= 1e-9))
                    return null;
                for (int j = 0; j < 9; j++)
                {
                    double swapped = normal[column, j];
                    normal[column, j] = normal[pivot, j];
                    normal[pivot, j] = swapped;
                }
                for (int row = 0; row < 8; row++)
                {
                    double factor = normal[row, column] / normal[column, column];
                    for (int j = column; j < 9 && row != column; j++)
                        normal[row, j] -= factor * normal[column, j];
                }
            }
            double[] m = Enumerable.Range(0, 8).Select(i => normal[i, 8] / normal[i, i]).ToArray();
            Func<double, double, double[]> map = (pixelX, pixelY) =>
            {
                double x = (pixelX - pixel[0]) / pixel[2], y = (pixelY - pixel[1]) / pixel[2], w = m[6] * x + m[7] * y + 1;
                return new[] { real[0] + real[2] * (m[0] * x + m[1] * y + m[2]) / w, real[1] + real[2] * (m[3] * x + m[4] * y + m[5]) / w };
            };
            double[] centre = map(pixel[0], pixel[1]), right = map(pixel[0] + 1, pixel[1]), down = map(pixel[0], pixel[1] + 1);
            return new CalibrationFit
            {
                Scale = (float)Math.Sqrt(Math.Abs((right[0] - centre[0]) * (down[1] - centre[1]) - (right[1] - centre[1]) * (down[0] - centre[0]))),
                Errors = points.Select(point => map(point[2], point[3])).Zip(points, (mapped, point) => (float)Math.Sqrt(Math.Pow(mapped[0] - point[0], 2) + Math.Pow(mapped[1] - point[1], 2))).ToArray(),
            };
        }

        /// <summary>The centre of the points' coordinates from the first, and their mean distance from it.</summary>
        private static double[] Centre(IList<float[]> points, int first)
        {
            double x = points.Average(p => p[first]), y = points.Average(p => p[first + 1]);
            return new[] { x, y, points.Average(p => Math.Sqrt(Math.Pow(p[first] - x, 2) + Math.Pow(p[first + 1] - y, 2))) };
        }
    }
}

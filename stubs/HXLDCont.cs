// Stand-in for HALCON's contours (HalconDotNet.HXLDCont): ordered point lists (X column, Y row),
// their split into lines and arcs, selection by length, and the radial distortion
// self-calibration from contours that are images of straight lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    public class HXLDCont
    {
        List<PointF[]> contours;

        internal HXLDCont(List<PointF[]> contours)
        {
            this.contours = contours;
        }

        public void Dispose() => contours = null;

        /// <summary>
        /// Splits each contour, smoothed over smoothCont points, at its point farthest from the
        /// chord until each piece is a line within maxLineDist1 or a circular arc (through its
        /// ends and middle) within maxLineDist2.
        /// </summary>
        public HXLDCont SegmentContoursXld(string mode, int smoothCont, double maxLineDist1, double maxLineDist2)
        {
            var pieces = new List<PointF[]>();
            foreach (var contour in contours)
            {
                var smooth = contour.Select((p, i) =>
                {
                    var window = contour.Skip(Math.Max(0, i - smoothCont / 2)).Take(Math.Min(contour.Length - 1, i + smoothCont / 2) - Math.Max(0, i - smoothCont / 2) + 1);
                    return new PointF(window.Average(q => q.X), window.Average(q => q.Y));
                }).ToArray();
                Split(smooth, maxLineDist1, maxLineDist2, pieces);
            }
            return new HXLDCont(pieces);
        }

        static void Split(PointF[] piece, double maxLineDist, double maxArcDist, List<PointF[]> pieces)
        {
            PointF a = piece[0], b = piece[piece.Length - 1];
            double[] fromChord = piece.Select(p => Distance(p, a, b)).ToArray();
            int far = Array.IndexOf(fromChord, fromChord.Max());
            if (piece.Length < 3 || fromChord[far] <= maxLineDist || IsArc(piece, maxArcDist))
            {
                pieces.Add(piece);
                return;
            }
            Split(piece.Take(far + 1).ToArray(), maxLineDist, maxArcDist, pieces);
            Split(piece.Skip(far).ToArray(), maxLineDist, maxArcDist, pieces);
        }

        static double Distance(PointF p, PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, length = Math.Sqrt(dx * dx + dy * dy);
            return length < 1e-9 ? Math.Sqrt((p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y)) : Math.Abs(dx * (p.Y - a.Y) - dy * (p.X - a.X)) / length;
        }

        static bool IsArc(PointF[] piece, double maxDist)
        {
            PointF a = piece[0], m = piece[piece.Length / 2], b = piece[piece.Length - 1];
            double d = 2 * (a.X * (m.Y - b.Y) + m.X * (b.Y - a.Y) + b.X * (a.Y - m.Y));
            if (Math.Abs(d) < 1e-9) return false;
            double a2 = a.X * a.X + a.Y * a.Y, m2 = m.X * m.X + m.Y * m.Y, b2 = b.X * b.X + b.Y * b.Y;
            double cx = (a2 * (m.Y - b.Y) + m2 * (b.Y - a.Y) + b2 * (a.Y - m.Y)) / d, cy = (a2 * (b.X - m.X) + m2 * (a.X - b.X) + b2 * (m.X - a.X)) / d;
            double radius = Math.Sqrt((a.X - cx) * (a.X - cx) + (a.Y - cy) * (a.Y - cy));
            return piece.All(p => Math.Abs(Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy)) - radius) <= maxDist);
        }

        /// <summary>The contours whose length lies between min and max.</summary>
        public HXLDCont SelectShapeXld(string features, string operation, double min, double max) =>
            new HXLDCont(contours.Where(c =>
            {
                double length = c.Zip(c.Skip(1), (p, q) => Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y))).Sum();
                return length >= min && length <= max;
            }).ToList());

        /// <summary>
        /// Estimates the division model's kappa, and the centre unless principalPointVar is 0, so
        /// that the contours come out straight: kappa from random pairs of contours (seeded with
        /// randSeed), the one that most contours fit within inlierThreshold pixels RMS is then
        /// refined on those inliers. Returns the inliers; throws when fewer than 3 remain.
        /// </summary>
        public HXLDCont RadialDistortionSelfCalibration(int width, int height, double inlierThreshold, int randSeed, string distortionModel, string distortionCenter, double principalPointVar, out HCamPar cameraParam)
        {
            if (contours.Count < 3) throw new HOperatorException("too few contours to calibrate");
            var start = new HCamPar { Cx = width / 2.0, Cy = height / 2.0, Scale = 2 / Math.Sqrt(width * width + height * height), Width = width, Height = height };
            var random = new Random(randSeed);
            HCamPar best = start;
            int bestCount = -1;
            for (int trial = 0; trial < 50; trial++)
            {
                var sample = new List<PointF[]> { contours[random.Next(contours.Count)], contours[random.Next(contours.Count)] };
                HCamPar camPar = Fit(start, sample, 0);
                int count = contours.Count(c => Residual(camPar, c) <= inlierThreshold);
                if (count > bestCount)
                {
                    best = camPar;
                    bestCount = count;
                }
            }
            cameraParam = Fit(best, contours.Where(c => Residual(best, c) <= inlierThreshold).ToList(), principalPointVar);
            HCamPar fitted = cameraParam;
            var inliers = contours.Where(c => Residual(fitted, c) <= inlierThreshold).ToList();
            if (inliers.Count < 3) throw new HOperatorException("too few straight contours: " + inliers.Count);
            return new HXLDCont(inliers);
        }

        /// <summary>
        /// Pattern search on the summed squared residuals; the centre moves only when
        /// principalPointVar is above 0, held to its start the more, the smaller it is. Kappa
        /// stays above -1, where the division model still maps the whole image.
        /// </summary>
        static HCamPar Fit(HCamPar start, List<PointF[]> fitted, double principalPointVar)
        {
            double[] p = { start.Kappa, start.Cx, start.Cy }, step = { 0.1, 4, 4 };
            Func<double> cost = () => p[0] <= -1 ? double.PositiveInfinity : fitted.Sum(c => Math.Pow(Residual(start.With(p[0], p[1], p[2]), c), 2))
                + (principalPointVar > 0 ? (Math.Pow(p[1] - start.Cx, 2) + Math.Pow(p[2] - start.Cy, 2)) / (100 * principalPointVar) : 0);
            double best = cost();
            while (step[0] > 1e-5)
            {
                bool moved = false;
                for (int i = 0; i < (principalPointVar > 0 ? 3 : 1); i++)
                    foreach (double s in new[] { step[i], -step[i] })
                    {
                        p[i] += s;
                        double value = cost();
                        if (value < best)
                        {
                            best = value;
                            moved = true;
                        }
                        else p[i] -= s;
                    }
                if (!moved) step = step.Select(s => s / 2).ToArray();
            }
            return start.With(p[0], p[1], p[2]);
        }

        /// <summary>
        /// RMS distance, in pixels, of the undistorted contour to its fitted line: the ratio of
        /// its two principal spreads, so it does not shrink with the image, times its extent.
        /// </summary>
        static double Residual(HCamPar camPar, PointF[] contour)
        {
            double[] undistorted = Spread(contour.Select(camPar.Undistort)), pixels = Spread(contour);
            return Math.Sqrt(undistorted[0] / undistorted[1] * pixels[1]);
        }

        static double[] Spread(IEnumerable<PointF> points)
        {
            var list = points.ToList();
            double mx = list.Average(q => q.X), my = list.Average(q => q.Y);
            double a = list.Average(q => (q.X - mx) * (q.X - mx)), b = list.Average(q => (q.X - mx) * (q.Y - my)), c = list.Average(q => (q.Y - my) * (q.Y - my));
            double mean = (a + c) / 2, root = Math.Sqrt((a - c) * (a - c) / 4 + b * b);
            return new[] { mean - root, mean + root };
        }
    }
}

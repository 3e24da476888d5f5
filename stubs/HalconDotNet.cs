// Stand-in for the HALCON imaging library (HalconDotNet): an 8-bit grey image with a domain, and
// the operators src/ calls, doing their work on the pixels: Canny edges and the removal of radial
// distortion under the division model. Contours and the self-calibration are in HXLDCont.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message) { }
    }

    /// <summary>
    /// This HTuple holds a single double, whereas HALCON's HTuple holds any number of values of
    /// mixed types. The int cast truncates.
    /// </summary>
    public class HTuple
    {
        readonly double value;

        HTuple(double value)
        {
            this.value = value;
        }

        public static implicit operator HTuple(double value) => new HTuple(value);

        public static explicit operator int(HTuple tuple) => (int)tuple.value;
    }

    public class HRegion
    {
        internal Func<int, int, bool> Contains = (row, column) => false;

        public void GenCircle(double row, double column, double radius) =>
            Contains = (r, c) => (r - row) * (r - row) + (c - column) * (c - column) <= radius * radius;

        public void Dispose() => Contains = null;
    }

    /// <summary>Division model: undistorted u = d / (1 + Kappa |d|²), d = (pixel - centre) * Scale.</summary>
    public class HCamPar
    {
        internal double Kappa, Cx, Cy, Scale;
        internal int Width, Height;

        /// <summary>
        /// The mode argument is ignored: only kappa changes, and centre, scale and size are kept.
        /// In HALCON, modes such as 'adaptive' or 'fullsize' can also change other camera
        /// parameters.
        /// </summary>
        public HCamPar ChangeRadialDistortionCamPar(string mode, double kappa) => With(kappa, Cx, Cy);

        internal HCamPar With(double kappa, double cx, double cy)
        {
            var camPar = (HCamPar)MemberwiseClone();
            camPar.Kappa = kappa;
            camPar.Cx = cx;
            camPar.Cy = cy;
            return camPar;
        }

        internal PointF Undistort(PointF p)
        {
            double dx = (p.X - Cx) * Scale, dy = (p.Y - Cy) * Scale, f = 1 / (1 + Kappa * (dx * dx + dy * dy));
            return new PointF((float)(dx * f), (float)(dy * f));
        }
    }

    public class HImage
    {
        internal int Width, Height;
        internal byte[] Pixels;
        internal bool[] Domain;

        internal HImage(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height];
            Domain = Enumerable.Repeat(true, width * height).ToArray();
        }

        public HImage(HImage image) : this(image.Width, image.Height)
        {
            image.Pixels.CopyTo(Pixels, 0);
            image.Domain.CopyTo(Domain, 0);
        }

        /// <summary>Reads a picture file as grey.</summary>
        public HImage(string fileName) : this(new Bitmap(fileName))
        {
        }

        /// <summary>
        /// Every picture becomes one grey channel, weighted 0.299, 0.587 and 0.114 and rounded.
        /// HALCON instead reads a colour file as a three-channel image.
        /// </summary>
        HImage(Bitmap bitmap) : this(bitmap.Width, bitmap.Height)
        {
            using (bitmap)
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        Pixels[y * Width + x] = (byte)(0.299 * c.R + 0.587 * c.G + 0.114 * c.B + 0.5);
                    }
            }
        }

        internal Bitmap ToBitmap()
        {
            var bitmap = new Bitmap(Width, Height);
            for (int i = 0; i < Pixels.Length; i++)
            {
                int g = Domain[i] ? Pixels[i] : 0;
                bitmap.SetPixel(i % Width, i / Width, Color.FromArgb(g, g, g));
            }
            return bitmap;
        }

        public bool IsInitialized() => Pixels != null;

        public void Dispose()
        {
            Pixels = null;
            Domain = null;
        }

        public void GetImageSize(out HTuple width, out HTuple height)
        {
            width = Width;
            height = Height;
        }

        public HRegion GetDomain() => new HRegion { Contains = (r, c) => r >= 0 && c >= 0 && r < Height && c < Width && Domain[r * Width + c] };

        /// <summary>The part of the image inside the bounding box of its domain.</summary>
        public HImage CropDomain()
        {
            var inside = Enumerable.Range(0, Pixels.Length).Where(i => Domain[i]).ToList();
            int x0 = inside.Min(i => i % Width), x1 = inside.Max(i => i % Width), y0 = inside.First() / Width, y1 = inside.Last() / Width;
            var crop = new HImage(x1 - x0 + 1, y1 - y0 + 1);
            for (int i = 0; i < crop.Pixels.Length; i++)
            {
                int j = (y0 + i / crop.Width) * Width + x0 + i % crop.Width;
                crop.Pixels[i] = Pixels[j];
                crop.Domain[i] = Domain[j];
            }
            return crop;
        }

        /// <summary>
        /// Canny: Gaussian smoothing by alpha, gradient, non-maximum suppression (refined to
        /// sub-pixel along the gradient), hysteresis between low and high, edge points linked.
        /// </summary>
        public HXLDCont EdgesSubPix(string filter, double alpha, double low, double high)
        {
            // The filter argument is ignored, and this Canny-like scheme always runs over every
            // pixel whatever the domain. HALCON offers several filters, such as 'canny',
            // 'deriche1' and 'lanser2', and looks for edges only inside the image's domain.
            int w = Width, n = Pixels.Length;
            double[] s = Gauss(Gauss(Pixels.Select(p => (double)p).ToArray(), alpha, 1), alpha, w);
            var mag = new double[n];
            var angle = new double[n];
            for (int i = w; i < n - w; i++)
            {
                double gx = (s[i + 1] - s[i - 1]) / 2, gy = (s[i + w] - s[i - w]) / 2;
                mag[i] = Math.Sqrt(gx * gx + gy * gy);
                angle[i] = Math.Atan2(gy, gx);
            }
            int[] dx = { 1, 1, 0, -1 }, dy = { 0, 1, 1, 1 };
            var point = new PointF[n];
            var candidate = new bool[n];
            for (int i = w; i < n - w; i++)
            {
                int x = i % w, q = (int)Math.Round(angle[i] / (Math.PI / 4)) & 3, o = dy[q] * w + dx[q];
                if (x == 0 || x == w - 1 || mag[i] < low || mag[i] < mag[i - o] || mag[i] <= mag[i + o]) continue;
                double den = mag[i - o] - 2 * mag[i] + mag[i + o], t = den < 0 ? (mag[i - o] - mag[i + o]) / (2 * den) : 0;
                point[i] = new PointF((float)(x + t * dx[q]), (float)(i / w + t * dy[q]));
                candidate[i] = true;
            }
            int[] neighbours = { -1, 1, -w, w, -w - 1, -w + 1, w - 1, w + 1 };
            var edge = new bool[n];
            var stack = new Stack<int>(Enumerable.Range(0, n).Where(i => candidate[i] && mag[i] >= high));
            foreach (int i in stack) edge[i] = true;
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                foreach (int j in neighbours.Select(d => i + d).Where(j => candidate[j] && !edge[j]))
                {
                    edge[j] = true;
                    stack.Push(j);
                }
            }
            // Contours start at end points first, then at what is left (closed loops).
            var used = new bool[n];
            var contours = new List<PointF[]>();
            for (int pass = 0; pass < 2; pass++)
                for (int i = 0; i < n; i++)
                {
                    if (!edge[i] || used[i] || (pass == 0 && neighbours.Count(d => edge[i + d]) != 1)) continue;
                    var contour = new List<PointF>();
                    for (int j = i; j >= 0; j = neighbours.Select(d => j + d).Where(k => edge[k] && !used[k]).DefaultIfEmpty(-1).First())
                    {
                        used[j] = true;
                        contour.Add(point[j]);
                    }
                    contours.Add(contour.ToArray());
                }
            return new HXLDCont(contours);
        }

        double[] Gauss(double[] source, double sigma, int step)
        {
            int r = (int)Math.Ceiling(3 * sigma);
            double[] kernel = Enumerable.Range(-r, 2 * r + 1).Select(k => Math.Exp(-k * k / (2 * sigma * sigma))).ToArray();
            double sum = kernel.Sum();
            var result = new double[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                int x = i % Width, y = i / Width;
                for (int k = -r; k <= r; k++)
                {
                    int j = step == 1 ? y * Width + Math.Min(Math.Max(x + k, 0), Width - 1) : Math.Min(Math.Max(y + k, 0), Height - 1) * Width + x;
                    result[i] += kernel[k + r] * source[j] / sum;
                }
            }
            return result;
        }

        /// <summary>
        /// The image as camParOut would see it: each pixel in region is mapped through camParOut's
        /// and camParIn's division models into this image and sampled bilinearly. The domain is
        /// the pixels that land inside this image.
        /// </summary>
        public HImage ChangeRadialDistortionImage(HRegion region, HCamPar camParIn, HCamPar camParOut)
        {
            var result = new HImage(camParOut.Width, camParOut.Height);
            for (int i = 0; i < result.Pixels.Length; i++)
            {
                int r = i / result.Width, c = i % result.Width;
                PointF u = camParOut.Undistort(new PointF(c, r));
                double ru2 = u.X * u.X + u.Y * u.Y, disc = 1 - 4 * camParIn.Kappa * ru2;
                result.Domain[i] = false;
                if (!region.Contains(r, c) || disc < 0) continue;
                double g = 2 / (1 + Math.Sqrt(disc)) / camParIn.Scale, x = u.X * g + camParIn.Cx, y = u.Y * g + camParIn.Cy;
                if (x < 0 || y < 0 || x > Width - 1 || y > Height - 1) continue;
                int x0 = Math.Min((int)x, Width - 2), y0 = Math.Min((int)y, Height - 2), j = y0 * Width + x0;
                double fx = x - x0, fy = y - y0;
                result.Pixels[i] = (byte)((Pixels[j] * (1 - fx) + Pixels[j + 1] * fx) * (1 - fy) + (Pixels[j + Width] * (1 - fx) + Pixels[j + Width + 1] * fx) * fy + 0.5);
                result.Domain[i] = true;
            }
            return result;
        }
    }
}

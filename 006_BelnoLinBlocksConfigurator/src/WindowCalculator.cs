/*
 * Builds window functions of length M over a shared grid x[i] = i/M, where r is the fraction of
 * that grid the window spans. Every window method other than GetRectWindow first calls
 * GetRectWindow. GetRectWindow returns a 1/0 mask, zero at or beyond r, with its odd samples
 * negated. The cosine-sum windows multiply their shape by that mask, so they inherit both the
 * cutoff and the alternating sign. GetGaussWindow applies the sign alternation itself and has no
 * cutoff, and every window except the rectangular one passes through Normalize. M and r are static
 * and shared by all calls, so they must be set before a window is requested.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelnoLin.BlocksConfigurator
{
    public static class WindowCalculator
    {
        public static ulong _M = 1024;
        /// <summary>
        /// Setting M reallocates x and xn and refills them, using the current r for xn; with M = 4
        /// and r = 0.5, x is 0, 0.25, 0.5, 0.75 and xn is 0, 0.5, 1, 1.5.
        /// </summary>
        public static ulong M { get { return _M; } set { _M = value; 
                
                x = new double[value];
                xn = new double[value];

                for (ulong i = 0; i < value; i++)
                {
                    x[i] = (double)i / (double)value;
                    xn[i] = x[i] / r;
                }
            
            } 
        }

        public static double _r =1;
        /// <summary>
        /// Setting r rescales xn in place over the current _M entries, so x and xn must already
        /// hold _M elements.
        /// </summary>
        public static double r { get { return _r; } set { _r = value;  for (ulong i = 0; i < _M; i++) { xn[i] = x[i] / value; }  } }

        /// <summary>
        /// GetGaussWindow overwrites alpha on every call.
        /// </summary>
        public static double alpha = 5.5;

        /// <summary>
        /// Static field initializers run in textual order, so _M is already 1024 when these arrays
        /// are built; they start as the grid the M setter makes (with r = 1), so a caller that
        /// keeps M = 1024 gets the same windows as one that sets it.
        /// </summary>
        private static double[] x = Enumerable.Range(0, (int)_M).Select(i => (double)i / _M).ToArray();
        private static double[] xn = (double[])x.Clone();

        /// <summary>
        /// Divides data in place by its largest magnitude, the larger of |min| and max, and returns
        /// the same array. It walks the first M entries, so data must hold at least M values. If
        /// every value is zero, Max is zero and each entry becomes NaN.
        /// </summary>
        private static double[] Normalize(double[] data)
        {
            double Max = Math.Max(Math.Abs(data.Min()), data.Max());

            Parallel.For(0, (int)M, i => {  data[i] /= Max; });

            return data;
        }

        /// <summary>
        /// With M = 1024 and r = 0.5 the result is 1, -1, 1, ... for i &lt; 512 and 0 from 512 on.
        /// It also rewrites xn, setting it to zero outside the window.
        /// </summary>
        public static double[] GetRectWindow()
        {
            double[] output = new double[M];

            Parallel.For(0, (int)M, i => {

                if (x[i] < r) //если x меньше длины окна
                {
                    xn[i] = x[i] / r;
                    output[i] = 1;
                }
                else
                {
                    xn[i] = 0;
                    output[i] = 0;
                }

                // This multiplies by (-1)^i; the other windows multiply by this mask, so their
                // outputs alternate in sign as well.
                if (i % 2 != 0) output[i] *= -1;
                
            });

            return output;
        }

        public static double[] GetGaussWindow(double Bin_Ratio_3dB)
        {
            double[] output = new double[M];
            GetRectWindow();
           // alpha = Bin_Ratio_3dB * π / (2 * sqrt(ln 2)); for Bin_Ratio_3dB = 1 the divisor is
           // about 0.5301, so alpha is about 1.887.
           alpha = (Bin_Ratio_3dB) / ((Math.Sqrt(Math.Log(2)) / Math.PI) * 2);

            for (int i = 0; i < (int)M; i++)
            {
                xn[i] = x[i] / r;

                // xn[i] - 0.5 / r equals (x[i] - 0.5) / r, so the peak of 1 sits at x = 0.5
                // whatever r is, and r only widens or narrows the curve. No sample is cut off at r
                // here.
                output[i] = Math.Exp(-2 * Math.Pow(alpha * (xn[i] - 0.5 / r), 2));
            }
            
            // The sign alternation is applied here because this output is not multiplied by the
            // rect mask.
            for (int i = 0; i < output.Length; i++)
            {
                if (i % 2 != 0) output[i] *= -1;
            }
                      

            return Normalize(output);
        }

        public static double[] GetBartlettWindow()
        {
            double[] output = new double[M];
            double[] rect = GetRectWindow();

            Parallel.For(0, (int)M, i =>
            {
                double t = 0.0;
                if (x[i] < r) //если x меньше длины окна
                {
                    t = 2 * x[i] / r;
                }
                else
                {
                    t = 0;
                }

                // t runs from 0 to 2 across the window. With r = 1 and M = 1024, i = 256 gives t =
                // 0.5 and i = 768 gives t = 1.5, both of magnitude 0.5, so the triangle peaks at x
                // = r/2. Outside, t = 0 and rect is 0, so output is 0.
                if (t <= 1)
                {
                    output[i] = t * rect[i];
                }
                else
                {
                    output[i] = (2 - t) * rect[i];
                }
            });            

            return Normalize(output);
        }

        public static double[] GetWelchWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();


            Parallel.For(0, (int)M, i   =>
            {
                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                // With z = 2x/r, 1 - (z - 1)^2 is a parabola that is 0 at x = 0 and x = r and 1 at
                // x = r/2.
                output[i] = (1 - Math.Pow(z[i] - 1, 2)) * rect[i];
                
            });

            return Normalize(output);
        }

        public static double[] GetHannWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();

            Parallel.For(0, (int)M, i =>
            {
                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                // (1 - cos z)/2 rises from 0 at x = 0 to 1 at x = r/2; outside the window z = 0
                // already gives 0.
                output[i] = ((1 - Math.Cos(z[i])) / 2) * rect[i];
            });

            return Normalize(output);
        }

        public static double[] GetHammingWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();

            Parallel.For(0, (int)M, i =>
            {
                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                // At z = 0 the factor is 0.08, so samples outside the window are zeroed only by
                // rect.
                output[i] = (0.54 - 0.46 * Math.Cos(z[i])) * rect[i];
            });

            return Normalize(output);
        }

        public static double[] GetBlackmanHarrisWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();

            Parallel.For(0, (int)M, i =>
            {

                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                // At z = 0 the bracket is 0.35875 - 0.48829 + 0.14128 - 0.01168 = 0.00006, so the
                // window starts almost at zero.
                output[i] = (0.35875 - 0.48829 * Math.Cos(z[i]) + 0.14128 * Math.Cos(2 * z[i]) - 0.01168 * Math.Cos(3 * z[i])) * rect[i];
            });

            return Normalize(output);
        }

        public static double[] GetNutta113Window()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();
            // c3 is 0, so the cos(3z) term drops out; at z = 0 the sum is 0.375 - 0.5 + 0.125 = 0.
            double c0 = 0.375;
            double c1 = -0.5;
            double c2 = 0.125;
            double c3 = 0;

            Parallel.For(0, (int)M, i =>
            {

                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                output[i] = (c0 + c1 * Math.Cos(z[i]) + c2 * Math.Cos(2 * z[i]) + c3 * Math.Cos(3 * z[i])) * rect[i];
            });

            return Normalize(output);
        }

        public static double[] GetNutta113aWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();
            // At z = 0 the sum is 0.40897 - 0.5 + 0.09103 = 0, and at the centre z = π it is
            // 0.40897 + 0.5 + 0.09103 = 1.
            double c0 = 0.40897;
            double c1 = -0.5;
            double c2 = 0.09103;
            double c3 = 0;

            Parallel.For(0, (int)M, i =>
            {

                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                output[i] = (c0 + c1 * Math.Cos(z[i]) + c2 * Math.Cos(2 * z[i]) + c3 * Math.Cos(3 * z[i])) * rect[i];
            });

            return Normalize(output);
        }

        public static double[] GetHFT169DWindow()
        {
            double[] output = new double[M];
            double[] z = new double[M];
            double[] rect = GetRectWindow();

            // The coefficients sum to about 2e-8, so the window is near zero at z = 0. Their signs
            // alternate and cos(kπ) = (-1)^k, so at z = π the bracket is the sum of their
            // magnitudes, about 5.992, which Normalize brings to 1.
            double c0 = 1;
            double c1 = -1.97441842;
            double c2 = 1.65409888;
            double c3 = -0.95788186;
            double c4 = 0.3367342;
            double c5 = -0.06364621;
            double c6 = 0.00521942;
            double c7 = -0.00010599;

            Parallel.For(0, (int)M, i =>
            {

                if (x[i] < r) //если x меньше длины окна
                {
                    z[i] = 2 * Math.PI * x[i] / r;
                }
                else
                {
                    z[i] = 0;
                }

                output[i] = (c0 + c1 * Math.Cos(z[i]) + c2 * Math.Cos(2 * z[i]) + c3 * Math.Cos(3 * z[i]) + c4 * Math.Cos(4 * z[i]) + c5 * Math.Cos(5 * z[i]) + c6 * Math.Cos(6 * z[i]) + c7 * Math.Cos(7 * z[i])) * rect[i];
            });

            return Normalize(output);
        }
    }
}

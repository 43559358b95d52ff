/*
 * Smooths a sequence of sine-fit parameter sets (position x, offset, amplitude, phase) along x.
 * Two ways are offered: a low-pass filter over end-padded buffers, or robust local regression
 * against x. Both first make each amplitude non-negative by shifting its phase by pi, and unwrap
 * the phases, so the smoothing never averages across a sign flip or a 2π wrap. The remaining
 * helpers evaluate fits, build weighted sin/cos design matrices, compute distance weights, and
 * mask or compact vectors. All work buffers come from ippsMalloc_64f and are released with
 * ippsFree.
 */
using System;
using Toolbox.PellaNix;

namespace Toolbox.PellaNix.ImageProc
{
    public class LLS_CoSin_Params
    {
        public double x;
        public double Offset;
        public double Amplitude;
        public double Phi;
    }

    public partial class AutoCentralizeHelper
    {
        /// <summary>
        /// The filter output lags by span/2, so every buffer is extended by span samples and each
        /// result i is read at index i + span/2. For example, len 10 and span 4 give 14-sample
        /// buffers, and result 0 reads index 2. x and offset are carried through unfiltered. Only
        /// the first len positions of x are used in the result.
        /// </summary>
        public static unsafe LLS_CoSin_Params[] SmoothParameters_LP(LLS_CoSin_Params[] @params, int span)
        {
            // save the count of measured profiles
            int len = @params.Length;
            // get the length to store the data in 
            int len_ext = len + span;
            // pointer for the new x vector
            double* ptr_n_vec = Module1.ippsMalloc_64f(len_ext);
            double* ptr_A_vec = Module1.ippsMalloc_64f(len_ext);
            double* ptr_o_vec = Module1.ippsMalloc_64f(len_ext);
            double* ptr_f_vec = Module1.ippsMalloc_64f(len_ext);

            // combine x and y vector to get needed DataStructure
            for (int i = 0; i < len; i++)
            {
                *(ptr_n_vec + i) = @params[i].x;

                // Amplitude and phase for one sample are written to the same index of their two
                // buffers.
                set_fix_amplitude(@params[i], ptr_A_vec + i, ptr_f_vec + i);

                *(ptr_o_vec + i) = @params[i].Offset;
            }

            // Unwrapping happens before padding, so the padded tail repeats the unwrapped last
            // phase.
            fix_phi(ptr_f_vec, len);

            // With span 0 there is no padding and shift is 0, so results are read in place.
            if (0 < span)
            {
                double* vec_A_end = ptr_A_vec + len - 1;
                double* vec_F_end = ptr_f_vec + len - 1;

                // pad the vectors with the last measured values
                for (int i = len; i < len_ext; i++)
                {
                    *(ptr_n_vec + i) = @params[len - 1].x;

                    *(ptr_A_vec + i) = *vec_A_end;

                    *(ptr_f_vec + i) = *vec_F_end;

                    *(ptr_o_vec + i) = @params[len - 1].Offset;
                }
            }

            // get the smoothed result
            double* ptr_Asm_vec = Module1.ippsMalloc_64f(len_ext);
            low_pass_filter(ptr_A_vec, ptr_Asm_vec, len_ext, span);
            double* ptr_fsm_vec = Module1.ippsMalloc_64f(len_ext);
            low_pass_filter(ptr_f_vec, ptr_fsm_vec, len_ext, span);
            double* ptr_osm_vec = Module1.ippsMalloc_64f(len_ext);
            low_pass_filter(ptr_o_vec, ptr_osm_vec, len_ext, span);

            // get the result in an known format
            LLS_CoSin_Params[] result = new LLS_CoSin_Params[len];

            // the filter delays the data by half of the span
            int shift = span / 2;

            // fill up the new data structure
            for (int i = 0; i < len; i++)
            {
                LLS_CoSin_Params par = new LLS_CoSin_Params();

                par.x = *(ptr_n_vec + i);
                // The largest index read is len-1+span/2, which stays below len+span for any
                // non-negative span; an odd span such as 5 gives shift 2.
                par.Amplitude = *(ptr_Asm_vec + shift + i);
                par.Phi = *(ptr_fsm_vec + shift + i);
                par.Offset = *(ptr_osm_vec + shift + i);

                result[i] = par;
            }

            // free memory
            Module1.ippsFree(ptr_n_vec);
            Module1.ippsFree(ptr_A_vec);
            Module1.ippsFree(ptr_f_vec);
            Module1.ippsFree(ptr_Asm_vec);
            Module1.ippsFree(ptr_fsm_vec);
            Module1.ippsFree(ptr_o_vec);
            Module1.ippsFree(ptr_osm_vec);
            
            return result;
        }
        /// <summary>
        /// Unlike the low-pass variant, nothing is padded or shifted, because rlowess_smooth takes
        /// x itself as the abscissa; span and gamma are passed through unchanged to all three
        /// calls.
        /// </summary>
        public static unsafe LLS_CoSin_Params[] SmoothParameters_RL(LLS_CoSin_Params[] @params, int span, double gamma)
        {
            // save the count of measured profiles
            int len = @params.Length;
            // pointer for the new x vector
            double* ptr_n_vec = Module1.ippsMalloc_64f(len);
            double* ptr_A_vec = Module1.ippsMalloc_64f(len);
            // create new x and y vector with nothing in it
            double* ptr_f_vec = Module1.ippsMalloc_64f(len);
            double* ptr_o_vec = Module1.ippsMalloc_64f(len);
            
            // combine x and y vector to get needed DataStructure
            for (int i = 0; i < len; i++)
            {
                *(ptr_n_vec + i) = @params[i].x;

                set_fix_amplitude(@params[i], ptr_A_vec + i, ptr_f_vec + i);

                *(ptr_o_vec + i) = @params[i].Offset;
            }

            fix_phi(ptr_f_vec, len);

            double* ptr_Asm_vec = Module1.ippsMalloc_64f(len);
            double* ptr_fsm_vec = Module1.ippsMalloc_64f(len);
            double* ptr_osm_vec = Module1.ippsMalloc_64f(len);

            // smooth with robust locale regression
            rlowess_smooth(ptr_A_vec, ptr_n_vec, ptr_Asm_vec, len, span, gamma);
            rlowess_smooth(ptr_f_vec, ptr_n_vec, ptr_fsm_vec, len, span, gamma);
            rlowess_smooth(ptr_o_vec, ptr_n_vec, ptr_osm_vec, len, span, gamma);

            // get the result in an known format
            LLS_CoSin_Params[] result = new LLS_CoSin_Params[len];

            // fill up the new data structure
            for (int i = 0; i < len; i++)
            {
                LLS_CoSin_Params par = new LLS_CoSin_Params();

                // Positions are copied unsmoothed, so the result keeps the input's x order.
                par.x = *(ptr_n_vec + i);
                par.Amplitude = *(ptr_Asm_vec + i);
                par.Phi = *(ptr_fsm_vec + i);
                par.Offset = *(ptr_osm_vec + i);
                result[i] = par;
            }

            // free memory
            Module1.ippsFree(ptr_A_vec);
            Module1.ippsFree(ptr_f_vec);
            Module1.ippsFree(ptr_n_vec);
            Module1.ippsFree(ptr_osm_vec);
            Module1.ippsFree(ptr_Asm_vec);
            Module1.ippsFree(ptr_fsm_vec);
            Module1.ippsFree(ptr_o_vec);
            
            return result;
        }
        /// <summary>
        /// Amplitude is not allowed to have negative values for using the method
        /// if (A &lt; 0) then: (A = -A) and (phi = phi + 180 = phi + pi)
        /// </summary>
        private static unsafe void set_fix_amplitude(LLS_CoSin_Params param, double* A, double* phi)
        {
            // A·sin(t+φ) equals (−A)·sin(t+φ+π), so the flip keeps the curve the same; for
            // example, A=−2, φ=0.5 becomes A=2, φ=0.5+π.
            if (param.Amplitude < 0)
            {
                *A = -param.Amplitude;
                *phi = param.Phi + Math.PI;
            }
            else
            {
                *A = param.Amplitude;
                *phi = param.Phi;
            }
        }
        // fix the problem of phase jumps larger than pi
        private static unsafe void fix_phi(double* phi, int len)
        {
            // Each element is compared with its already adjusted predecessor. When they differ by
            // more than pi, the current element is moved 2π toward it and checked again without
            // advancing, so large jumps take several steps. Corrections carry forward: the next
            // element is compared with the adjusted value. For example, with prev 3.0 and current
            // −3.0, the jump of 6.0 gives sign +1, and current becomes about 3.28. With len of 0
            // or 1 the loop does not run.
            double* current = phi + 1;
            int j = 0;

            while (j < len - 1)
            {
                double jump = *(current - 1) - *current;

                if (Math.Abs(jump) > Math.PI)
                {
                    int sign;
                    if (jump > 0)
                        sign = 1;
                    else
                        sign = -1;

                    *current = (sign * 2) * Math.PI + *current;
                }
                else
                {
                    j++;
                    current++;
                }
            }
        }

        /// <summary>
        /// applys the quadtratic functionality (y = ax^2 + bx + c)
        /// </summary>
        private static unsafe void fit_sqr_lls(double* x, double* o, int len, double* alpha)
        {
            // The result is o = alpha[2]·x² + alpha[1]·x + alpha[0], so alpha holds the constant,
            // linear and quadratic terms in that order.
            double* tmp = Module1.ippsMalloc_64f(len);
            Module1.ippsMulC_64f(x, *(alpha + 1), tmp, len);
            Module1.ippsAddC_64f_I(*alpha, tmp, len);
            Module1.ippsSqr_64f(x, o, len);
            Module1.ippsMulC_64f_I(*(alpha + 2), o, len);
            Module1.ippsAdd_64f_I(tmp, o, len);
            Module1.ippsFree(tmp);
        }

        private static unsafe void calc_weights(double* x, double* w, int len, int poi, double g)
        {
            // w_i = exp(−g·(|x_i − x_poi| / (x_last − x_first))²), which expects x sorted so that
            // the divisor is its span. For example, x from 0 to 10, poi at 5, x_i = 7 and g = 2
            // give exp(−0.08) ≈ 0.923.
            Module1.ippsSubC_64f(x, *(x + poi), w, len);
            Module1.ippsAbs_64f_I(w, len);
            Module1.ippsDivC_64f_I(*(x + len - 1) - *x, w, len);
            Module1.ippsSqr_64f_I(w, len);
            Module1.ippsMulC_64f_I(-g, w, len);
            Module1.ippsExp_64f_A26(w, w, len);
        }

        /// <summary>
        /// The IPP strides are byte counts, hence the sizeof(double) factors. Xt rows are height
        /// doubles long and X rows are width doubles long.
        /// </summary>
        private static unsafe void transpose_X(double* Xt, int width, int height, double* X)
        {
            // Matrix Transpose
            Module1.ippmTranspose_m_64f(Xt, height * sizeof(double), sizeof(double), height, width, X, width * sizeof(double), sizeof(double));
        }

        private static unsafe void prepare_sincos_X_and_transpose(double* x, double* y, double* w, int height, double** X)
        {
            // tmp holds three blocks of height values in order: ones, sin(x) and cos(x). After the
            // transpose, each row of the design matrix is (1, sin, cos).
            double* tmp = Module1.ippsMalloc_64f(height * 3);

            Module1.ippsSet_64f(1, tmp, height);
            double* trans_cos = tmp + 2 * height;
            double* trans_sin = tmp + 1 * height;
            Module1.ippsSinCos_64f_A26(x, trans_sin, trans_cos, height);

            // Null weights give an unweighted design. Otherwise the weights also scale y in place,
            // so the caller's y is changed.
            if (w != null)
            {
                Module1.ippsMul_64f_I(w, tmp, height);
                Module1.ippsMul_64f_I(w, trans_sin, height);
                Module1.ippsMul_64f_I(w, trans_cos, height);
                Module1.ippsMul_64f_I(w, y, height);
            }
            // The caller receives this buffer through X and must free it with ippsFree.
            double* Xt_Org = Module1.ippsMalloc_64f(height * 3);
            *X = Xt_Org;
            // Get the Transponed Data 
            Module1.ippmTranspose_m_64f(tmp, height * sizeof(double), sizeof(double), height, 3, Xt_Org, 3 * sizeof(double), sizeof(double));
            Module1.ippsFree(tmp);
        }

        private static unsafe void solve_lls_sincos(double* X, double* y, int width, int height, double* x_org, double* y_fit, int len)
        {
            LLS_CoSin_Params param = new LLS_CoSin_Params();
            // Fitting and evaluating are split: param is filled from the design matrix and y, then
            // the curve is evaluated at x_org.
            get_lls_sincos_params(X, y, width, height, param);
            // fit the sincos function into the data
            fit_lls_sincos(x_org, y_fit, len, param);
        }

        private static unsafe void fit_lls_sincos(double* x_org, double* y_fit, int len, LLS_CoSin_Params @params)
        {
            // sin function
            Module1.ippsAddC_64f(x_org, @params.Phi, y_fit, len);
            Module1.ippsSin_64f_A26(y_fit, y_fit, len);
            Module1.ippsMulC_64f(y_fit, @params.Amplitude, y_fit, len);
            Module1.ippsAddC_64f(y_fit, @params.Offset, y_fit, len);
        }

        private static unsafe void mask_in_range_int(int* y, int len, int low, int high, int* idx)
        {
            // Both bounds are exclusive, so a value equal to low or high gets mask 0.
            for (int i = 0; i < len; i++)
                *(idx + i) = low < *(y + i) && *(y + i) < high ? 1 : 0;
        }
        private static unsafe void mask_in_range(double* y, int len, double low, double high, int* idx)
        {
            for (int i = 0; i < len; i++)
                *(idx + i) = low < *(y + i) && *(y + i) < high ? 1 : 0;
        }
        private unsafe static void compress_by_mask(double* src, int* idx, int len, double* dst)
        {
            // Only entries whose mask is exactly 1 are written, packed together from dst onward.
            // dst needs room for as many values as the mask has ones, and the caller must count
            // them itself.
            double* dst_end = dst;
            for (int i = 0; i < len; i++)
                if (*(idx + i) == 1)
                    *dst_end++ = *(src + i);
        }
        private unsafe static void compress_by_mask_int(int* src, int* idx, int len, double* dst)
        {
            double* dst_end = dst;
            for (int i = 0; i < len; i++)
                if (*(idx + i) == 1)
                    *dst_end++ = *(src + i);
        }
        private unsafe static void compress_by_mask_float(float* src, int* idx, int len, double* dst)
        {
            double* dst_end = dst;
            for (int i = 0; i < len; i++)
                if (*(idx + i) == 1)
                    *dst_end++ = *(src + i);
        }

        private static unsafe void create_circle(int len, double theta, double* @out)
        {
            // The values are 0, θ/len, …, (len−1)θ/len and never reach θ itself; for example, len
            // 4 and θ = 2π give 0, π/2, π, 3π/2.
            Module1.ippsVectorSlope_64f(@out, len, 0, theta / len);
        }
    }
}

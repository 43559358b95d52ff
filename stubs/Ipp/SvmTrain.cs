// Stands in for libsvm's training and probability functions (svm.cpp): svm_train for C_SVC and
// ONE_CLASS, svm_predict_probability and svm_free_and_destroy_model. Follows libsvm's algorithms
// (Solver::Solve without shrinking, svm_binary_svc_probability with 5-fold cross validation,
// sigmoid_train, multiclass_probability); the model owns copies of its support vectors.
using System;
using System.Collections.Generic;

public static unsafe partial class Module1
{
    const double TAU = 1e-12;

    /// <summary>
    /// Minimizes 0.5 a'Qa + p'a subject to y'a = const and 0 &lt;= a_i &lt;= C_i (C_i = Cp for y = +1, Cn
    /// otherwise), starting from alpha. Returns rho; alpha holds the solution.
    /// </summary>
    static double _Solve(int l, Func<int, float[]> Q, double[] QD, double[] p, sbyte[] y, double[] alpha, double Cp, double Cn, double eps)
    {
        Func<int, double> C = i => y[i] > 0 ? Cp : Cn;
        double[] G = (double[])p.Clone();
        for (int i = 0; i < l; i++)
            if (alpha[i] != 0)
            {
                float[] Qi = Q(i);
                for (int k = 0; k < l; k++) G[k] += alpha[i] * Qi[k];
            }
        // libsvm's solver shrinks the active set when param->shrinking is set; this loop never
        // shrinks and ignores that field. On reaching maxIter it also stops without the warning
        // libsvm prints.
        long maxIter = Math.Max(10000000L, 100L * l);
        for (long iter = 0; iter < maxIter; iter++)
        {
            // working set selection 2 (second order)
            double gmax = double.NegativeInfinity, gmax2 = double.NegativeInfinity, objDiffMin = double.PositiveInfinity;
            int i = -1, j = -1;
            for (int t = 0; t < l; t++)
                if (y[t] > 0 ? alpha[t] < C(t) : alpha[t] > 0)
                {
                    if (-y[t] * G[t] >= gmax) { gmax = -y[t] * G[t]; i = t; }
                }
            float[] Qrow = i == -1 ? null : Q(i);
            for (int t = 0; t < l && i != -1; t++)
            {
                if (!(y[t] > 0 ? alpha[t] > 0 : alpha[t] < C(t)))
                    continue;
                double yg = y[t] * G[t];
                if (yg >= gmax2) gmax2 = yg;
                double gradDiff = gmax + yg;
                if (gradDiff > 0)
                {
                    double quad = QD[i] + QD[t] - 2.0 * y[i] * y[t] * Qrow[t];
                    double objDiff = -(gradDiff * gradDiff) / (quad > 0 ? quad : TAU);
                    if (objDiff <= objDiffMin) { j = t; objDiffMin = objDiff; }
                }
            }
            if (gmax + gmax2 < eps || j == -1)
                break;

            float[] Qi2 = Q(i), Qj = Q(j);
            double Ci = C(i), Cj = C(j), oldAi = alpha[i], oldAj = alpha[j];
            if (y[i] != y[j])
            {
                double quad = QD[i] + QD[j] + 2 * Qi2[j];
                double delta = (-G[i] - G[j]) / (quad > 0 ? quad : TAU);
                double diff = alpha[i] - alpha[j];
                alpha[i] += delta; alpha[j] += delta;
                if (diff > 0) { if (alpha[j] < 0) { alpha[j] = 0; alpha[i] = diff; } }
                else { if (alpha[i] < 0) { alpha[i] = 0; alpha[j] = -diff; } }
                if (diff > Ci - Cj) { if (alpha[i] > Ci) { alpha[i] = Ci; alpha[j] = Ci - diff; } }
                else { if (alpha[j] > Cj) { alpha[j] = Cj; alpha[i] = Cj + diff; } }
            }
            else
            {
                double quad = QD[i] + QD[j] - 2 * Qi2[j];
                double delta = (G[i] - G[j]) / (quad > 0 ? quad : TAU);
                double sum = alpha[i] + alpha[j];
                alpha[i] -= delta; alpha[j] += delta;
                if (sum > Ci) { if (alpha[i] > Ci) { alpha[i] = Ci; alpha[j] = sum - Ci; } }
                else { if (alpha[j] < 0) { alpha[j] = 0; alpha[i] = sum; } }
                if (sum > Cj) { if (alpha[j] > Cj) { alpha[j] = Cj; alpha[i] = sum - Cj; } }
                else { if (alpha[i] < 0) { alpha[i] = 0; alpha[j] = sum; } }
            }
            double dAi = alpha[i] - oldAi, dAj = alpha[j] - oldAj;
            for (int k = 0; k < l; k++) G[k] += Qi2[k] * dAi + Qj[k] * dAj;
        }

        // rho: mean of y*G over free variables, else the middle of the feasible range
        int nrFree = 0;
        double ub = double.PositiveInfinity, lb = double.NegativeInfinity, sumFree = 0;
        for (int i = 0; i < l; i++)
        {
            double yG = y[i] * G[i];
            if (alpha[i] >= C(i)) { if (y[i] < 0) ub = Math.Min(ub, yG); else lb = Math.Max(lb, yG); }
            else if (alpha[i] <= 0) { if (y[i] > 0) ub = Math.Min(ub, yG); else lb = Math.Max(lb, yG); }
            else { nrFree++; sumFree += yG; }
        }
        return nrFree > 0 ? sumFree / nrFree : (ub + lb) / 2;
    }

    /// <summary>Q rows y_i y_j K(x_i, x_j), computed once each.</summary>
    static Func<int, float[]> _QMatrix(svm_node*[] x, sbyte[] y, svm_parameter* param, out double[] QD)
    {
        int l = x.Length;
        float[][] rows = new float[l][];
        QD = new double[l];
        for (int i = 0; i < l; i++) QD[i] = _Kernel(x[i], x[i], param);
        // Every row asked for stays allocated until the returned delegate is dropped, and
        // param->cache_size is ignored. libsvm keeps kernel rows in a least-recently-used cache
        // bounded by cache_size megabytes, so memory here can grow to l*l floats.
        return i =>
        {
            if (rows[i] == null)
            {
                rows[i] = new float[l];
                for (int k = 0; k < l; k++) rows[i][k] = (float)(y[i] * y[k] * _Kernel(x[i], x[k], param));
            }
            return rows[i];
        };
    }

    /// <summary>C-SVC on labels +1/-1; returns alpha * y and rho.</summary>
    static double[] _TrainBinary(svm_node*[] x, sbyte[] y, svm_parameter* param, double Cp, double Cn, out double rho)
    {
        int l = x.Length;
        double[] QD;
        Func<int, float[]> Q = _QMatrix(x, y, param, out QD);
        double[] alpha = new double[l], p = new double[l];
        for (int i = 0; i < l; i++) p[i] = -1;
        rho = _Solve(l, Q, QD, p, y, alpha, Cp, Cn, param->eps);
        for (int i = 0; i < l; i++) alpha[i] *= y[i];
        return alpha;
    }

    static double _Decision(svm_node*[] x, double[] coef, double rho, svm_node* v, svm_parameter* param)
    {
        double sum = -rho;
        for (int i = 0; i < x.Length; i++)
            if (coef[i] != 0) sum += coef[i] * _Kernel(x[i], v, param);
        return sum;
    }

    static double _SigmoidPredict(double dec, double A, double B)
    {
        double fApB = dec * A + B;
        return fApB >= 0 ? Math.Exp(-fApB) / (1.0 + Math.Exp(-fApB)) : 1.0 / (1 + Math.Exp(fApB));
    }

    /// <summary>Platt's sigmoid fit (Lin, Lin and Weng's Newton method) of decision values to labels.</summary>
    static void _SigmoidTrain(double[] dec, sbyte[] labels, out double A, out double B)
    {
        int l = dec.Length;
        double prior1 = 0, prior0 = 0;
        foreach (sbyte y in labels) if (y > 0) prior1++; else prior0++;
        double hiTarget = (prior1 + 1.0) / (prior1 + 2.0), loTarget = 1 / (prior0 + 2.0);
        double[] t = new double[l];
        for (int i = 0; i < l; i++) t[i] = labels[i] > 0 ? hiTarget : loTarget;
        Func<double, double, double> f = (a, b) =>
        {
            double v = 0;
            for (int i = 0; i < l; i++)
            {
                double fApB = dec[i] * a + b;
                v += fApB >= 0 ? t[i] * fApB + Math.Log(1 + Math.Exp(-fApB)) : (t[i] - 1) * fApB + Math.Log(1 + Math.Exp(fApB));
            }
            return v;
        };
        A = 0.0;
        B = Math.Log((prior0 + 1.0) / (prior1 + 1.0));
        double fval = f(A, B);
        for (int iter = 0; iter < 100; iter++)
        {
            double h11 = 1e-12, h22 = 1e-12, h21 = 0, g1 = 0, g2 = 0;
            for (int i = 0; i < l; i++)
            {
                double fApB = dec[i] * A + B, p, q;
                if (fApB >= 0) { p = Math.Exp(-fApB) / (1.0 + Math.Exp(-fApB)); q = 1.0 / (1.0 + Math.Exp(-fApB)); }
                else { p = 1.0 / (1.0 + Math.Exp(fApB)); q = Math.Exp(fApB) / (1.0 + Math.Exp(fApB)); }
                double d2 = p * q;
                h11 += dec[i] * dec[i] * d2; h22 += d2; h21 += dec[i] * d2;
                double d1 = t[i] - p;
                g1 += dec[i] * d1; g2 += d1;
            }
            if (Math.Abs(g1) < 1e-5 && Math.Abs(g2) < 1e-5)
                break;
            double det = h11 * h22 - h21 * h21;
            double dA = -(h22 * g1 - h21 * g2) / det, dB = -(-h21 * g1 + h11 * g2) / det, gd = g1 * dA + g2 * dB;
            double step = 1;
            while (step >= 1e-10)
            {
                double newA = A + step * dA, newB = B + step * dB, newf = f(newA, newB);
                if (newf < fval + 0.0001 * step * gd) { A = newA; B = newB; fval = newf; break; }
                step /= 2.0;
            }
            if (step < 1e-10)
                break;
        }
    }

    /// <summary>probA/probB of one class pair from 5-fold cross-validated decision values.</summary>
    static void _BinaryProbability(svm_node*[] x, sbyte[] y, svm_parameter* param, double Cp, double Cn, out double A, out double B)
    {
        int l = x.Length, nrFold = 5;
        int[] perm = new int[l];
        for (int i = 0; i < l; i++) perm[i] = i;
        // The folds come from System.Random seeded with 0 rather than from the C rand() that
        // libsvm uses to shuffle. The cross-validated decision values, and so probA/probB, can
        // differ from libsvm's for the same data.
        Random rnd = new Random(0);
        for (int i = 0; i < l; i++) { int j = i + rnd.Next(l - i); int tmp = perm[i]; perm[i] = perm[j]; perm[j] = tmp; }
        double[] dec = new double[l];
        for (int fold = 0; fold < nrFold; fold++)
        {
            int begin = fold * l / nrFold, end = (fold + 1) * l / nrFold;
            List<int> train = new List<int>();
            for (int k = 0; k < l; k++) if (k < begin || k >= end) train.Add(perm[k]);
            svm_node*[] subX = new svm_node*[train.Count];
            sbyte[] subY = new sbyte[train.Count];
            int pCount = 0, nCount = 0;
            for (int k = 0; k < train.Count; k++) { subX[k] = x[train[k]]; subY[k] = y[train[k]]; if (subY[k] > 0) pCount++; else nCount++; }
            double[] coef = null;
            double rho = 0;
            if (pCount > 0 && nCount > 0)
                coef = _TrainBinary(subX, subY, param, Cp, Cn, out rho);
            for (int k = begin; k < end; k++)
                dec[perm[k]] = coef != null ? _Decision(subX, coef, rho, x[perm[k]], param) : (pCount > 0 ? 1 : (nCount > 0 ? -1 : 0));
        }
        _SigmoidTrain(dec, y, out A, out B);
    }

    static T* _Copy<T>(T[] values) where T : unmanaged
    {
        if (values == null) return null;
        T* ret = (T*)Heap.Alloc((ulong)(Math.Max(values.Length, 1) * sizeof(T)));
        for (int i = 0; i < values.Length; i++) ret[i] = values[i];
        return ret;
    }

    static svm_node* _CopyNodes(svm_node* x)
    {
        int n = 0;
        while (x[n].index != -1) n++;
        svm_node* ret = (svm_node*)Heap.Alloc((ulong)((n + 1) * sizeof(svm_node)));
        for (int i = 0; i <= n; i++) ret[i] = x[i];
        return ret;
    }

    public static svm_model* svm_train(svm_problem* prob, svm_parameter* param)
    {
        int l = prob->l;
        svm_model* model = (svm_model*)Heap.Alloc((ulong)sizeof(svm_model));
        *model = default(svm_model);
        model->param = *param;
        model->free_sv = 1;
        if (param->svm_type == 2)
        {
            // ONE_CLASS: alpha starts with nu * l ones, y = +1, C = 1, p = 0
            svm_node*[] x = new svm_node*[l];
            sbyte[] y = new sbyte[l];
            for (int i = 0; i < l; i++) { x[i] = prob->x[i]; y[i] = 1; }
            double[] alpha = new double[l], p = new double[l], QD;
            int n = (int)(param->nu * l);
            for (int i = 0; i < n && i < l; i++) alpha[i] = 1;
            if (n < l) alpha[n] = param->nu * l - n;
            double rho = _Solve(l, _QMatrix(x, y, param, out QD), QD, p, y, alpha, 1, 1, param->eps);
            List<int> sv = new List<int>();
            for (int i = 0; i < l; i++) if (alpha[i] != 0) sv.Add(i);
            model->nr_class = 2;
            model->l = sv.Count;
            model->rho = _Copy(new[] { rho });
            model->SV = (svm_node**)Heap.Alloc((ulong)(Math.Max(sv.Count, 1) * sizeof(svm_node*)));
            model->sv_coef = (double**)Heap.Alloc((ulong)sizeof(double*));
            model->sv_coef[0] = (double*)Heap.Alloc((ulong)(Math.Max(sv.Count, 1) * 8));
            for (int k = 0; k < sv.Count; k++) { model->SV[k] = _CopyNodes(x[sv[k]]); model->sv_coef[0][k] = alpha[sv[k]]; }
            return model;
        }
        // Only C_SVC (0) and ONE_CLASS (2) can be trained here; NU_SVC (1), EPSILON_SVR (3) and
        // NU_SVR (4) throw. libsvm trains all five types.
        if (param->svm_type != 0)
            throw new NotSupportedException("svm type " + param->svm_type);

        // group the samples by class, in order of first appearance (-1/+1 put as +1 first)
        List<int> label = new List<int>();
        List<List<int>> members = new List<List<int>>();
        for (int i = 0; i < l; i++)
        {
            int c = label.IndexOf((int)prob->y[i]);
            if (c < 0) { label.Add((int)prob->y[i]); members.Add(new List<int>()); c = label.Count - 1; }
            members[c].Add(i);
        }
        if (label.Count == 2 && label[0] == -1 && label[1] == 1)
        {
            label.Reverse();
            members.Reverse();
        }
        int nrClass = label.Count;
        double[] weightedC = new double[nrClass];
        for (int c = 0; c < nrClass; c++)
        {
            weightedC[c] = param->C;
            for (int w = 0; w < param->nr_weight; w++)
                if (param->weight_label[w] == label[c]) weightedC[c] *= param->weight[w];
        }
        int pairs = nrClass * (nrClass - 1) / 2;
        double[][] coefs = new double[pairs][];
        double[] rhos = new double[pairs], probA = new double[pairs], probB = new double[pairs];
        bool[][] nonzero = new bool[nrClass][];
        for (int c = 0; c < nrClass; c++) nonzero[c] = new bool[members[c].Count];
        int pi = 0;
        for (int i = 0; i < nrClass; i++)
            for (int j = i + 1; j < nrClass; j++, pi++)
            {
                int ci = members[i].Count, cj = members[j].Count;
                svm_node*[] x = new svm_node*[ci + cj];
                sbyte[] y = new sbyte[ci + cj];
                for (int k = 0; k < ci; k++) { x[k] = prob->x[members[i][k]]; y[k] = 1; }
                for (int k = 0; k < cj; k++) { x[ci + k] = prob->x[members[j][k]]; y[ci + k] = -1; }
                if (param->probability != 0)
                    _BinaryProbability(x, y, param, weightedC[i], weightedC[j], out probA[pi], out probB[pi]);
                coefs[pi] = _TrainBinary(x, y, param, weightedC[i], weightedC[j], out rhos[pi]);
                for (int k = 0; k < ci; k++) if (coefs[pi][k] != 0) nonzero[i][k] = true;
                for (int k = 0; k < cj; k++) if (coefs[pi][ci + k] != 0) nonzero[j][k] = true;
            }

        int[] nSV = new int[nrClass], nzStart = new int[nrClass];
        int totalSV = 0;
        for (int c = 0; c < nrClass; c++)
        {
            nzStart[c] = totalSV;
            foreach (bool nz in nonzero[c]) if (nz) nSV[c]++;
            totalSV += nSV[c];
        }
        model->nr_class = nrClass;
        model->l = totalSV;
        model->label = _Copy(label.ToArray());
        model->nSV = _Copy(nSV);
        model->rho = _Copy(rhos);
        if (param->probability != 0)
        {
            model->probA = _Copy(probA);
            model->probB = _Copy(probB);
        }
        model->SV = (svm_node**)Heap.Alloc((ulong)(Math.Max(totalSV, 1) * sizeof(svm_node*)));
        int q = 0;
        for (int c = 0; c < nrClass; c++)
            for (int k = 0; k < members[c].Count; k++)
                if (nonzero[c][k]) model->SV[q++] = _CopyNodes(prob->x[members[c][k]]);
        model->sv_coef = (double**)Heap.Alloc((ulong)(Math.Max(nrClass - 1, 1) * sizeof(double*)));
        for (int c = 0; c < nrClass - 1; c++)
            model->sv_coef[c] = (double*)Heap.Alloc((ulong)(Math.Max(totalSV, 1) * 8));
        pi = 0;
        for (int i = 0; i < nrClass; i++)
            for (int j = i + 1; j < nrClass; j++, pi++)
            {
                int ci = members[i].Count;
                q = nzStart[i];
                for (int k = 0; k < ci; k++) if (nonzero[i][k]) model->sv_coef[j - 1][q++] = coefs[pi][k];
                q = nzStart[j];
                for (int k = 0; k < members[j].Count; k++) if (nonzero[j][k]) model->sv_coef[i][q++] = coefs[pi][ci + k];
            }
        return model;
    }

    /// <summary>
    /// Class probabilities (pairwise Platt sigmoids coupled as in libsvm) into probEstimates, one per
    /// class in label order; returns the most probable label. Without probA/probB it is svm_predict.
    /// </summary>
    public static double svm_predict_probability(svm_model* model, svm_node* x, double* probEstimates)
    {
        // A NU_SVC model (type 1) falls back to svm_predict here and leaves probEstimates
        // unwritten. libsvm computes pairwise probabilities for NU_SVC just as for C_SVC.
        if (model->param.svm_type != 0 || model->probA == null || model->probB == null)
            return svm_predict(model, x);
        int k = model->nr_class;
        double* dec = stackalloc double[k * (k - 1) / 2];
        svm_predict_values(model, x, dec);
        double[][] r = new double[k][];
        for (int i = 0; i < k; i++) r[i] = new double[k];
        int p = 0;
        for (int i = 0; i < k; i++)
            for (int j = i + 1; j < k; j++, p++)
            {
                r[i][j] = Math.Min(Math.Max(_SigmoidPredict(dec[p], model->probA[p], model->probB[p]), 1e-7), 1 - 1e-7);
                r[j][i] = 1 - r[i][j];
            }
        double[] prob = new double[k];
        if (k == 2) { prob[0] = r[0][1]; prob[1] = r[1][0]; }
        else _MulticlassProbability(k, r, prob);
        int best = 0;
        for (int i = 0; i < k; i++)
        {
            probEstimates[i] = prob[i];
            if (prob[i] > prob[best]) best = i;
        }
        return model->label[best];
    }

    static void _MulticlassProbability(int k, double[][] r, double[] p)
    {
        double[,] Q = new double[k, k];
        double[] Qp = new double[k];
        double eps = 0.005 / k;
        for (int t = 0; t < k; t++)
        {
            p[t] = 1.0 / k;
            for (int j = 0; j < t; j++) { Q[t, t] += r[j][t] * r[j][t]; Q[t, j] = Q[j, t]; }
            for (int j = t + 1; j < k; j++) { Q[t, t] += r[j][t] * r[j][t]; Q[t, j] = -r[j][t] * r[t][j]; }
        }
        for (int iter = 0; iter < Math.Max(100, k); iter++)
        {
            double pQp = 0, maxError = 0;
            for (int t = 0; t < k; t++)
            {
                Qp[t] = 0;
                for (int j = 0; j < k; j++) Qp[t] += Q[t, j] * p[j];
                pQp += p[t] * Qp[t];
            }
            for (int t = 0; t < k; t++) maxError = Math.Max(maxError, Math.Abs(Qp[t] - pQp));
            if (maxError < eps)
                break;
            for (int t = 0; t < k; t++)
            {
                double diff = (-Qp[t] + pQp) / Q[t, t];
                p[t] += diff;
                pQp = (pQp + diff * (diff * Q[t, t] + 2 * Qp[t])) / (1 + diff) / (1 + diff);
                for (int j = 0; j < k; j++) { Qp[j] = (Qp[j] + diff * Q[t, j]) / (1 + diff); p[j] /= 1 + diff; }
            }
        }
    }

    public static void svm_free_and_destroy_model(svm_model** model)
    {
        svm_model* m = *model;
        if (m == null) return;
        // Each support vector is freed as its own block and free_sv is not read. libsvm frees only
        // SV[0], as one block holding every vector, and only when free_sv is set.
        for (int i = 0; i < m->l; i++) Heap.Free(m->SV[i]);
        Heap.Free(m->SV);
        int rows = m->param.svm_type >= 2 ? 1 : m->nr_class - 1;
        for (int i = 0; i < rows; i++) Heap.Free(m->sv_coef[i]);
        Heap.Free(m->sv_coef);
        Heap.Free(m->rho);
        Heap.Free(m->probA);
        Heap.Free(m->probB);
        Heap.Free(m->label);
        Heap.Free(m->nSV);
        Heap.Free(m);
        *model = null;
    }
}

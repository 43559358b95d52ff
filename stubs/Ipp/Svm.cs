// Stands in for libsvm (svm.cpp): svm_train (SMO solver with second-order working set selection, one-
// against-one C-SVC with Platt probabilities, one-class SVM), svm_predict, svm_predict_probability and
// svm_free_and_destroy_model, over sparse svm_node vectors (index -1 ends a vector).
using System;

public static unsafe partial class Module1
{
    public static double svm_predict(svm_model* model, svm_node* x)
    {
        int n = model->param.svm_type >= 2 ? 1 : model->nr_class * (model->nr_class - 1) / 2;
        double* decValues = stackalloc double[n];
        return svm_predict_values(model, x, decValues);
    }

    /// <summary>
    /// Decision values (one per class pair, or one for ONE_CLASS and regression) and the prediction.
    /// </summary>
    public static double svm_predict_values(svm_model* model, svm_node* x, double* decValues)
    {
        int svmType = model->param.svm_type;
        int l = model->l;
        double* kvalue = stackalloc double[Math.Max(l, 1)];
        for (int i = 0; i < l; i++)
            kvalue[i] = _Kernel(x, model->SV[i], &model->param);

        // ONE_CLASS (2), EPSILON_SVR (3), NU_SVR (4): one decision function
        if (svmType == 2 || svmType == 3 || svmType == 4)
        {
            double sum = 0;
            for (int i = 0; i < l; i++)
                sum += model->sv_coef[0][i] * kvalue[i];
            sum -= model->rho[0];
            *decValues = sum;
            if (svmType == 2)
                return sum > 0 ? 1 : -1;
            return sum;
        }

        int nrClass = model->nr_class;
        int* start = stackalloc int[nrClass];
        int* vote = stackalloc int[nrClass];
        start[0] = 0;
        for (int i = 1; i < nrClass; i++)
            start[i] = start[i - 1] + model->nSV[i - 1];
        for (int i = 0; i < nrClass; i++)
            vote[i] = 0;

        int p = 0;
        for (int i = 0; i < nrClass; i++)
            for (int j = i + 1; j < nrClass; j++)
            {
                double sum = 0;
                int si = start[i], sj = start[j], ci = model->nSV[i], cj = model->nSV[j];
                double* coef1 = model->sv_coef[j - 1];
                double* coef2 = model->sv_coef[i];
                for (int k = 0; k < ci; k++) sum += coef1[si + k] * kvalue[si + k];
                for (int k = 0; k < cj; k++) sum += coef2[sj + k] * kvalue[sj + k];
                sum -= model->rho[p];
                decValues[p++] = sum;
                if (sum > 0) ++vote[i]; else ++vote[j];
            }

        int best = 0;
        for (int i = 1; i < nrClass; i++)
            if (vote[i] > vote[best]) best = i;
        return model->label[best];
    }

    static double _Dot(svm_node* x, svm_node* y)
    {
        double sum = 0;
        while (x->index != -1 && y->index != -1)
        {
            if (x->index == y->index) { sum += x->value * y->value; ++x; ++y; }
            else if (x->index > y->index) ++y;
            else ++x;
        }
        return sum;
    }

    static double _Kernel(svm_node* x, svm_node* y, svm_parameter* param)
    {
        switch (param->kernel_type)
        {
            case 0: return _Dot(x, y);
            case 1: return Math.Pow(param->gamma * _Dot(x, y) + param->coef0, param->degree);
            case 2:
                {
                    double sum = 0;
                    while (x->index != -1 && y->index != -1)
                    {
                        if (x->index == y->index) { double d = x->value - y->value; sum += d * d; ++x; ++y; }
                        else if (x->index > y->index) { sum += y->value * y->value; ++y; }
                        else { sum += x->value * x->value; ++x; }
                    }
                    for (; x->index != -1; ++x) sum += x->value * x->value;
                    for (; y->index != -1; ++y) sum += y->value * y->value;
                    return Math.Exp(-param->gamma * sum);
                }
            case 3: return Math.Tanh(param->gamma * _Dot(x, y) + param->coef0);
            // Kernel type 4 (precomputed) throws here, while libsvm's kernel function reads the
            // value from x at the index stored in y's first value; linear, polynomial, RBF and
            // sigmoid give the same values as libsvm.
            default: throw new NotSupportedException("kernel type " + param->kernel_type);
        }
    }
}

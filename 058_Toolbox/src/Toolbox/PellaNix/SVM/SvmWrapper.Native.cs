// Members of SvmWrapper: training and the other
// predictions, and copying models and nodes between the managed classes and libsvm's unmanaged structs.
using System;

namespace Toolbox.PellaNix.SVM
{
    public partial class SvmWrapper
    {
        /// <summary>
        /// Allocates count elements of size bytes through Module1.NewArray. A count of 0 is raised
        /// to 1, so empty arrays such as the shell's sv_coef still get a non-null block that
        /// _freeModel can pass to DeleteArray.
        /// </summary>
        static unsafe void* _Alloc(int count, int size)
        {
            return Module1.NewArray((ulong)(Math.Max(count, 1) * size));
        }

        /// <summary>
        /// Copies the nodes into a libsvm vector with one extra slot. For 2 nodes three slots are
        /// allocated and slot 2 gets index -1, the terminator libsvm reads to find the end of a
        /// vector and that _ModelFromUnmanaged walks to count nodes.
        /// </summary>
        static unsafe svm_node* _NodeArrayToUnmanaged(SvmNode[] nodes)
        {
            svm_node* ret = (svm_node*)_Alloc(nodes.Length + 1, sizeof(svm_node));
            for (int i = 0; i < nodes.Length; i++)
            {
                ret[i].index = nodes[i].Index;
                ret[i].value = nodes[i].Value;
            }
            // Only the index of the terminator slot is set; its value is left as allocated.
            ret[nodes.Length].index = -1;
            return ret;
        }

        /// <summary>
        /// A null array maps to a null pointer, so optional arrays such as probA or the weights
        /// pass through as absent. Otherwise the values are copied into a fresh block that the
        /// caller must free.
        /// </summary>
        static unsafe double* _ToUnmanaged(double[] values)
        {
            if (values == null) return null;
            double* ret = (double*)_Alloc(values.Length, 8);
            for (int i = 0; i < values.Length; i++) ret[i] = values[i];
            return ret;
        }

        static unsafe int* _ToUnmanaged(int[] values)
        {
            if (values == null) return null;
            int* ret = (int*)_Alloc(values.Length, 4);
            for (int i = 0; i < values.Length; i++) ret[i] = values[i];
            return ret;
        }

        /// <summary>
        /// Fills a caller-allocated svm_model with deep copies of the managed model. Every array
        /// and each support vector row is newly allocated, so the result must be released with
        /// _freeModel and the block itself deleted separately.
        /// </summary>
        static unsafe void _ModelToUnmanaged(SvmModel model, svm_model* unmanaged)
        {
            SvmParameter p = model.param;
            unmanaged->param.svm_type = (int)p.svm_type;
            unmanaged->param.kernel_type = (int)p.kernel_type;
            unmanaged->param.degree = p.degree;
            unmanaged->param.gamma = p.gamma;
            unmanaged->param.coef0 = p.coef0;
            unmanaged->param.cache_size = p.cache_size;
            unmanaged->param.eps = p.eps;
            unmanaged->param.C = p.C;
            unmanaged->param.nr_weight = p.nr_weight;
            unmanaged->param.weight_label = _ToUnmanaged(p.weight_label);
            unmanaged->param.weight = _ToUnmanaged(p.weight);
            unmanaged->param.nu = p.nu;
            unmanaged->param.p = p.p;
            unmanaged->param.shrinking = p.shrinking;
            unmanaged->param.probability = p.probability;

            unmanaged->nr_class = model.nr_class;
            unmanaged->l = model.l;
            // One pointer per support vector, each pointing to its own terminated node array.
            unmanaged->SV = (svm_node**)_Alloc(model.l, sizeof(svm_node*));
            for (int i = 0; i < model.l; i++)
                unmanaged->SV[i] = _NodeArrayToUnmanaged(model.SV[i]);
            // The number of sv_coef rows and the length of each row follow the managed arrays.
            unmanaged->sv_coef = (double**)_Alloc(model.sv_coef.Length, sizeof(double*));
            for (int i = 0; i < model.sv_coef.Length; i++)
                unmanaged->sv_coef[i] = _ToUnmanaged(model.sv_coef[i]);
            unmanaged->rho = _ToUnmanaged(model.rho);
            unmanaged->probA = _ToUnmanaged(model.probA);
            unmanaged->probB = _ToUnmanaged(model.probB);
            unmanaged->label = _ToUnmanaged(model.label);
            unmanaged->nSV = _ToUnmanaged(model.nSV);
            unmanaged->free_sv = 1;
        }

        /// <summary>Frees what _ModelToUnmanaged allocated; the svm_model block itself stays.</summary>
        static unsafe void _freeModel(svm_model* model)
        {
            for (int i = 0; i < model->l; i++)
                Module1.DeleteArray(model->SV[i]);
            Module1.DeleteArray(model->SV);
            // sv_coef rows are released by counting nr_class - 1. In the parameter shell from
            // Train nr_class is 0, so this loop does nothing and only the outer one-slot block is
            // freed.
            for (int i = 0; i < model->nr_class - 1; i++)
                Module1.DeleteArray(model->sv_coef[i]);
            Module1.DeleteArray(model->sv_coef);
            Module1.DeleteArray(model->rho);
            Module1.DeleteArray(model->probA);
            Module1.DeleteArray(model->probB);
            Module1.DeleteArray(model->label);
            Module1.DeleteArray(model->nSV);
            Module1.DeleteArray(model->param.weight_label);
            Module1.DeleteArray(model->param.weight);
        }

        /// <summary>
        /// Trains a libsvm model on the problem; the returned model holds copies of its support vectors.
        /// </summary>
        public static unsafe SvmModel Train(SvmProblem problem, SvmParameter param)
        {
            // Builds libsvm's problem in unmanaged memory: l samples, y values, and x as an array
            // of terminated node vectors. The finally block frees all of it.
            svm_problem unmanagedProblem;
            unmanagedProblem.l = problem.L;
            unmanagedProblem.y = _ToUnmanaged(problem.Y);
            unmanagedProblem.x = (svm_node**)_Alloc(problem.L, sizeof(svm_node*));
            for (int i = 0; i < problem.L; i++)
                unmanagedProblem.x[i] = _NodeArrayToUnmanaged(problem.X[i]);
            // the parameter travels inside a model shell so that its arrays are copied and freed alike
            svm_model* shell = (svm_model*)Module1.@new(176ul);
            // Only the parameter arrays are really copied, since the model has no support vectors
            // and no coefficient rows; nr_class and l stay 0.
            _ModelToUnmanaged(new SvmModel { param = param, SV = new SvmNode[0][], sv_coef = new double[0][] }, shell);
            svm_model* trained = null;
            try
            {
                // The parameter is passed as the address of the shell's param field, so it lives
                // as long as the shell does.
                trained = Module1.svm_train(&unmanagedProblem, &shell->param);
                // The return expression is evaluated before the finally block runs. This means the
                // trained model is fully copied into managed arrays before
                // svm_free_and_destroy_model releases it.
                return _ModelFromUnmanaged(trained);
            }
            finally
            {
                // In libsvm a model from svm_train points its support vectors into the problem's x
                // rows. For that reason the rows are freed only after the copy and after the
                // trained model.
                Module1.svm_free_and_destroy_model(&trained);
                _freeModel(shell);
                Module1.delete((void*)shell, 176ul);
                for (int i = 0; i < problem.L; i++)
                    Module1.DeleteArray(unmanagedProblem.x[i]);
                Module1.DeleteArray(unmanagedProblem.x);
                Module1.DeleteArray(unmanagedProblem.y);
            }
        }

        /// <summary>
        /// Predicts the label and writes one probability per class (in label order) into probabilities.
        /// </summary>
        public static unsafe double PredictProbability(SvmModel model, SvmNode[] nodes, double[] probabilities)
        {
            // Each call copies the whole managed model into unmanaged memory and frees it again
            // afterwards, so the cost grows with the number of support vectors.
            svm_model* unmanagedModel = (svm_model*)Module1.@new(176ul);
            _ModelToUnmanaged(model, unmanagedModel);
            svm_node* unmanagedNodes = _NodeArrayToUnmanaged(nodes);
            double retVal;
            // probabilities is pinned for the native call. libsvm writes nr_class values into it,
            // so the array must have at least that many entries.
            fixed (double* pProb = probabilities)
                retVal = Module1.svm_predict_probability(unmanagedModel, unmanagedNodes, pProb);
            _freeModel(unmanagedModel);
            Module1.delete((void*)unmanagedModel, 176ul);
            Module1.DeleteArray((void*)unmanagedNodes);
            return retVal;
        }

        /// <summary>
        /// One-class prediction: +1 inside the learned region, -1 outside.
        /// </summary>
        public static double PredictOneClass(SvmModel model, SvmNode[] nodes)
        {
            // Delegates to Predict with the same arguments; there is no separate native path for
            // one-class models.
            return Predict(model, nodes);
        }

        /// <summary>
        /// Copies count elements out of unmanaged memory. A null pointer yields null, so absent
        /// arrays such as probA round-trip as null.
        /// </summary>
        static unsafe T[] _FromUnmanaged<T>(T* values, int count) where T : unmanaged
        {
            if (values == null) return null;
            T[] ret = new T[count];
            for (int i = 0; i < count; i++) ret[i] = values[i];
            return ret;
        }

        static unsafe SvmModel _ModelFromUnmanaged(svm_model* m)
        {
            // k classes give k(k-1)/2 one-against-one pairs. For k = 3 there are 3 pairs, so rho,
            // probA and probB get 3 entries and sv_coef gets 2 rows.
            int k = m->nr_class, pairs = k * (k - 1) / 2;
            // svm_type values 2 and up (in libsvm's numbering, one-class and the two regressions)
            // have a single decision function: one rho and one sv_coef row.
            bool oneModel = m->param.svm_type >= 2;
            SvmModel model = new SvmModel
            {
                param = new SvmParameter
                {
                    svm_type = (SvmType)m->param.svm_type,
                    kernel_type = (KernelType)m->param.kernel_type,
                    degree = m->param.degree,
                    gamma = m->param.gamma,
                    coef0 = m->param.coef0,
                    cache_size = m->param.cache_size,
                    eps = m->param.eps,
                    C = m->param.C,
                    nr_weight = m->param.nr_weight,
                    weight_label = _FromUnmanaged(m->param.weight_label, m->param.nr_weight),
                    weight = _FromUnmanaged(m->param.weight, m->param.nr_weight),
                    nu = m->param.nu,
                    p = m->param.p,
                    shrinking = m->param.shrinking,
                    probability = m->param.probability,
                },
                nr_class = k,
                l = m->l,
                SV = new SvmNode[m->l][],
                sv_coef = new double[oneModel ? 1 : k - 1][],
                rho = _FromUnmanaged(m->rho, oneModel ? 1 : pairs),
                probA = _FromUnmanaged(m->probA, pairs),
                probB = _FromUnmanaged(m->probB, pairs),
                label = _FromUnmanaged(m->label, k),
                nSV = _FromUnmanaged(m->nSV, k),
                free_sv = 1,
            };
            // Row lengths are not stored, so each support vector is measured by walking to its
            // index -1 terminator. A row holding only the terminator becomes an empty array.
            for (int i = 0; i < m->l; i++)
            {
                int n = 0;
                while (m->SV[i][n].index != -1) n++;
                model.SV[i] = new SvmNode[n];
                for (int j = 0; j < n; j++)
                    model.SV[i][j] = new SvmNode { Index = m->SV[i][j].index, Value = m->SV[i][j].value };
            }
            // Each sv_coef row holds one coefficient per support vector, so l values are copied
            // per row.
            for (int i = 0; i < model.sv_coef.Length; i++)
                model.sv_coef[i] = _FromUnmanaged(m->sv_coef[i], m->l);
            return model;
        }
    }
}

/*
 * Trains, runs and stores support vector machines through SvmWrapper. Dense double feature arrays
 * are turned into sparse SvmNode rows for training and prediction, and saved models are moved
 * between entity rows and the in-memory SvmModel: _MakeModel reads the rows and WriteModel writes
 * them. Estimate searches a C/gamma grid on the thread pool. It runs five folds plus one pass over
 * the whole set; each DoWork call adds its result to a shared list under a lock and counts one
 * progress step, and the last step releases the waiting caller. The instance Predict methods use
 * the model held by the instance, so that model must be set first through the constructor or the
 * SvmModel property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Toolbox.PellaNix.SVM;
using ralvaTra.Signum.MachineLearning.Data;
using log4net;
using System.Threading;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.MachineLearning.Logics
{
    public class SVMHelper
    {
        /// <summary>
        /// Model used by every instance Predict method; it stays null after the parameterless
        /// constructor until the SvmModel property is set.
        /// </summary>
        private SvmModel _svmModel;
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SVMHelper));

        public SVMHelper()
        {
        }
        /// <summary>
        /// Rebuilds the in-memory model from the stored rows, so the new instance can predict right
        /// away.
        /// </summary>
        public SVMHelper(SVMModel model)
        {
            _svmModel = _MakeModel(model);
        }

        public SvmModel SvmModel
        {
            get
            {
                return _svmModel;
            }
            set
            {
                _svmModel = value;
            }
        }

        /// <summary>
        /// Turns dense vectors into a sparse problem. Each row keeps only its nonzero features, and
        /// each node's Index is the zero-based position of the feature. For example, features {0,
        /// 2.5, 0, 1} become nodes (1, 2.5) and (3, 1). Y takes each vector's Classification in the
        /// same order as X, and L is the vector count; an empty array gives L = 0.
        /// </summary>
        private static SvmProblem _Convert(FeatureVector[] vectors)
        {
            SvmProblem problem = new SvmProblem();
            problem.L = vectors.Length;
            problem.X = new SvmNode[vectors.Length][];

            var results = new List<double>();
            for (int i = 0; i < vectors.Length; i++)
            {
                results.Add(vectors[i].Classification);
                var nodes = new List<SvmNode>();
                for (int j = 0; j < vectors[i].Features.Length; j++)
                {
                    // A missing index counts as zero in the sparse form, so leaving out zero
                    // entries keeps each row short without changing its meaning.
                    if (vectors[i].Features[j] != 0.0)
                    {
                        SvmNode node = new SvmNode();
                        node.Index = j;
                        node.Value = vectors[i].Features[j];
                        nodes.Add(node);
                    }
                }
                problem.X[i] = nodes.ToArray();
            }
            problem.Y = results.ToArray();
            return problem;
        }

        /// <summary>
        /// Copies only gamma, nu, kernel type, degree and coef0 into a new SVMModel. Support
        /// vectors, C and the other settings are not carried over; DoWork uses this to record which
        /// kernel settings each grid model had.
        /// </summary>
        private static SVMModel _Convert(SvmModel model)
        {
            SVMModel result = new SVMModel();
            result.Gamma = model.param.gamma;
            result.Nu = model.param.nu;
            result.KernelType = (int)model.param.kernel_type;
            result.Degree = model.param.degree;
            result.Coef0 = model.param.coef0;

            return result;
        }

        /// <summary>
        /// Same sparse conversion for a single vector: the feature at position i becomes the node
        /// with Index i, and an all-zero vector gives an empty array.
        /// </summary>
        public static SvmNode[] Convert(FeatureVector vector)
        {
            var nodes = new List<SvmNode>();
            for (int i = 0; i < vector.Features.Length; i++)
            {
                if (vector.Features[i] != 0.0)
                {
                    SvmNode node = new SvmNode();
                    node.Index = i;
                    node.Value = vector.Features[i];
                    nodes.Add(node);
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Same conversion for a raw double array; the Predict overloads that take double[] use it.
        /// </summary>
        private static SvmNode[] _Convert(double[] vector)
        {
            var nodes = new List<SvmNode>();
            for (int i = 0; i < vector.Length; i++)
            {
                if (vector[i] != 0.0)
                {
                    SvmNode node = new SvmNode();
                    node.Index = i;
                    node.Value = vector[i];
                    nodes.Add(node);
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// One-class training with an RBF kernel and the given gamma and nu. C is set to 1, eps to
        /// 0.001 and the cache size to 750, and probability is on (1) unless the caller passes
        /// otherwise. The vectors' Classification values still go into Y.
        /// </summary>
        public static SvmModel TrainOneClass(FeatureVector[] features, double gamma, double nu, int probability = 1)
        {
            SvmParameter param = new SvmParameter();
            param.kernel_type = KernelType.RBF;
            param.svm_type = SvmType.ONE_CLASS;
            param.cache_size = 750.0;
            param.gamma = gamma;
            param.nu = nu;
            param.C = 1.0;
            param.probability = probability;
            param.eps = 0.001;

            var problem = SVMHelper._Convert(features);
            return SvmWrapper.Train(problem, param);
        }

        /// <summary>
        /// C-SVC training with an RBF kernel; nu, degree and coef0 keep the SvmParameter defaults.
        /// </summary>
        public static SvmModel Train(FeatureVector[] features, double gamma, double C, int prob=1)
        {
            SvmParameter param = new SvmParameter();
            param.gamma = gamma;
            param.kernel_type = KernelType.RBF;
            param.svm_type = SvmType.C_SVC;
            param.C = C;
            param.cache_size = 750.0;
            param.probability = prob;
            param.eps = 0.001;

            var problem = SVMHelper._Convert(features);
            return SvmWrapper.Train(problem, param);
        }

        /// <summary>
        /// The caller chooses both the SVM type and the kernel; degree and coef0 keep their
        /// defaults.
        /// </summary>
        public static SvmModel Train(FeatureVector[] features, double gamma, double C, double nu, SvmType svmType = SvmType.C_SVC, KernelType kernelType = KernelType.RBF, int prob = 1)
        {
            SvmParameter param = new SvmParameter();
            param.gamma = gamma;
            param.kernel_type = kernelType;
            param.svm_type = svmType;
            param.C = C;
            param.nu = nu;
            param.cache_size = 750.0;
            param.probability = prob;
            param.eps = 0.001;

            var problem = SVMHelper._Convert(features);
            return SvmWrapper.Train(problem, param);
        }

        /// <summary>
        /// Takes its parameters from a stored model, replacing each null with a default: 0, a cache
        /// size of 750 or eps 0.001. Probability is always on. After training it measures the error
        /// on the training set: 3 wrong out of 20 gives 0.15. That figure is only written to the
        /// debug log and is not returned; an empty feature list gives 0/0, which is NaN.
        /// </summary>
        public static SvmModel Train(FeatureVector[] features, SVMModel model)
        {
            SvmParameter param = new SvmParameter();
            param.degree = model.Degree ?? 0;
            param.coef0 = model.Coef0 ?? 0;
            param.gamma = model.Gamma ?? 0;
            param.kernel_type = (KernelType)model.KernelType;
            // The stored integers are cast straight to the enums, so they must match the enum
            // values.
            param.svm_type = (SvmType)model.SvmType;
            param.C = model.C ?? 0;
            param.cache_size = model.CacheSize ?? 750;
            param.probability = 1;
            param.nu = model.Nu ?? 0;
            param.eps = model.Epsilon ?? 0.001;

            var problem = SVMHelper._Convert(features);
            var svmmodel = SvmWrapper.Train(problem, param);

            double error = 0;
            foreach (var item in features)
            {
                if (SvmWrapper.Predict(svmmodel, SVMHelper.Convert(item)) != item.Classification)
                    error++;
            }
            var finalerror = error / features.Count();
            _logger.Debug(string.Format("SvmMachine Error: {0}", finalerror));
            return svmmodel;
        }

        /// <summary>
        /// Calculates features from the raw signal with the given calculator, then wraps them in a
        /// FeatureVector whose Classification of -1 is not used in prediction. Exceptions are
        /// logged and rethrown with a plain throw, which keeps the original stack trace.
        /// </summary>
        public double Predict(double[] data, double samplingRate, IFeatureCalculator calculator)
        {
            try
            {
                double[] features = calculator.CalculateFeatures(data, samplingRate);
                var vector = new FeatureVector(-1.0, features, -1);
                return SvmWrapper.Predict(this._svmModel, SVMHelper.Convert(vector));
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        public double Predict(double[] featureVector)
        {
            try
            {
                return SvmWrapper.Predict(this._svmModel, SVMHelper._Convert(featureVector));
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// The array has one slot per class of the model (nr_class) and is handed to
        /// PredictProbability to be filled.
        /// </summary>
        public double Predict(double[] featureVector, out double[] probabilities)
        {
            try
            {
                probabilities = new double[this._svmModel.nr_class];
                return SvmWrapper.PredictProbability(this._svmModel, SVMHelper._Convert(featureVector), probabilities);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// True only when the wrapper returns exactly 1.0; any other value, such as -1, gives
        /// false.
        /// </summary>
        public bool PredictOneClass(double[] featureVector)
        {
            try
            {
                return (SvmWrapper.PredictOneClass(this._svmModel, SVMHelper._Convert(featureVector)) == 1.0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

         public double Predict(FeatureVector vector)
         {
             try
             {
                 return SvmWrapper.Predict(this._svmModel, SVMHelper.Convert(vector));
             }
             catch (Exception ex)
             {
                 _logger.Error(ex);
                 throw;
             }
         }


         /// <summary>
         /// Rebuilds an SvmModel from stored rows. Null parameters get the same defaults as in
         /// Train. Support vectors are sorted by class and then by VectorIndex, so each class forms
         /// one contiguous block whose size goes into nSV; each vector's entries are sorted by
         /// feature index.
         /// </summary>
         private static SvmModel _MakeModel(SVMModel model)
         {
             SvmModel result = new SvmModel();

             result.param = new SvmParameter();
             result.param.C = model.C ?? 0;
             result.param.eps = model.Epsilon ?? 0.001;
             result.param.coef0 = model.Coef0 ?? 0;
             result.param.degree = model.Degree ?? 0;
             result.param.cache_size = model.CacheSize ?? 750;
             result.param.gamma = model.Gamma ?? 0;
             result.param.kernel_type = (KernelType)model.KernelType;
             result.param.svm_type = (SvmType)model.SvmType;
             result.param.nu = model.Nu ?? 0;

             result.l = model.SupportVectors.Length;
             var nodes = new List<SvmNode[]>();
             var svm = new List<double[]>();
             // There is one counter per class index from 0 up to the highest one: ClassIndex
             // values 0, 0, 1 give nSv {2, 1}. Max throws on an empty sequence, so at least one
             // support vector is required.
             int[] nSv = new int[model.SupportVectors.Max(o => o.ClassIndex) + 1];
             for (int i = 0; i < nSv.Length; i++)
             {
                 nSv[i] = 0;
             }
             // This order must match both the nSV class blocks and the coefficient columns built
             // below.
             foreach (var item in model.SupportVectors.OrderBy(s=>s.ClassIndex).ThenBy(o=>o.VectorIndex))
             {
                 nSv[item.ClassIndex]++;
                 var entries = new List<SvmNode>();
                 // Entries are matched to a vector by VectorIndex alone.
                 foreach (var entry in model.SupportVectorEntries.Where(s=>s.VectorIndex == item.VectorIndex).OrderBy(o => o.FeatureIndex))
                 {
                     SvmNode nodeentry = new SvmNode();
                     nodeentry.Index = entry.FeatureIndex;
                     nodeentry.Value = entry.Value;
                     entries.Add(nodeentry);
                 }
                 nodes.Add(entries.ToArray());
             }
             // A model has nr_class - 1 coefficient rows, so the class count is the highest
             // CoefIndex plus 2. For example, CoefIndex 0..2 gives 4 classes.
             int classes = model.SupportVectorCoefs.Max(o => o.CoefIndex) + 2;
             for (int i=0;i<classes - 1;i++)
             {
                 // Within each row the values are ordered by VectorIndex. Column j lines up with
                 // the j-th support vector above as long as ascending VectorIndex also keeps the
                 // class blocks in order, which holds for rows written by WriteModel.
                 var coefs = model.SupportVectorCoefs.Where(s => s.CoefIndex == i).OrderBy(v=>v.VectorIndex).ThenBy(o => o.CoefIndex);
                 List<double> values = new List<double>();
                 foreach (var item in coefs)
                 {
                     values.Add(item.Value);
                 }
                 svm.Add(values.ToArray());
             }

             List<double> rho = new List<double>();
             // Decision constants (rho) are read in ConstantIndex order.
             foreach (var item in model.DecisionFunctionConstants.OrderBy(o => o.ConstantIndex))
             {
                 rho.Add(item.Value);
             }

             result.rho = rho.ToArray();
             result.SV = nodes.ToArray();
             result.sv_coef = svm.ToArray();
             result.nr_class = classes;
             result.nSV = nSv;
                 // Labels default to 0..n-1, where n is the length of nSv and not the class count
                 // from the coefficients. The stored labels replace them only when there are
                 // exactly n of them.
                 int[] labels = new int[nSv.Length];
                 for (int i = 0; i < labels.Length; i++)
                 {
                     labels[i] = i;
                 }
                 
                 if (model.SupportLabels.Count() == labels.Length)
                 {
                     for (int i = 0; i < labels.Length; i++)
                     {
                         labels[i] = model.SupportLabels[i].label;
                     }
                 }
                 result.label = labels;

             return result;
         }

        /// <summary>
        /// One grid-search outcome for one fold and one C/gamma pair; Estimate fills AverageError
        /// later, across all passes.
        /// </summary>
        class _TrainResults
        {
            public _TrainResults(double c, double gamma, SVMModel model, double error, int supportVectorCount, int testcount)
            {
                C = c;
                Gamma = gamma;
                Model = model;
                Error = error;
                SupportVectorCount = supportVectorCount;
                TestSetCount = testcount;
            }
            public double C { get; private set; }
            public double Gamma { get; private set; }
            public SVMModel Model { get; private set; }
            public double Error { get; private set; }
            public int SupportVectorCount { get; private set; }
            public double AverageError { get; set; }
            public double TestSetCount { get; set; }
        }

        /// <summary>
        /// Grid search over C/gamma with six passes. Passes 0 to 4 are folds that put every fifth
        /// element into the test set, and pass 5 uses the whole list for both training and testing.
        /// Each pass queues one DoWork item per grid pair, then the caller blocks until the last
        /// step signals the event. Errors are averaged per pair and the results are listed best
        /// first in the message.
        /// </summary>
        public static EstimateStatus Estimate(List<FeatureVector> features, SVMModel model, EstimationProgress progress, out string message)
        {
            // Caps the whole process's thread pool at 4 worker threads and 4 I/O threads, so at
            // most four trainings run at the same time.
            System.Threading.ThreadPool.SetMaxThreads(4, 4);

            var crossValidation = new CrossValidation();
            var parameters = crossValidation.CGammaGrid;
            var trainResults = new List<_TrainResults>();

            int status = -1;

            // Must be set before anything is queued, because each worker compares its step count
            // against this total.
            progress.TotalSteps = 6 * parameters.Count;

            var events = new ManualResetEvent[1];
            events[0] = new ManualResetEvent(false);
            for (int i=0;i<6;i++)
            {
                var trainingSet = new List<FeatureVector>();
                var testSet = new List<FeatureVector>();

                if (i == 5)
                {
                    for (int index1=0;index1< features.Count; index1++)
                    {
                        testSet.Add(features[index1]);
                        trainingSet.Add(features[index1]);
                    }
                }
                else
                {
                    for (int index1 = 0; index1 < features.Count ; index1++)
                    {
                        // An element goes to the test set when (index1 + i) is divisible by 5. For
                        // i = 0 that is indexes 0, 5 and 10; for i = 1 it is 4, 9 and 14. Every
                        // other element is used for training.
                        if ((index1 + i) % 5 == 0)
                        {
                            testSet.Add(features[index1]);
                        }
                        else
                        {
                            trainingSet.Add(features[index1]);
                        }
                    }
                }
                var cGammaValues = crossValidation.CGammaGrid;

                for (int index1 = 0; index1 < parameters.Count; index1++)
                {
                    var value = parameters[index1];

                    var param = new SvmParameter();
                    param.degree = model.Degree ?? 0;
                    param.coef0 = model.Coef0 ?? 0;
                    param.gamma = value.Item2;
                    param.kernel_type = (KernelType)model.KernelType;
                    param.svm_type = (SvmType)model.SvmType;
                    param.C = value.Item1;
                    param.cache_size = model.CacheSize ?? 750;
                    param.probability = 1;
                    param.nu = model.Nu ?? 0;
                    param.eps = model.Epsilon ?? 0.001;
                    // Every work item in a pass shares that fold's lists, and all items share
                    // trainResults, progress and the single event.
                    System.Threading.ThreadPool.QueueUserWorkItem(SVMHelper.DoWork, new ThreadWorkerParameters(param, trainingSet, testSet, trainResults, progress, events[0]));
                    
                    _logger.Debug(string.Format("Estimating {0} of {1}", index1,parameters.Count ));
                }
            }
            // Returns once the worker that brings Step up to TotalSteps sets the event.
            WaitHandle.WaitAll(events);

            StringBuilder sb = new StringBuilder();
            // Tuple compares by value, so the same pair from different passes ends up in one
            // group. The average therefore covers every pass that produced a result, including the
            // full-set pass.
            var grouped = trainResults.GroupBy(x => new Tuple<double, double>(x.C, x.Gamma)).Select(y => new { Key = y.Key, Average = y.Average(z=>z.Error)}).ToArray();
            foreach (var result in trainResults)
            {
                var g = grouped.First(x => x.Key.Item1 == result.C && x.Key.Item2 == result.Gamma);
                result.AverageError = g.Average;
            }
            // The lowest average error comes first, and among equal averages the model with fewer
            // support vectors comes first.
            foreach (var result in trainResults.OrderBy(o => o.AverageError).ThenBy(o=>o.SupportVectorCount).ToList())
            {
                string a = string.Format("nSV={3}, C={0};gamma={1};average={4}, error={2}, testcount={5}", result.C, result.Gamma, result.Error, result.SupportVectorCount, result.AverageError, result.TestSetCount);
                sb.AppendLine(a);
                _logger.Debug(a);
            }
            message = sb.ToString();

            if (status > -1)
            {
                return (EstimateStatus)status;
            }
            else
            {
                Toolbox.PellaNix.InitializePellaNix.Check();
                return EstimateStatus.Finished;
            }
        }

        /// <summary>
        /// Holds everything one work item needs, because QueueUserWorkItem passes only a single
        /// state object.
        /// </summary>
        private class ThreadWorkerParameters
        {
            public ThreadWorkerParameters(SvmParameter param, List<FeatureVector> trainingset, List<FeatureVector> testset, List<_TrainResults> results, EstimationProgress progress, ManualResetEvent reset)
            {
                SvmParameter = param;
                TrainingSet = trainingset;
                TestSet = testset;
                TrainResults = results;
                EstimationProgress = progress;
                ResetEvent = reset;
            }

            internal SvmParameter SvmParameter { get; private set; }

            internal List<FeatureVector> TrainingSet { get; private set; }

            internal List<FeatureVector> TestSet { get; private set; }

            internal List<_TrainResults> TrainResults { get; private set; }

            internal EstimationProgress EstimationProgress { get; private set; }

            internal ManualResetEvent ResetEvent { get; private set; }
        }

        /// <summary>
        /// Trains on one fold and counts the test vectors it predicts wrongly. Any exception is
        /// swallowed, so that pass adds no result, but the finally block still counts the step;
        /// this lets the count reach TotalSteps even when training fails.
        /// </summary>
        private static void DoWork(object s)
        {
            var parameters = s as ThreadWorkerParameters;
            
            try
            {
                var model = SvmWrapper.Train(SVMHelper._Convert(parameters.TrainingSet.ToArray()), parameters.SvmParameter);

                double error = 0;
                foreach (var item in parameters.TestSet)
                {
                    if (SvmWrapper.Predict(model, SVMHelper.Convert(item)) != item.Classification)
                        error++;
                }
                // The error rate is the number of wrong predictions divided by the test count: 2
                // wrong out of 8 gives 0.25.
                _logger.Debug(string.Format("SvmMachine Error: {0}", (error / parameters.TestSet.Count)));

                // Several workers add to this list at once, and List<T> does not support
                // concurrent writes, so the list itself is locked.
                lock (parameters.TrainResults)
                {
                    parameters.TrainResults.Add(new _TrainResults(parameters.SvmParameter.C, parameters.SvmParameter.gamma, SVMHelper._Convert(model), (error / parameters.TestSet.Count), model.SV.Length, parameters.TestSet.Count));
                }
            }
            catch {

            }
            finally
            {
                // Incrementing and comparing under one lock means exactly one worker sees Step
                // equal TotalSteps and sets the event.
                lock (parameters.EstimationProgress)
                {
                    parameters.EstimationProgress.Step++;
                    if (parameters.EstimationProgress.Step == parameters.EstimationProgress.TotalSteps)
                    {
                        parameters.ResetEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Does the reverse of _MakeModel: it adds support vector, coefficient, entry, constant and
        /// label rows to the context but does not save them. A vector's class comes from the nSV
        /// blocks; with nSV {3, 2}, indexes 0-2 are class 0 and 3-4 are class 1.
        /// </summary>
        public static void WriteModel(Guid svmModelId, SvmModel result, MachineLearningEntities entities)
        {
            for (int index = 0; index < result.l; index++)
            {
                var vector = new SupportVector();

                vector.VectorIndex = index;
                vector.SVMModelId = svmModelId;
                vector.ClassIndex = -1;
                for (int index2 = 0; index2 < result.nSV.Length; index2++)
                {
                    // classStart is the number of vectors in all earlier classes, the offset where
                    // class index2 begins.
                    int classStart = 0;
                    for (int i = 0; i < index2; i++)
                    {
                        classStart += result.nSV[i];
                    }
                    if (index < result.nSV[index2] + classStart)
                    {
                        vector.ClassIndex = index2;
                        break;
                    }
                }
                // An index past the sum of nSV has no class, so the method stops with an
                // exception.
                if (vector.ClassIndex == -1)
                {
                    _logger.Warn("No class found for SupportVector!");
                    throw new InvalidOperationException("No class found for SupportVector!");
                }
                entities.SupportVectors.AddObject(vector);

                // Each vector gets nr_class - 1 coefficients, one from each row of sv_coef.
                for (int index2 = 0; index2 < result.nr_class - 1; index2++)
                {
                    var coef = new SupportVectorCoef();
                    coef.SVMModelId = svmModelId;
                    coef.VectorIndex = index;
                    coef.CoefIndex = index2;
                    coef.Value = result.sv_coef[index2][index];
                    entities.SupportVectorCoefs.AddObject(coef);
                }

                for (int index2 = 0; index2 < result.SV[index].Length; index2++)
                {
                    SvmNode node = result.SV[index][index2];
                    // A node with Index -1 ends the row, so nothing after it is stored.
                    if (node.Index == -1)
                        break;

                    var entry = new SupportVectorEntry();
                    entry.SVMModelId = svmModelId;
                    entry.VectorIndex = index;
                    entry.FeatureIndex = node.Index;
                    entry.Value = node.Value;
                    entities.SupportVectorEntries.AddObject(entry);
                }
            }

            for (int index = 0; index < result.rho.Length; index++)
            {

                DecisionFunctionConstant constant = new DecisionFunctionConstant();
                constant.SVMModelId = svmModelId;
                constant.ConstantIndex = index;
                constant.Value = result.rho[index];
                entities.DecisionFunctionConstants.AddObject(constant);
            }

            // Writes one label row per class, which requires label to have at least nr_class
            // entries.
            for (int index = 0; index < result.nr_class; index++)
            {
                var label = new SVMLabel();
                label.SVMModelId = svmModelId;
                label.labelindex = index;
                label.label = result.label[index];
                entities.SVMLabels.AddObject(label);
            }
        }
    }
}

/*
 * Checks the machine-learning helpers on small synthetic data. A seeded generator builds two
 * far-apart two-feature clusters. These train C-SVC and one-class models, drive the search in
 * Estimate, and feed an export and import through ModelHelper after _FillRows copies a trained
 * model into SVMModel rows. The hidden Markov tests estimate transition matrices from label
 * sequences, including a state never left and a label gap, and smooth a noisy classifier output
 * with BackTrack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.MachineLearning.Logics;
using Toolbox.PellaNix.SVM;
using Xunit;
using Ids = ralvaTra.Signum.MachineLearning.Data.FeatureCalculators;

namespace ralvaTra.Signum.MachineLearning.Tests
{
    public class SvmAndHmmTests
    {
        // Class 0 around (1, 1), class 1 around (5, 5).
        static FeatureVector[] Clusters(int perClass)
        {
            // Seed 7 makes the clusters identical on every run, so predictions and the Estimate
            // result repeat.
            var rnd = new Random(7);
            var result = new List<FeatureVector>();
            for (int i = 0; i < perClass; i++)
            {
                // Each coordinate is the centre plus a value in [-0.5, 0.5), so every point stays
                // within half a unit of (1, 1) or (5, 5).
                result.Add(new FeatureVector(0, new[] { 1 + rnd.NextDouble() - 0.5, 1 + rnd.NextDouble() - 0.5 }, i));
                result.Add(new FeatureVector(1, new[] { 5 + rnd.NextDouble() - 0.5, 5 + rnd.NextDouble() - 0.5 }, i));
            }
            return result.ToArray();
        }

        [Fact]
        public void CSvcTrainedOnTwoClustersPredictsNewPointsWithProbabilities()
        {
            // Train takes gamma then C, as the later Train(..., gamma, c) call shows, so here
            // gamma is 0.5 and C is 10.
            var helper = new SVMHelper { SvmModel = SVMHelper.Train(Clusters(15), 0.5, 10) };

            double[] probabilities;
            Assert.Equal(0.0, helper.Predict(new[] { 1.2, 0.7 }, out probabilities));
            // Probabilities follow the order of the model's label array, not the class values, so
            // class 0's position is looked up before checking that it gets more than half.
            int class0 = Array.IndexOf(helper.SvmModel.label, 0);
            Assert.True(probabilities[class0] > 0.5);
            Assert.Equal(1.0, probabilities.Sum(), 6);
            Assert.Equal(1.0, helper.Predict(new[] { 4.8, 5.3 }));
        }

        [Fact]
        public void OneClassModelAcceptsPointsOfItsClusterAndRejectsFarOnes()
        {
            var cluster = Clusters(15).Where(v => v.Classification == 1).ToArray();
            // Only class 1 points train the model, so (5, 5) lies at its centre and (20, -3) far
            // outside it.
            var helper = new SVMHelper { SvmModel = SVMHelper.TrainOneClass(cluster, 0.5, 0.1) };

            Assert.True(helper.PredictOneClass(new[] { 5.0, 5.0 }));
            Assert.False(helper.PredictOneClass(new[] { 20.0, -3.0 }));
        }

        [Fact]
        public void EstimateFinishesAndListsABestCGammaPairFirst()
        {
            // Only the kernel and SVM type are set, and Estimate reports the C and gamma pairs it
            // tries in its message.
            var svm = new SVMModel { KernelType = (int)KernelType.RBF, SvmType = (int)SvmType.C_SVC };
            var progress = new EstimationProgress();
            string message;

            var status = SVMHelper.Estimate(Clusters(10).ToList(), svm, progress, out message);

            Assert.Equal(EstimateStatus.Finished, status);
            // A finished run must have advanced the progress to its last step.
            Assert.Equal(progress.TotalSteps, progress.Step);
            // best line first: "nSV=.., C=..;gamma=..;average=0, error=.."
            var best = message.Split('\n')[0];
            // The C and gamma parsed from the first line must yield a model that classifies (5.2,
            // 4.9) as class 1.
            var c = double.Parse(best.Split(new[] { "C=" }, StringSplitOptions.None)[1].Split(';')[0]);
            var gamma = double.Parse(best.Split(new[] { "gamma=" }, StringSplitOptions.None)[1].Split(';')[0]);
            Assert.Contains("average=0,", best);
            var helper = new SVMHelper { SvmModel = SVMHelper.Train(Clusters(10), gamma, c) };
            Assert.Equal(1.0, helper.Predict(new[] { 5.2, 4.9 }));
        }

        [Fact]
        public void HiddenMarkovSmoothingRemovesAOneSampleFlip()
        {
            double[] steady;
            var sequence = Enumerable.Repeat(0, 10).Concat(Enumerable.Repeat(1, 10)).Concat(Enumerable.Repeat(0, 10)).ToList();
            // Three runs of ten labels, 0s then 1s then 0s, give the transition matrix and the
            // steady-state vector.
            var transitions = HiddenMarkov.EstimateTransitionMatrix(sequence, out steady);
            var hmm = new HiddenMarkov(2, transitions, steady);

            // classifier output: 0 0 0 (1) 0 0 1 1 1 1, the fourth a weak flip
            var classifier = new[] { 0, 0, 0, 1, 0, 0, 1, 1, 1, 1 };
            for (int t = 0; t < classifier.Length; t++)
            {
                // Each step feeds [p0, p1]: p1 is 0.8 where the classifier says 1 and 0.2 where it
                // says 0, and the flip at index 3 gets only 0.6.
                double p1 = t == 3 ? 0.6 : classifier[t] == 1 ? 0.8 : 0.2;
                hmm.Predict(new[] { 1 - p1, p1 });
            }

            // Self-transitions learned from long runs are strong, so a single weak 1 would cost
            // two unlikely switches; BackTrack returns 0 there but keeps the final run of four 1s.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 1, 1, 1, 1 }, hmm.BackTrack());
        }

        [Fact]
        public void TransitionRowOfAStateNeverLeftHoldsNoNaN()
        {
            double[] steady;
            // class 1 appears only last, so nothing ever leaves it
            var transitions = HiddenMarkov.EstimateTransitionMatrix(new List<int> { 0, 0, 0, 1 }, out steady);

            // State 1 has no outgoing transitions to divide by, and its row must come back as
            // zeros rather than NaN.
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { transitions[1, 0], transitions[1, 1] });
        }

        [Fact]
        public void TransitionsOfLabelsWithAGapAreAllCounted()
        {
            double[] steady;
            // The transitions are 0 to 0, 0 to 2, 2 to 2 and 2 to 0, so rows 0 and 2 each split
            // 0.5 between states 0 and 2, and state 1 gets nothing.
            var transitions = HiddenMarkov.EstimateTransitionMatrix(new List<int> { 0, 0, 2, 2, 0 }, out steady);

            Assert.Equal(new[] { 0.5, 0.0, 0.5, 0.5, 0.0, 0.5 }, new[] { transitions[0, 0], transitions[0, 1], transitions[0, 2], transitions[2, 0], transitions[2, 1], transitions[2, 2] });
            // The expected steady vector is 0.5 for states 0 and 2, not their raw label
            // frequencies 0.6 and 0.4.
            Assert.Equal(new[] { 0.5, 0.0, 0.5 }, steady);
        }

        [Fact]
        public void ModelExportedToXmlAndImportedPredictsTheSame()
        {
            var trained = SVMHelper.Train(Clusters(15), 0.5, 10, 0);
            var svm = new SVMModel { SVMModelId = Guid.NewGuid(), KernelType = (int)KernelType.RBF, SvmType = (int)SvmType.C_SVC, Gamma = 0.5, C = 10 };
            // Copies the trained model's arrays into the SVMModel row objects that
            // ModelHelper.Export serializes.
            _FillRows(svm, trained);
            var model = new Model { ModelId = Guid.NewGuid(), ModelTypeId = MachineLearningModelTypes.SVM, Name = "clusters" };
            var problem = Problem.CreateProblem(Guid.NewGuid(), "clusters", 2, Ids.HeartRateFeatures);

            // Export yields one string for the model, SVM data and problem; Import splits it back
            // into three, with the SVM data returned as an object later cast to SVMModel.
            string xml = ModelHelper.Export(model, svm, problem);
            Model importedModel;
            object extra;
            Problem importedProblem;
            ModelHelper.Import(xml, out importedModel, out extra, out importedProblem);

            Assert.Equal(model.ModelId, importedModel.ModelId);
            Assert.Equal(problem.ProblemId, importedProblem.ProblemId);
            var original = new SVMHelper { SvmModel = trained };
            var imported = new SVMHelper((SVMModel)extra);
            // Points near each cluster and two between them must get identical predictions, which
            // depends on every vector, coefficient and constant surviving the trip.
            foreach (var point in new[] { new[] { 1.0, 1.4 }, new[] { 5.5, 4.6 }, new[] { 3.1, 2.8 }, new[] { 2.6, 3.4 } })
                Assert.Equal(original.Predict(point), imported.Predict(point));
        }

        [Fact]
        public void ImportOfTextWithoutSeparatorsIsRejected()
        {
            Model m;
            object e;
            Problem p;
            Assert.Throws<System.IO.InvalidDataException>(() => ModelHelper.Import("<Model />", out m, out e, out p));
        }

        [Fact]
        public void SvmHmmWithoutItsExecutableFailsToStart()
        {
            // Train is expected to fail with Win32Exception when no executable exists to start.
            Assert.Throws<Win32Exception>(() => SVMHMMHelper.Train("train.dat", "model.dat", 1.0));
        }

        // The rows SVMHelper.WriteModel stores for a trained model, as read back into an SVMModel.
        static void _FillRows(SVMModel svm, SvmModel m)
        {
            // Support vectors are stored grouped by class, the nSV[i] vectors of class i one after
            // another.
            var vectors = new List<SupportVector>();
            var coefs = new List<SupportVectorCoef>();
            var entries = new List<SupportVectorEntry>();
            // first is the index of class i's first vector: with nSV = {3, 4}, class 0 covers
            // vectors 0 to 2 and class 1 covers vectors 3 to 6.
            for (int i = 0, first = 0; i < m.nr_class; first += m.nSV[i], i++)
                for (int v = first; v < first + m.nSV[i]; v++)
                {
                    vectors.Add(new SupportVector { VectorIndex = v, ClassIndex = i });
                    // Each vector has nr_class - 1 coefficients, which is one with two classes.
                    for (int k = 0; k < m.nr_class - 1; k++)
                        coefs.Add(new SupportVectorCoef { VectorIndex = v, CoefIndex = k, Value = m.sv_coef[k][v] });
                    // Nodes with index -1 are left out, so only real feature entries are stored.
                    entries.AddRange(m.SV[v].Where(n => n.Index != -1).Select(n => new SupportVectorEntry { VectorIndex = v, FeatureIndex = n.Index, Value = n.Value }));
                }
            svm.SupportVectors = vectors.ToArray();
            svm.SupportVectorCoefs = coefs.ToArray();
            svm.SupportVectorEntries = entries.ToArray();
            // rho and label are stored with their array position as index, so their order is kept
            // for import.
            svm.DecisionFunctionConstants = m.rho.Select((r, i) => new DecisionFunctionConstant { ConstantIndex = i, Value = r }).ToArray();
            svm.SupportLabels = m.label.Select((l, i) => new SVMLabel { labelindex = i, label = l }).ToArray();
        }
    }
}

/*
 * Holds every field of an SvmModel and its SvmParameter as flat public properties, plus scaling
 * and Markov data, so the model can be stored and rebuilt. LoadFromSvmModel copies values in and
 * ToSvmModel builds a new SvmModel from them. Arrays are assigned by reference in both directions,
 * so the source and the result share them.
 */
using System;
using Toolbox.PellaNix.SVM;

namespace ralvaTra.Signum.MachineLearning.Logics {
	public class SleepSvmModel {
		public int FreeSV { get; set; }
		public int Length { get; set; }
		public int[] Classes { get; set; }
		public int NoClasses { get; set; }
		public int[] NoSV { get; set; }
		public SvmNode[][] SupportVectors { get; set; }
		public double[][] SVCoefs { get; set; }
		/// <summary>
		/// ScalingInfo, TransitionProbabilities and StateProbabilities are not touched by either
		/// conversion method, so callers set and read them directly.
		/// </summary>
		public Tuple<double, double>[] ScalingInfo { get; set; }
		public double[][] TransitionProbabilities { get; set; }
		public double[] StateProbabilities { get; set; }
		public double[] Rho { get; set; }
		public double[] ProbA { get; set; }
		public double[] ProbB { get; set; }
		public double C { get; set; }
		public double CacheSize { get; set; }
		public double Coef0 { get; set; }
		public int Degree { get; set; }
		public double Epsilon { get; set; }
		public double Gamma { get; set; }
		public KernelType KernelType { get; set; }
		public int NoWeight { get; set; }
		public double Nu { get; set; }
		public double P { get; set; }
		public int Probability { get; set; }
		public int Shrinking { get; set; }
		public SvmType SvmType { get; set; }
		public double[] Weight { get; set; }
		public int[] WeightLabel { get; set; }

		/// <summary>
		/// Overwrites every mirrored property; the three extra properties keep whatever values they
		/// had.
		/// </summary>
		public void LoadFromSvmModel(SvmModel model) {
			this.C = model.param.C;
			this.CacheSize = model.param.cache_size;
			this.Classes = model.label;
			this.Coef0 = model.param.coef0;
			this.Degree = model.param.degree;
			this.Epsilon = model.param.eps;
			this.FreeSV = model.free_sv;
			this.Gamma = model.param.gamma;
			this.KernelType = model.param.kernel_type;
			this.Length = model.l;
			this.NoClasses = model.nr_class;
			this.NoSV = model.nSV;
			this.NoWeight = model.param.nr_weight;
			this.Nu = model.param.nu;
			this.P = model.param.p;
			this.ProbA = model.probA;
			this.ProbB = model.probB;
			this.Probability = model.param.probability;
			this.Rho = model.rho;
			this.Shrinking = model.param.shrinking;
			this.SupportVectors = model.SV;
			this.SVCoefs = model.sv_coef;
			this.SvmType = model.param.svm_type;
			this.Weight = model.param.weight;
			this.WeightLabel = model.param.weight_label;
		}

		/// <summary>
		/// Builds a fresh SvmModel and SvmParameter on each call, but arrays such as SV, sv_coef
		/// and rho are the same instances this object holds. Changing an element in one therefore
		/// changes it in the other.
		/// </summary>
		public SvmModel ToSvmModel() {
			return new SvmModel() {

				free_sv = this.FreeSV,
				l = this.Length,
				label = this.Classes,
				nr_class = this.NoClasses,
				nSV = this.NoSV,
				param = new SvmParameter() {
					C = this.C,
					cache_size = this.CacheSize,
					coef0 = this.Coef0,
					degree = this.Degree,
					eps = this.Epsilon,
					gamma = this.Gamma,
					kernel_type = this.KernelType,
					nr_weight = this.NoWeight,
					nu = this.Nu,
					p = this.P,
					probability = this.Probability,
					shrinking = this.Shrinking,
					svm_type = this.SvmType,
					weight = this.Weight,
					weight_label = this.WeightLabel
				},
				probA = this.ProbA,
				probB = this.ProbB,
				rho = this.Rho,
				sv_coef = this.SVCoefs,
				SV = this.SupportVectors
			};
		}

		public void Scale(double[] features) {

		}
	}
}

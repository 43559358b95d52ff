/*
 * Decodes a sequence of hidden states from per-step class probabilities with a Viterbi-style pass.
 * Each call to PredictEmission, Predict or Predict2 is one time step: it scores every state from
 * its best predecessor in the previous normalized scores, appends the raw scores to _V and the
 * predecessors to _ptr, and normalizes into _lastProb. BackTrack walks those lists backwards into
 * a state path and clears them. Predict3, Predict4 and Predict5 form a separate greedy look-ahead
 * decoder with its own history fields, returning one state per call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Toolbox.PellaNix;
using System.Collections.Generic;

namespace ralvaTra.Signum.MachineLearning.Logics {
	public class HiddenMarkov {
		#region Fields
		double[,] _transitionProb;
		double[] _steadyStateProb;
		double[] _lastProb;
		double[] _initialProb;

		/// <summary>
		/// _V[s] holds the raw score of state s at each step and _ptr[s] the predecessor chosen for
		/// it, so both grow by one entry per step for every state.
		/// </summary>
		List<double>[] _V;
		List<int>[] _ptr;
		/// <summary>
		/// Weight of the prior or transition term in Predict2 and the look-ahead scores; the
		/// observed probability gets 1 - 0.75 = 0.25.
		/// </summary>
		double _alpha = 0.75;
		#endregion

		#region Ctor
		public HiddenMarkov(int stateCount, double[,] transitionMatrix, double[] steadyState, double[] initialProb = null) {
			_Reset(stateCount, transitionMatrix, steadyState, initialProb);
		}
		#endregion

		void _Reset(int stateCount, double[,] transitionMatrix, double[] steadyState, double[] initialProb) {
			this._V = new List<double>[stateCount];
			for (int i = 0; i < stateCount; i++) {
				this._V[i] = new List<double>();
			}

			this._ptr = new List<int>[stateCount];
			for (int i = 0; i < stateCount; i++) {
				this._ptr[i] = new List<int>();
			}

			this._transitionProb = transitionMatrix;
			this.StateCount = stateCount;
			this._steadyStateProb = steadyState;
			this._lastProb = new double[StateCount];

			if (initialProb == null) {
				_initialProb = new double[stateCount];
				_initialProb[0] = 1.0;
			} else {
				this._initialProb = initialProb;
			}
		}

		public int StateCount { get; private set; }


		/// <summary>
		/// Divides each probability by that state's steady-state probability, e.g. 0.6 with a
		/// steady state of 0.3 becomes 2.0.
		/// </summary>
		public void Predict(double[] preStateProb) {
			double[] correctedPreEmissionProb = preStateProb.Select((p, k) => p / this._steadyStateProb[k])
				.ToArray();
			PredictEmission(correctedPreEmissionProb);
		}


		public void PredictEmission(double[] emissionProbabilities) {
			double[] retVal = new double[StateCount];
			double[] vec = new double[StateCount];

			// A zero-sum _lastProb, as after construction or BackTrack, marks the first step. That
			// step uses the initial distribution and records each state as its own predecessor.
			if (_lastProb.Sum() == 0.0) {
				//initial state
				for (int j = 0; j < StateCount; j++) {
					retVal[j] = emissionProbabilities[j] * this._initialProb[j];
					this._ptr[j].Add(j);
				}
			} else {
				for (int j = 0; j < StateCount; j++) {
					for (int i = 0; i < StateCount; i++) {
						vec[i] = _transitionProb[i, j] * _lastProb[i];
					}

					// Example with last [0.7, 0.3] and transition rows [0.9, 0.1] and [0.2, 0.8]:
					// state 0 gets 0.63 from state 0 and state 1 gets 0.24 from state 1. Emissions
					// [0.5, 0.5] then give [0.315, 0.12]. IndexOf takes the first predecessor on a
					// tie.
					double max = vec.Max();
					int indexMax = vec.ToList().IndexOf(max);
					retVal[j] = emissionProbabilities[j] * max;
					_ptr[j].Add(indexMax);
				}
			}

			for (int k = 0; k < StateCount; k++) {
				_V[k].Add(retVal[k]);
			}

			//next step
			retVal.NormalizeL1();
			Array.Copy(retVal, _lastProb, StateCount);
		}

		/// <summary>
		/// Same step as PredictEmission, but it blends rather than multiplies: 0.25 times the
		/// observed probability plus 0.75 times the initial or best-predecessor value, so 0.8 and
		/// 0.4 give 0.5.
		/// </summary>
		public void Predict2(double[] preStateProb, out double[] postStateProb) {
			postStateProb = new double[StateCount];
			double[] vec = new double[StateCount];

			if (_lastProb.Sum() == 0.0) {
				//initial state
				for (int j = 0; j < StateCount; j++) {
					postStateProb[j] = (1 - _alpha) * preStateProb[j] + _alpha * this._initialProb[j];
					this._ptr[j].Add(j);
				}
			} else {
				for (int j = 0; j < StateCount; j++) {
					for (int i = 0; i < StateCount; i++) {
						vec[i] = _transitionProb[i, j] * _lastProb[i];
					}

					double max = vec.Max();
					int indexMax = vec.ToList().IndexOf(max);
					postStateProb[j] = (1 - _alpha) * preStateProb[j] + _alpha * max;
					_ptr[j].Add(indexMax);
				}
			}

			for (int k = 0; k < StateCount; k++) {
				_V[k].Add(postStateProb[k]);
			}

			//next step
			postStateProb.NormalizeL1();
			Array.Copy(postStateProb, _lastProb, StateCount);
		}


		/// <summary>
		/// Restarts the chain from the steady-state distribution without clearing _V or _ptr, so
		/// the next step takes the transition branch rather than the initial one.
		/// </summary>
		public void Reset() {
			Array.Copy(this._steadyStateProb, _lastProb, StateCount);
		}


		/// <summary>
		/// Starts at the state with the highest score at the last step and follows _ptr back, since
		/// _ptr[s][k] holds the predecessor of state s at step k.
		/// </summary>
		public int[] BackTrack() {
			try {
				int stepCount = _V[0].Count;
				int[] retVal = new int[stepCount];
				retVal[stepCount - 1] = _GetMax(stepCount - 1);
				for (int k = stepCount - 1; k > 0; k--) {
					retVal[k - 1] = _Ptr(retVal[k], k);
				}
				return retVal;
			} finally {
				// Runs even when the walk throws, as it does with no recorded steps. The old
				// _lastProb becomes the new initial distribution, so the next sequence starts
				// where this one ended; _Reset allocates a fresh zeroed _lastProb, so the old
				// array is no longer written.
				_Reset(this.StateCount, this._transitionProb, _steadyStateProb, _lastProb);
			}
		}

		int _Ptr(int k, int t) {
			return _ptr[k][t];
		}

		int _GetMax(int p) {
			double max = _V[0][p];
			int maxIndex = 0;

			for (int i = 1; i < StateCount; i++) {
				if (max < _V[i][p]) {
					max = _V[i][p];
					maxIndex = i;
				}
			}
			return maxIndex;
		}

		#region Static
		/// <summary>
		/// Shifts the caller's list in place when the smallest label is above zero. Example [1, 2,
		/// 2, 1]: the labels become [0, 1, 1, 0], the count rows [0, 1] and [1, 1] normalize to [0,
		/// 1] and [0.5, 0.5], and probState counts only destinations, giving [1/3, 2/3]. An empty
		/// list makes Min throw.
		/// </summary>
		public static double[,] EstimateTransitionMatrix(List<int> classSequence, out double[] probState) {
			int min = classSequence.Min();
			//number of classes, labels missing in a gap included, so each label keeps its own state
			int noClasses = classSequence.Max() - min + 1;

			// Shifts labels so the smallest becomes 0.
			if (min > 0) {
				for (int i = 0; i < classSequence.Count; i++) {
					classSequence[i] -= min;
				}
			}

			var transitionMatrix = new double[noClasses, noClasses];
			probState = new double[noClasses];

			//temporal step - leave iterated!
			for (int t = 1; t < classSequence.Count(); t++) {
				if (classSequence[t - 1] < noClasses && classSequence[t] < noClasses) {
					transitionMatrix[classSequence[t - 1], classSequence[t]] += 1;
					probState[classSequence[t]]++;
				}
			}
			probState.NormalizeL1();

			//make rows sum to 1.
			var rows = Enumerable.Range(0, noClasses);
			var sums = new double[noClasses];
			// Each task reads and writes only its own row.
			Parallel.ForEach(rows, (row) => {
				double sum = 0;
				for (int k = 0; k < noClasses; k++) {
					sum += transitionMatrix[row, k];
				}
				sums[row] = sum;
			});
			Parallel.ForEach(rows, (row) => {
				// A row that was never left sums to zero and stays all zero.
				if (sums[row] == 0) {
					return;
				}
				for (int k = 0; k < noClasses; k++) {
					transitionMatrix[row, k] /= sums[row];
				}
			});

			return transitionMatrix;
		}
		#endregion

		/// <summary>
		/// Tries every pair (x2, x3) after the last chosen state _x1 and returns the x2 of the best
		/// score. That state belongs to the probabilities held in _p2 from the previous call, which
		/// on the first call is the initial distribution. If no score exceeds zero, state 0 is
		/// returned.
		/// </summary>
		public int Predict3(double[] p3) {
			if (_p2 == null) {
				_p2 = new double[StateCount];
				Array.Copy(this._initialProb, _p2, StateCount);
			}

			double max = 0;
			int maxX = 0;

			for (int x2 = 0; x2 < StateCount; x2++) {
				for (int x3 = 0; x3 < StateCount; x3++) {
					double score = _Evaluate(_p1, _p2, p3, _x1, x2, x3);
					if (score > max) {
						max = score;
						maxX = x2;
					}
				}
			}

			//next steap
			_x1 = maxX;
			// The chosen state and its probability become the fixed start of the next window, and
			// p3 becomes the next candidate row.
			_p1 = _p2[maxX];
			Array.Copy(p3, _p2, StateCount);

			return maxX;
		}

		#region 3rd order
		//depth 2
		public int Predict4(double[] p4) {
			// Same as Predict3 one step deeper, so the result lags two calls and each call scores
			// StateCount cubed paths, 125 for five states.
			if (_p2 == null) {
				_p2 = new double[StateCount];
				Array.Copy(this._initialProb, _p2, StateCount);
			}

			if (_p3 == null) {
				_p3 = new double[StateCount];
				Array.Copy(this._initialProb, _p3, StateCount);
			}

			double max = 0;
			int maxX = 0;

			for (int x2 = 0; x2 < StateCount; x2++) {
				for (int x3 = 0; x3 < StateCount; x3++) {
					for (int x4 = 0; x4 < StateCount; x4++) {
						double score = _Evaluate(_p1, _p2, _p3, p4, _x1, x2, x3, x4);
						if (score > max) {
							max = score;
							maxX = x2;
						}
					}
				}
			}

			//im on next step - 
			_x1 = maxX;
			_p1 = _p2[maxX];
			//p2 shift
			Array.Copy(_p3, _p2, StateCount);
			//p3=p4 shift
			Array.Copy(p4, _p3, StateCount);

			return maxX;
		}
		//depth 3
		public int Predict5(double[] p5) {
			if (_p2 == null) {
				_p2 = new double[StateCount];
				Array.Copy(this._initialProb, _p2, StateCount);
			}

			if (_p3 == null) {
				_p3 = new double[StateCount];
				Array.Copy(this._initialProb, _p3, StateCount);
			}

			if (_p4 == null) {
				_p4 = new double[StateCount];
				Array.Copy(this._initialProb, _p4, StateCount);
			}

			double max = 0;
			int maxX = 0;

			for (int x2 = 0; x2 < StateCount; x2++) {
				for (int x3 = 0; x3 < StateCount; x3++) {
					for (int x4 = 0; x4 < StateCount; x4++) {
						for (int x5 = 0; x5 < StateCount; x5++) {
							double score = 0;
							score = _Evaluate(_p1, _p2, _p3, _p4, p5, _x1, x2, x3, x4, x5);
							if (score > max) {
								max = score;
								maxX = x2;
							}
						}
					}
				}
			}

			//im on next step - 
			_x1 = maxX;
			_p1 = _p2[maxX];
			//p2 shift
			Array.Copy(_p3, _p2, StateCount);
			//p3 shift
			Array.Copy(_p4, _p3, StateCount);
			//p4 shift
			Array.Copy(p5, _p4, StateCount);

			return maxX;
		}

		/// <summary>
		/// Each level adds 0.25 times the observed probability of its state plus 0.75 times the
		/// transition from the previous state times the previous level's value, starting from p1.
		/// The level values are summed, so deeper paths add more terms.
		/// </summary>
		double _Evaluate(double p1, double[] p2, double[] p3, double[] p4, double[] p5, int x1, int x2, int x3, int x4, int x5) {
			return p1 + (1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1 + (1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1) + (1 - _alpha) * p4[x4] + _alpha * _transitionProb[x3, x4] * ((1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2]
				+ _alpha * _transitionProb[x1, x2] * p1)) + (1 - _alpha) * p5[x5] + _alpha * _transitionProb[x4, x5] * ((1 - _alpha) * p4[x4] + _alpha * _transitionProb[x3, x4] * ((1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1)));
		}

		double _Evaluate(double p1, double[] p2, double[] p3, double[] p4, int x1, int x2, int x3, int x4) {
			return p1 + (1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1 + (1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1) + (1 - _alpha) * p4[x4] + _alpha * _transitionProb[x3, x4] * ((1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1));
		}

		double _Evaluate(double p1, double[] p2, double[] p3, int x1, int x2, int x3) {
			return p1 + (1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1 + (1 - _alpha) * p3[x3] + _alpha * _transitionProb[x2, x3] * ((1 - _alpha) * p2[x2] + _alpha * _transitionProb[x1, x2] * p1);
		}
		#endregion

		/// <summary>
		/// _p2 to _p4 hold the pending rows of the look-ahead window, each filled from _initialProb
		/// on first use. _x1 and _p1 are the last chosen state and its probability, both zero
		/// before the first call.
		/// </summary>
		double[] _p2;
		double[] _p3;
		double[] _p4;

		int _x1;
		double _p1;
	}
}

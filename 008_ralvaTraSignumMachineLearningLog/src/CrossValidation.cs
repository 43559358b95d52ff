/*
 * Splits length items into k folds and shuffles the fold labels in place. Also lists (gamma, C)
 * pairs over powers of two as a parameter grid, with gamma from 2^2 to 2^15 and C from 2^-15 to
 * 2^-5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.PellaNix.SVM;

namespace ralvaTra.Signum.MachineLearning.Logics {
	public class CrossValidation {
		public void ShuffleArray(int[] array) {
			Random rnd = new Random(DateTime.Now.Millisecond);
			int n = array.Length;
			while (n > 1) {
				int k = rnd.Next() % n;
				n--;
				int tmp = array[n];
				array[n] = array[k];
				array[k] = tmp;
			}
		}

		public int[] KFold(int length, int k) {
			var retVal = new int[length];
			double ratio = (double)k / length;
			for (int i = 0; i < length; i++) {
				// With length 10 and k 3, ratio 0.3 gives the labels 0,0,0,1,1,1,2,2,2,2 before
				// the shuffle.
				retVal[i] = (int)Math.Ceiling((i + .9) * ratio) - 1;
			}
			ShuffleArray(retVal);
			return retVal;
		}

		public List<Tuple<double, double>> CGammaGrid {
			get {
				var retVal = new List<Tuple<double, double>>();
				for (double c = Math.Pow(2.0, -15); c <= Math.Pow(2.0, -5); c *= 2) {
					for (double g = Math.Pow(2.0, 2); g <= Math.Pow(2.0, 15); g *= 2) {
						retVal.Add(new Tuple<double, double>(g, c));
					}
				}
				return retVal.ToList();
			}
		}
	}
}

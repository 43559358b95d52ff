/*
 * Evaluates an arithmetic formula made of numbers, + - * /, parentheses, and placeholders {n} that
 * refer to the caller's values by 1-based position. Calc strips spaces, then works in two passes:
 * pieces between "((" and "))", then pieces between single brackets, are each evaluated and
 * replaced by a new placeholder whose value is appended to Values. What remains is a flat string
 * for _PlusMinus, which sums terms, hands products and quotients to _MultiplyDiv and numbers to
 * _GetValue. Example: "((2+3))*4" with no values stores 5 twice, becomes "{2}*4", and gives 20.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Patient.Reports.Parser
{
	public class FormulaCalculator
	{
		public enum CalcOperators
		{
			plus,
			minus,
			div,
			multiply
		}

		/// <summary>
		/// Starts with the caller's values and grows as intermediate results are stored, so {n}
		/// always reads Values[n-1].
		/// </summary>
		public List<double> Values {get;set;}
		private string _formula;
		public FormulaCalculator(string formula, double[] values)
		{
			_formula = formula;
			Values = new List<double>();
			Values.AddRange(values);
		}


		public double Calc()
		{
			// X = {1} + (( (5+0.3) * 1.65) - (( ( (  (1+2) * 30) + 1) * 0.1) * 2) / 24)

			string formulaWithoutSpaces = "";
			// Only ordinary space characters are removed; tabs and other whitespace stay.
			for (int i=0; i < _formula.Length; i++)
			{
				string s = _formula.Substring(i, 1);
				if (s == " ")
					continue;


				formulaWithoutSpaces += s;
			}


			return _EvaluateDoubleParentheses(formulaWithoutSpaces);

		}

		string _makeVariable(double value)
		{
			// The placeholder number is the new count. For example, with two caller values the
			// first stored result becomes {3}.
			string s = "{" + (Values.Count<double>() + 1).ToString() + "}";
			Values.Add(value);
			return s;
		}

		double _EvaluateDoubleParentheses(string formulastub)
		{
			// ((*(1+2)*30)+1)*0.1)*2

			string[] splitter = new string[] { "((", "))"};
			formulastub = formulastub.Trim();
			// The formula needs at least two characters here, because Substring throws on shorter
			// input.
			bool opensWithDoubleParenthesis = formulastub.Substring(0, 2) == "((";
			bool closesWithDoubleParenthesis = formulastub.Substring(formulastub.Length - 2, 2) == "))";
			string[] multikeys = formulastub.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

			string multistr = "";
			for (int i = 0; i < multikeys.Length; i++)
			{
				string multival = multikeys[i].Trim();

				if (String.IsNullOrEmpty(multival))
					continue;

				// One-character pieces are lone operators between groups and are copied unchanged.
				if (multival.Length == 1)
				{
					multistr += multival;
					continue;
				}

				// The first and last pieces are evaluated as a group only when the formula really
				// starts or ends with a double bracket. Middle pieces always sat between "((" and
				// "))", so they are always evaluated.
				if (i == 0)
				{
					if (opensWithDoubleParenthesis)
					{
						multival = "(" + multival + ")";
						multistr = _makeVariable(_EvaluateParentheses(multival));
					}
					else
					{
						multistr = multival;
					}
				}
				else if (i + 1 == (multikeys.Length))
				{
					if (closesWithDoubleParenthesis)
					{
						multival = "(" + multival + ")";
						multistr = multistr + _makeVariable(_EvaluateParentheses(multival));
					}
					else
					{
						multistr += multival;
					}
				}
				else 
				{
					// Make variable 
					multival = "(" + multival + ")";
					multistr = multistr + _makeVariable(_EvaluateParentheses(multival));
				}
			}

			return _EvaluateParentheses(multistr);

		}

		double _EvaluateParentheses(string formulastub)
		{
			// (1+2)*30)+1)*0.1)*2
			

			char[] parentheses = new char[] { '(', ')' };
			formulastub = formulastub.Trim();
			bool opensWithParenthesis = formulastub.Substring(0,1) == "(";
			bool closesWithParenthesis = formulastub.Substring(formulastub.Length -1, 1) == ")";
			// Splitting on every bracket leaves operator pieces and operand pieces. Each bracketed
			// operand piece is evaluated into a placeholder, while a piece that starts with an
			// operator right after a group, such as "*3" after "(a)", is appended unchanged.
			string[] keys = formulastub.Trim().Split(parentheses, StringSplitOptions.RemoveEmptyEntries);


			string thisone = "";
			for (int i = 0; i < keys.Length; i++)
			{
				string val = keys[i].Trim();

				if (String.IsNullOrEmpty(val))
					continue;

				if (val.Length == 1)
				{
					thisone += val;

				}
				else if (i == 0)
				{
					if (opensWithParenthesis)
					{
						thisone = _makeVariable(_PlusMinus(val));
					}
					else 
					{
						thisone = val;
					}
				}
				else if (i + 1 == (keys.Length))
				{
					if (closesWithParenthesis && !_followsGroup(thisone, val))
					{
						thisone = thisone + _makeVariable(_PlusMinus(val));
					}
					else 
					{
						thisone += val;
					}
				}
				else if (_followsGroup(thisone, val))
				{
					thisone += val;
				}
				else
				{

					thisone = thisone + _makeVariable(_PlusMinus(val));
				}
			}



			return _PlusMinus(thisone);


		}

		double _PlusMinus(string formulastub)
		{
			//1+2)*30)+1)*0.1)*2
			char[] plus = new char[] { '+' };
			// Terms are split on '+' and summed; empty terms, such as those from a leading '+',
			// are skipped.
			string[] keys = formulastub.Split(plus, StringSplitOptions.RemoveEmptyEntries);

			double totalVal = 0;

			for (int i = 0; i < keys.Length; i++)
			{
				string val = keys[i].Trim();

				if (String.IsNullOrEmpty(val))
					continue;

				//1) minus
				char[] minus = new char[] { '-' };
				// Empty entries are kept so a leading or doubled minus can be detected. Example:
				// "5--3" splits into "5", "", "3"; this gives 5, then the empty piece sets negate,
				// then 5 - (-3) = 8.
				string[] minifikeys = val.Split(minus, StringSplitOptions.None);
				double minval = 0;
				string pending = "";
				bool negate = false;
				int start = 0;

				for (int j = 0; j < minifikeys.Length; j++)
				{
					// start marks the piece where the current factor begins. Only a factor
					// starting at piece 0 becomes the first value, and every later one is
					// subtracted. For "-3" the empty piece 0 is skipped, so 3 starts at piece 1
					// and the result is 0 - 3.
					if (pending.Length == 0)
						start = j;
					string minifikey = pending + minifikeys[j].Trim();
					pending = "";
					// A minus right after * or / negates the following factor.
					if ((minifikey.EndsWith("*") || minifikey.EndsWith("/")) && j + 1 < minifikeys.Length)
					{
						// The operator piece is carried into the next piece, so "2*-3" is
						// evaluated as "2*3" with negate set, giving -6.
						pending = minifikey;
						negate = !negate;
						continue;
					}
					// An empty part after the first comes from "--": the following term is negative.
					if (minifikey.Length == 0)
					{
						if (j > 0)
							negate = !negate;
						continue;
					}

					double part = _MultiplyDiv(minifikey);
					if (negate)
						part = -part;
					negate = false;

					if (start == 0)
					{
						minval = part;
					}
					else
					{

						minval = minval - part;
					}
				}

				if (i == 0)
				{
					totalVal = minval;
				}
				else
				{
					totalVal = totalVal + minval;
				}

			}

			return totalVal;
		}

		double _MultiplyDiv(string formulastub)
		{
			//2)*30)+1)*0.1)*2
			char[] dele = new char[] { '/' };
			// Pieces split on '/' are applied left to right: the first factor of each later piece
			// divides the running total, and its remaining factors multiply it, so "8/2*3" gives
			// (8/2)*3 = 12. Dividing by zero gives an infinite or NaN double, not an exception.
			string[] keys = formulastub.Split(dele, StringSplitOptions.RemoveEmptyEntries);

			double totalVal = 0;

			for (int i = 0; i < keys.Length; i++)
			{
				string val = keys[i].Trim();
				if (val.Length == 0)
					continue;

				// multiply
				char[] multi = new char[] { '*' };
				string[] minifikeys = val.Split(multi, StringSplitOptions.RemoveEmptyEntries);
				double minval = 0;

				for (int j = 0; j < minifikeys.Length; j++)
				{
					string minifikey = minifikeys[j].Trim();
					if (minifikey.Length == 0)
						continue;

					if (j == 0)
					{
						minval = (i == 0) ? _GetValue(minifikey) : totalVal / _GetValue(minifikey);
					}
					else
					{
						minval = _GetValue(minifikey) * minval;
					}
				}

				totalVal = minval;

			}

			return totalVal;

		}

		double _GetValue(string formulastub)
		{
			// End func, returns the value of the formula stub.
			formulastub = formulastub.Trim();

			if (formulastub.Substring(0, 1) != "{")
			{
				return Convert.ToDouble(formulastub);
			}
			else 
			{
				char[] data = new char[] { '{' };
				string[] keys = formulastub.Trim().Split(data, StringSplitOptions.RemoveEmptyEntries);
				int index = Convert.ToInt32(keys[0].Split('}')[0]);

				return Values[index - 1];
			}
		}

		private bool _followsGroup(string thisone, string val)
		{
			// True when val carries on after a closing bracket, as "*3" in "(a)*3".
			string ops = "+-*/";
			return thisone.Length > 0 && ops.IndexOf(val[0]) >= 0 && ops.IndexOf(thisone[thisone.Length - 1]) < 0;
		}

	}
}

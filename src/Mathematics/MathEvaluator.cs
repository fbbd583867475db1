/*
 * Evaluates an arithmetic and comparison expression to a double. It evaluates the innermost
 * parenthesized groups recursively and splices each result back in as text. It then splits the
 * flat string into numbers and operators and folds unary minus and two-character comparisons.
 * Three left-to-right passes reduce * and /, then + and -, then comparisons, which yield 1 or 0.
 */
using System;
using System.Collections;

namespace Beldavia.Mathematics
{
	public class MathEvaluator
	{
		public static double EvaluateEquation(string eq)
		{
			ArrayList terms = new ArrayList();

			// Lowercasing first makes true and false match in any letter case.
			eq = eq.Replace(" ", "");
			eq = eq.ToLower().Replace("true", "1");
			eq = eq.ToLower().Replace("false", "0");

			int end = -1;

			// The first ')' and the nearest '(' before it always form an innermost pair, so
			// nesting resolves from the inside out.
			while ((end = eq.IndexOf(")")) != -1)
			{
				int start = eq.LastIndexOf("(", end);
				if (start != -1)
				{
					// we found our ending brace
					string newEq = eq.Substring(start + 1, end - start - 1);
					string firstPart = eq.Substring(0, start);
					string secondPart = eq.Substring(end + 1);

					// Adjacent groups multiply, so "2(3)4" becomes "2*3*4".
					if (firstPart.Length > 0 && !IsOperator(firstPart[firstPart.Length - 1]))
					{
						firstPart += "*";
					}

					if (secondPart.Length > 0 && !IsOperator(secondPart[0]))
					{
						secondPart = "*" + secondPart;
					}

					// A negative result splices in as "2*-3", and that minus is later folded into
					// the number.
					eq = firstPart + EvaluateEquation(newEq) + secondPart;
				}
				else
				{
					throw new ApplicationException("Equation \"" + eq + "\"" + "\nmissing startbrace ( for end brace at " + end);
				}
			}

			string current = "";
			// Each operator character becomes its own entry, so "3<=4" yields 3, '<', '=', 4.
			for (int i = 0; i < eq.Length; i++)
			{
				if (IsOperator(eq[i]))
				{
					if (current.Length > 0)
					{
						terms.Add(double.Parse(current));
					}
					current = "";
					terms.Add(eq[i]);
				}
				else
				{
					current += eq[i];
				}
			}

			if (current.Length > 0)
			{
				terms.Add(double.Parse(current));
				current = "";
			}

			// verify valid equation syntax and fix all negative numbers
			object lastOperator = null;

			// After this loop numbers and operators alternate, and the reduction passes below rely
			// on that.
			for (int i = 0; i < terms.Count; i++)
			{
				if (terms[i] is char)
				{
					if (lastOperator != null || i == 0)
					{
						if (terms.Count > i + 1)
						{
							// if the next item is a number and Operator is '-' treat it as a negative number
							if (terms[i + 1] is double)
							{
								// A minus at the start or after another operator negates the next
								// number, so '*', '-', 2 becomes '*', -2.
								if ((char)terms[i] == '-')
								{
									terms[i + 1] = (double)terms[i + 1] * -1;
									terms.RemoveAt(i);
									lastOperator = null;
								}
								else
								{
									// Merges '<', '=' into the string "<=" and stores it in the
									// first operator's slot.
									string doubleOperator = lastOperator + terms[i].ToString();
									switch (doubleOperator)
									{
										case "==":
										case "<=":
										case ">=":
										case "!=":
											terms[i - 1] = doubleOperator;
											terms.RemoveAt(i);
											lastOperator = null;
											break;
										default:
											throw new ApplicationException("Can't have duplicate operators " + lastOperator + " " + terms[i]);
									}
								}
							}
							else
							{
								throw new ApplicationException("Can't have triple operators " + lastOperator + " " + terms[i] + " " + terms[i + 1]);
							}
						}
						else
						{
							// if we are at the end of the equation, then its invalid
							throw new ApplicationException("Can't have duplicate operators at the end of the eq " + lastOperator + " " + terms[i]);
						}
					}
					else
					{
						lastOperator = (char)terms[i];
					}
				}
				else if (terms[i] is double)
				{
					lastOperator = null;
				}
				else
				{
					throw new ApplicationException("equation can only contain operators and numbers " + terms[i] + " " + terms[i].GetType());
				}
			}

			// do multiplication and division first
			for (int i = 1; i < terms.Count; i += 2)
			{
				// After a merge, i steps back so the same slot is checked again, which keeps
				// left-to-right order: 8/2*2 gives 4*2, then 8.
				if (terms[i].Equals('*'))
				{
					terms[i - 1] = (double)terms[i - 1] * (double)terms[i + 1];
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals('/'))
				{
					terms[i - 1] = (double)terms[i - 1] / (double)terms[i + 1];
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
			}

			// then do addition and subtraction
			for (int i = 1; i < terms.Count; i += 2)
			{
				// This pass runs after * and / are reduced, so 2+3*4 is already 2+12 here.
				if (terms[i].Equals('+'))
				{
					terms[i - 1] = (double)terms[i - 1] + (double)terms[i + 1];
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals('-'))
				{
					terms[i - 1] = (double)terms[i - 1] - (double)terms[i + 1];
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
			}

			//then do Conditional operators
			for (int i = 1; i < terms.Count; i += 2)
			{
				// Merged operators are strings while < and > stay chars, so both forms of Equals
				// are needed.
				if (terms[i].Equals("=="))
				{
					terms[i - 1] = (((double)terms[i - 1] == (double)terms[i + 1]) ? 1d : 0d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals("<="))
				{
					terms[i - 1] = (((double)terms[i - 1] <= (double)terms[i + 1]) ? 1d : 0d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals(">="))
				{
					terms[i - 1] = (((double)terms[i - 1] >= (double)terms[i + 1]) ? 1d : 0d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals("!="))
				{
					terms[i - 1] = (((double)terms[i - 1] == (double)terms[i + 1]) ? 0d : 1d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals('<'))
				{
					terms[i - 1] = (((double)terms[i - 1] < (double)terms[i + 1]) ? 1d : 0d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
				else if (terms[i].Equals('>'))
				{
					terms[i - 1] = (((double)terms[i - 1] > (double)terms[i + 1]) ? 1d : 0d);
					terms.RemoveAt(i + 1);
					terms.RemoveAt(i);
					i -= 2;
				}
			}

			// An empty input leaves no terms, so this index throws.
			return (double)terms[0];
		}

		/// <summary>
		/// '=' and '!' count as operators so that they split numbers and can later merge into ==
		/// and !=.
		/// </summary>
		public static bool IsOperator(char c)
		{
			switch (c)
			{
				case '*':
				case '/':
				case '+':
				case '-':
				case '<':
				case '>':
				case '=':
				case '!':
					return true;
				default:
					return false;
			}
		}

	}
}

/*
 * Carries an integer progress percentage to event handlers as a public field; the constructor
 * stores any value unchecked.
 */
using System;

namespace Beldavia.Threading
{
	public class ProgressChangedEventArgs : EventArgs
	{
		public int ProgressPercentage;

		public ProgressChangedEventArgs(int progressPercentage)
		{
			ProgressPercentage = progressPercentage;
		}

		public override string ToString() {
			return base.ToString();		
		}

	}
}

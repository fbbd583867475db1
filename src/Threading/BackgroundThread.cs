using System;

namespace Beldavia.Threading
{		
	/// <summary>
	/// The EventArgs sent with the DoWork event of a BackgroundThread
	/// </summary>
	public class DoWorkEventArgs : EventArgs
	{
		// Fields.
		private	bool _cancel;
		private	long _result;

		/// <summary>
		/// True if the action to be performed after the work is cancelled.
		/// False(default) if the action should be executed after the
		/// doWork is done.
		/// </summary>
		public bool Cancel 
		{
			get 
			{
				return _cancel;
			}
			set 
			{
				_cancel = value;
			}
		}
		

		/// <summary>
		/// A result that may be set by the doWork function which can
		/// then be examined when the doWork is finnshed or cancelled.
		/// </summary>
		public long Result 
		{
			get 
			{
				return _result;
			}
			set 
			{
				_result = value;
			}
		}
		
	}

	/// <summary>
	/// The EventArgs sent with the RunWorkerComplete event of a 
	/// BackgroundThread
	/// </summary>
	public class RunWorkerCompletedEventArgs : DoWorkEventArgs
	{
		/// <summary>
		/// Initializes a new instance of RunWorkerCompleteEventArgs.
		/// </summary>
		/// <param name="args">The DoWorkEventArgs affecting the values of 
		/// the new instance.</param>
		public RunWorkerCompletedEventArgs(DoWorkEventArgs args)
		{
			Cancel = args.Cancel;
			Result = args.Result;
		}
	}
	

}

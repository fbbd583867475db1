/*
 * Flag answers whose combinations name answer sets, so YesNoCancel is 1|4|16 = 21; QuestionHandler
 * receives a sender and QuestionArgs.
 */
using System;
namespace Beldavia.Event{
	[Flags()]
	public enum QuestionAnswer{		
		None	  = 0,
		Yes       = 1,
		YesToAll  = 2,
		No        = 4,
		NoToAll   = 8,
		Cancel    = 16,
		YesNo     = Yes|No,
		YesNoCancel = YesNo|Cancel,
		YesYesToAllNo = Yes|YesToAll|No,
		YesYesToAllNoCancel = YesYesToAllNo|Cancel,
		YesYesToAllNoNoToAllCancel = YesYesToAllNoCancel | NoToAll
	}

	public delegate void QuestionHandler(object sender,QuestionArgs e);
}

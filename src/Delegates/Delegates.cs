/*
 * Generic delegate shapes for one, two or three typed parameters, each in a form returning TRet
 * and a void form.
 */
namespace Beldavia.Delegates{
	public delegate TRet OneParamDelegateWithReturnValue<TRet, TP1>(TP1 param1);
	public delegate void OneParamDelegate<TP1>(TP1 param1);
	public delegate TRet TwoParamDelegateWithReturnValue<TRet, TP1, TP2>(TP1 param1, TP2 param2);
	public delegate void TwoParamDelegate<TP1, TP2>(TP1 param1, TP2 param2);
	public delegate TRet ThreeParamDelegateWithReturnValue<TRet, TP1, TP2, TP3>(TP1 param1, TP2 param2, TP3 param3);
	public delegate void ThreeParamDelegate<TP1, TP2, TP3>(TP1 param1, TP2 param2, TP3 param3);
}

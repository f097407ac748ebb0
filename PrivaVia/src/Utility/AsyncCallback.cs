/*
 * Callback that receives an AsyncResult typed by its argument and result types.
 */
namespace PrivaVia.Utility
{
   public delegate void AsyncCallback<TArgs, TResult>(AsyncResult<TArgs, TResult> asyncResult);
}

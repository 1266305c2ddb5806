/*
 * Wraps a Windows Runtime IAsyncOperation in a .NET Task, finishing a TaskCompletionSource from
 * the operation's Completed event with its result, error or cancellation.
 */
using System.Threading.Tasks;
using Windows.Foundation;

namespace Jalverel.Client_v1._0
{
    public static class AsyncOperationExtentions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> operation)
        {
            var tcs = new TaskCompletionSource<TResult>();
            operation.Completed += (o, s) =>
            {
                // Any status other than these three cases leaves the returned task unfinished.
                switch (operation.Status)
                {
                    case AsyncStatus.Completed:
                        tcs.TrySetResult(operation.GetResults());
                        break;

                    case AsyncStatus.Error:
                        tcs.TrySetException(operation.ErrorCode);
                        break;

                    case AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };

            return tcs.Task;
        }
    }



}

// Stand-in for the host's wait-handle helper (TaldaTor.Shared.Interfaces), written from HintQueue's call.
using System.Threading;
using System.Threading.Tasks;

namespace TaldaTor.Shared.Interfaces
{
	public static class WaitHandleEx
	{
		/// <summary>Completes with true when the handle is signalled; cancelled when the token is.</summary>
		public static Task<bool> WaitOneAsync(WaitHandle handle, CancellationToken cancellationToken)
		{
			var done = new TaskCompletionSource<bool>();
			var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => done.TrySetResult(!timedOut), null, Timeout.Infinite, true);
			var cancel = cancellationToken.Register(() => done.TrySetCanceled());
			done.Task.ContinueWith(_ => { registration.Unregister(null); cancel.Dispose(); });
			return done.Task;
		}
	}
}

// Stand-in for the host's wait-handle helper (TaldaTor.Shared.Interfaces), written from HintQueue's call.
using System.Threading;
using System.Threading.Tasks;

namespace TaldaTor.Shared.Interfaces
{
	public static class WaitHandleEx
	{
		/// <summary>
		/// Completes with true when the handle is signalled; cancelled when the token is. The wait runs on a thread of its own
		/// (Mono's registered pool waits each hold a pool thread for as long as they wait, which starves Task.Run).
		/// </summary>
		public static Task<bool> WaitOneAsync(WaitHandle handle, CancellationToken cancellationToken)
		{
			var done = new TaskCompletionSource<bool>();
			new Thread(() =>
			{
				if (WaitHandle.WaitAny(new[] { handle, cancellationToken.WaitHandle }) == 0) done.TrySetResult(true);
				else done.TrySetCanceled();
			}) { IsBackground = true, Name = "WaitOneAsync" }.Start();
			return done.Task;
		}
	}
}

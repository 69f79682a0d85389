/*
 * Acts as a CancellationTokenSource that invokes a callback with a state object once a delay
 * elapses, unless it is canceled first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Subtitles2 {
    internal sealed class DelayedCancellation : CancellationTokenSource, IDisposable {
        private static Action<Task, object> continuation;
        
        internal DelayedCancellation(ObjectCallback callback, object state, TimeSpan delay) {
            // The delay uses this source's own token, so Cancel ends the delay as canceled and the
            // OnlyOnRanToCompletion continuation does not run.
            Task delayTask = Task.Delay((int)delay.TotalMilliseconds, base.Token);
            // The static delegate is created on first use and reused by later instances.
            if (DelayedCancellation.continuation == null) {
                DelayedCancellation.continuation = OnDelayElapsed;
            }
            delayTask.ContinueWith(DelayedCancellation.continuation, Tuple.Create(callback, state), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        /// <summary>
        /// Disposing cancels, so a callback that has not yet started will not run.
        /// </summary>
        public void Dispose() {
            Cancel();
        }

        private static void OnDelayElapsed(Task task, object state) {
            Tuple<ObjectCallback, object> pair = (Tuple<ObjectCallback, object>)state;
            if (!task.IsCanceled) {
                pair.Item1.Invoke(pair.Item2);
            }
        }
    }
}

/*
 * Queues hint requests by string key, so all callers asking for the same key share one web fetch
 * and each caller's TaskCompletionSource is completed when that fetch ends. Callers enter through
 * AddRequest and ChangePriority, which run one at a time on a single-thread scheduler and change
 * the shared maps under _lockModify: _requests holds the waiting callers per key, and _tasks holds
 * the queued keys per priority. PlaceToQueue signals _hasWork, which wakes the background Run
 * loop. Each pass of Run first collects finished fetches in CheckRunningTasks, then starts either
 * one single fetch or one batch of several keys. Every fetch runs under a linked token built from
 * three sources: disposal, the current session (which CancelAllHintRequests replaces) and a
 * timeout for that fetch. Requests whose Person weak reference has died are dropped each time a
 * key's list is read.
 */
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FTM.Research.Services
{
    /// <summary>
    /// Run starts in the constructor. GetHintFromWebFuncAsync is called for every single fetch.
    /// GetMultipleHintFromWebFuncAsync is optional: while it is null, Run starts only single
    /// fetches.
    /// </summary>
    [DebuggerDisplay("Provider={_providerName} Requests={RequestCount} Tasks={TaskCount} TotalRequest={AllRequestCount}")]
    public sealed class HintQueue : IDisposable
    {
        /// <summary>
        /// Upper bound on single and batch fetches in flight together. CheckRunningTasks waits
        /// while this count is reached, but queued IgnoreLimit keys bypass the wait. The value is
        /// read on every pass, so a change applies from the next loop.
        /// </summary>
        public int MaxRunningTasks { get; set; } = 10;
        /// <summary>
        /// Pause before each single fetch calls the web function. If the token is cancelled during
        /// the pause, the fetch ends Canceled without calling the function. Batch fetches have no
        /// such pause.
        /// </summary>
        public TimeSpan OneTaskPreDelay { get; set; } = TimeSpan.FromSeconds(1);
        /// <summary>
        /// PlaceToQueue sets it when a key is queued, and the Process methods reset it when no
        /// queued key remains. Run sleeps on it while nothing is in flight, and CheckRunningTasks
        /// tests it with WaitOne(0) without blocking.
        /// </summary>
        private readonly ManualResetEvent _hasWork = new ManualResetEvent(false);
        /// <summary>
        /// With a concurrency of one, AddRequest and ChangePriority work items run one after
        /// another in the order they were submitted.
        /// </summary>
        private readonly FTM.Shared.LimitedConcurrencyLevelTaskScheduler _inputTaskScheduler = new FTM.Shared.LimitedConcurrencyLevelTaskScheduler(1, true);
        /// <summary>
        /// Guards _requests, _tasks and the swap of _ignoreLimitWaiter. Monitor locks are
        /// reentrant, so helpers called inside a locked section may take this lock again.
        /// </summary>
        private readonly object _lockModify = new object();
        /// <summary>
        /// Milliseconds, passed to the CancellationTokenSource(int) constructor for each fetch.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// When true, MoveTask cancels a key as soon as its lowest priority becomes Invisible.
        /// </summary>
        private readonly bool _cancelInvisible;
        /// <summary>
        /// Maps a task key to one HintRequestInfo per RequestSource. TryGetRequestsByTaskKey
        /// replaces the stored collection with a pruned copy whenever it reads it.
        /// </summary>
        private IDictionary<string, ICollection<HintRequestInfo>> _requests;
        /// <summary>
        /// Queued keys per priority, in arrival order. A key is kept under the lowest priority
        /// value among its requests. A key leaves this map when its fetch starts, but stays in
        /// _requests until the fetch completes.
        /// </summary>
        private IDictionary<FTM.Shared.Services.HintPriority, List<string>> _tasks;
        /// <summary>
        /// Single fetches in flight, keyed by task key, each with the linked source used to cancel
        /// it. Run creates this map, so it is null until Run has started.
        /// </summary>
        private IDictionary<string, (Task<BaseHintProvider.WebResult> task, CancellationTokenSource cancellationTokenSource)> _runningTasks;
        /// <summary>
        /// Batch fetches in flight, keyed by the batch's task keys joined with ';'.
        /// ProcessMultipleCompletedTasks splits that string back apart to cancel or fail each key.
        /// </summary>
        private IDictionary<string, (Task<IDictionary<string, BaseHintProvider.WebResult>> task, CancellationTokenSource cancellationTokenSource)> _runningMultipleTasks;
        /// <summary>
        /// Number of queued keys across all priorities; it sizes each batch.
        /// </summary>
        private int TaskCount => _tasks.Sum(x => x.Value.Count);
        /// <summary>
        /// Replaced by CancelAllHintRequests, and null while it is being replaced or after Dispose.
        /// Fetch setup then uses an already-cancelled token in its place.
        /// </summary>
        private CancellationTokenSource _sessionCancellationSource = new CancellationTokenSource();
        private CancellationTokenSource _disposingCancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Completed with true when an IgnoreLimit key is queued, so the WhenAny in
        /// CheckRunningTasks wakes even when the limit is reached. It is completed with false and
        /// replaced when the last IgnoreLimit key leaves the queue.
        /// </summary>
        private TaskCompletionSource<bool> _ignoreLimitWaiter = new TaskCompletionSource<bool>();

        /// <summary>
        /// Fetches one request. The token it receives cancels on disposal, on a session reset or on
        /// timeout.
        /// </summary>
        internal Func<BaseHintProvider.HintWebRequest, CancellationToken, Task<BaseHintProvider.WebResult>> GetHintFromWebFuncAsync;
        /// <summary>
        /// Fetches a batch and returns results keyed by request key. Only callers whose key appears
        /// in the returned dictionary are completed from it.
        /// </summary>
        internal Func<IReadOnlyList<BaseHintProvider.HintWebRequest>, CancellationToken, Task<IDictionary<string, BaseHintProvider.WebResult>>> GetMultipleHintFromWebFuncAsync;

        /// <summary>
        /// Run is started at once on the thread pool, so requests can be queued right after
        /// construction.
        /// </summary>
        public HintQueue(int timeout, string providerName = "", bool cancelInvisible = false)
        {
            _cancelInvisible = cancelInvisible;
            _timeout = timeout;

            InitRequests();
            InitTasks();
            Task.Run(() => Run(), _disposingCancellationSource.Token);
        }

        /// <summary>
        /// Cancels disposal first, so Run stops at its next check and later work items receive an
        /// already-cancelled token. Cancelling the session then stops in-flight fetches that are
        /// linked to it. Nulling both fields makes the token getters return cancelled tokens from
        /// then on.
        /// </summary>
        public void Dispose()
        {
            _disposingCancellationSource?.Cancel();
            _disposingCancellationSource?.Dispose();
            _disposingCancellationSource = null;
            _sessionCancellationSource?.Cancel();
            _sessionCancellationSource?.Dispose();
            _sessionCancellationSource = null;
        }

        /// <summary>
        /// Stops in-flight fetches through the old session token, cancels every waiting caller,
        /// empties the queue, and installs a new session. An AddRequest call made while the field
        /// is null captures null, so its work item cancels that caller.
        /// </summary>
        public void CancelAllHintRequests()
        {
            _sessionCancellationSource?.Cancel();
            _sessionCancellationSource?.Dispose();
            _sessionCancellationSource = null;

            lock (_lockModify)
            {
                // Fetches still in flight keep their entries in the running maps. When they end,
                // ProcessCompletedTasks finds no callers for their keys and only removes the
                // entries.
                foreach (var taskCompletionSource in _requests.Values.SelectMany(hintInfos => hintInfos.SelectMany(hintInfo => hintInfo.TaskCompletionSources)))
                {
                    taskCompletionSource.TrySetCanceled();
                }

                foreach (var key in _tasks.Keys)
                {
                    _tasks[key].Clear();
                }

                _requests.Clear();
                // The new source is created inside the lock, so PlaceToQueue sees either the old
                // session or the new one and never a half-reset state.
                _sessionCancellationSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Returns the caller's task at once and queues the work on the single-thread scheduler.
        /// The session is captured now: if CancelAllHintRequests runs before the work item, the
        /// captured source no longer matches and the caller is cancelled instead of queued. Two
        /// calls with the same Key share one fetch and receive the same result.
        /// </summary>
        internal Task<BaseHintProvider.WebResult> AddRequest(BaseHintProvider.HintWebRequest request)
        {
            var taskCompletionSource = new TaskCompletionSource<BaseHintProvider.WebResult>();
            var sessionSource = _sessionCancellationSource;
            Task.Factory.StartNew(
                () =>
                {
                    lock (_lockModify)
                    {
                        if (sessionSource == null || sessionSource != _sessionCancellationSource)
                        {
                            taskCompletionSource.TrySetCanceled();
                            return;
                        }

                        PlaceToQueue(request, taskCompletionSource);
                    }
                },
                GetDisposingCancellationToken(), TaskCreationOptions.None, _inputTaskScheduler);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Each pass collects finished fetches, then starts new ones. The loop waits on _hasWork
        /// only when nothing is in flight. Otherwise it keeps looping, and CheckRunningTasks does
        /// the waiting.
        /// </summary>
        private async void Run()
        {
            _runningTasks = new Dictionary<string, (Task<BaseHintProvider.WebResult>, CancellationTokenSource)>();
            _runningMultipleTasks = new Dictionary<string, (Task<IDictionary<string, BaseHintProvider.WebResult>>, CancellationTokenSource)>();

            try
            {
                var disposingCancellationToken = _disposingCancellationSource.Token;
                while (_runningTasks.Count + _runningMultipleTasks.Count > 0 ||
                       await WaitHandleEx.WaitOneAsync(_hasWork, disposingCancellationToken))
                {
                    disposingCancellationToken.ThrowIfCancellationRequested();

                    await CheckRunningTasks(_runningTasks, _runningMultipleTasks);

                    disposingCancellationToken.ThrowIfCancellationRequested();

                    // Without a batch function only single fetches exist. With one, IgnoreLimit
                    // and Urgent keys are still sent singly so they start without being grouped
                    // into a batch.
                    if (GetMultipleHintFromWebFuncAsync == null)
                    {
                        ProcessOneTasks(_runningTasks);
                    }
                    else if (HasIgnoreLimitTask || HasUrgentTask)
                    {
                        ProcessOneTasks(_runningTasks);
                    }
                    else
                    {
                        ProcessMultipleTasks(_runningMultipleTasks);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // Any other failure cancels every caller and starts Run again on a new task. The
                // new run creates fresh running maps, so fetches from the old run are no longer
                // tracked.
                if (_disposingCancellationSource?.IsCancellationRequested == false)
                {
                    CancelAllHintRequests();
                    Task.Run(() => Run());
                }
            }
        }

        /// <summary>
        /// Takes the first key in priority order and the request with the lowest priority value
        /// among its callers. It starts a fetch for that request unless the key already has one
        /// running, then removes the key from _tasks so it is not picked again while its callers
        /// wait for the result.
        /// </summary>
        private void ProcessOneTasks(IDictionary<string, (Task<BaseHintProvider.WebResult> task, CancellationTokenSource cancellationTokenSource)> runningTasks)
        {
            string taskKey;
            HintRequestInfo request;
            ICollection<HintRequestInfo> requests;
            CancellationTokenSource linkedCancellationSource;
            CancellationTokenSource timeoutCancellationSource;

            lock (_lockModify)
            {
                taskKey = OrderedKeys().FirstOrDefault();
                if (taskKey == null)
                {
                    _hasWork.Reset();
                    return;
                }

                requests = GetRequestsByKey(taskKey);
                if (requests == null)
                {
                    return;
                }

                // Only this request is sent; callers from other sources under the same key receive
                // its result.
                request = requests.OrderBy(x => x.Request.Priority).FirstOrDefault();
            }

            // A queued key whose callers all have dead Person references yields an empty list
            // here, and the key is removed from both maps.
            if (request == null)
            {
                lock (_lockModify)
                {
                    RemoveRequest(taskKey);
                    RemoveTask(taskKey);
                }
            }
            else
            {
                // A key can be queued again while its fetch runs, for example when PlaceToQueue
                // rebuilds the entry after every earlier caller died. No second fetch starts; the
                // running fetch's result goes to whichever callers are present when it ends.
                if (!runningTasks.ContainsKey(taskKey))
                {
                    // The linked source cancels if the queue is disposed, the session is reset (a
                    // session source that is already null yields a cancelled token) or the timeout
                    // elapses.
                    timeoutCancellationSource = new CancellationTokenSource(_timeout);
                    linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(
                            GetDisposingCancellationToken(),
                            _sessionCancellationSource?.Token ?? new CancellationToken(true),
                            timeoutCancellationSource.Token);

                    lock (_lockModify)
                    {
                        // Task.Run with a delegate that returns a Task<T> unwraps it. The
                        // continuation disposes both sources once the fetch ends, whatever the
                        // outcome. The linked source stays stored for CancelTask and
                        // MarkTaskAsCached, so their Cancel calls catch the exception a disposed
                        // source throws.
                        runningTasks.Add(
                            taskKey,
                            (Task.Run(
                                () =>
                                {
                                    var task = GetHintFromWebFuncAsyncWithDelay(request.Request, linkedCancellationSource.Token);
                                    task.ContinueWith(completedTask =>
                                    {
                                        linkedCancellationSource.Dispose();
                                        timeoutCancellationSource.Dispose();
                                    }, CancellationToken.None);

                                    return task;
                                },
                                GetDisposingCancellationToken()),
                                linkedCancellationSource));
                    }
                }

                lock (_lockModify)
                {
                    // Removes the key from the list of its lowest request priority, which is where
                    // PlaceToQueue and MoveTask keep it.
                    RemoveTask(GetPriority(requests), taskKey);
                }
            }
        }

        /// <summary>
        /// If the token cancels during the delay, Task.Delay throws TaskCanceledException, so the
        /// task ends Canceled before the web function is called.
        /// </summary>
        private async Task<BaseHintProvider.WebResult> GetHintFromWebFuncAsyncWithDelay(BaseHintProvider.HintWebRequest request, CancellationToken cancellationToken)
        {
            await Task.Delay(OneTaskPreDelay, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            return await GetHintFromWebFuncAsync(request, cancellationToken);
        }

        /// <summary>
        /// Sends up to max queued keys in one batch call, taking the first request of each key.
        /// Keys whose callers are all dead are dropped instead of sent. The keys leave _tasks once
        /// the batch starts but stay in _requests until it completes.
        /// </summary>
        private void ProcessMultipleTasks(IDictionary<string, (Task<IDictionary<string, BaseHintProvider.WebResult>> task, CancellationTokenSource cancellationTokenSource)> runningMultipleTasks)
        {
            ICollection<HintRequestInfo> requestsToSend = new List<HintRequestInfo>();

            lock (_lockModify)
            {
                // Batch size is TaskCount / 9 clamped to 5–50. For example, 20 queued keys gives
                // 2, raised to 5; 200 gives 22; 1000 gives 111, capped at 50.
                var max = Math.Max(5, Math.Min(50, TaskCount / 9));
                var taskKeys = OrderedKeys().Take(max).ToList();
                if (!taskKeys.Any())
                {
                    _hasWork.Reset();
                    return;
                }

                foreach (var taskKey in taskKeys)
                {
                    var requests = GetRequestsByKey(taskKey);
                    if (requests == null)
                    {
                        return;
                    }

                    // Any one request represents the key, because every caller under it gets the
                    // result.
                    var request = requests.FirstOrDefault();
                    if (request == null)
                    {
                        lock (_lockModify)
                        {
                            RemoveRequest(taskKey);
                            RemoveTask(taskKey);
                        }

                        continue;
                    }

                    requestsToSend.Add(request);
                }
            }

            // PlaceToQueue files each request under request.Key, so these equal the queue keys
            // that were taken.
            var taskKeysToSend = requestsToSend.Select(x => x.Request.Key).ToList();
            if (!requestsToSend.Any())
            {
                return;
            }

            var timeoutCancellationSource = new CancellationTokenSource(_timeout);
            var linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(
                GetDisposingCancellationToken(),
                _sessionCancellationSource?.Token ?? new CancellationToken(true),
                timeoutCancellationSource.Token);

            // The ';'-joined key lets a cancelled or failed batch be traced back to each member
            // key.
            runningMultipleTasks.Add(
                string.Join(";", taskKeysToSend),
                (Task.Run(
                    () =>
                    {
                        var task = GetMultipleHintFromWebFuncAsync(requestsToSend.Select(x => x.Request).ToList(), linkedCancellationSource.Token);
                        task.ContinueWith(completedTask =>
                        {
                            linkedCancellationSource.Dispose();
                            timeoutCancellationSource.Dispose();
                        }, CancellationToken.None);

                        return task;
                    },
                    GetDisposingCancellationToken()),
                    linkedCancellationSource));

            lock (_lockModify)
            {
                foreach (var key in taskKeysToSend)
                {
                    RemoveTask(key);
                }
            }
        }

        /// <summary>
        /// After Dispose the field is null, and an already-cancelled token is returned. That token
        /// makes the StartNew and Task.Run calls skip their delegates and cancels linked sources.
        /// </summary>
        private CancellationToken GetDisposingCancellationToken()
        {
            return _disposingCancellationSource?.Token ?? new CancellationToken(true);
        }

        /// <summary>
        /// Returns at once when an IgnoreLimit key waits, so it starts without delay, or when
        /// nothing is in flight. Otherwise it waits for any fetch or the IgnoreLimit signal, but
        /// only when the limit is reached or no key is queued. It then collects finished fetches
        /// and repeats while the limit is still reached. Example: with MaxRunningTasks 10 and 10
        /// running, it waits; one finishes, 9 remain, and it returns so Run can start another.
        /// </summary>
        private async Task CheckRunningTasks(IDictionary<string, (Task<BaseHintProvider.WebResult> task, CancellationTokenSource cancellationToken)> runningTasks, IDictionary<string, (Task<IDictionary<string, BaseHintProvider.WebResult>> task, CancellationTokenSource cancellationToken)> runningMultipleTasks)
        {
            if (HasIgnoreLimitTask || runningTasks.Count + runningMultipleTasks.Count <= 0)
            {
                return;
            }

            do
            {
                if (runningTasks.Count + runningMultipleTasks.Count >= MaxRunningTasks || !_hasWork.WaitOne(0))
                {
                    await Task.WhenAny(
                        runningTasks.Values.Select(x => x.Item1).Cast<Task>().Concat(
                        runningMultipleTasks.Values.Select(x => x.Item1)).Concat(
                        new[] { _ignoreLimitWaiter.Task }));
                }

                lock (_lockModify)
                {
                    if (runningTasks.Count > 0)
                    {
                        // The ToList snapshot is needed because keys are removed from the
                        // dictionary while the lazy iterator is still being enumerated.
                        foreach (var key in ProcessCompletedTasks(runningTasks.Select(x => new KeyValuePair<string, Task<BaseHintProvider.WebResult>>(x.Key, x.Value.task)).ToList()))
                        {
                            runningTasks.Remove(key);
                        }
                    }

                    if (runningMultipleTasks.Count > 0)
                    {
                        foreach (var key in ProcessMultipleCompletedTasks(runningMultipleTasks.Select(x => new KeyValuePair<string, Task<IDictionary<string, BaseHintProvider.WebResult>>>(x.Key, x.Value.task)).ToList()).ToList())
                        {
                            runningMultipleTasks.Remove(key);
                        }
                    }
                }
            }
            while (runningTasks.Count + runningMultipleTasks.Count >= MaxRunningTasks && !HasIgnoreLimitTask);
        }

        /// <summary>
        /// Lazy iterator: completing callers and removing their entries from _requests happens only
        /// while the caller enumerates it inside the lock. It yields the key of each fetch that has
        /// finished in any way.
        /// </summary>
        private IEnumerable<string> ProcessCompletedTasks(IEnumerable<KeyValuePair<string, Task<BaseHintProvider.WebResult>>> runningTasks)
        {
            foreach (var kvp in runningTasks)
            {
                if (kvp.Value.Status == TaskStatus.RanToCompletion ||
                    kvp.Value.Status == TaskStatus.Canceled ||
                    kvp.Value.Status == TaskStatus.Faulted)
                {
                    // All current callers of the key get the outcome, including those added after
                    // the fetch started. A faulted task's Exception is an AggregateException.
                    var taskCompletionSources = GetRequestsByKey(kvp.Key).SelectMany(x => x.TaskCompletionSources);
                    foreach (var taskCompletionSource in taskCompletionSources)
                    {
                        switch (kvp.Value.Status)
                        {
                            case TaskStatus.RanToCompletion:
                                taskCompletionSource.TrySetResult(kvp.Value.Result);
                                break;
                            case TaskStatus.Canceled:
                                taskCompletionSource.TrySetCanceled();
                                break;
                            case TaskStatus.Faulted:
                                taskCompletionSource.TrySetException(kvp.Value.Exception ?? new Exception("unexpected error"));
                                break;
                        }
                    }

                    RemoveRequest(kvp.Key);
                    yield return kvp.Key;
                }
            }
        }

        /// <summary>
        /// A completed batch resolves callers by the keys in the returned dictionary. A cancelled
        /// or faulted batch fails every key named in the joined batch key.
        /// </summary>
        private IEnumerable<TKey> ProcessMultipleCompletedTasks<TKey>(IEnumerable<KeyValuePair<TKey, Task<IDictionary<string, BaseHintProvider.WebResult>>>> runningMultipleTasks)
        {
            foreach (var kvp in runningMultipleTasks)
            {
                var task = kvp.Value;
                if (task.Status == TaskStatus.RanToCompletion ||
                    task.Status == TaskStatus.Canceled ||
                    task.Status == TaskStatus.Faulted)
                {
                    switch (task.Status)
                    {
                        case TaskStatus.RanToCompletion:
                            foreach (var valuePair in task.Result)
                            {
                                var taskCompletionSources = GetRequestsByKey(valuePair.Key).SelectMany(x => x.TaskCompletionSources);
                                foreach (var taskCompletionSource in taskCompletionSources)
                                {
                                    taskCompletionSource.TrySetResult(valuePair.Value);
                                }

                                RemoveRequest(valuePair.Key);
                            }

                            break;
                        case TaskStatus.Canceled:
                            foreach (var requestKey in kvp.Key.ToString().Split(';'))
                            {
                                var taskCompletionSources = GetRequestsByKey(requestKey).SelectMany(x => x.TaskCompletionSources);
                                foreach (var taskCompletionSource in taskCompletionSources)
                                {
                                    taskCompletionSource.TrySetCanceled();
                                }

                                RemoveRequest(requestKey);
                            }

                            break;
                        case TaskStatus.Faulted:
                            foreach (var requestKey in kvp.Key.ToString().Split(';'))
                            {
                                var taskCompletionSources = GetRequestsByKey(requestKey).SelectMany(x => x.TaskCompletionSources);
                                foreach (var taskCompletionSource in taskCompletionSources)
                                {
                                    taskCompletionSource.TrySetException(task.Exception ?? new Exception("unexpected error"));
                                }

                                RemoveRequest(requestKey);
                            }

                            break;
                    }

                    yield return kvp.Key;
                }
            }
        }

        /// <summary>
        /// AddRequest already holds the lock, which is taken again here. The session's hash code is
        /// compared across the lock to detect a reset. A new key, or one whose earlier callers all
        /// died, gets a fresh entry queued under its own priority. An existing key merges the
        /// caller and moves the key if its lowest priority changes. Lower enum values are served
        /// first.
        /// </summary>
        private void PlaceToQueue(BaseHintProvider.HintWebRequest request, TaskCompletionSource<BaseHintProvider.WebResult> taskCompletionSource)
        {
            var sessionToken = _sessionCancellationSource?.GetHashCode();

            lock (_lockModify)
            {
                if (sessionToken != _sessionCancellationSource?.GetHashCode())
                {
                    taskCompletionSource.TrySetCanceled();
                    return;
                }

                if (!TryGetRequestsByTaskKey(request.Key, out var requests) || !requests.Any())
                {
                    // Clears any stale queue entry so the key is not listed twice.
                    RemoveRequest(request.Key);
                    RemoveTask(request.Key);
                    requests = new List<HintRequestInfo> { new HintRequestInfo { Request = request, TaskCompletionSources = new List<TaskCompletionSource<BaseHintProvider.WebResult>> { taskCompletionSource } } };
                    AddRequests(request.Key, requests);
                    AddTask(request.Priority, request.Key);
                }
                else
                {
                    var prevPriority = GetPriority(requests);
                    // One HintRequestInfo per RequestSource. A repeat from the same source joins
                    // its waiters, and the newest priority replaces the old one in either
                    // direction.
                    var requestInfo = requests.FirstOrDefault(x => x.Request.RequestSource == request.RequestSource);
                    if (requestInfo == null)
                    {
                        requests.Add(new HintRequestInfo { Request = request, TaskCompletionSources = new List<TaskCompletionSource<BaseHintProvider.WebResult>> { taskCompletionSource } });
                    }
                    else if (requestInfo.Request.Priority == request.Priority)
                    {
                        requestInfo.TaskCompletionSources.Add(taskCompletionSource);
                    }
                    else
                    {
                        requestInfo.Request.Priority = request.Priority;
                        requestInfo.TaskCompletionSources.Add(taskCompletionSource);
                    }

                    var min = GetPriority(requests);
                    if (prevPriority != min)
                    {
                        // MoveTask re-queues only if the key is still queued under prevPriority. A
                        // key whose fetch has started stays out of the queue.
                        MoveTask(request.Key, prevPriority, min);
                    }
                }

                // Set even when the caller merged into an existing key, so Run looks at the queue
                // again.
                _hasWork.Set();
            }
        }

        /// <summary>
        /// Runs on the same scheduler as AddRequest, so it applies after requests submitted
        /// earlier. Only the request from requestSource changes. The key moves only if its lowest
        /// priority changes, and with _cancelInvisible a move to Invisible cancels the key.
        /// </summary>
        public void ChangePriority(string taskKey, FTM.Shared.Services.HintPriority priority, FTM.Shared.Services.HintRequestSource requestSource)
        {
            Task.Factory.StartNew(() =>
            {
                lock (_lockModify)
                {
                    if (!TryGetRequestsByTaskKey(taskKey, out var requests))
                    {
                        return;
                    }

                    var min = GetPriority(requests);

                    var requestInfo = requests.FirstOrDefault(x => x.Request.RequestSource == requestSource);
                    if (requestInfo == null)
                    {
                        return;
                    }

                    requestInfo.Request.Priority = priority;
                    var newMin = GetPriority(requests);
                    if (min != newMin)
                    {
                        MoveTask(taskKey, min, newMin);
                    }
                }
            },
                GetDisposingCancellationToken(),
                TaskCreationOptions.None,
                _inputTaskScheduler);
        }

        /// <summary>
        /// Creates a list for every enum value, so indexing _tasks by any priority always finds
        /// one.
        /// </summary>
        private void InitTasks()
        {
            _tasks = new Dictionary<FTM.Shared.Services.HintPriority, List<string>>();
            foreach (var hintPriority in Enum.GetValues(typeof(FTM.Shared.Services.HintPriority)).Cast<FTM.Shared.Services.HintPriority>())
            {
                _tasks[hintPriority] = new List<string>();
            }
        }

        /// <summary>
        /// A new IgnoreLimit or Urgent key cancels every key already queued at that same priority,
        /// so at most one key waits at each of these levels. ToList is needed because CancelTask
        /// removes entries from the list being walked.
        /// </summary>
        private void AddTask(FTM.Shared.Services.HintPriority priority, string taskKey)
        {
            if (priority == FTM.Shared.Services.HintPriority.IgnoreLimit ||
                priority == FTM.Shared.Services.HintPriority.Urgent)
            {
                if (_tasks.TryGetValue(priority, out var tasks))
                {
                    foreach (var key in tasks.ToList())
                    {
                        CancelTask(key);
                    }
                }
            }

            _tasks[priority].Add(taskKey);
            if (priority == FTM.Shared.Services.HintPriority.IgnoreLimit)
            {
                _ignoreLimitWaiter.TrySetResult(true);
            }
        }

        /// <summary>
        /// Cancels a running single fetch for the key, if one exists, then cancels its callers and
        /// removes the key from both maps. Batch fetches are not looked up here.
        /// </summary>
        private void CancelTask(string taskKey)
        {
            if (_runningTasks.TryGetValue(taskKey, out var value))
            {
                try
                {
                    value.cancellationTokenSource?.Cancel();
                }
                catch
                {
                    // ignored
                }
            }

            var taskCompletionSources = GetRequestsByKey(taskKey).SelectMany(x => x.TaskCompletionSources);
            foreach (var taskCompletionSource in taskCompletionSources)
            {
                taskCompletionSource.SetCanceled();
            }

            RemoveRequest(taskKey);
            RemoveTask(taskKey);
        }

        /// <summary>
        /// Completes the key's callers with a result obtained elsewhere and cancels any single
        /// fetch still running for it. When that fetch ends, ProcessCompletedTasks finds no callers
        /// left for the key.
        /// </summary>
        public void MarkTaskAsCached(string taskKey, BaseHintProvider.WebResult result)
        {
            lock (_lockModify)
            {
                if (_runningTasks != null && _runningTasks.TryGetValue(taskKey, out var value))
                {
                    try
                    {
                        value.cancellationTokenSource?.Cancel();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // ToList fixes the set of waiters before any of them is completed.
                foreach (var taskCompletionSource in GetRequestsByKey(taskKey).SelectMany(x => x.TaskCompletionSources).ToList())
                {
                    taskCompletionSource.TrySetResult(result);
                }

                RemoveRequest(taskKey);
                RemoveTask(taskKey);
            }
        }

        /// <summary>
        /// Tries every priority in enum value order and stops at the first removal, relying on a
        /// key being queued at most once.
        /// </summary>
        private void RemoveTask(string taskKey)
        {
            foreach (var priority in Enum.GetValues(typeof(FTM.Shared.Services.HintPriority)).Cast<FTM.Shared.Services.HintPriority>())
            {
                if (RemoveTask(priority, taskKey))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// When the last IgnoreLimit key leaves, the waiter is completed with false and replaced,
        /// so later WhenAny calls block again until a new IgnoreLimit key arrives.
        /// </summary>
        private bool RemoveTask(FTM.Shared.Services.HintPriority priority, string taskKey)
        {
            var res = _tasks[priority].Remove(taskKey);
            if (res && priority == FTM.Shared.Services.HintPriority.IgnoreLimit)
            {
                if (!_tasks[FTM.Shared.Services.HintPriority.IgnoreLimit].Any())
                {
                    _ignoreLimitWaiter.TrySetResult(false);
                    _ignoreLimitWaiter = new TaskCompletionSource<bool>();
                }
            }

            return res;
        }

        /// <summary>
        /// With _cancelInvisible, CancelTask removes the key from both maps first. The following
        /// RemoveTask then returns false, so the key is not re-added.
        /// </summary>
        private void MoveTask(string taskKey, FTM.Shared.Services.HintPriority oldPriority, FTM.Shared.Services.HintPriority newPriority)
        {
            if (_cancelInvisible && newPriority == FTM.Shared.Services.HintPriority.Invisible)
            {
                CancelTask(taskKey);
            }

            if (RemoveTask(oldPriority, taskKey))
            {
                AddTask(newPriority, taskKey);
            }
        }

        private bool TryGetTasksByPriority(FTM.Shared.Services.HintPriority value, out List<string> keys)
        {
            return _tasks.TryGetValue(value, out keys);
        }

        /// <summary>
        /// Ascending enum value, and arrival order within each priority. Lazy, so callers enumerate
        /// it while holding the lock.
        /// </summary>
        private IEnumerable<string> OrderedKeys()
        {
            foreach (var priority in Enum.GetValues(typeof(FTM.Shared.Services.HintPriority)).Cast<FTM.Shared.Services.HintPriority>().OrderBy(x => x))
            {
                if (TryGetTasksByPriority(priority, out var keys))
                {
                    foreach (var key in keys)
                    {
                        yield return key;
                    }
                }
            }
        }

        /// <summary>
        /// Read from Run outside any lock, and also inside locked sections, where reentrancy lets
        /// it lock again.
        /// </summary>
        private bool HasIgnoreLimitTask
        {
            get
            {
                lock (_lockModify)
                {
                    return _tasks[FTM.Shared.Services.HintPriority.IgnoreLimit].Any();
                }
            }
        }

        private bool HasUrgentTask
        {
            get
            {
                lock (_lockModify)
                {
                    return _tasks[FTM.Shared.Services.HintPriority.Urgent].Any();
                }
            }
        }

        /// <summary>
        /// One request source's request and every caller task waiting on it.
        /// </summary>
        private class HintRequestInfo
        {
            public BaseHintProvider.HintWebRequest Request { get; set; }

            public ICollection<TaskCompletionSource<BaseHintProvider.WebResult>> TaskCompletionSources { get; set; }
        }

        private void InitRequests()
        {
            _requests = new Dictionary<string, ICollection<HintRequestInfo>>();
        }

        private void AddRequests(string taskKey, ICollection<HintRequestInfo> hintRequestInfos)
        {
            _requests.Add(taskKey, hintRequestInfos);
        }

        private void RemoveRequest(string taskKey)
        {
            _requests.Remove(taskKey);
        }

        private ICollection<HintRequestInfo> GetRequestsByKey(string taskKey)
        {
            if (!TryGetRequestsByTaskKey(taskKey, out var requests))
            {
                return Enumerable.Empty<HintRequestInfo>().ToList();
            }

            return requests;
        }

        /// <summary>
        /// Prunes requests with dead Person references and stores the pruned list back. It returns
        /// true even when the list is now empty, so callers check Any themselves.
        /// </summary>
        private bool TryGetRequestsByTaskKey(string taskKey, out ICollection<HintRequestInfo> requests)
        {
            if (!_requests.TryGetValue(taskKey, out requests))
            {
                return false;
            }

            requests = WhereAlive(requests).ToList();
            _requests[taskKey] = requests;
            return true;
        }

        private IEnumerable<HintRequestInfo> WhereAlive(IEnumerable<HintRequestInfo> requests)
        {
            // Person is a weak reference; a request whose target has been collected counts as
            // dead.
            return requests.Where(request => request.Request.Person.TryGetTarget(out IPerson _));
        }

        /// <summary>
        /// Lowest priority value among the requests. Min on an empty sequence of enum values
        /// throws, so at least one request is required.
        /// </summary>
        private static FTM.Shared.Services.HintPriority GetPriority(IEnumerable<HintRequestInfo> requestInfos)
        {
            return requestInfos.Min(x => x.Request.Priority);
        }
    }
}

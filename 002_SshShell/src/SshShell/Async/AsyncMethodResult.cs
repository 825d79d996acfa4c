/*
 * Runs a delegate or a reflected method on a background worker thread and exposes the run as an
 * IAsyncResult. Construction captures the call, Start hands Execute to the nested thread pool, and
 * End blocks on the completion event before returning the outcome. Worker threads live in a shared
 * static list guarded by one lock. Each worker waits on its own event, runs one assigned operation
 * at a time, and removes itself after an idle 30-second wait. Start must be called before End,
 * because End waits on an event that only Execute sets, and End may be called once per operation.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Collections;

namespace SshShell.Async
{
    /// <summary>
    /// Asynchronous operation results.
    /// </summary>
    internal class AsyncMethodResult : IAsyncResult
    {
        private readonly object _target;
        private readonly string _name;
        private readonly MethodInfo _method;
        private readonly object[] _params;
        private readonly AsyncCallback _callback;
        private readonly object _state;
        private Thread _thread;
        /// <summary>
        /// Signalled once by Execute after the result or error is stored, so anyone waiting on it
        /// or on AsyncWaitHandle sees the final values; End closes it.
        /// </summary>
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);
        private object _result;
        private Exception _error;
        /// <summary>
        /// _completed and _closed are 0/1 flags changed through Interlocked, so the worker thread
        /// and callers see them without taking a lock.
        /// </summary>
        private int _completed;
        private int _closed;

        /// <summary>
        /// Binds to the delegate type's own Invoke method with the delegate as target, so the call
        /// runs through the delegate. The parameter count is not compared here; a mismatch surfaces
        /// later as an error captured by Execute.
        /// </summary>
        public AsyncMethodResult(string name, Delegate invoke, AsyncCallback callback, object state, params object[] parameters)
        {
            _name = name;
            _method = invoke.GetType().GetMethod("Invoke");
            _target = invoke;
            _callback = callback;
            _state = state;
            _params = parameters;
        }

        public AsyncMethodResult(object target, MethodInfo method, AsyncCallback callback, object state, params object[] parameters)
        {
            _name = method.Name;
            _method = method;
            _target = target;
            _callback = callback;
            _state = state;
            _params = parameters;

            // Only the number of parameters is compared, not their types, so a type mismatch shows
            // up as an exception captured in Execute.
            if (_method.GetParameters().Length != _params.Length)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                    "Unable to asynchronously call non-existant method {0}.", _name));
            }
        }

        /// <summary>
        /// Begins asynchronous operation.
        /// </summary>
        public void Start()
        {
            // Keeps the worker that runs the call; pooled threads are reused, so the same Thread
            // can appear in later results.
            _thread = AsyncRunner.Run(Execute);
        }


        private void Execute()
        {
            try
            {
                try
                {
                    // MethodInfo.Invoke wraps exceptions thrown by the called code in
                    // TargetInvocationException. The wrapper is stripped so End yields the
                    // original exception, while reflection errors such as a wrong argument count
                    // are kept as they are.
                    _result = _method.Invoke(_target, _params);
                }
                catch (Exception ex)
                {
                    if (ex is TargetInvocationException && ex.InnerException != null)
                    {
                        _error = ex.InnerException;
                    }
                    else
                    {
                        _error = ex;
                    }
                }
            }
            finally
            {
                // The flag is set and the event signalled before the callback runs, so a callback
                // that calls End does not block.
                Interlocked.Exchange(ref _completed, 1);
                _resetEvent.Set();
                if (_callback != null) _callback(this);
            }
        }

        public object End(object tgt, MethodInfo mInfo)
        {
            // Rejects a result from a different Begin call by comparing the method name, return
            // type and target reference; overloads with the same name and return type are not told
            // apart.
            if (_method.Name != mInfo.Name ||
                _method.ReturnType != mInfo.ReturnType ||
                _target != tgt)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture,
                    "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.",
                    mInfo.Name));
            }

            return End();
        }

        /// <summary>
        /// Ignores tgt and makes no matching check, going straight to End().
        /// </summary>
        public object End(object tgt)
        {
            return End();
        }

        /// <summary>
        /// Ends asyncronous operation and returns result.
        /// </summary>
        public object End()
        {
            // Swapping the flag to 1 lets exactly one caller through, even when several threads
            // call End at once; every later call sees 1 and throws.
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                throw new InvalidOperationException(string.Format(
                    CultureInfo.InvariantCulture,
                    "End{0} can only be called once for each asynchronous operation.",
                    _name));
            }

            _resetEvent.WaitOne();
            // The event is closed here, so AsyncWaitHandle must not be waited on after End
            // returns.
            _resetEvent.Close();
            if (_error != null)
            {
                // A failure is returned rather than thrown: the captured exception takes the place
                // of the result, so the caller has to check the returned object's type.
                return _error;
            }
            return _result;
        }

        internal string Name
        {
            get { return _name; }
        }

        public object AsyncState
        {
            get { return _state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _resetEvent; }
        }

        public bool CompletedSynchronously
        {
            // Work always goes to a pool thread and never runs on the caller's thread.
            get { return false; }
        }

        public bool IsCompleted
        {
            // CompareExchange with equal values acts as an atomic read of the flag.
            get { return Interlocked.CompareExchange(ref _completed, 0, 0) != 0; }
        }

        public Thread ExecutingThread
        {
            get { return _thread; }
        }

        /// <summary>
        /// Static class used to asynchronously run operations. It maintains pool of reusable threads
        /// and shuts down threads that stay idle for a specified amount of time.
        /// </summary>
        private class AsyncRunner
        {
            private static readonly object _sync = new object();
            /// <summary>
            /// Holds every live worker; Run adds workers here, and workers remove themselves when
            /// idle.
            /// </summary>
            private static readonly ArrayList _threads = new ArrayList();

            /// <summary>
            /// Runs specified operation asynchronously in a separate thread.
            /// </summary>
            /// <param name="operation">Operation to run.</param>
            /// <returns>Thread that will execute operation.</returns>
            public static Thread Run(ThreadStart operation)
            {
                lock (_sync)
                {
                    // find free thread
                    RunnerThread runner = null;
                    // Takes the first worker with no assigned operation. The loop resets runner to
                    // null on each busy entry, so runner is null afterwards when all workers are
                    // busy or the list is empty.
                    for (int i = 0; i < _threads.Count; i++)
                    {
                        runner = (RunnerThread)_threads[i];
                        if (runner.Operation == null) break;
                        runner = null;
                    }

                    // if no free thread found, create new thread
                    if (runner == null)
                    {
                        // The worker is added to the list before its thread starts, because
                        // ExecuteAsynchronously finds its own entry by searching for the current
                        // thread and returns at once if the entry is missing.
                        runner = new RunnerThread();
                        _threads.Add(runner);
                        runner.Thread.Start();
                    }

                    // assign operation and resume thread
                    runner.Operation = operation;
                    // The operation is assigned before the event is set, both under _sync. The
                    // worker takes the same lock before reading Operation, so it never sees the
                    // signal without the work.
                    runner.Signal.Set();

                    return runner.Thread;
                }
            }

            // threads on which operations are run (much faster than creating new thread every time)
            private class RunnerThread
            {
                public readonly Thread Thread;
                public ThreadStart Operation;
                public readonly ManualResetEvent Signal;

                public RunnerThread()
                {
                    Thread = new Thread(ExecuteAsynchronously);
                    Signal = new ManualResetEvent(false);
                    Thread.IsBackground = true;
                    Thread.Name = "Asynchronous method runner.";
                }
            }

            // method used to run all asynchronous operations.
            private static void ExecuteAsynchronously()
            {
                // find thread info
                RunnerThread thread = null;
                for (int i = 0; i < _threads.Count; i++)
                {
                    thread = (RunnerThread)_threads[i];
                    if (thread.Thread == Thread.CurrentThread) break;
                    thread = null;
                }
                if (thread == null) return;

                while (true)
                {
                    // Wakes on Signal or after 30 seconds, and both cases are handled by checking
                    // Operation under the lock. Example: a worker that finishes a job and gets
                    // nothing for 30 seconds finds Operation null and exits.
                    thread.Signal.WaitOne(30 * 1000, false);

                    ThreadStart operation;
                    lock (_sync)
                    {
                        operation = thread.Operation;

                        // if there is no work to do, kill thread
                        if (operation == null)
                        {
                            // Removal happens under _sync, so Run cannot choose this worker once
                            // it has decided to exit.
                            thread.Signal.Close();
                            _threads.Remove(thread);
                            break;
                        }
                    }

                    // Runs outside the lock so Run can hand out work to other workers meanwhile;
                    // for AsyncMethodResult this is Execute, which catches exceptions from the
                    // called method.
                    operation();

                    lock (_sync)
                    {
                        // Clearing Operation marks the worker free for Run, and Reset prepares the
                        // next wait. Doing both under _sync means Run never sets a signal that is
                        // then reset.
                        thread.Operation = null;
                        thread.Signal.Reset();
                    }
                }
            }
        }
    }
}

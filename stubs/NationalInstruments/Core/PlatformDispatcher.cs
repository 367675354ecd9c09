// Stand-in for the host framework's dispatcher: runs work on one dedicated thread.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    /// <summary>
    /// Runs work on one dedicated thread, in order. Invoke from that thread runs inline; from any
    /// other thread it queues the work and waits. Work whose validity check answers false is skipped.
    /// </summary>
    public class PlatformDispatcher
    {
        /// <summary>A validity check that always lets the work run.</summary>
        public static readonly Func<bool> AsyncOperationAlwaysValid = () => true;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public PlatformDispatcher(string name)
        {
            _thread = new Thread(Run) { IsBackground = true, Name = name };
            _thread.Start();
        }

        /// <summary>True on the dispatcher's own thread.</summary>
        public bool CheckAccess() => Thread.CurrentThread == _thread;

        public object Invoke(Func<bool> validity, Delegate method, params object[] arguments) => InvokeIfNecessary(validity, method, arguments);

        public void Invoke(Func<bool> validity, Action action) => InvokeIfNecessary(validity, action, null);

        public void Invoke(PlatformDispatcherPriority priority, Action action, string description) => InvokeIfNecessary(AsyncOperationAlwaysValid, action, description);

        public void InvokeIfNecessary(Func<bool> validity, Action action, string description)
        {
            InvokeIfNecessary(validity, (Delegate)action);
        }

        public object InvokeIfNecessary(Func<bool> validity, Delegate method, params object[] arguments)
        {
            if (CheckAccess())
            {
                return validity() ? Call(method, arguments) : null;
            }
            object result = null;
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try
                    {
                        if (validity())
                        {
                            result = Call(method, arguments);
                        }
                    }
                    catch (Exception e)
                    {
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            failure?.Throw();
            return result;
        }

        public void BeginInvoke(Func<bool> validity, Action action, string description)
        {
            _queue.Add(() =>
            {
                try
                {
                    if (validity())
                    {
                        action();
                    }
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    Log.ReportError(0u, e, description);
                }
            });
        }

        public void BeginInvokeIfNecessary(Func<bool> validity, Action action, string description)
        {
            if (CheckAccess())
            {
                if (validity())
                {
                    action();
                }
            }
            else
            {
                BeginInvoke(validity, action, description);
            }
        }

        public Task<T> InvokeAsync<T>(PlatformDispatcherPriority priority, Func<bool> validity, Func<T> function,
            CancellationToken cancellationToken, string description)
        {
            var completion = new TaskCompletionSource<T>();
            Action work = () =>
            {
                try
                {
                    completion.SetResult(validity() ? function() : default(T));
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            };
            if (CheckAccess())
            {
                work();
            }
            else
            {
                _queue.Add(work);
            }
            return completion.Task;
        }

        private static object Call(Delegate method, object[] arguments)
        {
            try
            {
                return method.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private void Run()
        {
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                work();
            }
        }
    }
}

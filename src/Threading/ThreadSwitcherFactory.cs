using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;

namespace Utilities.Threading
{
    /// <summary>
    /// establishes a common ground for ThreadSwitcher retrieval
    /// </summary>
    public static class ThreadSwitcherFactory
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ThreadSwitcherFactory));
        /// <summary>
        /// Maps each thread to the switcher that targets it. The first registration for a thread
        /// wins.
        /// </summary>
        private static Dictionary<Thread, ThreadSwitcher> _dicThreadSynchronizers;
        private static object _objLock;

        private static ThreadSynchronizer _objMainSwitcher;
        private static ThreadSwitcher _objGuiSwitcher;
        private static ThreadSynchronizer _objShellSwitcher;
        private static ThreadSynchronizer _objFSSwitcher;
        private static ThreadSynchronizer _objPluginkitSwitcher;

        /// <summary>
        /// The pool size follows the HTTP connection limit read when the class is first touched.
        /// Changing ServicePointManager.DefaultConnectionLimit later does not resize it.
        /// </summary>
        static int _intWebRequestThreadLimit = ServicePointManager.DefaultConnectionLimit;
        static int _intNextFreeThread = 0;
        
        static List<ThreadSynchronizer> _lstWebRequestSwitchers = null;

        static ThreadSwitcherFactory()
        {
            _dicThreadSynchronizers = new Dictionary<Thread, ThreadSwitcher>();
            _objLock = new object();
      
            // primary threadswitcher for general tasks
            // main switcher should represent our worker thread
            // in case of a GUI implementation, we will register our own worker thread
            lock (_objLock)
            {
                // The named threads start inside the static constructor, on first use of the
                // factory.
                _objMainSwitcher = Create("Worker Thread");
                _objShellSwitcher = Create("Shell Thread");
                _objFSSwitcher = Create("FSWatcher Thread");
                _objPluginkitSwitcher = Create("Pluginkit Thread");

                /* 
                 * Multi Delegate Switchers
                 */
                // we will use an entire range of switchers for tasks that require parallel
                // execution
                _lstWebRequestSwitchers = new List<ThreadSynchronizer>();
                // If the limit is 0 the list stays empty, and every NextWebRequestSwitcher call
                // creates a new emergency thread.
                for (int i = 0; i < _intWebRequestThreadLimit; i++)
                {
                    // create a new switcher and remember it in a list.
                    ThreadSynchronizer switcher = Create("WebRequest Thread #" + i);
                    _lstWebRequestSwitchers.Add(switcher);
                }
            }
        }

        /// <summary>
        /// factory instantiation method. avoid directly instantiating new ThreadSynchronizers.
        /// </summary>
        /// <param name="pThreadName"></param>
        /// <returns></returns>
        public static ThreadSynchronizer Create(string pThreadName)
        {
            // Registers the new worker thread so getSwitcherForThread can find this switcher from
            // inside it.
            ThreadSynchronizer ts = new ThreadSynchronizer(pThreadName);
            log.Debug("Creating new Thread: \"" + pThreadName + "\"");
            Register(ts.Thread, ts);
            return ts;
        }

        public static ThreadSynchronizer MainSwitcher
        {
            get
            {
                return _objMainSwitcher;
            }
        }

        public static ThreadSynchronizer ShellSwitcher
        {
            get
            {
                return _objShellSwitcher;
            }
        }
        
        public static ThreadSynchronizer FSSwitcher
        {
            get
            {
                return _objFSSwitcher;
            }
        }

        public static ThreadSynchronizer PluginKit
        {
            get
            {
                return _objPluginkitSwitcher;
            }
        }

        /// <summary>
        /// Since the Utilities dll is not to be context aware, the gui thread has to be provided to the
        /// switcher factory after it has been created. This functionality allows the gui thread to simply
        /// be returned, without registration, while executing a thread-switching function.
        /// </summary>
        public static ThreadSwitcher GuiSwitcher
        {
            get 
            {
                return _objGuiSwitcher;
            }
            set
            {
                _objGuiSwitcher = value;
            }
        }
        
        /// <summary>
        /// Returns a thread from a pool of threads, scrolling through the pool.
        /// </summary>
        public static ThreadSynchronizer NextWebRequestSwitcher
        {
            get
            {
                ThreadSynchronizer objRes = null;

                try
                {
                    lock (_objLock)
                    {
                        // Hands out pool entries round-robin, so with 2 threads the calls return
                        // #0, #1, #0 and so on. An empty list throws here, and the exception is
                        // swallowed.
                        objRes = _lstWebRequestSwitchers[_intNextFreeThread];
                        if (_intNextFreeThread < _lstWebRequestSwitchers.Count - 1)
                        {
                            _intNextFreeThread++;
                        }
                        else
                        {
                            _intNextFreeThread = 0;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Each fallback creates and registers a new thread, which is never removed unless
                // disposed explicitly.
                return (objRes != null ? objRes : Create("MultiDelegate Emergency Worker"));
            }
        }

        /// <summary>
        /// Can be used to directly register a Thread and its corresponding ThreadSwitcher. Recommended for
        /// implementations with more than one thread of each ThreadSwitcher instance.
        /// </summary>
        /// <param name="pThread"></param>
        /// <param name="pSynchronizer"></param>
        public static void Register(Thread pThread, ThreadSwitcher pSynchronizer)
        {
            lock (_objLock)
            {
                // A second registration for the same thread is silently ignored.
                if (_dicThreadSynchronizers.ContainsKey(pThread))
                {
                    return;
                }
                _dicThreadSynchronizers[pThread] = pSynchronizer;
            }
        }
        
        public static ThreadSwitcher getSwitcherForThread(Thread pThread)
        {
            lock (_objLock)
            {
                if (!_dicThreadSynchronizers.ContainsKey(pThread))
                {
                    return null;
                }
                return _dicThreadSynchronizers[pThread];
            }
        }
        
        /// <summary>
        /// Returns either the current Switcher, or NULL if not available. Overload for getSwitcherForThread();
        /// </summary>
        /// <returns></returns>
        public static ThreadSwitcher getCurrent()
        {
            return getSwitcherForThread(Thread.CurrentThread);
        }
        
        /// <summary>
        /// Deregisters all instances of the provided ThreadSwitcher from the factory, and disposes of it
        /// if it implements IDisposable.
        /// 
        /// Please note! Under some circumstances, this may attempt to kill the current thread, which will
        /// result in a ThreadAbortException.
        /// </summary>
        /// <param name="pThreadSyncer"></param>
        public static void Dispose(ThreadSwitcher pThreadSyncer)
        {
            // Removes every thread key mapped to this switcher, then disposes it while still
            // holding the lock.
            lock (_objLock)
            {
                List<Thread> lstToRemove = new List<Thread>();

                foreach(KeyValuePair<Thread,ThreadSwitcher> pair in _dicThreadSynchronizers)
                {
                    if (pair.Value.Equals(pThreadSyncer))
                    {
                        lstToRemove.Add(pair.Key);
                    }
                }

                foreach (Thread thr in lstToRemove)
                {
                    _dicThreadSynchronizers.Remove(thr);
                }

                if (pThreadSyncer is IDisposable)
                {
                    ((IDisposable)pThreadSyncer).Dispose();
                }
            }
        }

        /// <summary>
        /// Disposal happens outside the lock so that blocking joins do not hold up other factory
        /// users.
        /// </summary>
        public static void DisposeAll()
        {
            List<IDisposable> lstToDispose = new List<IDisposable>();

            lock (_objLock)
            {
                List<Thread> lstToRemove = new List<Thread>();

                foreach(Thread thread in _dicThreadSynchronizers.Keys)
                {
                    if (_dicThreadSynchronizers[thread] is IDisposable)
                    {
                        IDisposable disposable = (IDisposable)_dicThreadSynchronizers[thread];

                        // disallow deleting of main thread
                        if (!disposable.Equals(MainSwitcher))
                        {
                            lstToDispose.Add(disposable);
                            lstToRemove.Add(thread);
                        }
                    }
                }
                
                foreach(Thread thr in lstToRemove)
                {
                    _dicThreadSynchronizers.Remove(thr);
                }

                // finally, dispose of the MainSwitcher
                Thread mainThr = MainSwitcher.Thread;
                lstToDispose.Add(MainSwitcher);
                _dicThreadSynchronizers.Remove(mainThr);

            } // lock

            foreach (IDisposable disposable in lstToDispose)
            {
                disposable.Dispose();
            }
        }

    } // ThreadSwitcherFactory
} // Utilities.Threading

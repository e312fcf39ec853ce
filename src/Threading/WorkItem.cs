/*
 * A queued call: a delegate, its arguments, and the IAsyncResult that
 * ThreadSynchronizer.beginInvoke returns. The worker thread runs CallBack, which stores the return
 * value. If the delegate throws instead, CallBack raises unhandledExceptionOcurred and stores
 * null. It then marks the item complete and sets a manual-reset event that endInvoke waits on.
 * Completed and MethodReturnedValue are locked on this because the worker writes them while
 * another thread reads them.
 */
using System;
using System.Threading;
using System.Security.Permissions;

namespace Utilities.Threading {
    /// <summary>
    /// Raised by a WorkItem whose method threw, with the method and the arguments it was called with.
    /// </summary>
    public delegate void ExceptionEventHandler(object sender, Exception e, Delegate del, params object[] args);

    [Serializable]
    internal class WorkItem:IAsyncResult {
        public event ExceptionEventHandler unhandledExceptionOcurred;
        
        internal WorkItem(object pAsyncState, Delegate pMethod, params object[] pArgs) {
            _objAsyncState = pAsyncState;
            _delMethod = pMethod;
            _arrArgs = pArgs;
            // Manual-reset, so once set it stays signalled and every waiter, including one that
            // starts after completion, returns at once.
            _objResetEvent = new ManualResetEvent(false);
            _blnCompleted = false;
        }

        private object[] _arrArgs ;
        private object _objAsyncState;
        object IAsyncResult.AsyncState {
            get {
                return _objAsyncState;
            }
        }

        private bool _blnCompleted;

        private Delegate _delMethod;
        private ManualResetEvent _objResetEvent;

        WaitHandle IAsyncResult.AsyncWaitHandle {
            get {
                return _objResetEvent;
            }
        }
        /// <summary>
        /// Always false because CallBack runs on the worker thread, never inline in beginInvoke.
        /// </summary>
        bool IAsyncResult.CompletedSynchronously {
            get {
                return false;
            }
        }
        bool IAsyncResult.IsCompleted {
            get {
                return Completed;
            }
        }
        private bool Completed {
          get {
            lock(this) {
              return _blnCompleted;
            }
          }
          set {
              lock(this) {
                  _blnCompleted = value;
              }
          }
        }

        internal void CallBack() {
          try {
            // DynamicInvoke wraps the method's own exception in a TargetInvocationException, so
            // that wrapper is what the event handler receives.
            MethodReturnedValue = _delMethod.DynamicInvoke(_arrArgs);
          } 
          catch (Exception ex) {
              if (unhandledExceptionOcurred != null)
              {
                  unhandledExceptionOcurred(this, ex, _delMethod, _arrArgs);
              }
              MethodReturnedValue = null;
          }
          // Completed becomes true before the wait handle is set, so a woken waiter sees IsCompleted.
          Completed = true;
          _objResetEvent.Set();
        }

        private object _objMethodReturnedValue;

        internal object MethodReturnedValue {
            get {
                lock(this) {
                    return _objMethodReturnedValue;
                }
            }
            set {
                lock (this) {
                    _objMethodReturnedValue = value;
                }
            }
        }
    }
}

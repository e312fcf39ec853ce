/*
 * Gives a ThreadSwitcher its own dedicated background thread that runs queued delegates one at a
 * time in FIFO order. beginInvoke wraps a delegate and its arguments in a WorkItem, routes its
 * exception event to handleException and queues it on the WorkerThread. invoke does the same, then
 * blocks in endInvoke until the item completes or six minutes pass. WorkerThread.run drains the
 * queue and then waits on an auto-reset event that queueWorkItem signals. kill sets the end flag
 * and wakes the loop, then joins the thread or, when called from that thread, aborts it; Dispose
 * and the finalizer both call kill.
 */
using System;
using System.Threading;
using System.Collections;

using System.Security.Permissions;

namespace Utilities.Threading {
  /// <summary>
  /// This class is for synchronizing threads. The ThreadSynchronizer creates its own worker thread, which becomes the Target thread, and
  /// it is this thread that you switch to when invoking methods through the ThreadSynchronizer.
  /// </summary>
  [SecurityPermission(SecurityAction.Demand, ControlThread=true)]
  public class ThreadSynchronizer : ThreadSwitcher, IDisposable
  {
      /// <summary>
      /// Six minutes in milliseconds: 6 × 60 × 1000 = 360000.
      /// </summary>
      int _intTimeOut = (int)TimeSpan.FromMinutes(6).TotalMilliseconds;

      /// <summary>
      /// The base class compares this with the current thread to decide whether run must switch;
      /// null only if no worker exists.
      /// </summary>
      public override System.Threading.Thread Thread
      {
          get
          {
              if (_objWorkerThread != null)
              {
                  return _objWorkerThread._thdThread;
              }

              return null;
          }
      }

      /// <summary>
      /// The returned WorkItem is the IAsyncResult that endInvoke later casts back, so only results
      /// from this method may be passed there.
      /// </summary>
      protected override IAsyncResult beginInvoke(Delegate pMethod, params object[] pArgs)
      {
          WorkItem objWorkItem = new WorkItem(null, pMethod, pArgs);
          objWorkItem.unhandledExceptionOcurred += new ExceptionEventHandler(WorkItem_UnhandledExceptionOcurred);
          _objWorkerThread.queueWorkItem(objWorkItem);
          return objWorkItem;
      }

      /// <summary>
      /// Forwards to the base handleException, which builds a message naming the thread, method and
      /// arguments and reports it.
      /// </summary>
      void WorkItem_UnhandledExceptionOcurred(object sender, Exception e, Delegate del, params object[] args)
      {
          handleException(e, del, args);
      }

      /// <summary>
      /// The WaitOne result is ignored: if the timeout elapses first, the value read is whatever
      /// the item holds then, null if it has not run. Called on the worker thread itself, this
      /// waits the full timeout, since that thread cannot run the item.
      /// </summary>
      public object endInvoke(IAsyncResult pResult)
      {
          // this will block until the result is ready or the timeout elapses
          pResult.AsyncWaitHandle.WaitOne(_intTimeOut);
          return ((WorkItem)pResult).MethodReturnedValue;
      }
      /// <summary>
      /// The base run calls this only when SwitchRequired, so the caller is never the worker thread
      /// and the wait can finish.
      /// </summary>
      protected override object invoke(Delegate pMethod, params object[] pArgs)
      {
          IAsyncResult result = beginInvoke(pMethod, pArgs);
          return endInvoke(result);
      }

      private WorkerThread _objWorkerThread;
      
      /// <summary>
      /// The worker thread is created and started at once, so a synchronizer is ready to accept
      /// work when the constructor returns.
      /// </summary>
      public ThreadSynchronizer(string pThreadName)
      {
          _objWorkerThread = new WorkerThread(pThreadName);          
      }

      /// <summary>
      /// A synchronizer dropped without Dispose still stops its worker thread and closes its handles.
      /// </summary>
      ~ThreadSynchronizer()
      {
          Dispose();
      }

      /// <summary>
      /// kill returns at once if the thread has already ended.
      /// </summary>
      public void Dispose()
      {
          _objWorkerThread.kill();
      }

      /// <summary>
      /// Owns the thread, its FIFO queue, the wake-up event and the end flag; it holds no reference
      /// back to the synchronizer.
      /// </summary>
      protected internal class WorkerThread
      {
          /// <summary>
          /// Uses the same SyncRoot lock as QueueEmpty and GetNext; Set wakes a waiting loop. An
          /// ObjectDisposedException after kill has closed the event is swallowed.
          /// </summary>
          internal void queueWorkItem( WorkItem pWorkItem )
          {
              lock (_objWorkItemQueue.SyncRoot)
              {
                  try
                  {

                      _objWorkItemQueue.Enqueue(pWorkItem);
                      _objItemAdded.Set();
                  }
                  catch (System.ObjectDisposedException)
                  {
                  }
              }
          }

          /// <summary>
          /// Every field is set before createThread starts run, because run reads the flag, queue
          /// and event immediately.
          /// </summary>
          internal WorkerThread(string pThreadName) {
              _blnEndLoop    = false;
              _thdThread     = null;
              _mtxEndLoopMutex = new Mutex();
              _objItemAdded       = new AutoResetEvent(false);
              _objWorkItemQueue   = new Queue();
              
              createThread(pThreadName);
          }

          public Thread _thdThread;

          private bool _blnEndLoop;
          /// <summary>
          /// Guards _blnEndLoop between kill's thread and the worker; ObjectDisposedException is
          /// swallowed so the flag can still be read or written after the mutex is closed.
          /// </summary>
          private Mutex _mtxEndLoopMutex;
          private bool EndLoop {
            get {
                bool endLoop = false;
                try
                {
                    _mtxEndLoopMutex.WaitOne();
                }
                catch (System.ObjectDisposedException)
                {
                }
                endLoop = _blnEndLoop;
                try
                {
                    _mtxEndLoopMutex.ReleaseMutex();
                }
                catch (System.ObjectDisposedException)
                {
                }
                return endLoop;
              }
              set {
                try
                {
                    _mtxEndLoopMutex.WaitOne();
                }
                catch (System.ObjectDisposedException)
                {
                }
                  _blnEndLoop = value;
                try
                {
                    _mtxEndLoopMutex.ReleaseMutex();
                }
                catch (System.ObjectDisposedException)
                {
                }
              }
          }

          private AutoResetEvent _objItemAdded;
          
          private Queue _objWorkItemQueue;
          /// <summary>
          /// Returns the existing thread if one was already created, so a WorkerThread never starts
          /// a second thread.
          /// </summary>
          private Thread createThread(string pThreadName) {
              if (_thdThread != null) {
                  return _thdThread;
              }
              ThreadStart objThreadStart = new ThreadStart(this.run);
              _thdThread = new Thread(objThreadStart);
              _thdThread.Name = pThreadName;
              // A background thread never keeps the process from exiting.
              _thdThread.IsBackground = true;
              _thdThread.Start();
              return _thdThread; 
          }

          private bool QueueEmpty {
              get {
                  lock (_objWorkItemQueue.SyncRoot) {
                      if (_objWorkItemQueue.Count > 0) {
                          return false;
                      }
                      else {
                          return true;
                      }
                  } // lock
              } // get
          }

          /// <summary>
          /// Gets the first WorkItem to be processed, and removes it from the queue
          /// </summary>
          /// <returns></returns>
          private WorkItem GetNext() {
              // The check and the Dequeue take the lock separately; this holds because only run,
              // on the worker thread, dequeues, so a non-empty queue stays non-empty in between.
              if (QueueEmpty) return null;
              lock (_objWorkItemQueue.SyncRoot)
              {
                  return (WorkItem)_objWorkItemQueue.Dequeue(); 
              }
          }
          /// <summary>
          /// EndLoop is checked before each item, so kill stops the loop between items and anything
          /// still queued is not run.
          /// </summary>
          private void run() 
          {
              while (!EndLoop) 
              { // endless loop, break out when  _endLoop is true
                  while (!QueueEmpty)
                  { // process until queue is empty
                      if (EndLoop)
                      {
                          return;
                      }
                      WorkItem nextWorkItem = GetNext();
                      // CallBack catches the method's exceptions itself, so a failing item does
                      // not end the loop.
                      nextWorkItem.CallBack();
                  } 
                  try
                  {
                      // A Set made while items were running leaves the auto-reset event signalled,
                      // so this returns at once and the queue is checked again; no wake-up is
                      // lost.
                      _objItemAdded.WaitOne();
                  }
                  catch (System.ObjectDisposedException)
                  {
                  }
              } 
          }

          public void kill() 
          {
              if (!_thdThread.IsAlive) {
                  return;
              }

              // The flag is set before Set so the woken loop sees EndLoop and exits.
              EndLoop = true;
              _objItemAdded.Set();
              // The worker cannot join itself, so on that thread the handles are closed and the
              // thread aborts; on any other thread it waits instead.
              if (_thdThread == System.Threading.Thread.CurrentThread)
              {
                  // kill is being called from the worker thread itself, which can't wait for itself,
                  // so the handles are closed before it aborts.
                  _mtxEndLoopMutex.Close();
                  _objItemAdded.Close();
                  _thdThread.Abort();
              }
              else
              {
                  // Waits up to 5000 ms for the loop to finish, then closes both handles whether
                  // or not the thread has ended.
                  _thdThread.Join(5000);
                  if (_mtxEndLoopMutex != null)
                  {
                      _mtxEndLoopMutex.Close();
                  }
                  if (_objItemAdded != null)
                  {
                      _objItemAdded.Close();
                  }
              }
          }
      }//class WorkerThread

  }//class ThreadSynchronizer

  
}//namespace

/*
 * Runs a work delegate on another thread and hands its result or exception back to the thread that
 * created the worker. The constructor captures the creator's switcher, and RunAsync queues DoWork
 * on a worker switcher. DoWork raises the private Completed event, whose handler reposts itself to
 * the original switcher when SwitchRequired is true and only then calls the executeOnComplete
 * callback. DelegateWorker creates a background thread per worker and disposes it after
 * completion, while WebRequestWorker takes ThreadSwitcherFactory.NextWebRequestSwitcher and does
 * not dispose it.
 */
using System;

namespace Utilities.Threading
{
   public class DelegateWorker<D, R, C>
   {
      /// <summary>
      /// The creator's switcher, or MainSwitcher when the constructing thread has none; completion
      /// callbacks run there.
      /// </summary>
      private ThreadSwitcher _objOriginalSyncer;
      private ThreadSynchronizer _objWorkerSyncer;
      private CompleteDelegate _delComplete;
      private C _completeArgs;

      public delegate void CompleteDelegate(R result, Exception ex, C completeArgs);
      private delegate void CompletedEventHandler(R pResult, Exception pEx);
      public delegate R DoWorkDelegate(D doWorkArgs);
      private delegate void delegateParamsDelegate(DoWorkDelegate pDoWork, D pDoWorkArgs);
      private delegate void objectExceptionDelegate(R pResult, Exception pEx);

      private event CompletedEventHandler Completed;

      public DelegateWorker()
      {
         this._objOriginalSyncer = ThreadSwitcherFactory.getCurrent();

         if (this._objOriginalSyncer == null)
         {
            this._objOriginalSyncer = ThreadSwitcherFactory.MainSwitcher;
         }

         // Next(9999) gives 0 to 9998 and only labels the thread name, so two workers can share a
         // name.
         int nRandom = (new Random()).Next(9999);

         this._objWorkerSyncer = ThreadSwitcherFactory.Create("Delegate Worker #" + nRandom);
         // A background thread does not keep the process alive while work is pending.
         this._objWorkerSyncer.Thread.IsBackground = true;
      }

      /// <summary>
      /// Read only when the work completes, so set it before RunAsync; a second call replaces both
      /// the callback and its arguments.
      /// </summary>
      public void executeOnComplete(CompleteDelegate pComplete, C pArgs)
      {
         this._delComplete = pComplete;
         this._completeArgs = pArgs;
      }

      public void RunAsync(DoWorkDelegate pDoWork, D pDoWorkArgs)
      {
         delegateParamsDelegate del = new delegateParamsDelegate(DoWork);
         this.Completed += new CompletedEventHandler(DelegateWorker_Complete);

         this._objWorkerSyncer.runAsync(del, new object[] { pDoWork, pDoWorkArgs });
      }

      private void DoWork(DoWorkDelegate pDoWork, D pDoWorkArgs)
      {
         R result = default(R);
         Exception ex = null;

         try
         {
            result = pDoWork(pDoWorkArgs);
         }
         catch (Exception e)
         {
            // Unwraps exactly one level, so a wrapper exception such as TargetInvocationException
            // is replaced by its inner cause.
            if (e.InnerException == null)
            {
               ex = e;
            }
            else
            {
               ex = e.InnerException;
            }
         }

         // Raised on the worker thread; on failure the result is default(R).
         Completed?.Invoke(result, ex);
      }

      private void DelegateWorker_Complete(R pResult, Exception pEx)
      {
         // The first call arrives on the worker thread, reposts itself with the same arguments and
         // returns, so the callback and disposal happen in the reposted call.
         if (this._objOriginalSyncer != null && this._objOriginalSyncer.SwitchRequired)
         {
            objectExceptionDelegate del = new objectExceptionDelegate(DelegateWorker_Complete);
            this._objOriginalSyncer.runAsync(del, new object[] { pResult, pEx });

            return;
         }

         if (this._delComplete != null)
         {
            // DynamicInvoke wraps any exception the callback throws in a
            // TargetInvocationException.
            this._delComplete.DynamicInvoke(pResult, pEx, _completeArgs);
         }

         if (this._objWorkerSyncer != null)
         {
            // The worker thread is disposed once the callback has run, which ends this worker's
            // use.
            ThreadSwitcherFactory.Dispose(this._objWorkerSyncer);
         }
      }
   }

   public class WebRequestWorker<D, R>
   {
      private ThreadSynchronizer _objOriginalSyncer;
      private ThreadSynchronizer _objWorkerSyncer;
      protected CompleteDelegate _delComplete;

      public delegate void CompleteDelegate(R result, Exception ex);
      private delegate void CompletedEventHandler(R pResult, Exception pEx);
      public delegate R DoWorkDelegate(D doWorkArgs);
      private delegate void delegateParamsDelegate(DoWorkDelegate pDoWork, D pDoWorkArgs);
      private delegate void objectExceptionDelegate(R pResult, Exception pEx);

      private event CompletedEventHandler Completed;

      public WebRequestWorker()
      {
         // There is no MainSwitcher fallback; a null current switcher makes completion run
         // directly on the worker thread.
         this._objOriginalSyncer = (ThreadSynchronizer)ThreadSwitcherFactory.getCurrent();
         this._objWorkerSyncer = ThreadSwitcherFactory.NextWebRequestSwitcher;
      }

      public void executeOnComplete(CompleteDelegate pComplete)
      {
         this._delComplete = pComplete;
      }

      public virtual void RunAsync(DoWorkDelegate pDoWork, D pDoWorkArgs)
      {
         delegateParamsDelegate del = new delegateParamsDelegate(DoWork);
         this.Completed += new CompletedEventHandler(DelegateWorker_Complete);

         this._objWorkerSyncer.runAsync(del, new object[] { pDoWork, pDoWorkArgs });
      }

      private void DoWork(DoWorkDelegate pDoWork, D pDoWorkArgs)
      {
         // The prefix combines a random tag, the worker thread name and the work method's name,
         // and is used only in the console log below.
         string strPrefix = string.Format("[{0}][{1}]: {2} - ",
                                          new Random().Next(1, 9999).ToString(),
                                          this._objWorkerSyncer.ThreadName,
                                          pDoWork.Method.Name);
         R result = default(R);
         Exception ex = null;
         
         try
         {
            result = pDoWork(pDoWorkArgs);
         }
         catch (Exception e)
         {
            // Unlike DelegateWorker, the exception is not unwrapped; it is logged and passed on
            // unchanged.
            ex = e;
            Console.WriteLine(strPrefix + ": Exception!!" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
         }

         if (this.Completed != null)
         {
            this.Completed(result, ex);
         }
      }
      
      private void DelegateWorker_Complete(R pResult, Exception pEx)
      {
         if (this._objOriginalSyncer != null && this._objOriginalSyncer.SwitchRequired)
         {
            objectExceptionDelegate del = new objectExceptionDelegate(DelegateWorker_Complete);
            this._objOriginalSyncer.runAsync(del, new object[] { pResult, pEx });

            return;
         }

         if (this._delComplete != null)
         {
            this._delComplete.DynamicInvoke(pResult, pEx);
         }
      }
   }
}

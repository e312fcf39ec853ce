using System;
using System.Threading;
using System.Security.Permissions;

namespace Utilities.Threading
{
    /// <summary>
    /// Base for running delegates on a given thread: inline when already on that thread, otherwise
    /// marshalled there.
    /// </summary>
    public abstract class ThreadSwitcher
    {
        protected abstract object invoke(Delegate pDel, params object[] pArgs);
        protected abstract IAsyncResult beginInvoke(Delegate pDel, params object[] pArgs);

        /// <summary>
        /// Executes the provided method on the current thread, or on the thread for wich the 
        /// ThreadSynchronizer has been instantiated, if switching the thread is required. 
        /// </summary>
        /// <param name="pDel"></param>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public object run(Delegate pDel, params object[] pArgs)
        {
            try
            {
                if (SwitchRequired)
                {
                    if (Thread.IsAlive)
                    {
                        return invoke(pDel, pArgs);
                    }
                    // somebody is trying to invoke a method on a non-existing thread! return null and be safe
                    return null;
                }
                // if the thread is the same, we can simply execute the method directly
                return pDel.DynamicInvoke(pArgs);
            } 
            catch (Exception ex)
            {
                this.handleException(ex, pDel, pArgs);
            }
            return null;
        }
        
        /// <summary>
        /// Executes the provided method on another thread and does not block.
        /// </summary>
        /// <param name="pDel"></param>
        /// <param name="pArgs"></param>
        public void runAsync(Delegate pDel, params object[] pArgs)
        {
            try
            {
                if (SwitchRequired)
                {
                    if (Thread.IsAlive)
                    {
                        beginInvoke(pDel, pArgs);
                    }
                }
                else
                {
                    pDel.DynamicInvoke(pArgs);
                }
            }
            catch (Exception ex)
            {
                this.handleException(ex, pDel, pArgs);
            }
        }

        public bool SwitchRequired
        {
            get
            {
                // A null Thread never equals the current thread, so a switch is reported as
                // required and the IsAlive check that follows throws, which is then reported.
                return (!(Thread.CurrentThread == Thread));
            }
        }

        /// <summary>
        /// return the name of the thread for which this ThreadSynchronizer is synchronizing.
        /// </summary>
        public string ThreadName
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(Thread.Name))
                        return Thread.ManagedThreadId.ToString();
                    else
                        return Thread.Name;
                }
                catch (Exception)
                {
                    return "Exception occurred while getting Thread Name";
                }
            }
        }

        public abstract Thread Thread { get; }

        /// <summary>
        /// Each step of building the message is allowed to fail; what has been built so far is
        /// still reported.
        /// </summary>
        protected void handleException(Exception pEx, Delegate pDel, params object[] pArgs)
        {
            string errMsg = "An exception occurred on thread '";
            errMsg += this.ThreadName;
            errMsg += "' in ThreadSwitcher of type '";
            errMsg += this.GetType().ToString();
            errMsg += "'";

            try
            {
                errMsg += " when executing method '";
                if (pDel != null && pDel.Method != null)
                {
                    errMsg += pDel.Method.Name;
                    errMsg += "' on target '";
                    if (pDel.Target != null)
                    {
                        errMsg += pDel.Target.ToString();
                    }
                    errMsg += "'";
                }

                if (pArgs != null && pArgs.Length > 0)
                {
                    errMsg += " with arguments: ";
                    errMsg += Environment.NewLine;

                    foreach (object obj in pArgs)
                    {
                        if (obj != null)
                        {
                            errMsg += obj.ToString();
                        }
                        errMsg += Environment.NewLine;
                    }
                }
            }
            // ignore since any exception processing is allowed to fail with exceptions, 
            // error messages are not terribly important in those cases
            catch (Exception)
            {

            }

            ErrorReporting.ErrorReporter.report(ErrorReporting.LogCode.EX_InvocationException, errMsg, pEx);
        }

        protected void handleException(Exception pEx)
        {
            string errMsg = "An exception occurred on thread '";
            errMsg += this.ThreadName;
            errMsg += "' in ThreadSwitcher of type '";
            errMsg += this.GetType().ToString();
            errMsg += "'";


            ErrorReporting.ErrorReporter.report(ErrorReporting.LogCode.EX_InvocationException, errMsg, pEx);
        }
    }
}

using System;
using Utilities.ErrorReporting;

namespace Utilities.Threading
{
    /// <summary>
    /// TypeSafeFunction signifies a reference to a function that incorporates
    /// the invocation of a thread switcher. By providing a return value a parameters 
    /// type to the generic type of this class, the calling class will not have to handle 
    /// the implicit conversion between object and the returned parameter.
    /// </summary>
    /// <typeparam name="R">Generic return type.</typeparam>
    public class TypeSafeThreadSwitcher<R>
    {
        /// <summary>
        /// A typed wrapper over an untyped switcher; each arity below follows the same pattern.
        /// </summary>
        private ThreadSwitcher _objThreadSwitcher;
        public TypeSafeThreadSwitcher(ThreadSwitcher pTS) 
        {
            _objThreadSwitcher = pTS;
        }

        public bool SwitchRequired
        {
            get { return _objThreadSwitcher.SwitchRequired; }
        }

        /// <summary>
        /// Returns default(R) when the call failed, the target thread is dead, or the method
        /// returned null. Callers cannot tell these cases apart.
        /// </summary>
        public R run(func pDel)
        {
            // get an object from the run call of the invoker
            object objRes = this._objThreadSwitcher.run(pDel);
            R res;

            // if the result is null, return the default value of the generic type
            if (objRes == null)
            {
                res = default(R);
                return res;
            }

            // try casting the object to the correct type. if this fails,
            // return the default value of the function's return type.
            // this should not happen since the function already returns a
            // value of the correct type, but objRes will be null in case
            // of an exception. 
            // otherwise, assign result.
            try 
            {
                // Unboxing needs the exact type here: a boxed int cast to long throws and falls
                // back to default(R) instead of converting.
                res = (R)objRes;
            }
            catch(Exception ex)
            {
                ErrorReporter.report(LogCode.EX_InvocationException, "Exception while casting invocation result to correct type. The default return value for the requested type will be returned.", ex);
                res = default(R);
            }

            return res;
        }
        
        // describes a function that support a ThreadSwitcher
        // since functions are not first class objects in c#, a
        // func is required to describe a switch-capable function.
        public delegate R func();
    }

    /// <summary>
    /// Same as TypeSafeThreadSwitcher&lt;R&gt; but for delegates with one argument.
    /// </summary>
    public class TypeSafeThreadSwitcher<R, A>
    {
        private ThreadSwitcher _objThreadSwitcher;
        public TypeSafeThreadSwitcher(ThreadSwitcher pTS)
        {
            _objThreadSwitcher = pTS;
        }
        
        public bool SwitchRequired
        {
            get { return _objThreadSwitcher.SwitchRequired; }
        }

         /// <summary>
         /// Returns default(R) on failure, on a dead target thread, or on a null result, just as
         /// the no-argument version does.
         /// </summary>
         public R run(func pDel, A arg1)
        {
            // get an object from the run call of the invoker
            object objRes = this._objThreadSwitcher.run(pDel, arg1);
            R res;

            // if the result is null, return the default value of the generic type
            if (objRes == null)
            {
                res = default(R);
                return res;
            }

            // try casting the object to the correct type. if this fails,
            // return the default value of the function's return type.
            // this should not happen since the function already returns a
            // value of the correct type, but objRes will be null in case
            // of an exception. 
            // otherwise, assign result.
            try
            {
                // Unboxing to a different value type throws, so the method returns default(R)
                // after reporting.
                res = (R)objRes;
            }
            catch (Exception ex)
            {
                ErrorReporter.report(LogCode.EX_InvocationException, "Exception while casting invocation result to correct type. The default return value for the requested type will be returned.", ex);
                res = default(R);
            }

            return res;
        }

        // describes a function that support a ThreadSwitcher, taking a single parameter
        // since functions are not first class objects in c#, a
        // func is required to describe a switch-capable function.
        // this single parameter is useful in iterator methods, since they only may take one
        // argument.
        public delegate R func(A arg1);
    }

    /// <summary>
    /// Two-argument variant; the arguments are boxed and passed through params object[].
    /// </summary>
    public class TypeSafeThreadSwitcher<R, A, B>
    {
        private ThreadSwitcher _objThreadSwitcher;
        public TypeSafeThreadSwitcher(ThreadSwitcher pTS)
        {
            _objThreadSwitcher = pTS;
        }

        public bool SwitchRequired
        {
            get { return _objThreadSwitcher.SwitchRequired; }
        }

        /// <summary>
        /// Returns default(R) on failure or a null result; a type mismatch is reported, not thrown.
        /// </summary>
        public R run(func pDel, A arg1, B arg2)
        {
            // get an object from the run call of the invoker
            object objRes = this._objThreadSwitcher.run(pDel, arg1, arg2);
            R res;

            // if the result is null, return the default value of the generic type
            if (objRes == null)
            {
                res = default(R);
                return res;
            }

            // try casting the object to the correct type. if this fails,
            // return the default value of the function's return type.
            // this should not happen since the function already returns a
            // value of the correct type, but objRes will be null in case
            // of an exception. 
            // otherwise, assign result.
            try
            {
                res = (R)objRes;
            }
            catch (Exception ex)
            {
                ErrorReporter.report(LogCode.EX_InvocationException, "Exception while casting invocation result to correct type. The default return value for the requested type will be returned.", ex);
                res = default(R);
            }

            return res;
        }

        // describes a function that support a ThreadSwitcher, taking two parameters
        // since functions are not first class objects in c#, a
        // func is required to describe a switch-capable function.
        public delegate R func(A arg1, B arg2);
    }

    /// <summary>
    /// Three-argument variant of the same wrapper.
    /// </summary>
    public class TypeSafeThreadSwitcher<R, A, B, C>
    {
        private ThreadSwitcher _objThreadSwitcher;
        public TypeSafeThreadSwitcher(ThreadSwitcher pTS)
        {
            _objThreadSwitcher = pTS;
        }

        public bool SwitchRequired
        {
            get { return _objThreadSwitcher.SwitchRequired; }
        }

        /// <summary>
        /// The blocking and default(R) fallback rules match the no-argument version.
        /// </summary>
        public R run(func pDel, A arg1, B arg2, C arg3)
        {
            // get an object from the run call of the invoker
            object objRes = this._objThreadSwitcher.run(pDel, arg1, arg2, arg3);
            R res;

            // if the result is null, return the default value of the generic type
            if (objRes == null)
            {
                res = default(R);
                return res;
            }

            // try casting the object to the correct type. if this fails,
            // return the default value of the function's return type.
            // this should not happen since the function already returns a
            // value of the correct type, but objRes will be null in case
            // of an exception. 
            // otherwise, assign result.
            try
            {
                res = (R)objRes;
            }
            catch (Exception ex)
            {
                ErrorReporter.report(LogCode.EX_InvocationException, "Exception while casting invocation result to correct type. The default return value for the requested type will be returned.", ex);
                res = default(R);
            }

            return res;
        }

        // describes a function that support a ThreadSwitcher, taking three parameters
        // since functions are not first class objects in c#, a
        // func is required to describe a switch-capable function.
        public delegate R func(A arg1, B arg2, C arg3);
    }

    /// <summary>
    /// Four-argument variant of the same wrapper.
    /// </summary>
    public class TypeSafeThreadSwitcher<R, A, B, C, D>
    {
        private ThreadSwitcher _objThreadSwitcher;
        public TypeSafeThreadSwitcher(ThreadSwitcher pTS)
        {
            _objThreadSwitcher = pTS;
        }

        public bool SwitchRequired
        {
            get { return _objThreadSwitcher.SwitchRequired; }
        }

        /// <summary>
        /// The blocking and default(R) fallback rules match the no-argument version.
        /// </summary>
        public R run(func pDel, A arg1, B arg2, C arg3, D arg4)
        {
            // get an object from the run call of the invoker
            object objRes = this._objThreadSwitcher.run(pDel, arg1, arg2, arg3, arg4);
            R res;

            // if the result is null, return the default value of the generic type
            if (objRes == null)
            {
                res = default(R);
                return res;
            }

            // try casting the object to the correct type. if this fails,
            // return the default value of the function's return type.
            // this should not happen since the function already returns a
            // value of the correct type, but objRes will be null in case
            // of an exception. 
            // otherwise, assign result.
            try
            {
                res = (R)objRes;
            }
            catch (Exception ex)
            {
                ErrorReporter.report(LogCode.EX_InvocationException, "Exception while casting invocation result to correct type. The default return value for the requested type will be returned.", ex);
                res = default(R);
            }

            return res;
        }

        // describes a function that support a ThreadSwitcher, taking four parameters
        // since functions are not first class objects in c#, a
        // func is required to describe a switch-capable function.
        public delegate R func(A arg1, B arg2, C arg3, D arg4);
    }

}

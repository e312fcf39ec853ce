/*
 * Wraps a ThreadSwitcher in generic classes whose runAsync takes a strongly typed delegate and its
 * arguments. Each class then packs the arguments into an object array in parameter order for the
 * switcher's untyped runAsync. The classes cover zero to seven, nine, and eleven to fourteen
 * arguments, and each declares its own nested func delegate, so the method a caller passes must
 * match that signature. SwitchRequired passes straight through, so callers can check whether they
 * are already on the target thread before posting.
 */
namespace Utilities.Threading
{
   /// <summary>
   /// Zero-argument form; the wrapped switcher is not checked for null, so a null surfaces only on
   /// first use.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      /// <summary>
      /// An empty array tells the switcher the delegate takes no parameters.
      /// </summary>
      public void runAsync(func pDel)
      {
         _objThreadSwitcher.runAsync(pDel, new object[] { });
      }

      /// <summary>
      /// Each wrapper class has its own func type, so a func from one instantiation cannot be
      /// passed to another.
      /// </summary>
      public delegate void func();
   }

   /// <summary>
   /// The type parameter fixes the argument type at compile time, so a mismatched argument fails to
   /// compile rather than at invoke time.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1)
      {
         // Value-type arguments are boxed when placed in the object array.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1 });
      }

      public delegate void func(A arg1);
   }

   /// <summary>
   /// Two-argument form; arg1 and arg2 take array positions 0 and 1.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2)
      {
         // The array order must match func's parameters, since the switcher receives only the
         // array.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2 });
      }

      public delegate void func(A arg1, B arg2);
   }

   public class TypeSafeAsyncThreadSwitcher<A, B, C>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3)
      {
         // Three values, in the order A, B, C.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3 });
      }

      public delegate void func(A arg1, B arg2, C arg3);
   }

   public class TypeSafeAsyncThreadSwitcher<A, B, C, D>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4)
      {
         // Four values, in the order A to D.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4);
   }

   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5)
      {
         // Five values, in the order A to E.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4, arg5 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5);
   }

   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6)
      {
         // Six values, in the order A to F.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4, arg5, arg6 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6);
   }

   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6, G arg7)
      {
         // Seven values, in the order A to G.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6, G arg7);
   }

   /// <summary>
   /// Nine type parameters, A through I, map to arg1 through arg9 in order.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G, H, I>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6, G arg7, H arg8, I arg9)
      {
         // Nine values, arg1 to arg9, in declaration order.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6, G arg7, H arg8, I arg9);
   }

   /// <summary>
   /// Eleven type parameters, A through K, map to arg1 through arg11.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G, H, I, J, K>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                           G arg7, H arg8, I arg9, J arg10, K arg11)
      {
         // Eleven values in declaration order; a reordered list would shift each argument into the
         // wrong parameter.
         _objThreadSwitcher.runAsync(pDel, new object[] { arg1, arg2, arg3, arg4, arg5, arg6,
                                                          arg7, arg8, arg9, arg10, arg11 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                                G arg7, H arg8, I arg9, J arg10, K arg11);
   }

   /// <summary>
   /// Twelve-argument form, A through L.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G, H, I, J, K, L>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                           G arg7, H arg8, I arg9, J arg10, K arg11, L arg12)
      {
         // Twelve values, arg1 to arg12.
         _objThreadSwitcher.runAsync(pDel, new object[] {
            arg1, arg2, arg3, arg4, arg5, arg6,
            arg7, arg8, arg9, arg10, arg11, arg12 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                                G arg7, H arg8, I arg9, J arg10, K arg11, L arg12);
   }

   /// <summary>
   /// Thirteen-argument form, A through M.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G, H, I, J, K, L, M>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                           G arg7, H arg8, I arg9, J arg10, K arg11, L arg12, M arg13)
      {
         // Thirteen values, arg1 to arg13.
         _objThreadSwitcher.runAsync(pDel, new object[] {
            arg1, arg2, arg3, arg4, arg5, arg6,
            arg7, arg8, arg9, arg10, arg11, arg12, arg13 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                                G arg7, H arg8, I arg9, J arg10, K arg11, L arg12, M arg13);
   }

   /// <summary>
   /// Fourteen-argument form, A through N, the widest in this file.
   /// </summary>
   public class TypeSafeAsyncThreadSwitcher<A, B, C, D, E, F, G, H, I, J, K, L, M, N>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeAsyncThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void runAsync(func pDel, A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                           G arg7, H arg8, I arg9, J arg10, K arg11, L arg12, M arg13, N arg14)
      {
         // Fourteen values, arg1 to arg14, matching func below.
         _objThreadSwitcher.runAsync(pDel, new object[] {
            arg1, arg2, arg3, arg4, arg5, arg6,
            arg7, arg8, arg9, arg10, arg11, arg12, arg13, arg14 });
      }

      public delegate void func(A arg1, B arg2, C arg3, D arg4, E arg5, F arg6,
                                G arg7, H arg8, I arg9, J arg10, K arg11, L arg12, M arg13, N arg14);
   }
}

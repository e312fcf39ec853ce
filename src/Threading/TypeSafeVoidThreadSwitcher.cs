/*
 * Wraps a ThreadSwitcher so a typed one-argument delegate goes to its synchronous run, with the
 * argument boxed into a one-element object array.
 */
namespace Utilities.Threading
{
   public class TypeSafeVoidThreadSwitcher<A>
   {
      private ThreadSwitcher _objThreadSwitcher;

      public TypeSafeVoidThreadSwitcher(ThreadSwitcher pTS)
      {
         _objThreadSwitcher = pTS;
      }

      public bool SwitchRequired
      {
         get { return _objThreadSwitcher.SwitchRequired; }
      }

      public void run(func pDel, A pArg1)
      {
         _objThreadSwitcher.run(pDel, new object[] { pArg1 });
      }

      public delegate void func(A pArg1);
   }
}

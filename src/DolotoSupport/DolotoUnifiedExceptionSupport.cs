using System;

//Defines singleton class to govern exception "filtering"
//Singleton has two properties:
//DisplayMessageBox - if true Doloto displays user friendly message box when it is about to terminate
//BypassCatchHandlers - if true Doloto assumes that exception has been caught somewhere in the library
//                      and escapes "catch(DolotoUnifiedException e) {}" blocks by wrapping the exception
//                      into an exception of type DolotoUnifiedException, which is thrown
//Outside code that catches exceptions like in the following block:
//      try
//      {
// ...DolotoStuff...
//      }catch (InvalidOperationException ioe)
//      {
// ...local handling stuff...
//      }
//will propagate DolotoUnifiedException, not InvalidOperationException. In most cases it will be caught
//when there is statement like catch (DolotoUnifiedException e) { throw; } that immediately precedes
//code block that is trying to catch particular exception. But not all cases can be covered, such as
//try
//{
// ...DolotoStuff...
//} catch (Exception e)
//{
// ... generic handler ...
//}
//This exception escape mechanism has to address that case
namespace DolotoSupport
{
    public sealed class DolotoUnifiedExceptionHandling
    {
        public bool BypassCatchHandlers { get; set; }
        public bool DisplayMessageBox { get; set; }
        /// <summary>
        /// Created once by the static constructor, before first use; the private constructor allows
        /// no other instance.
        /// </summary>
        public static DolotoUnifiedExceptionHandling Singleton { get; private set; }

        static DolotoUnifiedExceptionHandling()
        {
            Singleton = new DolotoUnifiedExceptionHandling();
        }

        private DolotoUnifiedExceptionHandling()
        {
            //By default - display message box and bypass all catch handlers
            BypassCatchHandlers = true;
            DisplayMessageBox = true;
        }

        /// <summary>
        /// When BypassCatchHandlers is false this returns without throwing, so the caller's own
        /// handling continues. When true, handlers written for e's original type no longer match.
        /// </summary>
        public void EscapeCatchWith(Exception e)
        {
            if (BypassCatchHandlers)
                throw new DolotoUnifiedException(e);
        }


        public void HandleLibraryException(string msg, Exception e)
        {
            //Drill to the innermost exception
            Exception innermost = e;
            // Skips every DolotoUnifiedException wrapper in the InnerException chain and stops at
            // the first other exception.
            for (; e != null && e is DolotoUnifiedException; e = e.InnerException)
                ;
            // Reached when e was null or the chain held only wrappers; the exception as passed in
            // becomes the inner one.
            if (e == null)
                e = new Exception("Invalid exception in HandleException", innermost);

            // With DisplayMessageBox off nothing is shown and the exception is not rethrown.
            if (DisplayMessageBox)
                DolotoSupport.DolotoUnifiedExceptionMessageBox.ShowLibraryException(msg, e);
        }

        public void HandleTerminatingException(string msg, Exception e)
        {
            //Drill to the innermost exception
            Exception innermost = e;
            for (; e != null && e is DolotoUnifiedException; e = e.InnerException)
                ;
            if (e == null)
                e = new Exception("Invalid exception in HandleException", innermost);

            if (DisplayMessageBox)
                DolotoSupport.DolotoUnifiedExceptionMessageBox.ShowTerminatingException(msg, e);
        }


    }
}

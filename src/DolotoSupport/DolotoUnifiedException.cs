using System;
using System.Runtime.Serialization;


//This class encapsulates Doloto exceptions so that outside world cannot catch
//whatever exception Doloto likes to throw
//The drawback of this approach is that internal Doloto "catch" statements (more precisely, statements like,
//catch ( SomeSpecificTypeOfDolotoException e) { ... } ) will propagate DolotoUnifiedException to the
//outside world. To avoid this we a) define DolotoUnifiedExceptionHandling class (see its
//explanation below) and b) add catch(DolotoUnifiedException e) { DolotoUnifiedExceptionHandling.Singleton.EscapeCatchWith(e) }
//to every catch statement, except catches of Win32Exception
    //See DolotoUnifiedExceptionSupport for more information
namespace DolotoSupport
{
    /// <summary>
    /// The message is always the fixed text "DolotoUnifiedException", so the actual cause has to be
    /// read from InnerException.
    /// </summary>
    public sealed class DolotoUnifiedException : Exception
    {
        public DolotoUnifiedException(Exception innerException) : base("DolotoUnifiedException", innerException)
        {
        }

        /// <summary>
        /// This is the serialization constructor, used when an instance is deserialized.
        /// </summary>
        public DolotoUnifiedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

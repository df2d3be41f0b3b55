using System;
using System.Runtime.Serialization;
namespace Melretro.IO.TSM
{
    //This exception represent the case where we retention event can't be executed
    internal sealed class TsmRetentionException : TsmException
    {
        public TsmRetentionException( string message )
            : base( message )
        {
        }

        public TsmRetentionException( string message, Exception innerException )
            : base( message, innerException )
        {
        }

        //Added to follow VS13 best practices
        private TsmRetentionException( SerializationInfo info, StreamingContext context ) :
            base(info, context)
        { }
    }
}

using System;

namespace Melretro.IO.TSM_STP
{
    /// <summary>
    /// Error of a read, write or hold operation; a wrapped error keeps its message.
    /// </summary>
    [Serializable]
    public class STPException : Exception
    {
        public STPException(string message)
            : base(message)
        {
        }

        public STPException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}

/*
 * Exception types raised by this library for IO, TSM session, compression and encryption-key
 * failures; each passes its message and inner exception straight to Exception, and the types
 * marked Serializable also have the constructor that rebuilds them from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.IO {
    [Serializable]
    internal class MelretroIOException : Exception {
        public MelretroIOException(string message)
            : base(message) {
        }

        public MelretroIOException(string message, Exception innerException)
            : base(message, innerException) {
        }

        protected MelretroIOException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }

    /// <summary>
    /// Unlike the other types here, this one has neither the Serializable attribute nor a
    /// serialization constructor.
    /// </summary>
    internal class TsmSessionException : Exception
    {
        public TsmSessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    internal sealed class CompressionException : Exception {
        public CompressionException(string message)
            : base(message) {
        }

        public CompressionException(string message, Exception innerException)
            : base(message, innerException) {
        }

        /// <summary>
        /// Private by default; deserialization reaches it through reflection, so it need not be
        /// visible.
        /// </summary>
        CompressionException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }

    [Serializable]
    public sealed class EncryptionKeyException : Exception {
        public EncryptionKeyException(string message)
            : base(message) {
        }

        public EncryptionKeyException(string message, Exception innerException)
            : base(message, innerException) {
        }

        EncryptionKeyException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}

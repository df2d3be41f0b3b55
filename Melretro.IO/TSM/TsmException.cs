/*
 * Declares the exception types of the TSM layer. There is one abstract base that derives from
 * MelretroIOException, and a family of sealed subclasses that add no fields or behavior, so each
 * differs from the others only by its type. Every subclass offers a message constructor and a
 * message-plus-inner-exception constructor. Each also keeps a private serialization constructor
 * that chains through the base to MelretroIOException. Catching TsmException handles any of them
 * at once, while catching one subclass singles out a single case.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.IO.TSM
{
    #region TSM Exceptions

    /// <summary>
    /// Abstract and internal, so it is never thrown directly; it only gives the subclasses a common
    /// catch target below MelretroIOException.
    /// </summary>
    [Serializable]
    internal abstract class TsmException : MelretroIOException
    {
        /// <summary>
        /// Protected, like the other constructors of this base, because only subclasses may build a
        /// TsmException.
        /// </summary>
        protected TsmException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so the original stack trace survives the
        /// wrap.
        /// </summary>
        protected TsmException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Each subclass's private deserialization constructor chains to this one; removing it
        /// would leave them nothing to call.
        /// </summary>
        protected TsmException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Sealed like every subclass here, so a catch on this type matches exactly this type and
    /// nothing derived from it.
    /// </summary>
    [Serializable]
    internal sealed class TsmVersionException : TsmException
    {
        public TsmVersionException(string message)
            : base(message)
        {
        }

        public TsmVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization runtime locates this constructor by reflection when rebuilding the
        /// exception from serialized data, which is why it can stay private.
        /// </summary>
        private TsmVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Carries only a message and an optional cause, so any detail a handler needs has to be
    /// written into the message text.
    /// </summary>
    [Serializable]
    internal sealed class TsmNotReadyException : TsmException
    {
        public TsmNotReadyException(string message)
            : base(message)
        {
        }

        public TsmNotReadyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmNotReadyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A separate type from TsmSessionInitException, so a handler can tell these two failures apart
    /// without parsing messages.
    /// </summary>
    [Serializable]
    internal sealed class TsmEnvironmentSetupException : TsmException
    {
        public TsmEnvironmentSetupException(string message)
            : base(message)
        {
        }

        public TsmEnvironmentSetupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmEnvironmentSetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Can be caught as itself, as TsmException or as MelretroIOException, from narrowest to
    /// widest.
    /// </summary>
    [Serializable]
    internal sealed class TsmSessionInitException : TsmException
    {
        public TsmSessionInitException(string message)
            : base(message)
        {
        }

        public TsmSessionInitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmSessionInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The [Serializable] attribute has to be repeated on each subclass because
    /// SerializableAttribute is not inherited from the base class.
    /// </summary>
    [Serializable]
    internal sealed class TsmQuerySessionException : TsmException
    {
        public TsmQuerySessionException(string message)
            : base(message)
        {
        }

        public TsmQuerySessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmQuerySessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Kept distinct from TsmFilespaceAlreadyRegisteredException, so code can react to one of these
    /// cases and let the other propagate.
    /// </summary>
    [Serializable]
    internal sealed class TsmFilespaceRegistrationException : TsmException
    {
        public TsmFilespaceRegistrationException(string message)
            : base(message)
        {
        }

        public TsmFilespaceRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmFilespaceRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Differs from TsmFilespaceRegistrationException only by type; neither carries extra data
    /// about the filespace.
    /// </summary>
    [Serializable]
    internal sealed class TsmFilespaceAlreadyRegisteredException : TsmException
    {
        public TsmFilespaceAlreadyRegisteredException(string message)
            : base(message)
        {
        }

        public TsmFilespaceAlreadyRegisteredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmFilespaceAlreadyRegisteredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds no transaction state; only the type separates it from TsmEndTransactionException.
    /// </summary>
    [Serializable]
    internal sealed class TsmBeginTransactionException : TsmException
    {
        public TsmBeginTransactionException(string message)
            : base(message)
        {
        }

        public TsmBeginTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmBeginTransactionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same shape as TsmBeginTransactionException: a message, an optional cause and the
    /// serialization constructor.
    /// </summary>
    [Serializable]
    internal sealed class TsmEndTransactionException : TsmException
    {
        public TsmEndTransactionException(string message)
            : base(message)
        {
        }

        public TsmEndTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmEndTransactionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds no data of its own beyond what TsmException provides.
    /// </summary>
    [Serializable]
    internal sealed class TsmBindManagementClassException : TsmException
    {
        public TsmBindManagementClassException(string message)
            : base(message)
        {
        }

        public TsmBindManagementClassException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmBindManagementClassException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Derives from TsmException, not from System.InvalidOperationException, so a catch for the
    /// framework type does not see it.
    /// </summary>
    [Serializable]
    internal sealed class TsmInvalidOperationException : TsmException
    {
        public TsmInvalidOperationException(string message)
            : base(message)
        {
        }

        public TsmInvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmInvalidOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Distinct from TsmSendDataException and TsmEndSendObjectException only by type.
    /// </summary>
    [Serializable]
    internal sealed class TsmSendObjectException : TsmException
    {
        public TsmSendObjectException(string message)
            : base(message)
        {
        }

        public TsmSendObjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmSendObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Carries the cause, when one is given, through the inner-exception constructor.
    /// </summary>
    [Serializable]
    internal sealed class TsmEndSendObjectException : TsmException
    {
        public TsmEndSendObjectException(string message)
            : base(message)
        {
        }

        public TsmEndSendObjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmEndSendObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// No fields beyond message and inner exception.
    /// </summary>
    [Serializable]
    internal sealed class TsmDeleteObjectException : TsmException
    {
        public TsmDeleteObjectException(string message)
            : base(message)
        {
        }

        public TsmDeleteObjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmDeleteObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same three-constructor pattern as its siblings.
    /// </summary>
    [Serializable]
    internal sealed class TsmSendDataException : TsmException
    {
        public TsmSendDataException(string message)
            : base(message)
        {
        }

        public TsmSendDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmSendDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Distinct from TsmEndQueryException and TsmGetNextQueryObjectException only by type.
    /// </summary>
    [Serializable]
    internal sealed class TsmBeginQueryException : TsmException
    {
        public TsmBeginQueryException(string message)
            : base(message)
        {
        }

        public TsmBeginQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmBeginQueryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Holds just a message and an optional cause.
    /// </summary>
    [Serializable]
    internal sealed class TsmEndQueryException : TsmException
    {
        public TsmEndQueryException(string message)
            : base(message)
        {
        }

        public TsmEndQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmEndQueryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Adds nothing over TsmException.
    /// </summary>
    [Serializable]
    internal sealed class TsmGetNextQueryObjectException : TsmException
    {
        public TsmGetNextQueryObjectException(string message)
            : base(message)
        {
        }

        public TsmGetNextQueryObjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmGetNextQueryObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Distinct from TsmEndGetDataException and TsmGetDataException only by type.
    /// </summary>
    [Serializable]
    internal sealed class TsmBeginGetDataException : TsmException
    {
        public TsmBeginGetDataException(string message)
            : base(message)
        {
        }

        public TsmBeginGetDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmBeginGetDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Same pattern: two public constructors plus a private serialization one.
    /// </summary>
    [Serializable]
    internal sealed class TsmEndGetDataException : TsmException
    {
        public TsmEndGetDataException(string message)
            : base(message)
        {
        }

        public TsmEndGetDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private TsmEndGetDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Distinct from TsmObjectNotFoundException, so a handler can catch one without the other.
    /// </summary>
    [Serializable]
    internal sealed class TsmGetObjectException : TsmException
    {
        public TsmGetObjectException(string message) : base(message)
        {
        }

        public TsmGetObjectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private TsmGetObjectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Shares no base with TsmGetObjectException other than TsmException, so catching one does not
    /// catch the other.
    /// </summary>
    [Serializable]
    internal sealed class TsmObjectNotFoundException : TsmException
    {
        public TsmObjectNotFoundException(string message) : base(message)
        {
        }

        public TsmObjectNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private TsmObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Adds no state over TsmException.
    /// </summary>
    [Serializable]
    internal sealed class TsmEndGetObjectException : TsmException
    {
        public TsmEndGetObjectException(string message) : base(message)
        {
        }

        public TsmEndGetObjectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private TsmEndGetObjectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The last of the sealed subclasses, built on the same pattern as the rest.
    /// </summary>
    [Serializable]
    internal sealed class TsmGetDataException : TsmException
    {
        public TsmGetDataException(string message) : base(message)
        {
        }

        public TsmGetDataException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private TsmGetDataException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    #endregion
}

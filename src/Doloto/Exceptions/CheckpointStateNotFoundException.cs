namespace Doloto {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exception that is thrown when an application tries to retrieve a value from the checkpoint that was
    /// not reported before.
    /// </summary>
    public sealed class CheckpointStateNotFoundException : Exception {
        /// <summary>
        /// Creates a new instance of the class <see cref="CheckpointStateNotFoundException"/>
        /// </summary>
        public CheckpointStateNotFoundException()
            : base() {
        }

        /// <summary>
        /// Creates a new instance of the class <see cref="CheckpointStateNotFoundException"/>
        /// with the specified exception message.
        /// </summary>
        /// <param name="message">the message of the exception.</param>
        public CheckpointStateNotFoundException(string message)
            : base(message) {
        }

        /// <summary>
        /// Creates a new instance of the class <see cref="CheckpointStateNotFoundException"/>
        /// with the specified exception message and the exception that caused this exception.
        /// </summary>
        /// <param name="message">the message of the exception.</param>
        /// <param name="innerException">the exception that generated this exception.</param>
        public CheckpointStateNotFoundException(string message, Exception innerException)
            : base(message, innerException) {
        }

        /// <summary>
        /// Creates a new instance of the class <see cref="CheckpointStateNotFoundException" /> 
        /// by deserializing it from serialization information
        /// </summary>
        /// <param name="serializationInfo">object containing required serialization information</param>
        /// <param name="streamingContext">streaming source and destination of this serialization</param>
        public CheckpointStateNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) {
        }
    }
}

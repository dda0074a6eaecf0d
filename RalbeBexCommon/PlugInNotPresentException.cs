using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
    /// <summary>
    /// This exception is thrown when a plug-in is not active.
    /// </summary>
    [Serializable]
    public class PlugInNotPresentException : Exception
    {
        #region Constructors
        /// <summary>
        /// Instantiates an instance of the <see cref="PlugInNotPresentException"/> class 
        /// with specified error message.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public PlugInNotPresentException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Instantiates an instance of the <see cref="PlugInNotPresentException"/> class.
        /// </summary>
        public PlugInNotPresentException()
        {
        }

        /// <summary>
        /// Instantiates an instance of the <see cref="PlugInNotPresentException"/> class 
        /// with an error message and a reference to the inner exception.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        /// <param name="innerEx">The exception that is the cause of the current exception.</param>
        public PlugInNotPresentException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        /// <summary>
        /// Instantiates an instance of the <see cref="PlugInNotPresentException"/> class 
        /// with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds 
        /// the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains 
        /// contextual information about the source or destination.
        /// </param>
        protected PlugInNotPresentException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
        #endregion
    }
}

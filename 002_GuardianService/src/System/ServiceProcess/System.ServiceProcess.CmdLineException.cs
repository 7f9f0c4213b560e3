/*
 * Exception raised by the command-line service base when its WCF host keeps faulting past the
 * allowed daily restarts. It offers the usual Exception constructors, including the protected
 * serialization one that Exception subclasses are expected to provide.
 */
using System;
using System.Runtime.Serialization;

namespace System.ServiceProcess
{
    /// <summary>
    /// Adds no members of its own, so callers can tell it apart only by its type;
    /// CmdLineService&lt;T&gt;.TryAutoRestart throws it with a message pointing to the log.
    /// </summary>
    public class CmdLineException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineException" /> class.
        /// </summary>
        /// <remarks>
        /// default constructor
        /// </remarks>
        public CmdLineException()
            : base()
        {
        }

        // Creates a new CmdLineException with its message 
        // string set to message.
        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineException" /> class.
        /// </summary>
        /// <param name="message">Object error message</param>
        /// <remarks>
        /// simple exception
        /// </remarks>
        public CmdLineException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineException" /> class.
        /// </summary>
        /// <param name="message">Object error message</param>
        /// <param name="inner">Inner exception giving details on the exeception</param>
        public CmdLineException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineException" /> class.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected CmdLineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

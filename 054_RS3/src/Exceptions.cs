using System;

namespace RS3
{
    /// <summary>
    /// just a compute file writing exception
    /// </summary>
    public class ComputeFileWritingException : Exception
    {
        /// <summary>
        /// Base type for all compute file writing failures, so callers can catch this one type for
        /// any section.
        /// </summary>
        public ComputeFileWritingException() : base()
        {

        }

        /// <summary>
        /// Message-only form for failures found by checks rather than by a caught exception.
        /// </summary>
        public ComputeFileWritingException(string message) : base(message)
        {

        }

        /// <summary>
        /// Keeps the underlying exception so its cause stays visible.
        /// </summary>
        public ComputeFileWritingException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// just a compute file writing cancelled exception
    /// </summary>
    public class ComputeFileWritingCancelledException: ComputeFileWritingException
    {
        /// <summary>
        /// Derives from the writing exception, so a catch for ComputeFileWritingException also
        /// catches a cancel; catch this one first to handle it apart.
        /// </summary>
        public ComputeFileWritingCancelledException() : base()
        {

        }

        public ComputeFileWritingCancelledException(string message) : base(message)
        {

        }

        public ComputeFileWritingCancelledException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    #region writers
    /// <summary>
    /// just a compute file writing exception for joint tractions
    /// </summary>
    public class JointTractionWriterException : ComputeFileWritingException
    {
        /// <summary>
        /// Joint traction failures; caught by any handler for ComputeFileWritingException.
        /// </summary>
        public JointTractionWriterException() : base()
        {

        }

        public JointTractionWriterException(string message) : base(message)
        {

        }

        public JointTractionWriterException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// just a compute file writing exception for bolts
    /// </summary>
    public class BoltWriterException : ComputeFileWritingException
    {
        /// <summary>
        /// Bolt failures; same base, so general handlers catch them too.
        /// </summary>
        public BoltWriterException() : base()
        {

        }

        public BoltWriterException(string message) : base(message)
        {

        }

        public BoltWriterException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// just a compute file writing exception for ground water
    /// </summary>
    public class GroundWaterWriterException : ComputeFileWritingException
    {
        /// <summary>
        /// Ground water failures; same base, so general handlers catch them too.
        /// </summary>
        public GroundWaterWriterException() : base()
        {

        }

        public GroundWaterWriterException(string message) : base(message)
        {

        }

        public GroundWaterWriterException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
    #endregion
}

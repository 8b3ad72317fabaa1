/*
 * Exception type for this namespace, adding no members beyond those of System.Exception.
 */
namespace IonApi
{
    using System;

    public class IonApiException : Exception
    {
        public IonApiException() : base()
        {
        }

        public IonApiException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes the wrapped failure on to the base class, which exposes it as InnerException.
        /// </summary>
        public IonApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

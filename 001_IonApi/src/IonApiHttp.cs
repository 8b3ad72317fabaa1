/*
 * Shared enums for a call's outcome, HTTP method, protocol and request type, plus two internal
 * callbacks: one takes a status and result args, and the other takes a status and one part's
 * bytes.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace IonApi
{
    public enum IonApiCallStatus
    {
        Completed,
        Invalid,
        Cancelled,
        Error,
        Multipart,
        Timeout,
        NotReachable,
        Unauthorized,
        Unknown
    }

    public enum IonApiHttpMethod
    {
        Get,
        Post
    }

    public enum IonApiProtocol
    {
        HTTP,
        HTTPS
    }

    public enum IonApiRequestType
    {
        Select,
        Action
    }

    internal delegate void IonApiResultDelegate(IonApiCallStatus callStatus, IonApiResultArgs args);

    /// <summary>
    /// The keep-alive timeout in IonApiHelperMultipart calls this with Error and a null part.
    /// </summary>
    internal delegate void IonApiMultipartDelegate(IonApiCallStatus callStatus, byte[] part);

}

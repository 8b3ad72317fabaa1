/*
 * Records one finished call. Status starts as Unknown, and ResponseState is null when ResultArgs
 * is null; otherwise it is derived again from ResultArgs on every read.
 */
using System;

namespace IonApi
{
    public class IonApiResult
    {
        public DateTime Timestamp { get; set; }
        public Uri Uri { get; set; }
        public IonApiResponseState ResponseState => ResultArgs?.ResponseState;

        public IonApiCallStatus Status { get; set; } = IonApiCallStatus.Unknown;

        public IonApiResultArgs ResultArgs { get; set; }
        public Exception Exception { get; set; }

    }

}

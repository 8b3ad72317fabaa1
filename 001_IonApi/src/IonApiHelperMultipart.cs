/*
 * Starts an asynchronous read of a multipart HTTP response into one large buffer, handing each
 * read and a shared ReadPartsContext to ReadPartsAsyncCallback. An optional keep-alive timer, set
 * to twice the heartbeat, reports Error through ReadPartResult if it elapses. CancelReadParts
 * stops the timer, raises a stop flag, and closes the stream and aborts the request that ReadParts
 * stored.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;

namespace IonApi
{
    /// <summary>
    /// Summary description for IonApiHelperMultipart.
    /// </summary>
    internal partial class IonApiHelperMultipart
    {
        public event IonApiMultipartDelegate ReadPartResult;

        private bool m_ShouldStop;
        private ReadPartsContext m_Context;
        private int m_KeepAliveTimeout;
        private Timer m_KeepAliveTimer;

        public IonApiHelperMultipart(int heartbeatMs)
        {
            // For example, a heartbeatMs of 5000 gives 10000 ms; a heartbeat of zero or less gives
            // no timer at all.
            m_KeepAliveTimeout = 2 * heartbeatMs;
        }

        public void ReadParts(IonApiMultipartCallbackContext callbackContext, string boundary, bool useContentLen)
        {
            HttpWebRequest request = callbackContext.Request;
            Stream dataStream = callbackContext.Response.GetResponseStream();

            var enc = new UTF8Encoding();

            // The boundary is stored as UTF-8 bytes so it can be compared directly against the raw
            // bytes read from the stream.
            m_Context = new ReadPartsContext
            {
                Boundary = enc.GetBytes(boundary),
                UseContentLen = useContentLen,
                Request = request,
            };
            m_Context.ResetBuffer();
            m_Context.Buffer = null;
            m_Context.DataStream = null;

            // This is cleared here so that an instance stopped by CancelReadParts can start
            // reading again.
            m_ShouldStop = false;

            if(m_KeepAliveTimeout > 0)
            {
                m_KeepAliveTimer = new Timer();
                m_KeepAliveTimer.Interval = m_KeepAliveTimeout;
                m_KeepAliveTimer.Elapsed += new ElapsedEventHandler(OnKeepAliveTimeout);
                m_KeepAliveTimer.Start();
            }

            // 0x80000 bytes is 512 KiB, and the whole length is offered to the read.
            byte[] buffer = new byte[0x80000]; //524288
            m_Context.Buffer = buffer;

            m_Context.DataStream = dataStream;
            m_Context.DataStream.BeginRead(buffer, 0, buffer.Length, ReadPartsAsyncCallback, m_Context);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default, so
        /// the timer is stopped first to report a single Error with a null part.
        /// </summary>
        private void OnKeepAliveTimeout(Object sender, ElapsedEventArgs e)
        {
            m_KeepAliveTimer.Stop();

            if (ReadPartResult != null)
            {
                ReadPartResult(IonApiCallStatus.Error, null);
            }
        }

        public void CancelReadParts()
        {
            if(m_KeepAliveTimer != null)
            {
                m_KeepAliveTimer.Stop();
            }
            m_ShouldStop = true;
            if(m_Context != null)
            {
                // Failures from Close or Abort are swallowed here, so they do not reach the caller
                // of CancelReadParts.
                try
                {
                    m_Context.DataStream.Close();
                    if (m_Context.Request != null)
                        m_Context.Request.Abort();
                }
                catch
                {
                    // ignore
                }
            }
        }
    }

    internal class ReadPartsContext
    {
        public byte[] Buffer { get; set; }
        public byte[] Boundary { get; set; }
        public Stream DataStream { get; set; }
        public bool UseContentLen { get; set; }
        public uint DataSize { get; set; }
        public bool FoundStart { get; set; }
        public bool FoundEnd { get; set; }
        public uint StartIndex { get; set; }
        public uint EndIndex { get; set; }
        public int ContentLen { get; set; }
        public HttpWebRequest Request { get; set; }

        /// <summary>
        /// Clears the counters, flags and content length for a new part but keeps Buffer, Boundary,
        /// DataStream, Request and UseContentLen.
        /// </summary>
        public void ResetBuffer()
        {
            DataSize = 0;
            FoundEnd = false;
            FoundStart = false;
            StartIndex = 0;
            EndIndex = 0;
            ContentLen = 0;
        }
    }
}

using System;
using System.Text;

namespace IonApi
{
    /// <summary>
    /// The read half of IonApiHelperMultipart: gathers the streamed bytes and raises each complete
    /// part through ReadPartResult.
    /// </summary>
    internal partial class IonApiHelperMultipart
    {
        private static readonly byte[] s_HeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        private static readonly byte[] s_Dashes = Encoding.ASCII.GetBytes("--");

        private void ReadPartsAsyncCallback(IAsyncResult asyncResult)
        {
            ReadPartsContext context = (ReadPartsContext)asyncResult.AsyncState;
            int bytesRead;
            try
            {
                bytesRead = context.DataStream.EndRead(asyncResult);
            }
            catch
            {
                bytesRead = 0;
            }

            // A cancelled reader raises nothing more.
            if (m_ShouldStop)
                return;

            if (bytesRead <= 0)
            {
                RaiseStreamError();
                return;
            }

            // Any data, a heartbeat part too, restarts the keep-alive timer.
            if (m_KeepAliveTimer != null)
            {
                m_KeepAliveTimer.Stop();
                m_KeepAliveTimer.Start();
            }

            context.DataSize += (uint)bytesRead;
            while (!m_ShouldStop && ScanPart(context))
            {
            }

            if (m_ShouldStop)
                return;

            // A part larger than the whole buffer can never complete, so its bytes are dropped.
            if (context.DataSize >= context.Buffer.Length)
                context.ResetBuffer();

            try
            {
                context.DataStream.BeginRead(context.Buffer, (int)context.DataSize, context.Buffer.Length - (int)context.DataSize, ReadPartsAsyncCallback, context);
            }
            catch
            {
                if (!m_ShouldStop)
                    RaiseStreamError();
            }
        }

        /// <summary>
        /// The stream ended or failed: no more parts come, and the keep-alive timer stops.
        /// </summary>
        private void RaiseStreamError()
        {
            if (m_KeepAliveTimer != null)
                m_KeepAliveTimer.Stop();
            ReadPartResult?.Invoke(IonApiCallStatus.Error, null);
        }

        /// <summary>
        /// Looks for one complete part in the buffer; raises it, moves the bytes after it to the
        /// front and returns true, or returns false when more bytes are needed.
        /// </summary>
        private bool ScanPart(ReadPartsContext context)
        {
            byte[] buffer = context.Buffer;
            int dataSize = (int)context.DataSize;

            if (!context.FoundStart)
            {
                int boundaryIndex = ByteArrayUtils.Find(buffer, context.Boundary, 0, dataSize);
                if (boundaryIndex < 0)
                    return false;

                int headerStart = boundaryIndex + context.Boundary.Length;
                int headerEnd = ByteArrayUtils.Find(buffer, s_HeaderEnd, headerStart, dataSize - headerStart);
                if (headerEnd < 0)
                    return false;

                context.ContentLen = -1;
                string headers = Encoding.ASCII.GetString(buffer, headerStart, headerEnd - headerStart);
                foreach (string line in headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && string.Compare(line.Substring(0, colon).Trim(), "Content-Length", true) == 0)
                    {
                        int contentLen;
                        if (int.TryParse(line.Substring(colon + 1).Trim(), out contentLen))
                            context.ContentLen = contentLen;
                    }
                }

                context.StartIndex = (uint)(headerEnd + s_HeaderEnd.Length);
                context.FoundStart = true;
            }

            int startIndex = (int)context.StartIndex;
            if (context.UseContentLen && context.ContentLen >= 0)
            {
                if (dataSize - startIndex < context.ContentLen)
                    return false;

                context.EndIndex = (uint)(startIndex + context.ContentLen);
                context.FoundEnd = true;
            }
            else
            {
                // Without a length the part ends where the next boundary starts.
                int nextBoundary = ByteArrayUtils.Find(buffer, context.Boundary, startIndex, dataSize - startIndex);
                if (nextBoundary < 0)
                    return false;

                int endIndex = nextBoundary;
                if (endIndex - 2 >= startIndex && ByteArrayUtils.Compare(buffer, s_Dashes, endIndex - 2))
                    endIndex -= 2;
                if (endIndex - 2 >= startIndex && buffer[endIndex - 2] == '\r' && buffer[endIndex - 1] == '\n')
                    endIndex -= 2;

                context.EndIndex = (uint)endIndex;
                context.FoundEnd = true;
            }

            byte[] part = new byte[context.EndIndex - context.StartIndex];
            Buffer.BlockCopy(buffer, startIndex, part, 0, part.Length);

            // The bytes after this part, the next boundary among them, move to the front.
            int consumed = (int)context.EndIndex;
            int remaining = dataSize - consumed;
            Buffer.BlockCopy(buffer, consumed, buffer, 0, remaining);
            context.ResetBuffer();
            context.DataSize = (uint)remaining;

            ReadPartResult?.Invoke(IonApiCallStatus.Multipart, part);
            return true;
        }
    }
}

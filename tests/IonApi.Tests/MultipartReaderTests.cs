/*
 * A raw TcpListener thread answers one HTTP request with a multipart/x-mixed-replace head, writes
 * the given chunks 300 ms apart, and then stays silent. Receive points an IonApiClient at it,
 * subscribes with a heartbeat, and records "status type" strings from EventsReceived until the
 * expected count arrives. The tests check that parts are reassembled across reads, that a part
 * without an event raises nothing, and that silence or a closed stream ends in a null-event Error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IonApi;
using Xunit;

namespace IonApi.Tests
{
    /// <summary>
    /// The event stream as the multipart reader gets it: parts split over reads, several parts in
    /// one read, and a stream that goes silent.
    /// </summary>
    public class MultipartReaderTests
    {
        /// <summary>
        /// A null type gives an ionrsp without an event, which must not raise anything.
        /// Content-Length is the UTF-8 byte count of the XML.
        /// </summary>
        private static string Part(string type)
        {
            string xml = "<?xml version=\"1.0\"?><ionrsp stat=\"ok\">" +
                (type == null ? "" : $"<system.ion><event timestamp=\"2026-01-02T03:04:05Z\" source=\"s\" type=\"{type}\"><x>1</x></event></system.ion>") + "</ionrsp>";
            return $"--B\r\nContent-Type: text/xml\r\nContent-Length: {Encoding.UTF8.GetByteCount(xml)}\r\n\r\n{xml}\r\n";
        }

        /// <summary>
        /// Answers one request with the given chunks, pausing between them, then keeps the
        /// connection open and silent for the given time.
        /// </summary>
        private static int ServeChunks(IList<string> chunks, int silenceMs)
        {
            // Port 0 lets the OS pick a free port, which is returned at the end.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient connection = listener.AcceptTcpClient())
                {
                    var stream = connection.GetStream();
                    var request = new byte[4096];
                    // The request is read once only to consume it, and its content is ignored.
                    stream.Read(request, 0, request.Length);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=B\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    foreach (string chunk in chunks)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(chunk);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                        // The pause makes each chunk arrive as a separate read.
                        Thread.Sleep(300);
                    }
                    // Closing the connection after the silence is what the client sees as end of
                    // stream.
                    Thread.Sleep(silenceMs);
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static List<string> Receive(IList<string> chunks, int heartbeat, int silenceMs, int expected)
        {
            var client = new IonApiClient(IonApiProtocol.HTTP, IPAddress.Loopback, (ushort)ServeChunks(chunks, silenceMs), "admin", "admin", null, 5000);
            var received = new List<string>();
            var done = new TaskCompletionSource<bool>();
            client.EventsReceived += (status, ev) =>
            {
                // Callbacks may arrive on other threads, so the list is locked.
                lock (received)
                {
                    received.Add(status + (ev == null ? "" : " " + ev.Type));
                    if (received.Count == expected)
                        done.TrySetResult(true);
                }
            };
            client.Events(new List<string> { "a" }, heartbeat);
            TestDevice.Wait(done);
            client.CancelEvents();
            return received;
        }

        [Fact]
        public void APartSplitOverReadsAndTwoPartsInOneReadAreEachRaisedOnce()
        {
            string first = Part("first");
            // The first part is cut at characters 10 and 60 into three reads. The last read holds
            // three parts, with the event-less one in the middle.
            var chunks = new List<string> { first.Substring(0, 10), first.Substring(10, 50), first.Substring(60), Part("second") + Part(null) + Part("third") };
            // Heartbeat 0 and five seconds of silence keep an Error from arriving before the three
            // events.
            Assert.Equal(new[] { "Multipart first", "Multipart second", "Multipart third" }, Receive(chunks, 0, 5000, 3));
        }

        [Fact]
        public void ASilentStreamEndsInAnErrorAfterTwiceTheHeartbeat()
        {
            var started = DateTime.UtcNow;
            // With a heartbeat of 1, the Error is expected about two seconds after the last data,
            // well before the server's five-second silence ends.
            Assert.Equal(new[] { "Multipart one", "Error" }, Receive(new List<string> { Part("one") }, 1, 5000, 2));
            double seconds = (DateTime.UtcNow - started).TotalSeconds;
            Assert.InRange(seconds, 1.9, 4.5);
        }

        [Fact]
        public void AStreamThatEndsRaisesAnError()
        {
            // Zero silence closes the connection right after the part, which raises Error.
            Assert.Equal(new[] { "Multipart one", "Error" }, Receive(new List<string> { Part("one") }, 0, 0, 2));
        }
    }
}

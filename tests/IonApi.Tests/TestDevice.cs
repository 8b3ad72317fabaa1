using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IonApi;
using IonDevice;
using Xunit;

namespace IonApi.Tests
{
    /// <summary>
    /// A device stand-in on a free loopback port, and a client for it.
    /// </summary>
    public sealed class TestDevice : IDisposable
    {
        public DeviceServer Server { get; }
        public IonApiClient Client { get; }

        public TestDevice(string passphrase = null)
        {
            int port = FreePort();
            Server = new DeviceServer(port, passphrase: passphrase);
            Server.Start();
            Client = new IonApiClient(IonApiProtocol.HTTP, IPAddress.Loopback, (ushort)port, "admin", "admin", passphrase, 5000);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits for a callback's result, failing the test after ten seconds.
        /// </summary>
        public static T Wait<T>(TaskCompletionSource<T> completion)
        {
            Assert.True(completion.Task.Wait(10000), "no callback within 10 s");
            return completion.Task.Result;
        }

        public void Dispose()
        {
            Client.CancelEvents();
            Server.Stop();
        }
    }
}

// Stand-in for an ALTETIX Secure Display Station (SDS): starts DeviceServer on 127.0.0.1 with the
// settings given on the command line and serves until Enter is pressed or the process ends.
using System;
using System.Threading;

namespace IonDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 80, outputs = 3;
            string model = "R200", firmware = "6.8.4.0", user = "admin", password = "admin", passphrase = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--model": model = value; break;
                    case "--firmware": firmware = value; break;
                    case "--outputs": outputs = int.Parse(value); break;
                    case "--user": user = value; break;
                    case "--password": password = value; break;
                    case "--passphrase": passphrase = value; break;
                    default:
                        Console.Error.WriteLine("usage: IonDevice.exe [--port 80] [--model R200] [--firmware 6.8.4.0] [--outputs 3] [--user admin] [--password admin] [--passphrase TEXT]");
                        return 2;
                }
            }

            var server = new DeviceServer(port, model, firmware, outputs, user, password, passphrase);
            server.Start();
            Console.WriteLine($"IonDevice stand-in: {model} firmware {firmware}, {outputs} display outputs, on http://127.0.0.1:{port}/ (user {user})");
            Console.WriteLine("Press Enter to stop.");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}

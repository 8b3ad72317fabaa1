/*
 * Runs one session against a station named on the command line. It builds an HTTP client from the
 * address, port, user and password, reads every parameter and prints four of them, lists the users
 * and echoes a text. It then writes a timestamped view 1 name, sends and saves it, and reads it
 * back. The indexer is read only after a ParamList call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IonApi;

namespace IonApiExample
{
    /// <summary>
    /// Reads a display station's configuration, lists its users, echoes a text and renames view 1.
    /// Usage: IonApiExample.exe ADDRESS PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: IonApiExample.exe ADDRESS PORT USER PASSWORD");
                // Exit code 2 means too few arguments and 1 means a ParamList that did not
                // complete; a bad address or port makes Parse throw before either check.
                return 2;
            }

            var client = new IonApiClient(IonApiProtocol.HTTP, IPAddress.Parse(args[0]), ushort.Parse(args[1]), args[2], args[3], null, 5000);

            IonApiCallStatus status = client.ParamList("*");
            if (status != IonApiCallStatus.Completed)
            {
                Console.Error.WriteLine("paramlist: " + status);
                return 1;
            }
            Console.WriteLine("Model:           " + client["system.model"]);
            Console.WriteLine("Serial number:   " + client["system.serialnum"]);
            Console.WriteLine("Firmware:        " + client["system.firmwareversion"]);
            Console.WriteLine("Display outputs: " + client["displayoutputmanager.displayoutputcount"]);

            client.Users(out List<IonApiUser> users);
            // A null list prints no user lines.
            foreach (IonApiUser user in users ?? new List<IonApiUser>())
                Console.WriteLine($"User:            {user.Name} ({user.Role})");

            client.Echo("Hello station", out string echo);
            Console.WriteLine("Echo:            " + echo);

            client["view_1.name"] = "Lobby " + DateTime.Now.ToString("HH:mm:ss");
            Console.WriteLine("SetParams:       " + client.SetParams("view_1."));
            Console.WriteLine("SaveParams:      " + client.SaveParams());
            client.ParamList("view_1.name");
            Console.WriteLine("View 1 name:     " + client["view_1.name"]);
            return 0;
        }
    }
}

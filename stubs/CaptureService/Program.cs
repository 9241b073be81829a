// Console front of the Capture service stand-in (see CaptureServer.cs): each line typed on the
// standard input is one scan by the simulated scanner.
using System;
using System.Threading;

namespace CaptureServiceStandIn
{
    public class Program
    {
        public static void Main()
        {
            var server = new CaptureServer();
            server.Start();
            Console.WriteLine("Capture service stand-in listening on " + CaptureServer.Prefix);
            Console.WriteLine("Scanner " + server.DeviceName + " " + server.DeviceGuid + ": type a line to scan it");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                server.Scan(line);
            }
            // With the input closed, it goes on serving until it is stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Starts the stand-in for the VisuPress web API server (see WebAPIServerStub.cs).
using System;
using System.Threading;

namespace VisuPressWebAPIServer
{
    public static class Program
    {
        /// <summary>
        /// Usage: VisuPressWebAPIServer [address] [apiPrefix], for example http://127.0.0.1:5080/ api/v1.
        /// </summary>
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            string apiPrefix = args.Length > 1 ? args[1] : "api/v1";
            using (var server = new WebAPIServerStub(address, apiPrefix))
            {
                server.Start();
                Console.WriteLine($"VisuPress web API stand-in listening on {address} under /{apiPrefix.Trim('/')}/ (Ctrl+C to stop)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
        }
    }
}

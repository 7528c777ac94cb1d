// Stand-in server's start: `mono StandInServer.exe [dataDir] [port]` serves dataDir (default: the
// data folder beside this source) on 127.0.0.1 until the process is ended (Ctrl+C).
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var root = args.Length > 0 ? args[0] : Path.Combine(SourceFolder(), "data");
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (var server = new StaticFileServer { Log = Console.Out })
            {
                Console.WriteLine(server.Start(root, port));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static string SourceFolder([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }
    }
}

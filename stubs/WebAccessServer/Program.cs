// Stand-in for the maker's web-access server: the console program that starts it.
namespace Obnevio.WebAccessServer
{
    using System;
    using System.Threading;
    using Obnevio.RepositoryAccess;

    internal static class Program
    {
        /// <summary>WebAccessServer.exe port [store folder]: serves http://127.0.0.1:port/ until the process is stopped.</summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: WebAccessServer.exe <port> [store folder]");
                return 2;
            }
            if (args.Length > 1)
                RepositoryStore.Folder = args[1];
            new WebAccessServer(port);
            Console.WriteLine("Web-access server stand-in on http://127.0.0.1:{0}/ over {1}", port, RepositoryStore.FilePath);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

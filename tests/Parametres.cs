using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Milavik.Collecteur.Tests
{
    /// <summary>
    /// Fichiers de paramètres ParamDC des tests, sur un port libre de cette machine
    /// </summary>
    static class Parametres
    {
        public static int PortLibre()
        {
            TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
            ecoute.Start();
            int port = ((IPEndPoint)ecoute.LocalEndpoint).Port;
            ecoute.Stop();
            return port;
        }

        public static string Fichier(int _port)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, _port + "\n");
            return path;
        }
    }
}

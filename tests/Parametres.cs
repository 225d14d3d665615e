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
        private static string s_fichierCollecteur;

        /// <summary>
        /// Un WrapperDC sur le stand-in du collecteur, publié dans ce processus au premier appel
        /// </summary>
        public static WrapperDC Wrapper()
        {
            if (s_fichierCollecteur == null)
            {
                s_fichierCollecteur = Fichier(PortLibre());
                ServeurDC.Publier(s_fichierCollecteur, null);
            }
            return new WrapperDC(s_fichierCollecteur, new StringWriter(), "127.0.0.1");
        }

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

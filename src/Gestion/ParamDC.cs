using System;
using System.IO;

namespace Milavik.Collecteur.Gestion
{
    /// <summary>
    /// Lecture du fichier de paramètres du collecteur
    /// </summary>
    public static class ParamDC
    {
        #region Procédures et Fonctions
        /// <summary>
        /// Renvoi le port TCP du collecteur, lu dans le fichier _path ; 0 si le fichier est illisible (la raison est écrite dans _output)
        /// </summary>
        public static int LoadChannel(string _path, StringWriter _output)
        {
            try
            {
                return int.Parse(File.ReadAllText(_path).Trim());
            }
            catch (Exception exc)
            {
                if (_output != null)
                    _output.WriteLine("Fichier de paramètres du collecteur {0} illisible : {1}", _path, exc.Message);
                return 0;
            }
        }
        #endregion
    }
}

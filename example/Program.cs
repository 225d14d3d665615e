/*
 * Runs a sample client of the collecteur. The first argument is the ParamDC file and the second is
 * the collecteur's address; both go to a WrapperDC, which a ClientDC named "Client" then uses
 * under a root Diagnostic. Main subscribes to the static VariablesEchangées event, then makes six
 * calls, each under its own operation id. For each call, Afficher prints the result, the returned
 * values and the execution the client recorded under that same id, so each id must match between
 * the call and the print.
 */
using Milavik.Collecteur.Gestion;
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Milavik.Collecteur.Exemple
{
    /// <summary>
    /// Exemple d'un client du collecteur : écrit et relit des variables et un groupe au travers d'un ClientDC.
    /// Arguments : le fichier de paramètres ParamDC, l'adresse du collecteur
    /// </summary>
    public static class Program
    {
        #region Champs Privés
        private static ClientDC s_client;
        #endregion

        #region Procédures et Fonctions
        public static void Main(string[] _args)
        {
            Diagnostic racine = new Diagnostic("Exemple", null);
            // Messages gathered while the wrapper starts, such as an unreadable parameter file, go
            // into the StringWriter and are printed on the next line.
            WrapperDC wrapper = new WrapperDC(_args[0], new StringWriter(), _args[1]);
            Console.Write(wrapper.TextOut);
            s_client = new ClientDC(racine, wrapper, "Client");
            // The event is static, so this handler sees exchanges from every ClientDC. Subscribing
            // before the first call lets any exchange below be printed.
            ClientDC.VariablesEchangées += AfficherEchange;

            SortedList valeurs;
            string[] variables = { "Four.Temperature", "Four.Porte" };
            Afficher("Ecriture", s_client.Variables_WriteValue("Ecriture", new SortedList { { variables[0], 850 }, { variables[1], "fermée" } }), null);
            Afficher("Lecture", s_client.Variables_ReadValue("Lecture", variables, out valeurs), valeurs);
            Afficher("DerniersEvenements", s_client.Variables_ReadLastEvent("DerniersEvenements", variables, out valeurs), valeurs);
            Afficher("EcritureGroupe", s_client.Groupe_WriteValue("EcritureGroupe", "Presse", new SortedList { { "Presse.Pression", 12.5 }, { "Presse.Cadence", 40 } }), null);
            Afficher("LectureGroupe", s_client.Groupe_ReadValue("LectureGroupe", "Presse", out valeurs), valeurs);
            // Four.Inconnue is never written, so this read shows a failed call and the failed
            // execution it records.
            Afficher("LectureInconnue", s_client.Variables_ReadValue("LectureInconnue", new[] { "Four.Inconnue" }, out valeurs), valeurs);
        }

        /// <summary>
        /// Affiche chaque échange de variables annoncé par les ClientDC
        /// </summary>
        private static void AfficherEchange(object _sender, EventArgs _args)
        {
            // The cast assumes every raiser of the event passes a ClientDCEventHandlerArg.
            ClientDCEventHandlerArg echange = (ClientDCEventHandlerArg)_args;
            Console.WriteLine("  échange {0}, groupe {1} : {2}", echange.Opération, echange.Groupe ?? "aucun", Texte(echange.Variables));
        }

        /// <summary>
        /// Affiche le résultat d'une opération et l'exécution enregistrée pour elle
        /// </summary>
        private static void Afficher(string _opId, bool _resultat, SortedList _valeurs)
        {
            Console.WriteLine("{0} : {1} {2}", _opId, _resultat ? "réussi" : "échec", Texte(_valeurs));
            Execution execution = s_client.LastExecution(_opId);
            // Executions that are not an ExecutionClient print an empty variable list.
            ExecutionClient executionClient = execution as ExecutionClient;
            Console.WriteLine("  exécution : AReussi {0}, message \"{1}\", variables [{2}]", execution.AReussi(), execution.GetMessageErreur(),
                executionClient == null ? "" : string.Join(", ", executionClient.GetVarList()));
        }

        private static string Texte(SortedList _valeurs)
        {
            if (_valeurs == null)
                return "";
            // Last-event reads give each name a (date, value) DictionaryEntry, printed as
            // "Four.Temperature = (date, 850)"; plain reads print "name = value".
            return string.Join(", ", _valeurs.Cast<DictionaryEntry>().Select(v => v.Key + " = " + (v.Value is DictionaryEntry
                ? string.Format("({0}, {1})", ((DictionaryEntry)v.Value).Key, ((DictionaryEntry)v.Value).Value) : v.Value)));
        }
        #endregion
    }
}

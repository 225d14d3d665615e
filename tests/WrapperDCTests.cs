/*
 * Exercises each WrapperDC call against the ServeurDC that Parametres.Wrapper publishes once in
 * the test process, so every test shares its variables, groups, servers, mutexes and diagnostics.
 * Names carry a per-test prefix to keep them apart, and the assembly attribute in Parametres makes
 * the tests run one at a time. Plain reads are expected to return name → value, and last-event
 * reads name → (write date, value) as a DictionaryEntry. Any never-written name makes the whole
 * read false without setting CommError.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using Milavik.Collecteur.Gestion;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    /// <summary>
    /// Les travaux de WrapperDC, contre le stand-in du collecteur
    /// </summary>
    public class WrapperDCTests
    {
        [Fact]
        public void Variables()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            // Taken before the write, so the event date checked below must fall between this
            // instant and the read.
            DateTime avant = DateTime.Now;
            Assert.True(wrapper.Variables_WriteValue(new SortedList { { "Var.A", 12 }, { "Var.B", "vingt" } }));

            SortedList valeurs;
            Assert.True(wrapper.Variables_ReadValue(new[] { "Var.A", "Var.B" }, out valeurs));
            Assert.Equal(12, valeurs["Var.A"]);
            Assert.Equal("vingt", valeurs["Var.B"]);

            Assert.True(wrapper.Variables_ReadLastEvent(new[] { "Var.A" }, out valeurs));
            DictionaryEntry evenement = (DictionaryEntry)valeurs["Var.A"];
            Assert.InRange((DateTime)evenement.Key, avant, DateTime.Now);
            Assert.Equal(12, evenement.Value);

            // One unknown name fails the read, yet the list still holds that name, with null as
            // its value.
            Assert.False(wrapper.Variables_ReadValue(new[] { "Var.A", "Var.Jamais" }, out valeurs));
            Assert.Null(valeurs["Var.Jamais"]);
            Assert.False(wrapper.Variables_ReadLastEvent(new[] { "Var.Jamais" }, out valeurs));
            Assert.False(wrapper.CommError);
        }

        [Fact]
        public void Groupes()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            Assert.True(wrapper.Groupe_WriteValue("G1", new SortedList { { "G1.X", 1.5 }, { "G1.Y", true } }));

            SortedList valeurs;
            Assert.True(wrapper.Groupe_ReadValue("G1", out valeurs));
            Assert.Equal(1.5, valeurs["G1.X"]);
            Assert.Equal(true, valeurs["G1.Y"]);
            Assert.True(wrapper.Groupe_ReadLastEvent("G1", out valeurs));
            Assert.Equal(1.5, ((DictionaryEntry)valeurs["G1.X"]).Value);

            ArrayList liste;
            wrapper.ListGroupes(out liste);
            Assert.Contains("G1", liste.Cast<string>());
            wrapper.ListVariables("G1", out liste);
            // The expected order is the sorted key order of the SortedList written into G1.
            Assert.Equal(new[] { "G1.X", "G1.Y" }, liste.Cast<string>());

            Assert.False(wrapper.Groupe_ReadValue("G.Inconnu", out valeurs));
            // An unknown group leaves the values null, not empty; the same holds for its variable
            // list below.
            Assert.Null(valeurs);
            wrapper.ListVariables("G.Inconnu", out liste);
            Assert.Null(liste);
        }

        [Fact]
        public void ServeursEquipements()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            Assert.True(wrapper.ConnectServer("S1"));
            wrapper.SimuleServer("S2");
            Assert.Equal(StateServer.Connected, wrapper.GetStateServer("S1"));
            Assert.Equal(StateServer.Simulated, wrapper.GetStateServer("S2"));
            // S1 is Connected and S2 is Simulated, so they disagree and the overall state is
            // expected to be Blocked; once all are disconnected it is Disconnected.
            Assert.Equal(StateServer.Blocked, wrapper.GetStateAllServer());

            wrapper.DeconnectServer("S1");
            Assert.Equal(StateServer.Disconnected, wrapper.GetStateServer("S1"));
            wrapper.DeconnectAllServer();
            Assert.Equal(StateServer.Disconnected, wrapper.GetStateAllServer());

            ArrayList liste;
            wrapper.ListServeurs(out liste);
            // Except is used rather than equality because other tests add servers to the same
            // shared collecteur.
            Assert.Empty(new[] { "S1", "S2" }.Except(liste.Cast<string>()));
        }

        [Fact]
        public void Mutex()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            Assert.False(wrapper.IsReservedMutex("M1"));
            Assert.True(wrapper.ReserveMutex("M1", "A", 500));
            Assert.True(wrapper.IsReservedMutex("M1"));
            Assert.False(wrapper.ReserveMutex("M1", "B", 300));
            // The holder may renew: A's reservation now ends 500 ms from here, so the 600 ms sleep
            // outlasts it and B may then reserve.
            Assert.True(wrapper.ReserveMutex("M1", "A", 500));

            Thread.Sleep(600);
            Assert.False(wrapper.IsReservedMutex("M1"));
            Assert.True(wrapper.ReserveMutex("M1", "B", 300));
        }

        [Fact]
        public void Surveillance()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            wrapper.Variables_WriteValue(new SortedList { { "Surv.V", 3 } });
            SortedList valeurs;
            wrapper.Variables_ReadLastEvent(new[] { "Surv.V" }, out valeurs);

            DateTime date;
            Assert.True(wrapper.Watch("W1", new[] { "Autre.", "Surv." }, out date));
            // Watch is expected to give the latest write date among variables whose names start
            // with a filter. "Autre." matches nothing and "Surv." matches Surv.V, so the date
            // equals that variable's last-event date; with no match it is DateTime.MinValue.
            Assert.Equal(((DictionaryEntry)valeurs["Surv.V"]).Key, date);
            Assert.True(wrapper.Watch("W1", new[] { "Rien." }, out date));
            Assert.Equal(DateTime.MinValue, date);
            wrapper.StopWatch("W1");

            Assert.True(wrapper.CollecteurExists());
            Assert.True(wrapper.WatchCollecteur(out date));
            // The collecteur was published earlier in this same process, so its start date must be
            // recent.
            Assert.InRange(date, DateTime.Now.AddHours(-1), DateTime.Now);
            Assert.Contains("Collecteur", Encoding.UTF8.GetString(wrapper.GetInfo()));
            Assert.False(wrapper.CommError);
        }

        [Fact]
        public void DiagnosticsJusquAAcquittement()
        {
            WrapperDC wrapper = Parametres.Wrapper();
            SortedList valeurs;
            // Reading a never-written variable fails and is expected to leave a failed
            // Variables_ReadValue execution in a diagnostic named after it. A name never used has
            // no diagnostic at all.
            Assert.False(wrapper.Variables_ReadValue(new[] { "Diag.V" }, out valeurs));
            Assert.Equal("Collecteur", wrapper.GetDiagRoot().Nom);
            Assert.Null(wrapper.GetDiagVariable("Diag.Jamais"));

            DiagDC diag = wrapper.GetDiagVariable("Diag.V");
            Assert.Equal("Variable inconnue : Diag.V", diag.LastExecution("Variables_ReadValue").GetMessageErreur());
            ArrayList liste;
            wrapper.ListOpDC("Diag.V", TypeOperation.Erreur, out liste);
            Assert.Equal(new[] { "Variables_ReadValue" }, liste.Cast<string>());
            Assert.False(wrapper.OpDC_LastExecution("Diag.V", "Variables_ReadValue").AReussi());

            wrapper.Diag_IsEnEchec(new[] { "Diag.V" }, TypeOperation.Erreur, out valeurs);
            Assert.Equal(true, valeurs["Diag.V"]);
            Assert.Equal("Variable inconnue : Diag.V", wrapper.GetExecutionDCCauseEchec("Diag.V", TypeOperation.Erreur).GetMessageErreur());

            // Acquitting marks the latest execution of every Erreur operation, so Diag.V is no
            // longer reported as failing.
            wrapper.AcquitterToutesLesOpérations(TypeOperation.Erreur, "vu");
            wrapper.Diag_IsEnEchec(new[] { "Diag.V" }, TypeOperation.Erreur, out valeurs);
            Assert.Equal(false, valeurs["Diag.V"]);
            Assert.Null(wrapper.GetExecutionDCCauseEchec("Diag.V", TypeOperation.Erreur));

            wrapper.Variables_WriteValue(new SortedList { { "Diag.V", 0 } });
            wrapper.OpDC_Historique("Diag.V", "Variables_ReadValue", out liste);
            // The write adds a successful Variables_WriteValue operation but leaves the read's
            // history at its one failed execution.
            Assert.Single(liste);
            Assert.True(wrapper.OpDC_LastExecution("Diag.V", "Variables_WriteValue").AReussi());
        }

        [Fact]
        public void ReconnexionAprès800ms()
        {
            string fichier = Parametres.Fichier(Parametres.PortLibre());
            // A null output is allowed because ParamDC skips writing when it is null. Nothing
            // listens on the free port yet, so these calls fail with CommError.
            WrapperDC wrapper = new WrapperDC(fichier, null, "127.0.0.1");
            Assert.False(wrapper.CollecteurExists());
            Assert.False(wrapper.ConnectServer("S.Reconnexion"));
            Assert.True(wrapper.CommError);

            TcpChannel canal = ServeurDC.Publier(fichier, null);
            try
            {
                // Right after a failure, the wrapper is expected not to reach the collecteur even
                // though it now listens; after 900 ms the call goes through.
                Assert.False(wrapper.ConnectServer("S.Reconnexion"));
                Assert.True(wrapper.CommError);
                Thread.Sleep(900);
                Assert.True(wrapper.ConnectServer("S.Reconnexion"));
                Assert.False(wrapper.CommError);
            }
            finally
            {
                // Frees this port; the channel Parametres opened for the other tests stays
                // registered.
                ChannelServices.UnregisterChannel(canal);
            }
        }
    }
}

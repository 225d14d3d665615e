/*
 * Checks calls made when nothing listens on the port named in the parameter file. The wrapper call
 * is expected to return false with CommError set. A ClientDC over the same wrapper is expected to
 * record a failed execution that carries the wrapper's error text, and to raise no
 * VariablesEchangées event.
 */
using System;
using System.Collections;
using System.IO;
using Milavik.Collecteur.Gestion;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    public class CollecteurPerduTests
    {
        [Fact]
        public void LesAppelsEchouentEnErreurDeCommunication()
        {
            WrapperDC wrapper = new WrapperDC(Parametres.Fichier(Parametres.PortLibre()), new StringWriter(), "127.0.0.1");
            SortedList valeurs;
            Assert.False(wrapper.Variables_ReadValue(new[] { "V1" }, out valeurs));
            Assert.True(wrapper.CommError);
            Assert.Equal("Collecteur introuvable", wrapper.ErrorDescription);

            int echanges = 0;
            EventHandler compteur = (_sender, _args) => echanges++;
            ClientDC.VariablesEchangées += compteur;
            // The try/finally removes the counter from the static event even when an assertion
            // fails, so later tests' ClientDCs do not keep counting into it.
            try
            {
                ClientDC client = new ClientDC(new Diagnostic("Racine", null), wrapper, "Client");
                Assert.False(client.Variables_ReadValue("op", new[] { "V1" }, out valeurs));
                Execution execution = client.LastExecution("op");
                Assert.False(execution.AReussi());
                Assert.Equal("Problème de communication avec le collecteur : Collecteur introuvable", execution.GetMessageErreur());
            }
            finally
            {
                ClientDC.VariablesEchangées -= compteur;
            }
            Assert.Equal(0, echanges);
        }
    }
}

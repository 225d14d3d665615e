/*
 * Checks which ClientDC calls raise the static VariablesEchangées event and what execution each
 * call records, against the ServeurDC that Parametres.Wrapper publishes in the test process. xUnit
 * builds a new instance for each test, so the constructor subscribes Noter and Dispose removes it;
 * otherwise earlier instances' handlers would stay on the static event. In both tests only the two
 * successful calls are expected to raise an event, and the failing third call still records a
 * failed execution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Milavik.Collecteur.Gestion;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    /// <summary>
    /// Les échanges d'un ClientDC, joint comme dans l'exemple, contre le stand-in du collecteur
    /// </summary>
    public class ClientDCTests : IDisposable
    {
        /// <summary>
        /// Event arguments in the order they were raised; the indices in the assertions rely on
        /// this order.
        /// </summary>
        private List<ClientDCEventHandlerArg> m_echanges = new List<ClientDCEventHandlerArg>();
        private ClientDC m_client;

        public ClientDCTests()
        {
            m_client = new ClientDC(new Diagnostic("Racine", null), Parametres.Wrapper(), "Client");
            ClientDC.VariablesEchangées += Noter;
        }

        public void Dispose()
        {
            ClientDC.VariablesEchangées -= Noter;
        }

        private void Noter(object _sender, EventArgs _args)
        {
            m_echanges.Add((ClientDCEventHandlerArg)_args);
        }

        [Fact]
        public void EchangeDeVariables()
        {
            Assert.True(m_client.Variables_WriteValue("opEcriture", new SortedList { { "Client.A", 7 } }));
            SortedList valeurs;
            Assert.True(m_client.Variables_ReadValue("opLecture", new[] { "Client.A" }, out valeurs));
            // Fails because Client.Jamais was never written, and it is expected to raise no event,
            // which leaves two exchanges.
            Assert.False(m_client.Variables_ReadLastEvent("opEvenement", new[] { "Client.A", "Client.Jamais" }, out valeurs));

            Assert.Equal(2, m_echanges.Count);
            Assert.Equal("opLecture", m_echanges[1].Opération);
            Assert.Null(m_echanges[1].Groupe);
            // The event carries the values read, here the 7 written under opEcriture.
            Assert.Equal(7, m_echanges[1].Variables["Client.A"]);

            ExecutionClientVariable execution = Assert.IsType<ExecutionClientVariable>(m_client.LastExecution("opEcriture"));
            Assert.True(execution.AReussi());
            Assert.Equal(new[] { "Client.A" }, execution.GetVarList());
            execution = Assert.IsType<ExecutionClientVariable>(m_client.LastExecution("opEvenement"));
            Assert.False(execution.AReussi());
            // The failed execution still lists both requested names, in request order.
            Assert.Equal(new[] { "Client.A", "Client.Jamais" }, execution.GetVarList());
        }

        [Fact]
        public void EchangeDeGroupes()
        {
            Assert.True(m_client.Groupe_WriteValue("opEcriture", "Client.G", new SortedList { { "Client.G1", 1 }, { "Client.G2", 2 } }));
            SortedList valeurs;
            Assert.True(m_client.Groupe_ReadLastEvent("opEvenement", "Client.G", out valeurs));
            // An unknown group is expected to fail with a message naming the group and an empty
            // variable list.
            Assert.False(m_client.Groupe_ReadValue("opInconnu", "Client.Jamais", out valeurs));

            Assert.Equal(2, m_echanges.Count);
            Assert.Equal("opEcriture", m_echanges[0].Opération);
            Assert.Equal("Client.G", m_echanges[0].Groupe);
            Assert.Equal(2, m_echanges[0].Variables["Client.G2"]);

            ExecutionClientGroupe execution = Assert.IsType<ExecutionClientGroupe>(m_client.LastExecution("opEvenement"));
            Assert.True(execution.AReussi());
            // The group's variables are the two names written into it by opEcriture.
            Assert.Equal(new[] { "Client.G1", "Client.G2" }, execution.GetVarList());
            execution = Assert.IsType<ExecutionClientGroupe>(m_client.LastExecution("opInconnu"));
            Assert.Equal("Erreur sur une ou plusieures variables du groupe Client.Jamais", execution.GetMessageErreur());
            Assert.Empty(execution.GetVarList());
        }
    }
}

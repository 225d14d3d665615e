// Stand-in du collecteur : le vrai collecteur pilote les serveurs d'équipements de l'usine et n'est pas
// disponible ici. Ce serveur en mémoire répond à IRemoteDC par .NET Remoting, à partir de ce que ses
// clients lui envoient, pour que la librairie Milavik.Collecteur tourne sans lui.
using Milavik.Collecteur.Gestion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;

namespace Milavik.Collecteur
{
    public class ServeurDC : MarshalByRefObject, IRemoteDC
    {
        #region Champs Privés
        private DateTime m_démarrage = DateTime.Now;
        /// <summary>
        /// nom de variable -> (date de la dernière écriture, valeur)
        /// </summary>
        private Dictionary<string, DictionaryEntry> m_variables = new Dictionary<string, DictionaryEntry>();
        private Dictionary<string, List<string>> m_groupes = new Dictionary<string, List<string>>();
        private Dictionary<string, StateServer> m_serveurs = new Dictionary<string, StateServer>();
        /// <summary>
        /// nom du mutex -> (id du réservant, fin de la réservation)
        /// </summary>
        private Dictionary<string, KeyValuePair<string, DateTime>> m_mutex = new Dictionary<string, KeyValuePair<string, DateTime>>();
        private HashSet<string> m_surveillants = new HashSet<string>();
        /// <summary>
        /// nom du diagnostic (la variable) -> id d'opération -> opération
        /// </summary>
        private Dictionary<string, Dictionary<string, Operation>> m_diags = new Dictionary<string, Dictionary<string, Operation>>();
        private HashSet<Execution> m_acquittées = new HashSet<Execution>();
        #endregion

        #region Procédures et Fonctions
        public static void Main(string[] _args)
        {
            StringWriter sortie = new StringWriter();
            TcpChannel canal = Publier(_args[0], sortie);
            Console.Write(sortie);
            Console.WriteLine("Collecteur (stand-in) à l'écoute sur le port {0}", new Uri(((ChannelDataStore)canal.ChannelData).ChannelUris[0]).Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Publie le collecteur sur le port lu par ParamDC dans _path, sur un canal nommé d'après ce port,
        /// à côté du canal client de WrapperDC
        /// </summary>
        public static TcpChannel Publier(string _path, StringWriter _sortie)
        {
            int port = ParamDC.LoadChannel(_path, _sortie);
            Hashtable proprietes = new Hashtable();
            proprietes["port"] = port;
            proprietes["name"] = "ServeurDC:" + port;
            TcpChannel canal = new TcpChannel(proprietes, null, null);
            ChannelServices.RegisterChannel(canal, false);
            //un même processus peut publier le collecteur sur plusieurs ports
            if (RemotingConfiguration.GetRegisteredWellKnownServiceTypes().Length == 0)
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServeurDC), "ServeurDCgboIRemoteDC.rem", WellKnownObjectMode.Singleton);
            return canal;
        }

        /// <summary>
        /// le collecteur vit tant que son processus tourne
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool ConnectServer(string name)
        {
            m_serveurs[name] = StateServer.Connected;
            return true;
        }

        public void DeconnectServer(string name)
        {
            m_serveurs[name] = StateServer.Disconnected;
        }

        public void SimuleServer(string name)
        {
            m_serveurs[name] = StateServer.Simulated;
        }

        public void DeconnectAllServer()
        {
            foreach (string name in m_serveurs.Keys.ToList())
                m_serveurs[name] = StateServer.Disconnected;
        }

        public StateServer GetStateServer(string name)
        {
            StateServer state;
            return m_serveurs.TryGetValue(name, out state) ? state : StateServer.Disconnected;
        }

        public StateServer GetStateAllServer()
        {
            List<StateServer> states = m_serveurs.Values.Distinct().ToList();
            if (states.Count == 0)
                return StateServer.Disconnected;
            return states.Count == 1 ? states[0] : StateServer.Blocked;
        }

        public void ListServeurs(out ArrayList liste)
        {
            liste = new ArrayList(m_serveurs.Keys);
        }

        public bool Variables_WriteValue(SortedList _listVal)
        {
            return Ecrire("Variables_WriteValue", _listVal);
        }

        public bool Variables_ReadValue(string[] _tabVarName, out SortedList _listVal)
        {
            return Lire("Variables_ReadValue", _tabVarName, false, out _listVal);
        }

        public bool Variables_ReadLastEvent(string[] _tabVarName, out SortedList _listVal)
        {
            return Lire("Variables_ReadLastEvent", _tabVarName, true, out _listVal);
        }

        public bool Groupe_WriteValue(string groupeName, SortedList _listVal)
        {
            List<string> variables;
            if (!m_groupes.TryGetValue(groupeName, out variables))
                m_groupes.Add(groupeName, variables = new List<string>());
            variables.AddRange(_listVal.Keys.Cast<string>().Except(variables).ToList());
            return Ecrire("Groupe_WriteValue", _listVal);
        }

        public bool Groupe_ReadValue(string groupeName, out SortedList _listVal)
        {
            _listVal = null;
            return m_groupes.ContainsKey(groupeName) && Lire("Groupe_ReadValue", m_groupes[groupeName], false, out _listVal);
        }

        public bool Groupe_ReadLastEvent(string groupeName, out SortedList _listVal)
        {
            _listVal = null;
            return m_groupes.ContainsKey(groupeName) && Lire("Groupe_ReadLastEvent", m_groupes[groupeName], true, out _listVal);
        }

        public void ListGroupes(out ArrayList liste)
        {
            liste = new ArrayList(m_groupes.Keys);
        }

        public void ListVariables(string groupeName, out ArrayList liste)
        {
            liste = m_groupes.ContainsKey(groupeName) ? new ArrayList(m_groupes[groupeName]) : null;
        }

        /// <summary>
        /// Réserve le mutex s'il est libre, expiré ou déjà tenu par le même réservant
        /// </summary>
        public bool ReserveMutex(string nameMutex, string idReservant, int timeReserved)
        {
            KeyValuePair<string, DateTime> reservation;
            if (m_mutex.TryGetValue(nameMutex, out reservation) && reservation.Value > DateTime.Now && reservation.Key != idReservant)
                return false;
            m_mutex[nameMutex] = new KeyValuePair<string, DateTime>(idReservant, DateTime.Now.AddMilliseconds(timeReserved));
            return true;
        }

        public bool IsReservedMutex(string nameMutex)
        {
            KeyValuePair<string, DateTime> reservation;
            return m_mutex.TryGetValue(nameMutex, out reservation) && reservation.Value > DateTime.Now;
        }

        /// <summary>
        /// Date de la dernière écriture parmi les variables dont le nom commence par un des filtres
        /// </summary>
        public bool Watch(string _id, string[] _PathFilters, out DateTime _date)
        {
            m_surveillants.Add(_id);
            _date = m_variables.Where(v => _PathFilters.Any(f => v.Key.StartsWith(f)))
                .Select(v => (DateTime)v.Value.Key).DefaultIfEmpty(DateTime.MinValue).Max();
            return true;
        }

        public void StopWatch(string _id)
        {
            m_surveillants.Remove(_id);
        }

        public bool WatchCollecteur(out DateTime _dateDémarrage)
        {
            _dateDémarrage = m_démarrage;
            return true;
        }

        public bool CollecteurExists()
        {
            return true;
        }

        public byte[] GetInfo()
        {
            return Encoding.UTF8.GetBytes(string.Format("Collecteur (stand-in) démarré le {0} : {1} variables, {2} groupes",
                m_démarrage, m_variables.Count, m_groupes.Count));
        }

        public DiagDC GetDiagRoot()
        {
            return new DiagDC("Collecteur");
        }

        public DiagDC GetDiagVariable(string varName)
        {
            if (!m_diags.ContainsKey(varName))
                return null;
            DiagDC diag = new DiagDC(varName);
            foreach (KeyValuePair<string, Operation> operation in m_diags[varName])
                foreach (Execution execution in operation.Value.Executions)
                    diag.AddExecution(operation.Key, operation.Value.Type, execution);
            return diag;
        }

        public void ListOpDC(string _nomDiagDC, TypeOperation op, out ArrayList liste)
        {
            liste = m_diags.ContainsKey(_nomDiagDC)
                ? new ArrayList(m_diags[_nomDiagDC].Where(o => o.Value.Type == op).Select(o => o.Key).ToList())
                : null;
        }

        public ExecutionDC OpDC_LastExecution(string _nomDiagDC, string _opId)
        {
            Operation operation = TrouverOperation(_nomDiagDC, _opId);
            return operation == null ? null : (ExecutionDC)operation.Executions.Last();
        }

        public void OpDC_Historique(string _nomDiagDC, string _opId, out ArrayList liste)
        {
            Operation operation = TrouverOperation(_nomDiagDC, _opId);
            liste = operation == null ? null : new ArrayList(operation.Executions);
        }

        public void Diag_IsEnEchec(string[] _tabNomDiag, TypeOperation _op, out SortedList _listVal)
        {
            _listVal = new SortedList();
            foreach (string nom in _tabNomDiag)
                _listVal[nom] = GetExecutionDCCauseEchec(nom, _op) != null;
        }

        /// <summary>
        /// Dernière exécution échouée et non acquittée d'une opération de ce type, null si aucune
        /// </summary>
        public ExecutionDC GetExecutionDCCauseEchec(string _nomDiag, TypeOperation op)
        {
            if (!m_diags.ContainsKey(_nomDiag))
                return null;
            return m_diags[_nomDiag].Values.Where(o => o.Type == op).Select(o => (ExecutionDC)o.Executions.Last())
                .FirstOrDefault(e => !e.AReussi() && !m_acquittées.Contains(e));
        }

        public void AcquitterToutesLesOpérations(TypeOperation to, string description)
        {
            foreach (Operation operation in m_diags.Values.SelectMany(d => d.Values).Where(o => o.Type == to))
                m_acquittées.Add(operation.Executions.Last());
        }

        private Operation TrouverOperation(string _nomDiag, string _opId)
        {
            Operation operation = null;
            if (m_diags.ContainsKey(_nomDiag))
                m_diags[_nomDiag].TryGetValue(_opId, out operation);
            return operation;
        }

        private bool Ecrire(string _opId, SortedList _listVal)
        {
            foreach (DictionaryEntry entree in _listVal)
            {
                m_variables[(string)entree.Key] = new DictionaryEntry(DateTime.Now, entree.Value);
                Enregistrer(_opId, (string)entree.Key);
            }
            return true;
        }

        /// <summary>
        /// Lit les variables : nom -> valeur, ou nom -> (date, valeur) ; échoue si une variable n'a jamais été écrite
        /// </summary>
        private bool Lire(string _opId, IEnumerable<string> _noms, bool _evenement, out SortedList _listVal)
        {
            bool bRet = true;
            _listVal = new SortedList();
            foreach (string nom in _noms)
            {
                Enregistrer(_opId, nom);
                DictionaryEntry evenement;
                bool connue = m_variables.TryGetValue(nom, out evenement);
                bRet &= connue;
                _listVal[nom] = !connue ? null : _evenement ? evenement : evenement.Value;
            }
            return bRet;
        }

        /// <summary>
        /// Enregistre dans le diagnostic de la variable l'exécution de l'opération, en échec si la variable est inconnue
        /// </summary>
        private void Enregistrer(string _opId, string _nom)
        {
            if (!m_diags.ContainsKey(_nom))
                m_diags.Add(_nom, new Dictionary<string, Operation>());
            if (!m_diags[_nom].ContainsKey(_opId))
                m_diags[_nom].Add(_opId, new Operation(TypeOperation.Erreur));
            m_diags[_nom][_opId].Executions.Add(new ExecutionDC(m_variables.ContainsKey(_nom) ? null : "Variable inconnue : " + _nom));
        }
        #endregion
    }
}

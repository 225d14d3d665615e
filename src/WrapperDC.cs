/*
 * Wraps a remoting proxy to the collector so that each IRemoteDC method catches exceptions and
 * returns a fallback value instead of throwing. The constructor builds a tcp URL from the given
 * address and a value loaded by ParamDC, then registers a TCP channel; TryConnect creates the
 * proxy only later, when it is first needed. Most methods first call MustReturn, which skips the
 * call for 800 ms after the last recorded error and otherwise makes sure a proxy exists. They then
 * forward the call, and run ClearError on success or FillError on exception. CommError and
 * ErrorDescription expose the outcome of the latest call, and ClientDC reads them after a failed
 * exchange.
 */
#region using
using Milavik.Collecteur.Gestion;
using Milavik.Collecteur.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
#endregion

namespace Milavik.Collecteur
{
    public class WrapperDC : IRemoteDC
    {
        /// <summary>
        /// Writer passed to ParamDC.LoadChannel in the constructor; setting it later changes the
        /// stored reference but not the URL already built.
        /// </summary>
        public StringWriter TextOut
        {
            get { return _outputString; }
            set { _outputString = value; }
        }
        
        private StringWriter _outputString;
        
        /// <summary>
        /// récupère si il y a une erreur de communication dans les dernieres instructions envoyées au collecteur
        /// Les remoting sont considérées en erreur si l'erreur provient au niveau de la communication avec le serveur ( perte de connection ) 
        /// ATTENTION : a n'utiliser que dans le cas d'un client graphique , pour signaler à l'utilisateur un pb avec le collecteur.
        /// </summary>
        public bool CommError
        {
            // True after FillError records any exception, whether communication-related or not;
            // ClearError resets it after each successful forwarded call and after each new proxy.
            get { return _Error; }
        }

        /// <summary>
        /// récupère la description de l'erreur survenue dans les dernieres instructions envoyées au collecteur
        /// Les remoting sont considérées en erreur si l'erreur provient au niveau de la communication avec le serveur ( perte de connection ) 
        /// ATTENTION : a n'utiliser que dans le cas d'un client graphique , pour signaler à l'utilisateur un pb avec le collecteur.
        /// </summary>
        public string ErrorDescription
        {
            // Empty after a success, the no-collector message after a socket or remoting failure,
            // and the exception's own message otherwise; a NullReferenceException leaves it
            // unchanged.
            get { return _ErrorDescription; }
        }

        /// <summary>
        /// Remoting proxy; it stays null until TryConnect creates it, and FillError sets it back to
        /// null after a communication failure, which forces a new proxy on a later call.
        /// </summary>
        IRemoteDC _Serveur;
        bool _Error;
        string _ErrorDescription;
        /// <summary>
        /// Moment of the last recorded error; it starts at the default DateTime, so MustReturn
        /// never blocks the first call.
        /// </summary>
        DateTime _TimeError;
        /// <summary>
        /// Built once in the constructor and reused each time TryConnect creates a proxy.
        /// </summary>
        string _Url;
        public WrapperDC(string path, StringWriter outputString,string tcpIpAdress)
        {
            _outputString = outputString;
            _Url = string.Format("tcp://{0}:{1}/{2}"
                , tcpIpAdress
                , ParamDC.LoadChannel(path, outputString)
                , "ServeurDCgboIRemoteDC.rem");

            //on ouvre un nouveau socket
            TcpChannel c = new TcpChannel();

            //On l'enregistre 

            try
            {
                // Registering a channel lets Activator.GetObject reach tcp URLs; a second
                // registration in the same process raises RemotingException, which the catch below
                // ignores.
                ChannelServices.RegisterChannel(c, false);
            }
            catch (RemotingException)
            {
                //on enregistre un channel alors qu'un existe déjà, cela est possible uniquement 
                //si l'on recharge un même projet avec un nouveau Sequentiel dan sla console 
                //on a aucunes erreurs a signaler
            }
            
        }
        
        /// <summary>
        /// Creates the proxy only when none exists; the check and the assignment run under the lock
        /// that FillError also takes to drop the proxy, so concurrent callers create at most one
        /// proxy while it is null.
        /// </summary>
        void TryConnect()
        {
            lock (this)
            {
                if (_Serveur != null)
                    return;

                try
                {
                    // Activator.GetObject returns a proxy for the URL; any exception here
                    // propagates to MustReturn, which records it and skips the call.
                    _Serveur = (IRemoteDC)Activator.GetObject(typeof(IRemoteDC), _Url);
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            // Reached only when a new proxy was created, because the early return inside the lock
            // leaves the method; this wipes the error state left by the last failure.
            ClearError();
        }
        #region Fonctions Opération jouées par le collecteur sous demande de ses clients

        /// <summary>
        /// Returns false both when the call is skipped and when it throws, so callers read
        /// CommError or ErrorDescription to tell these cases apart from a refusal by the server.
        /// </summary>
        public bool ConnectServer(string name)
        {
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.ConnectServer(name);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }

        /// <summary>
        /// Void forwarders like this one report a failure only through CommError and
        /// ErrorDescription.
        /// </summary>
        public void DeconnectAllServer()
        {
            if (MustReturn())
                return;
            try
            {
                _Serveur.DeconnectAllServer();
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }
        }

        public void DeconnectServer(string name)
        {
            if (MustReturn())
                return;
            try
            {
                _Serveur.DeconnectServer(name);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }

        }

        public void SimuleServer(string name)
        {
            if (MustReturn())
                return;
            try
            {
                _Serveur.SimuleServer(name);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }
        }
        /// <summary>
        /// StateServer.Blocked is the fallback for both a skipped call and an exception, so by
        /// itself it does not mean that the server answered Blocked.
        /// </summary>
        public StateServer GetStateAllServer()
        {
            if (MustReturn())
                return StateServer.Blocked;
            try
            {
                StateServer state = _Serveur.GetStateAllServer();
                ClearError();
                return state;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return StateServer.Blocked;
            }
        }
        /// <summary>
        /// Same fallback as GetStateAllServer, for a single named server.
        /// </summary>
        public StateServer GetStateServer(string name)
        {
            if (MustReturn())
                return StateServer.Blocked;
            try
            {
                StateServer state = _Serveur.GetStateServer(name);
                ClearError();
                return state;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return StateServer.Blocked;
            }
        }

        /// <summary>
        /// liste is null when the call is skipped or throws, so a null check is needed before using
        /// it.
        /// </summary>
        public void ListServeurs(out ArrayList liste)
        {
            if (MustReturn())
            {
                liste = null;
                return;
            }
            try
            {
                _Serveur.ListServeurs(out liste);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
                liste = null;
            }
        }

        #endregion

        #region champ d'info sur les variables

        /// <summary>
        /// Same null-on-failure rule as ListServeurs.
        /// </summary>
        public void ListGroupes(out ArrayList liste)
        {
            if (MustReturn())
            {
                liste = null;
                return;
            }
            try
            {
                _Serveur.ListGroupes(out liste);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
                liste = null;
            }
        }
        /// <summary>
        /// ExecutionClientGroupe.GetVarList relies on this method leaving liste null on failure,
        /// and turns that null into an empty array.
        /// </summary>
        public void ListVariables(string groupeName, out ArrayList liste)
        {
            if (MustReturn())
            {
                liste = null;
                return;
            }
            try
            {
                _Serveur.ListVariables(groupeName, out liste);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
                liste = null;
            }
        }

        #endregion

        #region Procedures privée GetEtat/SetEtat error

        /// <summary>
        /// Called after every successful forwarded call, so CommError reflects only the latest
        /// call; _TimeError is left as it is.
        /// </summary>
        void ClearError()
        {
            _Error = false;
            _ErrorDescription = "";
        }
        /// <summary>
        /// Records a failed call: the flag is always set, but only socket and remoting exceptions
        /// drop the proxy, so that the next allowed call reconnects.
        /// </summary>
        void FillError(Exception exc)
        {
            _Error = true;
            // A NullReferenceException stops here with only the flag set: the description keeps
            // its previous value and _TimeError does not move, so the 800 ms pause does not start.
            if (exc is NullReferenceException)
                //this si no connection
                return;
            if (exc is SocketException ||
                exc is RemotingException)
                //erreur de communication , collecteur perdu
            {
                _ErrorDescription = GetStringNoCollecteur();
                // Uses the same lock that TryConnect holds while it checks and creates the proxy.
                lock (this)
                {
                    _Serveur = null;
                }
            }
            else
                //exception spécifique
                _ErrorDescription = exc.Message;

            // Starts the 800 ms window during which MustReturn skips calls without trying to
            // reconnect.
            _TimeError = DateTime.Now;
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own message; by default it reads the localized
        /// IDS_NO_COLLECTEUR resource.
        /// </summary>
        protected virtual string GetStringNoCollecteur()
        {
            return Resources.IDS_NO_COLLECTEUR;
        }

        /// <summary>
        /// Returns true when a call must be skipped: either the last error is at most 800 ms old,
        /// or creating the proxy has just failed. Example: with an error recorded at t, a call at
        /// t+500 ms gives 500 &lt;= 800 and returns true with no connection attempt. At t+900 ms it
        /// returns false after TryConnect, which does nothing if a proxy already exists.
        /// </summary>
        bool MustReturn()
        {
            TimeSpan time = (DateTime.Now - _TimeError);
            bool bMustReturn = time.TotalMilliseconds <= 800;
            if (!bMustReturn)
            {
                try
                {
                    TryConnect();
                }
                catch (Exception exc)
                {
                    // Recording the failure here moves _TimeError, unless the exception is a
                    // NullReferenceException, so calls over the next 800 ms are skipped without
                    // another attempt.
                    FillError(exc);
                    return true;
                }

            }
            return bMustReturn;
        
        }
        #endregion

        #region Fonctions pour les clients : source remonte les executions de variables et des groupes, ainsi que des modification de variables

        /// <summary>
        /// Recuper la valeur d'une liste de variable
        /// </summary>
        /// <param name="_tabVarName"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public  bool Variables_ReadValue( string[] _tabVarName, out   SortedList _listVal)
        {
            // The out list is set to null first so that it is null on every failure path; ClientDC
            // copies it into its event only when the result is true.
            _listVal = null;
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Variables_ReadValue(_tabVarName, out _listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }

        /// <summary>
        /// Retourne pour chaque variable {varName, (Time, value)} le timeStamp de realSourceStamp et value de la derniere valeur valide
        /// </summary>
        /// <param name="_tabVarName"></param>
        /// <param name="_listVal">SortedList {varName, (TimeStamp, value)}</param>
        /// <returns></returns>
        public bool Variables_ReadLastEvent(string[] _tabVarName, out SortedList _listVal)
        {
            // Same null-on-failure contract as Variables_ReadValue; on success the remote side
            // fills in the timestamp and value pairs described above.
            _listVal = null;
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Variables_ReadLastEvent(_tabVarName, out _listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }


        /// <summary>
        /// Ecriture Variable simple ou variable liée à un brassage
        /// </summary>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Variables_WriteValue(SortedList _listVal)
        {
            // There is no out value here; a false result with CommError false means the remote
            // side reported a failure, not that the call itself failed.
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Variables_WriteValue(_listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }




        /// <summary>
        /// Group counterpart of Variables_ReadValue, with the same fallback and error bookkeeping.
        /// </summary>
        public bool Groupe_ReadValue(string groupeName, out SortedList _listVal)
        {
            _listVal = null;
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Groupe_ReadValue(groupeName, out _listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }

        }

        /// <summary>
        /// Retourne pour chaque variable du groupe {varName, (Time, value)} le timeStamp de realSourceStamp et value de la derniere valeur valide
        /// </summary>
        /// <param name="groupeName"></param>
        /// <param name="_listVal">SortedList {varName, (TimeStamp, value)}</param>
        /// <returns></returns>
        public bool Groupe_ReadLastEvent(string groupeName, out SortedList _listVal)
        {
            _listVal = null;
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Groupe_ReadLastEvent(groupeName, out _listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }

        }
        /// <summary>
        /// Ecriture variable groupée
        /// </summary>
        /// <param name="groupeName"></param>
        /// <param name="_listVal"></param>
        /// <returns></returns>
        public bool Groupe_WriteValue(string groupeName, SortedList _listVal)
        {
            // Group counterpart of Variables_WriteValue; ClientDC builds an ExecutionClientGroupe
            // from its result unless CommError is set.
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Groupe_WriteValue(groupeName, _listVal);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }

        }
        #endregion
        public void OpDC_Historique(string _nomDiagDC, string _opId, out ArrayList liste)
        {
            // liste is set to null up front, so a skipped call yields null.
            liste = null;
            if (MustReturn())
                return;
            try
            {
                _Serveur.OpDC_Historique(_nomDiagDC,_opId,out liste);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }
        }

        /// <summary>
        /// null stands for both a skipped call and an exception.
        /// </summary>
        public ExecutionDC OpDC_LastExecution(string _nomDiagDC, string _opId)
        {
            if (MustReturn())
                return null;
            try
            {
                ExecutionDC execution = _Serveur.OpDC_LastExecution(_nomDiagDC, _opId);
                ClearError();
                return execution;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return null;
            }

        }

        public void ListOpDC(string _nomDiagDC, TypeOperation op, out ArrayList liste)
        {
            liste = null;
            if (MustReturn())
                return;
            try
            {
                _Serveur.ListOpDC(_nomDiagDC, op, out liste);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }
        }

        #region Gestion des diag


        /// <summary>
        /// Returns null on a skip or a failure, like the other diagnostic queries below.
        /// </summary>
        public DiagDC GetDiagRoot()
        {

            if (MustReturn())
                return null;
            try
            {
                DiagDC diag = _Serveur.GetDiagRoot();
                ClearError();
                return diag;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return null;
            }

        }
        public void AcquitterToutesLesOpérations(TypeOperation to, string description)
        {
            if (MustReturn())
                return;
            try
            {
                _Serveur.AcquitterToutesLesOpérations(to, description);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }

        }
        public void Diag_IsEnEchec(string[] _tabIdDiag, TypeOperation _op, out SortedList _listVal)
        {
            // _listVal starts as null for the same reason as in Variables_ReadValue.
            _listVal = null;
            if (MustReturn())
                return;
            try
            {
                _Serveur.Diag_IsEnEchec(_tabIdDiag, _op, out _listVal);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);
            }

        }
        public DiagDC GetDiagVariable(string varName)
        {
            if (MustReturn())
                return null;
            try
            {
                DiagDC diag = _Serveur.GetDiagVariable(varName);
                ClearError();
                return diag;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return null;
            }
        }

        public ExecutionDC GetExecutionDCCauseEchec(string nomDiag, TypeOperation op)
        {
            if (MustReturn())
                return null;
            try
            {
                ExecutionDC execution = _Serveur.GetExecutionDCCauseEchec(nomDiag, op);
                ClearError();
                return execution;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return null;
            }
        }
        #endregion

        #region Fonctions Mutext
        /// <summary>
        /// A false result may mean the mutex was refused, or that the call never reached the
        /// collector; CommError tells these apart.
        /// </summary>
        public bool ReserveMutex(string nameMutex, string idReservant, int timeReserved)
        {
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.ReserveMutex(nameMutex, idReservant, timeReserved);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }
        /// <summary>
        /// On a skip or a failure this reports the mutex as not reserved.
        /// </summary>
        public bool IsReservedMutex(string nameMutex)
        {
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.IsReservedMutex(nameMutex);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }
        #endregion

        #region Fonctions Watchdog

        public bool Watch(string _id, string[] _PathFilters, out DateTime _date)
        {
            // Assigned the default DateTime first; that is the value callers get when the call is
            // skipped or fails.
            _date = new DateTime();
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.Watch(_id,_PathFilters,out _date);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }

        public void StopWatch(string  _id)
        {
            // Checks only for an existing proxy instead of calling MustReturn, so it runs even
            // inside the 800 ms window and never creates a proxy.
            if (_Serveur == null)
                return;
            try
            {
                _Serveur.StopWatch(_id);
                ClearError();
            }
            catch (Exception exc)
            {
                FillError(exc);

            }
        }

        public bool WatchCollecteur( out DateTime _dateDémarrage)
        {
            // Same default DateTime fallback as Watch.
            _dateDémarrage = new DateTime();
            if (MustReturn())
                return false;
            try
            {
                bool bRet = _Serveur.WatchCollecteur(out _dateDémarrage);
                ClearError();
                return bRet;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }

        public bool CollecteurExists()
        {
            // Like StopWatch, it never connects: without a proxy it returns false at once, even if
            // the collector is running.
            if (_Serveur == null)
                return false;
            try
            {
                bool bret = _Serveur.CollecteurExists();
                ClearError();
                return bret;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return false;
            }
        }

        /// <summary>
        /// Returns null on a skip or a failure; the remote side defines the content of the bytes.
        /// </summary>
        public byte[] GetInfo()
        {
            if (MustReturn())
                return null;
            try
            {
                byte[] info = _Serveur.GetInfo();
                ClearError();
                return info;
            }
            catch (Exception exc)
            {
                FillError(exc);
                return null;
            }
        }

        #endregion
    }
}

/*
 * Declares the contract of the remote collector object that WrapperDC reaches over TCP remoting
 * and forwards each call to. WrapperDC also implements it, so callers can use the wrapper in place
 * of the raw proxy. The contract covers server connection control, variable and group reads and
 * writes, mutex reservation, diagnostic and operation-history queries, and watchdog calls. Lists
 * and values come back through out parameters as non-generic ArrayList or SortedList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Milavik.Collecteur.Gestion;

namespace Milavik.Collecteur
{
    public interface IRemoteDC
    {
        void DeconnectAllServer();
        void DeconnectServer(string name);
        void SimuleServer(string name);
        StateServer GetStateAllServer();
        StateServer GetStateServer(string name);
        bool ConnectServer(string name);
        bool Variables_ReadValue(string[] _tabVarName, out SortedList _listVal);
        /// <summary>
        /// According to the wrapper's documentation, the out list maps each variable name to a pair
        /// made of its timestamp and its last valid value.
        /// </summary>
        bool Variables_ReadLastEvent( string[] _tabVarName, out SortedList _listVal);
        bool Variables_WriteValue(SortedList _listVal);
        bool Groupe_ReadValue( string groupeName,  out SortedList _listVal);
        bool Groupe_ReadLastEvent(string groupeName, out SortedList _listVal);
        bool Groupe_WriteValue(string groupeName, SortedList _listVal);
        void ListServeurs(out ArrayList liste);
        void ListGroupes(out ArrayList liste);
        void ListVariables(string groupeName, out ArrayList liste);
        bool ReserveMutex(string nameMutex, string idReservant, int timeReserved);
        bool IsReservedMutex( string nameMutex);
        void AcquitterToutesLesOpérations(TypeOperation to, string description);
        void ListOpDC(string _nomDiagDC, TypeOperation op, out ArrayList liste);

        ExecutionDC OpDC_LastExecution(string _nomDiagDC, string _opId);

        void  OpDC_Historique(string _nomDiagDC, string _opId, out ArrayList liste);

        DiagDC GetDiagRoot();

        void Diag_IsEnEchec(string[] _tabNomDiag, TypeOperation _op, out SortedList _listVal);

        DiagDC GetDiagVariable(string varName);

        ExecutionDC GetExecutionDCCauseEchec(string _nomDiag, TypeOperation op);

        bool Watch( string _id, string[] _PathFilters, out DateTime _date);
        void StopWatch(string _id);
        bool CollecteurExists();

        byte[] GetInfo();

        bool WatchCollecteur(out DateTime _dateDémarrage);
    }
}

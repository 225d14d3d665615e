/*
 * Event payload that ClientDC raises after a successful read or write: the operation id, the group
 * name (null for plain variable calls) and a copy of the values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Milavik.Collecteur
{
    public class ClientDCEventHandlerArg : EventArgs
    {
        public string Opération { get; private set; }
        public string Groupe { get; private set; }
        public SortedList Variables { get; private set; }

        public ClientDCEventHandlerArg(string opération, string groupe, SortedList variables)
        {
            Opération = opération;
            Groupe = groupe;
            Variables = variables;
        }
    }
}

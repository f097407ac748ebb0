/*
 * Holds case-help configuration: an Enabled flag, default settings and an ordered list of case
 * helps, each owning its own list of events. GetCombinedCaseHelpEvent walks that list to choose
 * one event for a requested event type and can merge a second event into it. The static factories
 * build fresh placeholder events for callers that need one.
 */
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common
{
    public class ClientCaseHelpConfig
    {
        #region Public enums

        /// <summary>
        /// Members of this and the next two enums carry explicit numbers, so reordering members
        /// keeps each stored numeric value unchanged.
        /// </summary>
        public enum AccessType
        {
            Administrator = 0,
            Privilege = 1,
            TrustName = 2,
            User = 3,
            ReadOnly = 4,
            None = 5,
        }

        public enum Actions
        {
            None = 0,
            Ask = 1,
            Force = 2,
        }

        public enum CaseHelpDocumentType
        {
            Inbound = 0,
            Internal = 1,
            Scanned = 2,
            FromPersonalMailbox = 3,
            All = 4,
        }

        #endregion

        #region Public properties

        public DefaultConfig DefaultConfig
        {
            get { return _defaultConfig; }
            set { _defaultConfig = value; }
        }

        private bool _enabled;
        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        public List<ClientCaseHelp> CaseHelps
        {
            get { return this._caseHelps; }
            set { this._caseHelps = value; }
        }

        #endregion

        /// <summary>
        /// Returns the first enabled event of the given type, searching case helps in list order
        /// and skipping any case help that is disabled or whose Activate differs from hasCaseHelp.
        /// If a matching case help has no such event, the search moves on to the next one. For
        /// example, with hasCaseHelp true and helps [A(Activate false), B(Activate true, events
        /// [Open disabled, Open enabled])], asking for Open yields B's second event. Null means
        /// nothing qualified.
        /// </summary>
        public ClientCaseHelpEvent GetCombinedCaseHelpEvent(ClientCaseHelpEvent.EventType type, bool hasCaseHelp, ClientCaseHelpEvent combineCaseEvent)
        {
            ClientCaseHelpEvent returnEvent = null;
            foreach (ClientCaseHelp caseHelp in this.CaseHelps)
            {
                if (caseHelp.Activate == hasCaseHelp && caseHelp.Enabled)
                {
                    foreach (ClientCaseHelpEvent helpEvent in caseHelp.Events)
                    {
                        if (helpEvent.Type == type && helpEvent.Enabled)
                        {
                            returnEvent = helpEvent;

                            // When combineCaseEvent is null or disabled, the configured event is
                            // returned as is; otherwise the result of Combine is returned in its
                            // place.
                            if (combineCaseEvent != null && combineCaseEvent.Enabled)
                                returnEvent = helpEvent.Combine(combineCaseEvent);

                            return returnEvent;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each call builds a new event, so a caller can change it without affecting other callers;
        /// CaseHelpType and Type are both None.
        /// </summary>
        public static ClientCaseHelpEvent GetDefaultNoneEvent()
        {
            ClientCaseHelpEvent noneEvent = new ClientCaseHelpEvent();
            noneEvent.CaseHelpType = ClientCaseHelpEvent.CaseHelpTypes.None;
            noneEvent.Type = ClientCaseHelpEvent.EventType.None;
            return noneEvent;
        }

        /// <summary>
        /// Differs from GetDefaultNoneEvent only in Type, which is Default instead of None.
        /// </summary>
        public static ClientCaseHelpEvent GetDefaultEvent()
        {
            ClientCaseHelpEvent noneEvent = new ClientCaseHelpEvent();
            noneEvent.CaseHelpType = ClientCaseHelpEvent.CaseHelpTypes.None;
            noneEvent.Type = ClientCaseHelpEvent.EventType.Default;
            return noneEvent;
        }

        #region Private member variables
        
        /// <summary>
        /// Starts null, so CaseHelps must be assigned before GetCombinedCaseHelpEvent runs, because
        /// a foreach over null throws.
        /// </summary>
        private List<ClientCaseHelp> _caseHelps = null;
        private DefaultConfig _defaultConfig = null;

        #endregion
    }

    public class ClientCaseHelp
    {
        #region Private member variables
        /// <summary>
        /// Starts as an empty list so AddEvent works without assigning Events first; the Events
        /// setter can still replace it.
        /// </summary>
        private List<ClientCaseHelpEvent> _events = new List<ClientCaseHelpEvent>();
        private bool _enabled = true;

        private string _ActivateCriteria;
        public string ActivateCriteria
        {
            get { return this._ActivateCriteria; }
            set { this._ActivateCriteria = value; }
        }

        /// <summary>
        /// Null by default, and a null value equals neither true nor false, so such a case help is
        /// never picked by GetCombinedCaseHelpEvent.
        /// </summary>
        private bool? _Activate = null;
        public bool? Activate
        {
            get { return this._Activate; }
            set { this._Activate = value; }
        }
        #endregion

        #region Public properties

        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        public List<ClientCaseHelpEvent> Events
        {
            get { return this._events; }
            set { this._events = value; }
        }
        #endregion

        public void AddEvent(ClientCaseHelpEvent helpevent)
        {
            this._events.Add(helpevent);
        }
    }
}

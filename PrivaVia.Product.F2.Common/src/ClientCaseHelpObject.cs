/*
 * Serves as a serializable base for shared display and permission state, defaulting to enabled,
 * visible and selected, with AccessType None, Action None and an empty description.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The fields are protected so derived classes can read and set them directly; under the
    /// Serializable attribute these fields are what runtime serialization stores.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpObject
    {
        protected bool _enabled = true;
        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        protected bool _visible = true;
        public bool Visible
        {
            get { return this._visible; }
            set { this._visible = value; }
        }

        protected bool _selected = true;
        public bool Selected
        {
            get { return this._selected; }
            set { this._selected = value; }
        }

        /// <summary>
        /// Defaults to None rather than the enum's zero member, Administrator.
        /// </summary>
        protected ClientCaseHelpConfig.AccessType _AccessType = ClientCaseHelpConfig.AccessType.None;
        public ClientCaseHelpConfig.AccessType AccessType
        {
            get { return this._AccessType; }
            set { this._AccessType = value; }
        }

        /// <summary>
        /// Starts as an empty string, so reading Description never yields null unless a caller
        /// assigns null.
        /// </summary>
        protected string _Description = "";
        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }

        protected ClientCaseHelpConfig.Actions _Action = ClientCaseHelpConfig.Actions.None;
        public ClientCaseHelpConfig.Actions Action
        {
            get { return this._Action; }
            set { this._Action = value; }
        }
    }
}

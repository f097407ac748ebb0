/*
 * Pairs one dossier access type with a localized title and tooltip for display, and raises change
 * notification for the title only. The title comes either from caller-supplied text or from the
 * enum's localized description. The second update overload also marks restricted dossiers with a
 * suffix and picks a tooltip by access type and restriction state. ToString returns the title so
 * bound lists can show the object directly.
 */
using PrivaVia.Utility;
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class AccessTypeDescription : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance; each displayed string is passed through this delegate, with
        /// format arguments where needed.
        /// </summary>
        protected static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);       
        
        public F2Dossier.AccessTypes Value { get; private set; }

        private string _displayTitle;
        public string DisplayTitle
        {
            get
            {
                return _displayTitle;
            }
            set
            {
                // Assigning an equal title raises no event, so repeated updates with unchanged
                // text stay silent.
                if (_displayTitle != value)
                {
                    _displayTitle = value;
                    OnPropertyChanged("DisplayTitle");
                }
            }
        }
        public string ToolTip { get; set; }

        public AccessTypeDescription(F2Dossier.AccessTypes accessType, string displayTitle = null)
        {
            Value = accessType;
            // Only the simple overload runs here, so ToolTip stays null until the
            // restriction-aware overload is called.
            UpdateDisplayTitle(displayTitle);
        }

        public void UpdateDisplayTitle(string displayTitle = null)
        {
            DisplayTitle = string.IsNullOrEmpty(displayTitle) ? EnumLocalizer.GetEnumDescription(typeof(F2Dossier.AccessTypes), Value, true) : displayTitle;
        }

        public void UpdateDisplayTitle(bool accessRestrictionEmpty, string unitDisplayTitle = null)
        {
            // The unit title is used only when Value is Unit and the text is non-empty; for
            // example, Value All with unit title "Finance" still gets the enum description.
            DisplayTitle = Value == F2Dossier.AccessTypes.Unit && !string.IsNullOrEmpty(unitDisplayTitle)
                ? unitDisplayTitle
                : EnumLocalizer.GetEnumDescription(typeof(F2Dossier.AccessTypes), Value, true);

            // This second assignment can raise PropertyChanged twice in one call: once for the
            // base title and once for the title with the localized marker appended.
            if (!accessRestrictionEmpty)
                DisplayTitle = _("{0}{1}#AccessTypeDescription", DisplayTitle, _("*#AccessTypeDescription"));

            // Any value other than these three cases leaves ToolTip as it was.
            switch (Value)
            {
                case F2Dossier.AccessTypes.Involved:
                    if (accessRestrictionEmpty)
                        ToolTip = _("Set the access level to Involved so that only the users and entities actively involved in the dossier can see and search for the dossier.");
                    else
                        ToolTip = _("This dossier is access restricted. This means only the involved dossier parties, who are also part of the access restriction, has access to the dossier.");
                    break;
                case F2Dossier.AccessTypes.Unit:
                    if (accessRestrictionEmpty)
                        ToolTip = _("Set the access level to the unit responsible for the dossier, so that both those who are involved in the dossier and the unit responsible for the dossier can see and search for the dossier.");                        
                    else
                        ToolTip = _("This dossier is access restricted. This means only the user in the responsible unit, who are also part of the access restriction, has access to the dossier.");
                    break;
                case F2Dossier.AccessTypes.All:                
                    if (accessRestrictionEmpty)
                        ToolTip = _("Set the access level to Everyone so that all users can see and search the dossier.");
                    else
                        ToolTip = _("This dossier is access restricted. This means only those who are part of the access restriction, has access to the dossier.");
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public override string ToString()
        {
            return this.DisplayTitle;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    /// <summary>
    /// The actions of one item; the getters return the first action of a kind, or null.
    /// </summary>
    public class ActionList : List<Action>
    {
        public SetVisibleAction GetVisibleAction() => this.OfType<SetVisibleAction>().FirstOrDefault();

        public SetRequiredAction GetRequiredAction() => this.OfType<SetRequiredAction>().FirstOrDefault();

        public SetValueAction GetValueAction() => this.OfType<SetValueAction>().FirstOrDefault();
    }
}

using System.Collections.Generic;
using System.Linq;
using F2ExtensionGenerator.Base.Specification.Actions;
using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.InternalValidators
{
    /// <summary>
    /// A client- and server-side check: the form is valid while Expr holds, otherwise
    /// ErrorMessage is shown (at the ForProperty field, when set). ListName is set on the copies
    /// that a list field's records run.
    /// </summary>
    public class InlineValidator : IActionItem
    {
        private readonly ActionList _actions = new ActionList();

        public string Expr { get; private set; }
        public string ValidatorName { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ForProperty { get; private set; }
        public string ListName { get; private set; }

        public InlineValidator(string expr, string validatorName, string errorMessage, string forProperty = null)
        {
            Expr = expr;
            ValidatorName = validatorName;
            ErrorMessage = errorMessage;
            ForProperty = forProperty;
        }

        public string Name => ValidatorName;

        public IEnumerable<Action> Actions => _actions;

        public void AddAction(Action a) => _actions.Add(a);

        public IEnumerable<RunInlineValidationAction> InlineValidationActions => _actions.OfType<RunInlineValidationAction>();

        public InlineValidator CopyAndAddListName(string listName)
        {
            var copy = new InlineValidator(Expr, ValidatorName, ErrorMessage, ForProperty) { ListName = listName };
            copy._actions.AddRange(_actions);
            return copy;
        }
    }
}

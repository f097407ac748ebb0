/*
 * Decides whether case creation should show a preset responsible, based on the combined case-help
 * settings for the case-create event.
 */
using System;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseSharedBusinessLogic
    {

        public CreateCaseResonsibleDTO GetCreateCaseResonsibleDTO(ClientCaseHelpConfig clientCaseHelpConfig,  EsdhParty currentUserParty, EsdhParty currentUserUnit)
        {
            ClientCaseHelpEvent chevent = null;
            // Without a config the event stays null, and the method returns the default result:
            // not visible and with no responsible.
            if (clientCaseHelpConfig != null)
                chevent = clientCaseHelpConfig.GetCombinedCaseHelpEvent(ClientCaseHelpEvent.EventType.CaseCreate, true, null);

            var createCaseResonsibleDTO = new CreateCaseResonsibleDTO();
            if (chevent != null && chevent.Responsible != null)
            {
                // Only a Blank responsible combined with a Force action presets anything; any
                // other combination leaves the result not visible and empty.
                if (chevent.Responsible.Responsible == ClientCaseHelpResponsible.ResponsibleEnum.Blank 
                    && chevent.Responsible.Action == ClientCaseHelpConfig.Actions.Force)
                {
                    createCaseResonsibleDTO.ResponsibleIsVisible = true;
                    // The Me type copies the current user's party into a new EsdhParty; any other
                    // type uses the current unit object as it was passed in.
                    if (chevent.Responsible.Type == ClientCaseHelpResponsible.ResponsibleTypeEnum.Me)
                        createCaseResonsibleDTO.Responsible = new EsdhParty(currentUserParty);
                    else
                        createCaseResonsibleDTO.Responsible = currentUserUnit;
                }
            }

            return createCaseResonsibleDTO;
        }
    }
}

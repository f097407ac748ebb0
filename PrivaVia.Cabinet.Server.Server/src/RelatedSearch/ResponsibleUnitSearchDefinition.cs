/*
 * Responsible-unit condition: fills the arguments' ResponsibleUnits list from the selected
 * parties, the current user's unit and configured registry parties, and reports whether any of
 * these was configured.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedSearch;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    #region SimpleSearchCondition

    public class ResponsibleUnitSearchDefinition : UnitSearchBaseDefinition
    {
        public List<F2DossierSearchArguments.ResponsibleUnitOrMyUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.ResponsibleUnits;
        }

        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            bool addFilter = false;

            if (SelectedParties != null)
            {
                searchConditionList(args).Add(new F2DossierSearchArguments.ResponsibleUnitOrMyUnit() { SelectedParties = true });
                addFilter = true;
            }

            if (MyUnit != null)
            {
                args.ResponsibleUnits.Add(new F2DossierSearchArguments.ResponsibleUnitOrMyUnit() { IsMyUnit = true });
                addFilter = true;
            }

            // addFilter becomes true once any registry entry is configured, even if no entry
            // resolves to a party in parties.
            if (RegistryParties != null && RegistryParties.Any())
            {
                foreach (var registry in RegistryParties)
                {
                    registry.AddCondition(args.ResponsibleUnits, parties);
                }

                addFilter = true;
            }

            return addFilter;
        }
    }
    #endregion
}

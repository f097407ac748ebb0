/*
 * Saves grid layouts for the current user: it checks the arguments, converts the DTO and passes
 * it, with the all-users flag, to a GridSettingsHandler bound to that user.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;

using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.GridSettings;

    public class GridSettingsService
    {
        private ICurrentUserService CurrentUserService => ObjectContainer.Instance.Resolve<ICurrentUserService>();
        private GridSettingsHandler _gridSettingsHandler;
        /// <summary>
        /// Created on first use with the user current at that moment, then reused for later calls
        /// on this instance.
        /// </summary>
        private GridSettingsHandler GridSettingsHandler => _gridSettingsHandler ?? (_gridSettingsHandler = new GridSettingsHandler(CurrentUser));
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

        public void UpdateGridSettings(Product.F2.Common.DefaultUserSettings.UpdateGridSettingsArgs args)
        {
            //Parameter check
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.GridSettings, nameof(args.GridSettings)).IsNotNull();

            // The handler's bool result is ignored.
            GridSettingsHandler.UpdateOrCreateGridSettings(GridSettings.FromDTO(args.GridSettings), args.ForAllUsers);
        }
    }
}

using System;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.Product.F2.Common.CaseHelpAdm.Args;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs;
using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;

namespace PrivaVia.Cabinet.Server.Server.CaseHelpAdm
{
    /// <summary>
    /// Handles CaseHelpAdm
    /// </summary>
    public class CaseHelpAdmService : ICustomDBAppSettingValueService
    {
        /// <summary>
        /// Case helps handler
        /// </summary>
        private readonly CaseHelpAdmHandler Handler = new CaseHelpAdmHandler();


        /// <summary>
        /// Creates the case help
        /// </summary>
        /// <param name="args">The <see cref="CreateCaseHelpAdmArgs" /></param>
        /// <returns>The <see cref="CreateCaseHelpAdmResult" /></returns>
        public CreateCaseHelpAdmResult CreateCaseHelpAdm(CreateCaseHelpAdmArgs args)
        {
            // The DTO is wrapped in a new server entity, and the generated id becomes the stored
            // setting value.
            var caseHelpId = Handler.Create(new Server.CaseHelpAdm.CaseHelpAdm(args.Value));

            return new CreateCaseHelpAdmResult {Id = caseHelpId};
        }


        /// <summary>
        /// Gets the case help
        /// </summary>
        /// <param name="args">The <see cref="GetCaseHelpAdmArgs" /></param>
        /// <returns>The <see cref="CaseHelpAdmDTO" /></returns>
        public CaseHelpAdmDTO GetCaseHelpAdmDTO(GetCaseHelpAdmArgs args)
        {
            return (CaseHelpAdmDTO) GetCaseHelpAdm(args).ToDTO();
        }


        /// <summary>
        /// Gets the case help adm
        /// </summary>
        /// <param name="args">The <see cref="GetCaseHelpAdmArgs" /></param>
        /// <returns>The <see cref="Server.CaseHelpAdm.CaseHelpAdm" /></returns>
        public Server.CaseHelpAdm.CaseHelpAdm GetCaseHelpAdm(GetCaseHelpAdmArgs args)
        {
            return Handler.Get(args.Id);
        }


        /// <summary>
        /// Updates the case help
        /// </summary>
        /// <param name="args">The <see cref="UpdateCaseHelpAdmArgs" /></param>
        public void UpdateCaseHelpAdm(UpdateCaseHelpAdmArgs args)
        {
            // A fresh entity carrying the existing Id replaces the stored row with the new values.
            Handler.Update(new Server.CaseHelpAdm.CaseHelpAdm(args.NewValue) {Id = args.Id});
        }


        /// <summary>
        /// Deletes the case help
        /// </summary>
        /// <param name="args">The <see cref="DeleteCaseHelpAdmArgs" /></param>
        public void DeleteCaseHelpAdm(DeleteCaseHelpAdmArgs args)
        {
            Handler.Delete(args.Id);
        }
        

        /// <summary>
        /// Updates the custom DB-AppSetting value.
        /// </summary>
        /// <param name="args">The <see cref="UpdateCustomDBAppSettingArgs" /> specifying the action to perform.</param>
        /// <returns>The payload of the result. Is set to NULL, if the DB-AppSetting is to be deleted.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="args" /> is a <see cref="UpdateCustomDBAppSettingArgs" /> instance specifying to
        ///     create a clone, but has no TargetKey specified.</exception>
        public UpdateCustomDBAppSettingResult UpdateCustomDBAppSettingValue(UpdateCustomDBAppSettingArgs args)
        {
            // A clone has to end up under a new key. Without a TargetKey it would have nowhere to
            // go, so it is rejected before anything is written.
            if (args.ToBeAdded && string.IsNullOrWhiteSpace(args.TargetKey))
                throw new ArgumentException("Cloned custom DBAppSettings must have a TargetKey");

            string dbAppSettingValue;
            var customValue =
                CustomDBAppSettingsUtil.DeserializeCustomTypeValue<Product.F2.Common.CaseHelpAdm.DTOs.CaseHelpAdmDTO>(
                    args.CustomDTOValue);

            // A missing stored value or a clone always creates a new entity, so a clone never
            // shares an entity with its source.
            if (null == args.Value || args.ToBeAdded)
                dbAppSettingValue = CreateCustomDBAppSettingValue(customValue);
            else
                dbAppSettingValue = UpdateOrDeleteCustomDBAppSettingValue(args, customValue);

            // Return the result
            return new UpdateCustomDBAppSettingResult {NewDBAppSettingValue = dbAppSettingValue};
        }


        /// <summary>
        /// Creates the custom DB-AppSetting value.
        /// </summary>
        /// <param name="newCustomValue">The custom value (The payload value) to save together with the DB-AppSetting</param>
        /// <returns>The result of the operation--the created entity's Id, encoded to the string representation of the long type.</returns>
        private string CreateCustomDBAppSettingValue(Product.F2.Common.CaseHelpAdm.DTOs.CaseHelpAdmDTO newCustomValue)
        {
            // An empty payload creates nothing. The null result becomes the setting value.
            if (null == newCustomValue)
                return null;

            var createResult =
                CreateCaseHelpAdm(new CreateCaseHelpAdmArgs {Value = newCustomValue});

            return createResult.Id.ToString(); // Returns the id of the entity
        }


        /// <summary>
        /// Updates OR deletes the custom DB-AppSetting value.
        /// </summary>
        /// <param name="args">The <see cref="UpdateCustomDBAppSettingArgs" /> specifying the action to perform.</param>
        /// <param name="newCustomValue">The value of the custom value payload</param>
        /// <returns>The value of <c>DBAppSetting.Value</c> (e.g. the ID of the created, updated or deleted custom payload entity).</returns>
        private string UpdateOrDeleteCustomDBAppSettingValue(UpdateCustomDBAppSettingArgs args, Product.F2.Common.CaseHelpAdm.DTOs.CaseHelpAdmDTO newCustomValue)
        {
            // The stored setting value is the entity id as decimal text. A value that is not
            // numeric makes Parse throw.
            var entityID = Int64.Parse(args.Value);

            // An empty payload is treated as a delete, the same as an explicit delete request. A
            // null result tells the caller to remove the setting.
            if (null == newCustomValue || args.ToBeDeleted)
            {
                DeleteCaseHelpAdm(
                    new DeleteCaseHelpAdmArgs {Id = entityID});

                return null;
            }

            UpdateCaseHelpAdm(
                new UpdateCaseHelpAdmArgs
                {
                    Id = entityID,
                    NewValue = newCustomValue
                });

            // An update keeps the same entity, so the setting value, which is its id, stays
            // unchanged.
            return args.Value;
        }
    }
}

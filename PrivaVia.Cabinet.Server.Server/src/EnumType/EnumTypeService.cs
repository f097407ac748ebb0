/*
 * Guards enum-type (value list) operations before passing them to EnumTypesHandler. Listing drops
 * the dossier party type when the license does not include party types. Create and rename require
 * the ValueListAdministrator privilege and throw MissingPrivilegeException otherwise. The current
 * user and the license service are fixed when the service is built.
 */
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using CuttingEdge.Conditions;
using log4net;
using PrivaVia.Utility;
using static PrivaVia.Utility.FileLocalizer;
namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EnumTypeService));
        private readonly ICurrentUserInformation currentUserInformation;
        private EnumTypesHandler EnumTypesHandler;
        private ILicenseService LicenseService;

        /// <summary>
        /// Resolves the license service from the container and chains to the main constructor.
        /// </summary>
        public EnumTypeService() : this(((IDependencyResolver)PrivaVia.Castle.ObjectContainer.PrivaViaInstance).Resolve<ILicenseService>()) {}

        public EnumTypeService(ILicenseService licenseService)
        {
            Condition.Requires(licenseService, "licenseService").IsNotNull();
            currentUserInformation = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            EnumTypesHandler = new EnumTypesHandler(); 
            LicenseService = licenseService;
        }

        public List<EnumTypeIDDTO> GetEnumTypeIDs(int type)
        {
            // The handler returns types localized and ordered by Id. Filtering keeps that order,
            // and each result keeps only its Id and Title.
            return EnumTypesHandler.GetEnumTypes(type).Where(TypeIsEnabled).Select(t => new EnumTypeIDDTO(t.Id, t.Title)).ToList();
        }

        private bool TypeIsEnabled(EnumType t)
        {
            // Only DossierPartyType depends on the license; every other id passes.
            return t.Id != EnumTypeConstants.DossierPartyType || LicenseService.LicenseInformation.PartyTypesLicensed;
        }

        public void CreateEnumType(CreateEnumTypeArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            if (!currentUserInformation.CurrentUserInfo.HasUserPrivilege(Product.F2.Common.RolePrivilege.PrivilegeTypeType.ValueListAdministrator))
                throw new MissingPrivilegeException(_("Only valuelist administrators can create enum types"), Product.F2.Common.RolePrivilege.PrivilegeTypeType.ValueListAdministrator);
            // Passes an empty description. The handler rejects duplicate ids and names or ids
            // longer than 40 characters.
            EnumTypesHandler.Create(args.Name, args.Id, "");
        }

        public string RenameEnumType(RenameEnumTypeArgs args)
        {
            if (!currentUserInformation.CurrentUserInfo.HasUserPrivilege(Product.F2.Common.RolePrivilege.PrivilegeTypeType.ValueListAdministrator))
                throw new MissingPrivilegeException(_("Only valuelist administrators can rename enum types"), Product.F2.Common.RolePrivilege.PrivilegeTypeType.ValueListAdministrator);
            // Reads the stored record rather than the localized one, so no translated text is
            // written back. Only Title is replaced.
            EnumType enumType = EnumTypesHandler.GetEnumTypeByTypeIdUnlocalized(args.EnumTypeId);
            enumType.Title = args.EnumTypeName;
            EnumType t = EnumTypesHandler.Update(enumType);
            // Null when the handler reports the update did not succeed.
            return t?.Title;
        }
    }
}

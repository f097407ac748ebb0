/*
 * Configuration for a party task. It mostly holds the names of the fields for each part of a
 * party's data: name, e-mail, address lines, postal code, city, country code, phones, telefax,
 * CPR/CVR, CVRP and location number. It also holds extra fields and the execute button texts and
 * validations.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class PartyBaseTaskDTO : TaskDTO
    {
        public string NameFieldName { get; set; }

        public string EMailFieldName { get; set; }

        public string Address1FieldName { get; set; }

        public string Address2FieldName { get; set; }

        public string PostalCodeFieldName { get; set; }

        public string CityFieldName { get; set; }

        public string CountryCodeFieldName { get; set; }

        public string MobilePhoneFieldName { get; set; }

        public string PhoneFieldName { get; set; }

        public string LocalNumberFieldName { get; set; }

        public List<ExtraCasePartyTaskField> ExtraFields { get; set; }

        public string TelefaxFieldName { get; set; }

        public string CPRCVRFieldName { get; set; }

        public string CVRPFieldName { get; set; }

        public string PartyLocationNoFieldName { get; set; }

        public string ExecuteButtonUnfiredText { get; set; }

        public string ExecuteButtonFiredText { get; set; }

        public List<StateValidationDTO> ExecuteButtonValidations { get; set; }
    }
}

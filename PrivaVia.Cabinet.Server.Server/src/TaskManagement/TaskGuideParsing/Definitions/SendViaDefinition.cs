/*
 * Holds a definition's send-via channels as four optional child elements. Only DigitalMailV3 takes
 * part in validation and reference gathering here. GetDisplayVarReferences, GetReferencedFields
 * and Check each forward to it when it is present and do nothing otherwise, so OutputManager,
 * EMail and DigitalMail are not inspected by this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SendViaDefinition
    {
        public OutputManagerDefinition OutputManager { get; set; }

        public EMailSendViaDefinition EMail { get; set; }

        public DigitalMailSendViaDefinition DigitalMail { get; set; }

        public DigitalMailV3SendViaDefinition DigitalMailV3 { get; set; }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // Starts from an empty sequence, so the result is empty rather than null when
            // DigitalMailV3 is absent.
            IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> references = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();

            if (DigitalMailV3 != null)
                references = references.Concat(DigitalMailV3.GetDisplayVarReferences(args));

            return references;
        }

        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
        {
            DigitalMailV3?.GetReferencedFields(env, dataSource, varUtil, fields);
        }

        public void Check(CheckArgs args)
        {
            DigitalMailV3?.Check(args);
        }
    }
}

/*
 * Turns a list of security group names from a task guide into access entries for a dossier, then
 * either merges them into the dossier's current groups or replaces those groups. Each name is
 * looked up among the groups available to the current user's staff id and must match exactly one.
 * An unmatched or ambiguous name adds an error message and marks the result failed, but the
 * matched names are still applied. The resulting list is stored on the dossier environment; case
 * environments are ignored.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using NodeAccess = PrivaVia.Product.F2.Common.NodeAccess;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// One security group name, taken from the Value attribute of a SecurityGroup element.
    /// </summary>
    public class SecurityGroupDefinition
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    public class SecurityGroupsDefinition : ScriptActionDefinitionBase
    {
        [XmlAttribute("Action")]
        public UpdateAction Action { get; set; }

        [XmlElement("SecurityGroup")]
        public List<SecurityGroupDefinition> SecurityGroups { get; set; }

        public SecurityGroupsDefinition() : base()
        {
            // Starting with an empty list lets Execute and GetAndLogErrorMsgs loop even when the
            // XML has no SecurityGroup elements.
            SecurityGroups = new List<SecurityGroupDefinition>();
        }

        // Using the list of names of securitygroups defined, create a NodeAccess list with the corresponding groups
        public static List<NodeAccess> CreateSecurityGroupList(List<SecurityGroupDefinition> securityGroups, List<string> errorMessages, EsdhUserInfo user)
        {
            var accessList = new List<NodeAccess>();

            foreach (var securityGroup in securityGroups)
            {
                var groups = NodeAccessHandler.GetAvailableSecurityGroupsForEmployee(user.StaffId, securityGroup.Value, null, false);
                if (groups == null || groups.Count == 0)
                {
                    const string warnMsg = "Unable to assign security group '{0}'. Security group does not exist or is not accessible.";

                    Logger.Warn(string.Format(warnMsg, securityGroup.Value));
                    // Errors are appended to the caller's list and the loop continues, so one call
                    // can report several bad names.
                    errorMessages.Add(_(warnMsg, securityGroup.Value));
                }
                else if (groups.Count > 1)
                {
                    const string warnMsg = "Unable to assign security group '{0}'. Security group is not uniquely identifed.";

                    Logger.Warn(string.Format(warnMsg, securityGroup.Value));
                    errorMessages.Add(_(warnMsg, securityGroup.Value));
                }
                else
                {
                    var access = groups[0];
                    // Each resolved group is given write access before it is added, so every entry
                    // this method returns has Write set.
                    access.Write = true;

                    accessList.Add(access);
                }
            }

            return accessList;
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var user = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                List<NodeAccess> accessList = null;
                var newAccessList = CreateSecurityGroupList(SecurityGroups, result.ErrorMsgs, user);

                // Failure is recorded but not returned early, so the groups that did resolve are
                // still applied below.
                if (result.ErrorMsgs.Count > 0)
                    result.Success = false;

                switch (Action)
                {
                    case UpdateAction.Add:

                        accessList = NodeAccessHandler.GetSecurityGroups(dossierEnvironment.GetDossierNodeId(), false, user);

                        // If the access list is still null, then nothing could be found, and we create a new list
                        if (accessList == null)
                            accessList = new List<NodeAccess>();

                        foreach (var newSecurityGroup in newAccessList)
                        {
                            // Matching is by GroupName. A name already on the dossier, or repeated
                            // in the task guide, is therefore added only once.
                            if (!accessList.Exists(sg => sg.GroupName == newSecurityGroup.GroupName))
                                accessList.Add(newSecurityGroup);
                        }

                        break;
                    case UpdateAction.Replace:
                        // Example: Replace with names A and B, where B does not resolve, gives a
                        // list with only A and a failed result with one message.
                        accessList = newAccessList;
                        break;
                }

                // Add if we have new security groups to add
                // Replace if the NodeAccess list ended up being created, this is independent of any changes to the 
                // list of security groups to be added or replaced, since the whole idea is replace the ones that 
                // inherit access with the new ones defined in the task guide
                if (Action == UpdateAction.Replace || Action == UpdateAction.Add && newAccessList.Count > 0)
                {
                    dossierEnvironment.SecurityGroups = accessList;
                }
            }

            return result;
        }
        
        public override List<string> GetAndLogErrorMsgs()
        {
            var msgs = new List<string>();

            foreach (var securityGroup in SecurityGroups)
            {
                const string msg = "Assign security group '{0}'.";
                Logger.WarnFormat(msg, securityGroup.Value);
                msgs.Add(_(msg, securityGroup.Value));
            }

            return msgs;
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}

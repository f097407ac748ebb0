/*
 * XML shape of the security group import file. Under a namespaced SecurityGroups root, repeated
 * SecurityGroupsForAuthority elements each hold one Authority and a Groups wrapper of Group items.
 * Each group can have an optional RoleType.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import.Spec;

[XmlRoot("SecurityGroups", Namespace="http://securitygroups.example/securitygroupimport/schema/2021/02/22")]
public class SecurityGroupsImportDefinition
{
    /// <summary>
    /// These elements appear directly under the root without a wrapper. When none are present, the
    /// parser replaces a null list with an empty one.
    /// </summary>
    [XmlElement("SecurityGroupsForAuthority")]
    public List<SecurityGroupsForAuthorityDefinition> Authorities { get; set; }
}

public class SecurityGroupsForAuthorityDefinition
{
    [XmlElement("Authority", Type = typeof(AuthorityDefinition))]
    public AuthorityDefinition Authority { get; set; }
    
    [XmlArray("Groups")]
    [XmlArrayItem("Group", Type = typeof(GroupDefinition))]
    public List<GroupDefinition> Groups { get; set; }
}

public class AuthorityDefinition
{
    /// <summary>
    /// Properties without attributes map to child elements of the same name.
    /// </summary>
    public string? SynchronizationKey { get; set; }
}

public class GroupDefinition
{
    public string Name { get; set; }
    public string SynchronizationKey { get; set; }
    
    [XmlElement("RoleType", Type = typeof(RoleTypeDefinition))]
    public RoleTypeDefinition? RoleType { get; set; }
}

public class RoleTypeDefinition
{
    public string SynchronizationKey { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// Five security group handling options numbered 0 to 4; DoNotModifySecurityGroups is the default
/// zero value.
/// </summary>
public enum SecurityGroupActions
{
    DoNotModifySecurityGroups = 0,
    ModifyDossierSecurityGroups = 1,
    RemoveDossierSecurityGroupsIfEqualToCaseSecurityGroups = 2,
    ExtendCaseSecurityGroupsWithDossierSecurityGroups = 3,
    LimitToDossierSecurityGroup = 4
}

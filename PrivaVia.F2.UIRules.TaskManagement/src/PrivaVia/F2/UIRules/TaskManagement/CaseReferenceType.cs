using PrivaVia.F2.UIRules.Utility;using PrivaVia.F2.UIRules.Utility.Types;
namespace PrivaVia.F2.UIRules.TaskManagement{public class CaseReferenceType:ReferenceType{public override string ToString(){return base.ReferenceTypeDefinition.Name;}public CaseReferenceType():base(new CaseReferenceTypeDefinition()){}}}

using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;

namespace PrivaVia.Dynamic;

/// <summary>
/// Meta object of one object whose dynamic operations are bound by another provider, the
/// implementation. A binding holds only for that same object (an instance restriction is added
/// to the given ones), since the implementation is built into it.
/// </summary>
public class DelegatingMetaObject : DynamicMetaObject
{
    private readonly DynamicMetaObject Implementation;

    public DelegatingMetaObject(IDynamicMetaObjectProvider implementation, Expression parameter, BindingRestrictions restrictions, object value)
        : base(parameter, restrictions.Merge(BindingRestrictions.GetInstanceRestriction(parameter, value)), value)
    {
        Implementation = implementation.GetMetaObject(Expression.Constant(implementation));
    }

    private DynamicMetaObject Restrict(DynamicMetaObject bound) => new DynamicMetaObject(bound.Expression, Restrictions.Merge(bound.Restrictions));

    public override DynamicMetaObject BindGetMember(GetMemberBinder binder) => Restrict(Implementation.BindGetMember(binder));

    public override DynamicMetaObject BindSetMember(SetMemberBinder binder, DynamicMetaObject value) => Restrict(Implementation.BindSetMember(binder, value));

    public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args) => Restrict(Implementation.BindInvokeMember(binder, args));

    public override DynamicMetaObject BindInvoke(InvokeBinder binder, DynamicMetaObject[] args) => Restrict(Implementation.BindInvoke(binder, args));

    public override DynamicMetaObject BindGetIndex(GetIndexBinder binder, DynamicMetaObject[] indexes) => Restrict(Implementation.BindGetIndex(binder, indexes));

    public override DynamicMetaObject BindSetIndex(SetIndexBinder binder, DynamicMetaObject[] indexes, DynamicMetaObject value) => Restrict(Implementation.BindSetIndex(binder, indexes, value));

    public override DynamicMetaObject BindConvert(ConvertBinder binder) => Restrict(Implementation.BindConvert(binder));

    public override IEnumerable<string> GetDynamicMemberNames() => Implementation.GetDynamicMemberNames();
}

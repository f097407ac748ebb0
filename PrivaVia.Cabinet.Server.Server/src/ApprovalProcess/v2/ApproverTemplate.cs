/*
 * ApproverTemplate maps a row that ties a party, given by Doc_Id and optionally Membership_Id, to
 * a step template. RegisterStepTemplate fills in that step template's key. ApproverTemplateHandler
 * wraps GenericHandler to read templates by id or by step template ids, to delete them one at a
 * time, and to save them. When saving, it decides between create and update.
 */
using PrivaVia.Castle;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;

[Relation("ApproverTemplate")]
public class ApproverTemplate
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public long StepTemplate_Id { get; protected set; }

    public int? Doc_Id { get; protected set; }

    public int? Membership_Id { get; protected set; }

    /// <summary>
    /// Every instance resolves the current user context when it is constructed. ToDTO uses this
    /// context for the party registry lookup.
    /// </summary>
    private ICurrentUserInformation CurrentUserInformation = ObjectContainer.PrivaViaInstance
        .Resolve<ICurrentUserService>().Context;

    public ApproverTemplate()
    {
    }

    /// <summary>
    /// A null party leaves both Doc_Id and Membership_Id null.
    /// </summary>
    public ApproverTemplate(EsdhParty party)
    {
        Doc_Id = party?.DocId;
        Membership_Id = party?.MembershipId;
    }

    public void UpdateApproverTemplate(EsdhParty party)
    {
        Doc_Id = party?.DocId;
        Membership_Id = party?.MembershipId;
    }

    /// <summary>
    /// Neither constructor sets StepTemplate_Id, so it stays 0 until this is called.
    /// </summary>
    public void RegisterStepTemplate(long stepTemplate_Id)
    {
        this.StepTemplate_Id = stepTemplate_Id;
    }

    public ApproverTemplateDTO ToDTO()
    {
        ApproverTemplateDTO dto = new()
        {
            ApproverTemplateId = this.Id,
            Actor = Doc_Id is not null ? EsdhPartyHandler.GetPartyFromPartyRegistry((int)Doc_Id, Membership_Id, CurrentUserInformation.CurrentUserInfo) : null
        };
        return dto;
    }
}

public class ApproverTemplateHandler
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ApproverTemplateHandler));

    private readonly ICurrentUserInformation CurrentUserInformation =
        ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

    private readonly GenericHandler<ApproverTemplate> Handler;

    public ApproverTemplateHandler()
    {
        Handler = new GenericHandler<ApproverTemplate>();
    }

    public ApproverTemplate Get(long id)
    {
        return Handler.Get(id);
    }

    public List<ApproverTemplate> GetFromStepTemplateIds(List<long> ids)
    {
        return Handler.ReadFromIds(ids, "StepTemplate_Id", 10, null, null);
    }

    private long Create(ApproverTemplate approver)
    {
        return (long)Handler.Create(approver);
    }

    private void Update(ApproverTemplate approver)
    {
        Handler.Update(approver);
    }

    /// <summary>
    /// Each template is deleted with its own call. A null list throws here.
    /// </summary>
    public void Delete(List<ApproverTemplate> approvers)
    {
        foreach (var VARIABLE in approvers)
        {
            this.Handler.Delete(VARIABLE);
        }
    }

    /// <summary>
    /// An Id of 0 means the template is created. A non-zero Id with no stored row is also created,
    /// and the new id is returned. For example, Id 42 with no row returns whatever Create gives. An
    /// existing row is updated and 42 is returned.
    /// </summary>
    public long Save(ApproverTemplate approver)
    {
        long approverId = approver.Id;
        if (approverId == 0)
        {
            approverId = Create(approver);
        }
        else
        {
            var temp = Get(approverId);
            if (temp is null)
            {
                approverId = Create(approver);
            }
            else
            {
                Update(approver);
            }
        }

        return approverId;
    }
}

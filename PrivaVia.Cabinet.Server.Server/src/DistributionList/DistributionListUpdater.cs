/*
 * Applies one add or remove membership change to a distribution list, with the list and the
 * recipient identified by synchronization keys. HandleChange first creates the list under the
 * authority organization or renames it. It then finds the recipient, checks for a criteria row
 * linking the two, and adds or deletes that row only when the change alters membership.
 */
using System;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.DistributionList
{
  public class DistributionListUpdater
  {
    public enum ChangeType
    {
      Add,
      Remove
    }

    private EsdhUserInfo _uinf;
    private DistributionListHandler _distributionListHandler;
    private int _authorityOrgDocId;

    public DistributionListUpdater(EsdhUserInfo uinf, int authorityOrgDocId)
    {
      _uinf = uinf;
      _distributionListHandler = new DistributionListHandler(uinf);
      _authorityOrgDocId = authorityOrgDocId;
    }

    public void HandleChange(string distributionListSyncKey, string distributionListName, string recipientSyncKey, ChangeType changeType)
    {
      // Runs before the recipient lookup, so the list is created or renamed even when the
      // recipient key then fails.
      EsdhParty distributionList = CreateOrUpdateDistributionList(distributionListSyncKey, distributionListName);

      EsdhParty recipient = EsdhPartyHandler.GetPartyFromSynchronizationKey(recipientSyncKey, _uinf);
      if (recipient == null)
        throw new DistributionListUpdateException(String.Format("No party found for sync key '{0}'", recipientSyncKey));

      bool isInList = IsInDistributionList(distributionList, recipient);
      bool isAdd = changeType == ChangeType.Add;

      // Repeated changes are no-ops: for example, Add for a recipient already in the list, or
      // Remove for one not in it, falls through both branches.
      if (isAdd && !isInList)
      {
        AddToDistributionList(distributionList, recipient);
      }
      else if (!isAdd && isInList)
      {
        RemoveFromDistributionList(distributionList, recipient);
      }
    }

    private void RemoveFromDistributionList(EsdhParty distributionList, EsdhParty recipient)
    {
      // Fetches the same criteria row that IsInDistributionList just found, so it can be passed to
      // DeleteCriteria.
      var criteria = _distributionListHandler.Read(
        distributionListId: distributionList.DocId.Value,
        criteriaDocId: recipient.DocId.Value);
      
      _distributionListHandler.DeleteCriteria(criteria);
    }

    private void AddToDistributionList(EsdhParty distributionList, EsdhParty recipient)
    {
      // Membership is the recipient alone, with no employees, no sub-organizations and no role
      // filter.
      _distributionListHandler.CreateCriteria(
        new DistributionListCriteria()
        {
          CriteriaDocId = recipient.DocId.Value,
          DistributionListId = distributionList.DocId.Value,
          IncludeEmployees = false,
          IncludeSubOrganizations = false,
          RoleType = null
        });
    }

    private bool IsInDistributionList(EsdhParty distributionList, EsdhParty recipient)
    {
      var criteria = _distributionListHandler.Read(
        distributionListId: distributionList.DocId.Value,
        criteriaDocId: recipient.DocId.Value);
      
      return criteria != null;
    }

    private EsdhParty CreateOrUpdateDistributionList(string distributionListSyncKey, string distributionListName)
    {
      EsdhParty existingList = EsdhPartyHandler.GetPartyFromSynchronizationKey(
         distributionListSyncKey,
         _uinf);

      if (existingList == null)
        return CreateDistributionList(distributionListSyncKey, distributionListName);
      return UpdateDistributionList(existingList, distributionListName);
    }

    private EsdhParty UpdateDistributionList(EsdhParty existingList, string distributionListName)
    {
      // Writes only when the name differs, so an unchanged name costs no update.
      if (existingList.Name != distributionListName)
      {
        existingList.Name = distributionListName;
        EsdhOrganization.Update(existingList, _uinf, false, null, null);
      }

      return existingList;
    }

    private EsdhParty CreateDistributionList(string distributionListSyncKey, string distributionListName)
    {
      // Storing the sync key lets the next HandleChange for this key find the list instead of
      // creating another.
      var newList = new EsdhParty()
        {
          OrganizationType = OrganizationTypeHandler.GetDistributionListOrgType().Name,
          Name = distributionListName,
          SynchronizationKey = distributionListSyncKey
        };

      // Created under _authorityOrgDocId, the organization given to the constructor.
      return EsdhOrganization.Create(_authorityOrgDocId, newList, _uinf, false, null, false, true, false, true, null, true, null);
    }
  }
}

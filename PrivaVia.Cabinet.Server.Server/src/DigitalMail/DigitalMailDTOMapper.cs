/*
 * Copies a stored dispatch row's delivery date, external status and last status time into a DTO,
 * leaving its ids, thread and error message out.
 */
using PrivaVia.Product.F2.Common.DigitalMail;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  public static class DigitalMailDTOMapper
  {
    public static DigitalMailDispatchInfoDTO ToDTO(DigitalMailDispatchItem dispatchItem)
    {
      return new DigitalMailDispatchInfoDTO()
      {
        DeliveredToRecipientDate = dispatchItem.DeliveredToRecipientDate,
        ExternalStatus = dispatchItem.ExternalStatus,
        StatusLatestAcquired = dispatchItem.StatusLatestAcquired
      };
    }
  }
}

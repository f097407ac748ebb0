/*
 * Thrown by DistributionListUpdater when a sync key matches no party.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.DistributionList
{
  public class DistributionListUpdateException : Exception
  {
    public DistributionListUpdateException(string message)
      : base(message)
    {}
  }
}

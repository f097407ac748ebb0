/*
 * Creates and reads node lock definitions through a GenericHandler. Creation requires a non-empty
 * name and description and an administrator or system user. It truncates the name to 50 and the
 * description to 500 characters with "...", then re-reads the stored row by its new id. Reading by
 * id throws when no row exists, while reading by name returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.NodeLock
{
  public class NodeLockDefinitionHandler
  {
    private static readonly ILog logger = LogManager.GetLogger(typeof(NodeLockDefinitionHandler));
    private static LocalizeFormatDelegate __ = FileLocalizer.Default.Localize;
    private GenericHandler<NodeLockDefinition> handler;

    public NodeLockDefinitionHandler()
    {
      handler = new GenericHandler<NodeLockDefinition>();
    }

    public NodeLockDefinition CreateLockDefinition(string name, string description, EsdhUserInfo uinf)
    {
      Condition.Requires(name).IsNotNullOrEmpty();
      Condition.Requires(description).IsNotNullOrEmpty();

      logger.DebugFormat("Creating new lock definition. Name={0}", name);
      if (!uinf.IsAdministrator && !uinf.IsSystemUser)
      {
        throw new AccessDeniedException("Only administrators and SystemUser can create node lock definitions.");
      }

      var lockDef = new NodeLockDefinition
      {
        Name = StringUtility.Utility.Truncate(name, 50, "..."),
        Description = StringUtility.Utility.Truncate(description, 500, "...")
      };

      // Re-reading returns the definition as stored, including its generated Id.
      int lockId = (int)handler.Create(lockDef);
      return ReadLockDefinition(lockId);
    }

    public List<NodeLockDefinition> GetAllLockDefinitions()
    {
      return handler.ReadAll("Id");
    }

    public NodeLockDefinition ReadLockDefinition(int lockId)
    {
      NodeLockDefinition lockDef = handler.Get(lockId);
      if (lockDef == null)
      {
        string msg = $"Unable to find node-lock-definition with id {lockId}";
        throw new ApplicationException(msg);
      }
      return lockDef;
    }

    public NodeLockDefinition ReadLockDefinitionByName(string name)
    {
      List<NodeLockDefinition> nodelocDefinitions = handler.Read("name = @param1", name);

      // SingleOrDefault throws if more than one definition has the name.
      return nodelocDefinitions.SingleOrDefault();
    }
  }
}

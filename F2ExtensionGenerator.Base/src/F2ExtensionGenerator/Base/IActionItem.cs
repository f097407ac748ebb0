/*
 * Contract for a named item that collects actions through AddAction.
 */
using System;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base
{
  public interface IActionItem
  {
    string Name { get; }

    IEnumerable<Specification.Actions.Action> Actions { get; }

    void AddAction(Specification.Actions.Action a);
  }
}

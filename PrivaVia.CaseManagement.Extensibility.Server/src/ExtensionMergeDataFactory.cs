/*
 * Contracts for turning a stored extension record into a Hashtable of merge data under a
 * caller-chosen prefix, plus a registry that looks up such factories by process name.
 */
using System.Collections;
using PrivaVia.CaseManagement.Extensibility.Server.Modules.ExtensionStore;

namespace PrivaVia.CaseManagement.Extensibility.Server
{
    public interface IExtensionMergeDataFactory
    {
        Hashtable GetMergeData(ExtensionData extension, string prefix);
    }

    public interface IExtensionMergeDataFactoryRegistry
    {
        void Register(string processName, IExtensionMergeDataFactory factory);
        IExtensionMergeDataFactory GetOptionalFactoryFor(string processName);
    }
}

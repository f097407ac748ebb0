/*
 * Context bundle handed to the PopulateDTO overrides. It holds links, group references,
 * description documents, guide and item instances, the localization flag, info fields and a lazily
 * built variable calculation environment. Outside code can read the properties but not set them
 * after construction.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

using log4net;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class PopulateTaskGuideItemDTOArgs
    {
        #region Properties
        /// <summary>
        /// Not assigned by the constructor, so it stays null here unless a derived class sets it.
        /// </summary>
        public TaskGuideItemDTO Item { get; protected set; }
        public string[] GroupReferences { get; protected set; }
        public LinkDTO[] Links { get; protected set; }
        public Document[] DescriptionDocuments { get; protected set; }
        public Func<string, List<RubyDebugActionReference>> ActionReferenceExtractor { get; protected set; }
        public HashSet<long> PendingAsyncActionIds { get; protected set; }
        public bool DerivedIgnored { get; protected set; }
        public TaskGuideInstance GuideInstance { get; protected set; }
        public TaskGuideItemInstance ItemInstance { get; protected set; }
        public string GuideKey { get; protected set; }
        public bool Localize { get; protected set; }
        public InfoFieldsDefinition InfoFields { get; protected set; }
        public ExtensionRecordDTO ExtensionRecordDTO { get; protected set; }
        /// <summary>
        /// Lazy, so the calculation environment is built only when some PopulateDTO reads its
        /// Value.
        /// </summary>
        public Lazy<VarCalculationEnvironment> LazyVarCalculationEnvironment { get; protected set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Stores each argument as given. Arrays and the hash set are not copied, so later changes
        /// by the caller show through.
        /// </summary>
        public PopulateTaskGuideItemDTOArgs(string[] groupReferences, LinkDTO[] links, Document[] descriptionDocuments, 
            Func<string, List<RubyDebugActionReference>> actionReferenceExtractor, HashSet<long> pendingAsyncActionIds, 
            bool derivedIgnored, TaskGuideInstance guideInstance, TaskGuideItemInstance itemInstance, string guideKey, bool localize,
            InfoFieldsDefinition infoFields, ExtensionRecordDTO extensionRecordDTO, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            GroupReferences = groupReferences;
            Links = links;
            DescriptionDocuments = descriptionDocuments;
            ActionReferenceExtractor = actionReferenceExtractor;
            PendingAsyncActionIds = pendingAsyncActionIds;
            DerivedIgnored = derivedIgnored;
            GuideInstance = guideInstance;
            ItemInstance = itemInstance;
            GuideKey = guideKey;
            Localize = localize;
            InfoFields = infoFields;
            ExtensionRecordDTO = extensionRecordDTO;
            LazyVarCalculationEnvironment = lazyVarCalculationEnvironment;
        }
        #endregion Constructors

    }
}

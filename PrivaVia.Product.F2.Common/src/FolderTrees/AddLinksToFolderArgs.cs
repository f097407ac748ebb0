/*
 * Pairs a target folder with the items to add to it, both as NamedNodeIdentifier values. The
 * setters reject null for either one, so the two-argument constructor throws ArgumentNullException
 * on null input.
 */
using System;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class AddLinksToFolderArgs
    {
        /// <summary>
        /// Skips the setters, so both fields stay null until a serializer assigns them.
        /// </summary>
        [Obsolete("For serialization only")]
        public AddLinksToFolderArgs() { }

        public AddLinksToFolderArgs(NamedNodeIdentifier targetFolder, NamedNodeIdentifier[] itemsToBeAdded)
        {
            TargetFolder = targetFolder;
            ItemsToBeAdded = itemsToBeAdded;
        }

        private NamedNodeIdentifier _targetFolder;
        public NamedNodeIdentifier TargetFolder
        {
            get => _targetFolder;
            set => _targetFolder = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The array is stored without copying, so later edits to the caller's array show here.
        /// </summary>
        private NamedNodeIdentifier[] itemsToBeAdded;
        public NamedNodeIdentifier[] ItemsToBeAdded
        {
            get => itemsToBeAdded;
            set => itemsToBeAdded = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}

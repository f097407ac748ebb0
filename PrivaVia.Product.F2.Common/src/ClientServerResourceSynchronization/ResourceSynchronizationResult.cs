/*
 * Reports a resource synchronization: files to update, files to delete and a hash over the file
 * set.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ClientServerResourceSynchronization;

public class ResourceSynchronizationResult
{
    public List<ResourceFile> UpdatedFiles { get; set; }
    
    public List<ResourceFile> DeletedFiles { get; set; }
    
    public string FilesHash { get; set; }

    public ResourceSynchronizationResult()
    {
        // Both lists start empty, so callers can Add without null checks; FilesHash stays null
        // until set.
        UpdatedFiles = new List<ResourceFile>();
        DeletedFiles = new List<ResourceFile>();
    }
}

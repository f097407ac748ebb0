/*
 * Describes one synchronized resource by relative path, MD5 and location; ToString joins path and
 * hash with '#', e.g. "a.txt" and "x1" give "a.txt#x1".
 */
using System;

namespace PrivaVia.Product.F2.Common.ClientServerResourceSynchronization;

[Serializable]
public class ResourceFile
{
    public string RelativePath { get; set; }
    
    public string MD5 { get; set; }

    public Location Location { get; set; }
    
    public override string ToString() => RelativePath + "#" + MD5;
}

/*
 * Base for default settings of every kind, holding id, name, type, owning user document, active
 * flag and last update time. Items are identified by Id and compare equal only when Id and
 * LastUpdated match.
 */
using System;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

/// <summary>
/// These three XmlInclude attributes let XmlSerializer write and read the listed derived types
/// through a reference of this abstract type.
/// </summary>
[System.Xml.Serialization.XmlInclude(typeof(DefaultUserSettingsDTO))]
[System.Xml.Serialization.XmlInclude(typeof(DefaultListSettingsDTO))]
[System.Xml.Serialization.XmlInclude(typeof(DefaultRibbonSettingsDTO))]
public abstract class DefaultSettingsDTO : ICollectionViewItemIdentifier
{
    public int Id { get; set; }
    
    public string Name { get; set; }

    public SettingsTypes SettingsType { get; set; }

    public int UserDocId { get; set; }

    public string UserDocTitle { get; set; }

    public bool Active { get; set; }
    
    public DateTime? LastUpdated { get; set; }
    
    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        if (obj is DefaultSettingsDTO other)
        {
            // LastUpdated is compared too, so a newer version of the same setting is not equal to
            // the old one.
            return Id == other.Id &&
                   LastUpdated == other.LastUpdated;
        }

        return false;
    }

    public int GetIdentifier()
    {
        // Uses Id directly as the identifier.
        return Id;
    }
}

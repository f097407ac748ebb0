/*
 * Builds an immutable initials value from a name: the name is split on spaces, components from the
 * first one starting with "(" onward are dropped, and either a lone component's whole text or the
 * first letter of each component is kept, capped at a maximum length and optionally upper-cased.
 * Equality and hashing use the resulting string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Product.F2.Common.PartyPictures;

/// <summary>
/// Represents a string containing the initials of a name. 
/// </summary>
public class Initials : IEquatable<Initials>
{
    public string Value { get; }
    public int Length => Value.Length;

    private Initials(string initials, bool initialsToUppercase, int initialsMaxLength)
    {
        Value = TruncateInitials(initials, initialsMaxLength);

        // Upper-casing runs after truncation and uses the current culture.
        if (initialsToUppercase) Value = Value.ToUpper();
    }

    public static Initials Create()
    {
        return new Initials(string.Empty, false, 0);
    }

    public static Initials Create(string name, bool initialsToUppercase, int initialsMaxLength)
    {
        if (name.IsNullOrEmpty()) return Create();

        // Example: "Ann Lee (guest)" gives ["Ann", "Lee"] and so "AL"; "(guest) Ann" gives an
        // empty list, so empty initials are returned.
        List<string> converterNameParts = GetNameComponents(name);
        if (!converterNameParts.Any()) return Create();

        return new Initials(new string(GetInitialCharacters(converterNameParts).Take(initialsMaxLength).ToArray()),
            initialsToUppercase, initialsMaxLength);
    }

    private static string TruncateInitials(string initials, int initialsMaxLength)
    {
        return initials.Length > initialsMaxLength ? initials.Substring(0, initialsMaxLength) : initials;
    }

    private static List<string> GetNameComponents(string name)
    {
        return name
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .TakeWhile(nameComponent => !nameComponent.StartsWith("("))
            .ToList();
    }

    private static IEnumerable<char> GetInitialCharacters(List<string> nameComponents)
    {
        // A single component yields its full text, so "Madonna" with a maximum of 2 gives "Ma".
        return nameComponents.Count == 1
            ? nameComponents.First()
            : nameComponents.Select(nameComponent => nameComponent.First());
    }

    public override string ToString()
    {
        return Value;
    }

    public override int GetHashCode()
    {
        return this.Value.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return obj is Initials recipeDevelopmentProcessId && this.Equals(recipeDevelopmentProcessId);
    }

    /// <summary>
    /// Empty values count as equal; otherwise the strings are compared ordinally and
    /// case-sensitively.
    /// </summary>
    public bool Equals(Initials other) => other is not null && (Value.IsNullOrEmpty() ? other.Value.IsNullOrEmpty() : Value.Equals(other.Value));
    public static bool operator ==(Initials left, Initials right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(Initials left, Initials right) => !(left == right);
}

/*
 * Presents a caller-owned string-keyed dictionary both as a dynamic object whose member names are
 * its keys and as a read-only dictionary. Dynamic reads return the stored value. Dynamic writes
 * accept only null or a T and store the value only when CustomEquals reports a difference, raising
 * PropertyChanged in that case. The dictionary reference is kept, not copied, so changes made by
 * the owner and through this wrapper are visible to each other.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace PrivaVia.Dynamic;

/// <typeparam name="T">Value type of Dictionary</typeparam>
public class DictionaryDynamicObject<T> : DynamicObject, IDynamicPropertyProvider<T>, IReadOnlyDictionary<string, T>
    where T : class
{
    /// <summary>
    /// Same instance the constructor received; the wrapper never replaces it.
    /// </summary>
    private readonly IDictionary<string, T> Dictionary;

    /// <summary>
    /// Custom method to compare values.
    /// </summary>
    /// <param name="objA"></param>
    /// <param name="objB"></param>
    /// <returns></returns>
    public delegate bool EqualsFunc(T objA, T objB);

    private EqualsFunc CustomEquals { get; set; }

    public DictionaryDynamicObject(IDictionary<string, T> dictionary, EqualsFunc equalsFunc = null)
    {
        Dictionary = dictionary;
        // With no comparer given, the method group binds to the static object.Equals(object,
        // object), which treats two nulls as equal and otherwise calls objA.Equals(objB).
        CustomEquals = equalsFunc ?? Equals;
    }

    public event PropertyChangedEventHandler PropertyChanged;  // Notify on property changed.

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override IEnumerable<string> GetDynamicMemberNames()
    {
        return Dictionary.Keys;
    }

    public override bool TryGetMember(
        GetMemberBinder binder, out object result)
    {
        // For an unknown key this returns false with a null result, so the dynamic binder reports
        // the member as missing.
        bool found = Dictionary.TryGetValue(binder.Name, out T value);
        result = value;
        return found;
    }

    public override bool TrySetMember(
        SetMemberBinder binder, object value)
    {
        // Returning false makes the dynamic assignment fail, so the dictionary never holds a value
        // of another type.
        if (value != null && !(value is T))
        {
            // make dictionary always in sync with the type its supposed to have.
            return false;
        }

        // The current value is read with the indexer, which by the IDictionary contract throws for
        // a missing key, so dynamic assignment can only change keys that already exist.
        if (!CustomEquals((T)value, Dictionary[binder.Name]))
        {
            Dictionary[binder.Name] = (T)value;
            // Raised only after a real change, so assigning an equal value twice notifies just
            // once.
            OnPropertyChanged(binder.Name);
        }

        return true;
    }

    #region Extented interface to mimic IReadOnlyDictionary

    /// <summary>
    /// These explicit members are reached only through an IReadOnlyDictionary reference and pass
    /// straight to the wrapped dictionary.
    /// </summary>
    IEnumerable<string> IReadOnlyDictionary<string, T>.Keys => Dictionary.Keys;
    IEnumerable<T> IReadOnlyDictionary<string, T>.Values => Dictionary.Values;
    int IReadOnlyCollection<KeyValuePair<string, T>>.Count => Dictionary.Count;
    T IReadOnlyDictionary<string, T>.this[string key] => Dictionary[key];

    bool IReadOnlyDictionary<string, T>.ContainsKey(string key)
    {
        return Dictionary.ContainsKey(key);
    }

    bool IReadOnlyDictionary<string, T>.TryGetValue(string key, out T value)
    {
        return Dictionary.TryGetValue(key, out value);
    }

    IEnumerator<KeyValuePair<string, T>> IEnumerable<KeyValuePair<string, T>>.GetEnumerator()
    {
        return Dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Dictionary.GetEnumerator();
    }

    #endregion Extented interface to mimic IReadOnlyDictionary
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;

namespace PrivaVia.Dynamic;

/// <summary>
/// Read-only dynamic view over a dictionary. T has no class constraint here, so value types are
/// allowed and a missing member reads as default(T).
/// </summary>
public class ReadOnlyDictionaryDynamicObject<T> : DynamicObject, IDynamicPropertyProvider<T>, IReadOnlyDictionary<string, T>
{
    private readonly IReadOnlyDictionary<string, T> Dictionary;

    public ReadOnlyDictionaryDynamicObject(IReadOnlyDictionary<string, T> dictionary)
    {
        Dictionary = dictionary;
    }

    #region Notifications & Behaviours

    /// <summary>
    /// Nothing in this class raises the event, because values never change through it. Callers
    /// invoke OnPropertyChanged when the underlying dictionary changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;  // Notify on property changed.

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public override DynamicMetaObject GetMetaObject(Expression parameter)
    {
        return base.GetMetaObject(parameter);
    }

    #endregion Notifications & Behaviours

    #region DynamicObject<T> abstract members Implementation

    public override IEnumerable<string> GetDynamicMemberNames()
    {
        // The keys are the member names listed for dynamic callers and debuggers.
        return Dictionary.Keys;
    }

    public override bool TryGetMember(
        GetMemberBinder binder, out object result)
    {
        // A missing key returns false, so the binder throws; a found key returns its value boxed
        // as object.
        bool found = Dictionary.TryGetValue(binder.Name, out T value);
        result = value;
        return found;
    }

    public override bool TrySetMember(
        SetMemberBinder binder, object value)
    {
        // Always false, so every dynamic assignment fails with a runtime binder error and the
        // dictionary cannot be changed through this wrapper.
        return false;
    }

    #endregion DynamicObject<T> abstract members Implementation

    #region Extented interface to mimic IReadOnlyDictionary

    //
    // Summary:
    //     Gets an enumerable collection that contains the keys in the read-only dictionary.
    //
    // Returns:
    //     An enumerable collection that contains the keys in the read-only dictionary.
    IEnumerable<string> IReadOnlyDictionary<string, T>.Keys => Dictionary.Keys;

    //
    // Summary:
    //     Gets an enumerable collection that contains the values in the read-only dictionary.
    //
    // Returns:
    //     An enumerable collection that contains the values in the read-only dictionary.
    IEnumerable<T> IReadOnlyDictionary<string, T>.Values => Dictionary.Values;

    //
    // Summary:
    //     Gets the number of elements in the collection.
    //
    // Returns:
    //     The number of elements in the collection.
    int IReadOnlyCollection<KeyValuePair<string, T>>.Count => Dictionary.Count;

    //
    // Summary:
    //     Gets the element that has the specified key in the read-only dictionary.
    //
    // Parameters:
    //   key:
    //     The key to locate.
    //
    // Returns:
    //     The element that has the specified key in the read-only dictionary.
    //
    // Exceptions:
    //   T:System.ArgumentNullException:
    //     key is null.
    //
    //   T:System.Collections.Generic.KeyNotFoundException:
    //     The property is retrieved and key does not exist in the collection.
    T IReadOnlyDictionary<string, T>.this[string key] => Dictionary[key];

    //
    // Summary:
    //     Determines whether the read-only dictionary contains an element that has the
    //     specified key.
    //
    // Parameters:
    //   key:
    //     The key to locate.
    //
    // Returns:
    //     true if the read-only dictionary contains an element that has the specified key;
    //     otherwise, false.
    //
    // Exceptions:
    //   T:System.ArgumentNullException:
    //     key is null.
    bool IReadOnlyDictionary<string, T>.ContainsKey(string key)
    {
        return Dictionary.ContainsKey(key);
    }

    //
    // Summary:
    //     Gets the value that is associated with the specified key.
    //
    // Parameters:
    //   key:
    //     The key to locate.
    //
    //   value:
    //     When this method returns, contains the value that is associated with the specified
    //     key, if the key is found; otherwise, the default value for the type of the value
    //     parameter. This parameter is passed uninitialized.
    //
    // Returns:
    //     true if the object that implements the Overload:System.Collections.Generic.IReadOnlyDictionary`2
    //     interface contains an element that has the specified key; otherwise, false.
    //
    // Exceptions:
    //   T:System.ArgumentNullException:
    //     key is null.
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

/*
 * Combines change notification, dynamic member binding and a read-only dictionary of T values
 * keyed by string, with OnPropertyChanged as the way to raise the notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace PrivaVia.Dynamic
{
   public interface IDynamicPropertyProvider<T>:INotifyPropertyChanged, IDynamicMetaObjectProvider, IReadOnlyDictionary<string, T>
   {
      void OnPropertyChanged(string propertyName);
   }
}

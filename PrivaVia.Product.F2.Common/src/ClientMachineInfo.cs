/*
 * Mutable holder for one machine value looked up through WMI: the class to query, a value name,
 * and the property's name and value. All four are plain strings that stay null until set.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  public class ClientMachineInfo
  {
    public ClientMachineInfo()
    {
    }

    String _WMIClass;
    String _valueName;
    String _propertyName;
    String _propertyValue;

    public String WMIClass
    {
      get { return _WMIClass; }
      set { _WMIClass = value; }
    }

    public String ValueName
    {
      get { return _valueName; }
      set { _valueName = value; }
    }

    public String PropertyName
    {
      get { return _propertyName; }
      set { _propertyName = value; }

    }

    public String PropertyValue
    {
      get { return _propertyValue; }
      set { _propertyValue = value; }

    }
  }
}

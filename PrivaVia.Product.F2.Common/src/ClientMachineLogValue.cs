/*
 * Describes one WMI value to read on a client machine, given by its class, value name and property
 * name. It also describes two independent reactions to that value: refusing login and warning.
 * Each reaction has its own flag, condition string and message. The conditions are stored only as
 * strings, and nothing in this class evaluates them.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  public class ClientMachineLogValue
  {
    public ClientMachineLogValue()
    { 
    }

    String _wmiClass;
    String _valueName;
    String _propertyName;
    /// <summary>
    /// Both flags start as false, so a new entry neither blocks login nor warns until one of them
    /// is set.
    /// </summary>
    bool _denyLogin;
    String _denyLoginCondition;
    String _denyLoginMessage;
    bool _warning;
    String _warningCondition;
    String _warningMessage;


    public String WMIClass
    {
      get { return _wmiClass; }
      set { _wmiClass = value; }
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

    public bool DenyLogin
    {
      get { return _denyLogin; }
      set { _denyLogin = value; }
    }

    public String DenyLoginCondition
    {
      get { return _denyLoginCondition; }
      set { _denyLoginCondition = value; }
    }

    public String DenyLoginMessage
    {
      get { return _denyLoginMessage; }
      set { _denyLoginMessage = value; }
    }

    public bool Warning
    {
      get { return _warning; }
      set { _warning = value; }
    }

    public String WarningCondition
    {
      get { return _warningCondition; }
      set { _warningCondition = value; }
    }

    public String WarningMessage
    {
      get { return _warningMessage; }
      set { _warningMessage = value; }
    }
  }
}

/*
 * Event data raised by the setting cache whenever it stores a value, carrying the setting's name,
 * target key and value.
 */
#region

using System;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingUpdatedEventArgs : EventArgs
  {
    #region Properties

    /// <summary>
    /// The setters are protected, so outside code fixes the values only through the constructor.
    /// </summary>
    public string Name { get; protected set; }
    public string TargetKey { get; protected set; }
    public string Value { get; protected set; }

    #endregion

    #region Constructor

    public DBAppSettingUpdatedEventArgs(string name, string targetKey, string value)
    {
      Name = name;
      TargetKey = targetKey;
      Value = value;
    }

    #endregion
  }
}

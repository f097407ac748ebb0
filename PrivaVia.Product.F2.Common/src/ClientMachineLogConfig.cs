/*
 * Settings for logging on a client machine: whether to measure ping, the threshold and message for
 * it, and a list of ClientMachineLogValue entries that describe what to read.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;
  using System.Collections.Generic;

  public class ClientMachineLogConfig
  {
    public ClientMachineLogConfig()
    {
      // The list is created here, so a new config starts with an empty LogValues list rather than
      // null.
      LogValues = new List<ClientMachineLogValue>();
    }

    List<ClientMachineLogValue> _logValues;
    bool _measurePing;
    UInt32 _pingThreshold;
    String _pingMessage;

    public bool MeasurePing
    {
      get { return _measurePing; }
      set { _measurePing = value; }
    }

    public UInt32 PingThreshold
    {
      get { return _pingThreshold; }
      set { _pingThreshold = value; }
    }

    public String PingMessage
    {
      get { return _pingMessage; }
      set { _pingMessage = value; }
    }

    public List<ClientMachineLogValue> LogValues
    {
      get { return _logValues; }
      set { _logValues = value; }
    }

    
  }
}

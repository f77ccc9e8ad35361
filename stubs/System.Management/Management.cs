// Stand-in for WMI (System.Management), which Mono does not implement (not part of the product):
// only the types and members that the sync service calls.
// Win32_SerialPort instances are the lines "PNPDeviceID|Name|DeviceID" of the file
// Win32_SerialPort.txt in the current folder.
// A query keeps the instances whose PNPDeviceID matches its "PNPDeviceID LIKE '...%'" prefix.
// An event watcher reads the file every WITHIN seconds of its query and raises a creation event for
// each new line (__InstanceCreationEvent) or a deletion event for each removed line
// (__InstanceDeletionEvent), with the instance under "TargetInstance".
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
  public class ManagementBaseObject : ComponentModel.Component
  {
    internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

    public object GetPropertyValue(string propertyName)
    {
      return Properties[propertyName];
    }
  }

  public class ManagementObject : ManagementBaseObject
  {
    internal ManagementObject(string win32SerialPort)
    {
      string[] fields = win32SerialPort.Split('|');
      Properties["PNPDeviceID"] = fields[0];
      Properties["Name"] = fields[1];
      Properties["DeviceID"] = fields[2];
    }
  }

  public class ManagementObjectCollection : List<ManagementObject>, IDisposable
  {
    public void Dispose()
    {
    }
  }

  public class ManagementObjectSearcher : ComponentModel.Component
  {
    readonly string _query;

    public ManagementObjectSearcher(string queryString)
    {
      _query = queryString;
    }

    public ManagementObjectCollection Get()
    {
      ManagementObjectCollection result = new ManagementObjectCollection();
      result.AddRange(Win32SerialPorts(_query).Select(l => new ManagementObject(l)));
      return result;
    }

    /// <summary>
    /// The lines of the instance file that the query's LIKE prefix keeps (WQL's \\ is one backslash).
    /// </summary>
    internal static List<string> Win32SerialPorts(string query)
    {
      string prefix = Regex.Match(query, "LIKE '(.*)%'").Groups[1].Value.Replace(@"\\", @"\");
      if (!File.Exists("Win32_SerialPort.txt"))
        return new List<string>();
      return File.ReadAllLines("Win32_SerialPort.txt")
        .Where(l => l.Split('|').Length == 3 && l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        .ToList();
    }
  }

  public class EventQuery
  {
    public EventQuery(string queryExpression)
    {
      QueryString = queryExpression;
    }

    public string QueryString { get; private set; }
  }

  public class EventArrivedEventArgs : EventArgs
  {
    internal EventArrivedEventArgs(ManagementBaseObject newEvent)
    {
      NewEvent = newEvent;
    }

    public ManagementBaseObject NewEvent { get; private set; }
  }

  public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

  public class ManagementEventWatcher
  {
    readonly EventQuery _query;
    Timer _timer;
    List<string> _instances;

    public ManagementEventWatcher(EventQuery query)
    {
      _query = query;
    }

    public event EventArrivedEventHandler EventArrived;

    public void Start()
    {
      _instances = ManagementObjectSearcher.Win32SerialPorts(_query.QueryString);
      int within = int.Parse(Regex.Match(_query.QueryString, @"WITHIN (\d+)").Groups[1].Value) * 1000;
      _timer = new Timer(Poll, null, within, within);
    }

    public void Stop()
    {
      if (_timer != null)
        _timer.Dispose();
      _timer = null;
    }

    void Poll(object state)
    {
      lock (this)
      {
        List<string> instances = ManagementObjectSearcher.Win32SerialPorts(_query.QueryString);
        bool creation = _query.QueryString.Contains("__InstanceCreationEvent");
        foreach (string instance in creation ? instances.Except(_instances) : _instances.Except(instances))
        {
          ManagementBaseObject newEvent = new ManagementBaseObject();
          newEvent.Properties["TargetInstance"] = new ManagementObject(instance);
          EventArrived?.Invoke(this, new EventArrivedEventArgs(newEvent));
        }
        _instances = instances;
      }
    }
  }
}

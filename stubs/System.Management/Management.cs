// Stand-in for System.Management (WMI), which throws PlatformNotSupportedException off Windows.
// It holds only what mySerial.finddevice calls. Win32_SerialPort lists /dev/serial/by-id, the
// names Linux gives USB serial devices: DeviceID is the entry's path, Caption its name.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementClass
    {
        readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            const string byId = "/dev/serial/by-id";
            // Any class name other than Win32_SerialPort gives an empty collection here, while WMI
            // would list that class's instances.
            if (path == "Win32_SerialPort" && Directory.Exists(byId))
            {
                foreach (string entry in Directory.GetFileSystemEntries(byId))
                {
                    list.Add(new ManagementObject(entry, Path.GetFileName(entry)));
                }
            }
            return new ManagementObjectCollection(list);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string deviceId, string caption)
        {
            properties["DeviceID"] = deviceId;
            properties["Caption"] = caption;
        }

        public object GetPropertyValue(string propertyName)
        {
            // An unknown property name throws KeyNotFoundException here, while System.Management
            // throws ManagementException.
            return properties[propertyName];
        }
    }
}

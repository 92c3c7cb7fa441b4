// Stand-in for System.Management: WMI is a service of the Windows host that this machine lacks. Only the
// members MachineCode calls, for the three classes it asks for, read from this (Linux) machine:
// Win32_Processor.ProcessorId from /proc/cpuinfo, Win32_DiskDrive.Model from /sys/block/*/device/model,
// Win32_NetworkAdapterConfiguration IPEnabled/MacAddress from the network interfaces.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string path;

        public ManagementClass(string path) { this.path = path; }

        public List<ManagementObject> GetInstances()
        {
            var list = new List<ManagementObject>();
            if (path == "Win32_Processor")
            {
                // One instance per processor of /proc/cpuinfo; the id is made of the fields that name the model
                // (x86: vendor, family, model, stepping; Arm: implementer, architecture, variant, part, revision).
                string[] idKeys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };
                foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var fields = block.Split('\n').Where(l => l.Contains(':')).Select(l => l.Split(new[] { ':' }, 2))
                        .Where(kv => idKeys.Contains(kv[0].Trim())).Select(kv => kv[1].Trim());
                    list.Add(new ManagementObject("ProcessorId", string.Join("-", fields)));
                }
            }
            else if (path == "Win32_DiskDrive")
            {
                foreach (string dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
                    if (File.Exists(Path.Combine(dir, "device/model")))
                        list.Add(new ManagementObject("Model", File.ReadAllText(Path.Combine(dir, "device/model")).Trim()));
            }
            else if (path == "Win32_NetworkAdapterConfiguration")
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || mac.Length == 0)
                        continue;
                    var o = new ManagementObject("MacAddress", string.Join(":", mac.Select(b => b.ToString("X2"))));
                    o.Properties["IPEnabled"] = new PropertyData { Value = nic.OperationalStatus == OperationalStatus.Up && nic.GetIPProperties().UnicastAddresses.Count > 0 };
                    list.Add(o);
                }
            }
            return list;
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        internal ManagementObject(string name, object value) { Properties[name] = new PropertyData { Value = value }; }

        public object this[string name] { get { return Properties[name].Value; } }

        public void Dispose() { }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}

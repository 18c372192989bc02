// Stand-in for Windows' WMI under Mono, with only what SSInstaller calls: a query of
// Win32_ComputerSystem gives one object whose Manufacturer is the system maker from
// /sys/class/dmi/id/sys_vendor (null where it is missing); any other class gives none.
using System;
using System.Collections;
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An unknown property name gives null here; System.Management throws a
        /// ManagementException.
        /// </summary>
        public object GetPropertyValue(string propertyName) { return Properties[propertyName]; }
    }

    public class ManagementObject : ManagementBaseObject { }

    public class ManagementObjectCollection : IEnumerable
    {
        internal ArrayList Objects = new ArrayList();

        public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator { Inner = Objects.GetEnumerator() }; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            internal IEnumerator Inner;

            public ManagementBaseObject Current { get { return (ManagementBaseObject)Inner.Current; } }
            object IEnumerator.Current { get { return Inner.Current; } }
            public bool MoveNext() { return Inner.MoveNext(); }
            public void Reset() { Inner.Reset(); }
            public void Dispose() { }
        }
    }

    public class ManagementObjectSearcher
    {
        private string[] words;

        /// <summary>
        /// The scope is ignored; System.Management queries the WMI namespace it names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            words = queryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection result = new ManagementObjectCollection();
            int from = Array.FindIndex(words, w => w.Equals("from", StringComparison.OrdinalIgnoreCase));
            // Only the class after FROM is matched; a WHERE clause is ignored, unlike WMI, which
            // filters by it.
            if (from >= 0 && from + 1 < words.Length && words[from + 1].Equals("Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                string vendor = "/sys/class/dmi/id/sys_vendor";
                ManagementObject computer = new ManagementObject();
                computer.Properties["Manufacturer"] = File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : null;
                result.Objects.Add(computer);
            }
            return result;
        }
    }
}

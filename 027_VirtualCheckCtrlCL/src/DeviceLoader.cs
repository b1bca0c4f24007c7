using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace VirtualCheckCtrlCL
{
    /// <summary>
    /// Use this class to load and instance of a virtual check device from an assembly.
    /// </summary>
    public class DeviceLoader
    {
        /// <summary>
        /// Load constructor.
        /// </summary>
        public DeviceLoader()
        {
        }


        /// <summary>
        /// Load and instance of a virtual check device from the provided assembly. The assembly must have a class that
        /// implements the IVirtualCheckDevice interface. The instance can then be used to capture virtual check data.
        /// </summary>
        /// <param name="path">A string that contains the absolute or relative path and file name of the assembly to load.</param>
        /// <returns>An IVirtualCheckDevice object. Returns null if a class that implements IVirtualCheckDevice is not found.</returns>
        public IVirtualCheckDevice CreateObject(string path)
        {
            // Assembly.LoadFile loads the exact file given, even when an assembly with the same
            // identity is already loaded from elsewhere.
            Assembly assembly = Assembly.LoadFile(path);
            Type type = FindMatch(assembly);
            if (type != null)
            {
                // CreateInstance needs a public parameterless constructor on the matched type.
                // GetTypes in FindMatch can throw ReflectionTypeLoadException, and here that is
                // not caught.
                return (IVirtualCheckDevice)assembly.CreateInstance(type.FullName);
            }

            return null;
        }


        /// <summary>
        /// Search for IVirtualCheckDevice assemblies in the provided directory path. If multiple assemblies are
        /// found with the same DeviceID, the first one found will be used.
        /// </summary>
        /// <param name="path">A string that contains the base search directory, typically the calling application's user
        /// folder.</param>
        /// <param name="deviceId">A string that contains the DeviceId of the device to search for.</param>
        /// <returns>A string that contains the absolute path to where the device assembly is located. Returns null if a
        /// device assembly with the specified DeviceId could not be found.</returns>
        public string Search(string path, string deviceId)
        {
            return SearchDirectory(path, deviceId);
        }


        /// <summary>
        /// Returns the first type, in GetTypes order, that is assignable to IVirtualCheckDevice.
        /// Any later implementations in the same assembly are never used.
        /// </summary>
        private Type FindMatch(Assembly assem)
        {
            Type[] types = assem.GetTypes();
            Type baseType = typeof(IVirtualCheckDevice);
            foreach (Type type in types)
            {
                if (baseType.IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }


        /// <summary>
        /// Depth-first search: every DLL in this directory is tried before any subdirectory, so a
        /// match nearer the top wins. GetFiles order is not guaranteed within a directory.
        /// </summary>
        private string SearchDirectory(string path, string deviceId)
        {
            foreach (string file in Directory.GetFiles(path, "*.dll"))
            {
                // Any failure skips this file and moves on, including a non-.NET DLL, a type load
                // error or a constructor exception. Each candidate stays loaded even when its
                // DeviceID does not match.
                try
                {
                    Assembly assembly = Assembly.LoadFile(file);
                    Type type = FindMatch(assembly);
                    if (type != null)
                    {
                        IVirtualCheckDevice device = (IVirtualCheckDevice)assembly.CreateInstance(type.FullName);
                        // Ordinal, case-sensitive comparison.
                        if (device.DeviceID == deviceId)
                        {
                            return file;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore any errors loading a device
                }
            }

            // Errors from GetFiles or GetDirectories, such as access denied, are outside the try
            // and propagate out of Search.
            foreach (string dir in Directory.GetDirectories(path))
            {
                string file = SearchDirectory(dir, deviceId);
                if (file != null)
                {
                    return file;
                }
            }

            return null;
        }
    }
}

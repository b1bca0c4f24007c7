using System;
using System.Linq;
using System.Reflection;

namespace CommonCL
{
    /// <summary>
    /// Loads a plug-in assembly (a device or a data extension) and creates the first type in it
    /// that is assignable to T.
    /// </summary>
    public class DeviceLoader<T>
    {
        private readonly string _path;

        /// <summary>
        /// A loader of the plug-in assembly at <paramref name="path"/>.
        /// </summary>
        public DeviceLoader(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Creates the plug-in object when the assembly carries the same public key as this one
        /// (two unsigned assemblies match); otherwise, or when no type fits, default(T).
        /// </summary>
        public T CreateObject()
        {
            Assembly assembly = Assembly.LoadFrom(_path);
            byte[] own = typeof(DeviceLoader<T>).Assembly.GetName().GetPublicKey() ?? new byte[0];
            byte[] theirs = assembly.GetName().GetPublicKey() ?? new byte[0];
            if (!own.SequenceEqual(theirs))
            {
                return default(T);
            }
            return Create(assembly);
        }

        /// <summary>
        /// Creates the plug-in object whatever the assembly's signature; default(T) when no type
        /// fits.
        /// </summary>
        public T CreateObjectNoPublicKey()
        {
            return Create(Assembly.LoadFrom(_path));
        }

        /// <summary>
        /// The first type in GetTypes order assignable to T (the rule of 027's DeviceLoader and
        /// 019's AssemblyObjectFactory), created through its public parameterless constructor.
        /// </summary>
        private static T Create(Assembly assembly)
        {
            Type type = assembly.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            return type == null ? default(T) : (T)assembly.CreateInstance(type.FullName);
        }
    }
}

/*
 * Loads an assembly from the path given at construction and creates an instance of the first type
 * in it that can be assigned to T. The loaded assembly's public key must equal the public key of
 * the assembly holding this factory. If the keys differ, or no type matches, CreateObject returns
 * default(T), which is null for reference types.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PublisherCL
{
    public class AssemblyObjectFactory<T>
    {
        private string _assemblyPath;
        private Assembly _assembly;

        public AssemblyObjectFactory(string assemblyPath)
        {
            _assemblyPath = assemblyPath;
        }

        public T CreateObject()
        {
            _assembly = Assembly.LoadFrom(_assemblyPath);

            if (!GetType().Assembly.GetName().GetPublicKey().SequenceEqual(_assembly.GetName().GetPublicKey()))
            {
                return default(T);
            }

            var type = FindFirstMatch();

            if (type != null)
            {
                return (T)_assembly.CreateInstance(type.FullName);
            }

            return default(T);
        }

        private Type FindFirstMatch()
        {
            var types = _assembly.GetTypes();
            var baseType = typeof(T);

            foreach (var type in types)
            {
                if (baseType.IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }
    }
}

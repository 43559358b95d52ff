using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Toolbox.Utils
{
    /// <summary>
    /// Finds assemblies named in settings (amplifiers, recorders, connections) by simple name or file name:
    /// an assembly already loaded is reused, otherwise it is loaded from the application folder.
    /// </summary>
    public static class AssemblyLoader
    {
        public static Assembly GetAssemblyByName(string assemblyName)
        {
            if (assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                assemblyName = assemblyName.Substring(0, assemblyName.Length - 4);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
                return loaded;

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : Assembly.Load(assemblyName);
        }

        public static Type GetTypeByAssemblyAndName(string assemblyName, string typeName)
        {
            return GetAssemblyByName(assemblyName).GetType(typeName, true);
        }

        public static object GetConnectionFromAssembly(string className, string assemblyName)
        {
            return Activator.CreateInstance(GetTypeByAssemblyAndName(assemblyName, className));
        }
    }
}

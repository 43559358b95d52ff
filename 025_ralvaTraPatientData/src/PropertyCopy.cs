using System;
using System.Linq;
using System.Reflection;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Copies the public properties of an object into a new TTarget, by name, where the types fit.
    /// Entity bookkeeping (EntityKey, EntityState) is not copied.
    /// </summary>
    public static class PropertyCopy<TTarget> where TTarget : new()
    {
        /// <param name="throwOnMissing">Throw when TTarget has no writable property of a source property's name and type.</param>
        public static TTarget CopyFrom<TSource>(TSource source, bool throwOnMissing)
        {
            var target = new TTarget();
            foreach (var sp in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                if (sp.DeclaringType.Namespace == "System.Data.Objects.DataClasses")
                    continue;
                var tp = typeof(TTarget).GetProperty(sp.Name, BindingFlags.Public | BindingFlags.Instance);
                if (tp == null || !tp.CanWrite || !tp.PropertyType.IsAssignableFrom(sp.PropertyType))
                {
                    if (throwOnMissing)
                        throw new ArgumentException("No property " + sp.Name + " to copy to in " + typeof(TTarget).Name);
                    continue;
                }
                tp.SetValue(target, sp.GetValue(source, null), null);
            }
            return target;
        }
    }
}

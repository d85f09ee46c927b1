using System;
using System.Reflection;

namespace Aldator.Common
{
    /// <summary>
    /// Lookups by name at run time, used to call into assemblies this one cannot reference
    /// directly.
    /// </summary>
    public static class ReflectionRoutines
    {
        /// <summary>
        /// Substring match on the full name, so the first loaded assembly whose name contains the
        /// text wins. Returns null if none matches.
        /// </summary>
        public static Assembly GetAssembly(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.FullName.Contains(name))
                    return a;
            }

            return null;
        }

        /// <summary>
        /// Matches the short name only, so the first type with that name in any namespace is
        /// returned. Returns null if none matches.
        /// </summary>
        public static Type GetType(string typeName, Assembly parentAssembly)
        {
            foreach(Type type in parentAssembly.GetTypes())
            {
                //NOTE - the FullName contains the namespace of the class - although there is a property type.Namespace
                if(type.Name == typeName)
                    return type;
            }

            return null;
        }
    }

}

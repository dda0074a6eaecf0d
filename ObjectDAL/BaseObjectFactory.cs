using System;
using System.Linq;
using System.Reflection;

namespace ObjectDAL
{
    public static class BaseObjectFactory
    {
        public static BaseObject CreateByReflection(BaseObject baseObject)
        {
            BaseObject reflectedBaseObject = (BaseObject)System.Activator.CreateInstance(LoadAssembly(baseObject.AssemblyName).GetType(baseObject.ClassName, true));
            reflectedBaseObject.AssemblyName = baseObject.AssemblyName;
            reflectedBaseObject.Category = baseObject.Category;
            reflectedBaseObject.ClassName = baseObject.ClassName;
            reflectedBaseObject.Data = baseObject.Data;
            reflectedBaseObject.UniqueID = baseObject.UniqueID;
            reflectedBaseObject.Properties = baseObject.Properties;
            reflectedBaseObject.Name = baseObject.Name;
            reflectedBaseObject.IsLoaded = true;
            return reflectedBaseObject;
        }

        /// <summary>
        /// Finds the assembly a stored object names among those loaded, else by its identity through the
        /// normal probing rules, so that a stored path loads no assembly from elsewhere.
        /// </summary>
        internal static Assembly LoadAssembly(string assemblyName)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && string.Equals(a.Location, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
            {
                assembly = Assembly.Load(AssemblyName.GetAssemblyName(assemblyName).FullName);
            }
            return assembly;
        }
    }
}

using System;

namespace ObjectDAL
{
    public static class BaseObjectFactory
    {
        public static BaseObject CreateByReflection(BaseObject baseObject)
        {
            object result = System.Activator.CreateInstanceFrom(baseObject.AssemblyName, baseObject.ClassName).Unwrap();

            BaseObject reflectedBaseObject = (BaseObject)result;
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
    }
}

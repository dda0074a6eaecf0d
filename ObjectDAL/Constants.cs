/*
 * Shared names for the XML attributes and element that DataObjectRelation and BaseObject write and
 * read.
 */
using System;

namespace ObjectDAL
{
    internal static class Constants
    {
        public static String XmlAssemblyNameAttribute = "AssemblyName";
        public static String XmlClassNameAttribute = "ClassName";
        public static String XmlAutoSerializeAttribute = "AutoSerialize";
        public static String XmlPropertiesElement = "Properties";
    }
}

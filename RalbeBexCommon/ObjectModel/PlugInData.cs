/*
 * Describes a plug-in as a BaseObject whose Category is the Plugin object type. Most values are
 * kept as strings in the inherited Properties store, under keys that match the property names.
 * Typed properties convert on the way in and out: PlugInId is stored as Guid text and PlugInType
 * as enum name text, each with a default when the key holds null. Loaded and Status live in
 * ordinary members instead. The token constructor fills everything from a discovered add-in.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using RalbeBexCommon.Properties;
using System.AddIn.Hosting;
using RalbeBexCommon;
using ObjectDAL;

namespace RalbeBexCommon.ObjectModel
{
    [Serializable]
    public class PlugInData : BaseObject
    {
        /// <summary>
        /// Held in a field rather than in Properties, unlike most values here.
        /// </summary>
        private bool _loaded;

        public PlugInData()
        {
            // Each public constructor sets Category the same way, while the serialization
            // constructor leaves it to the base.
            Category = ObjectType.Plugin.ToString();
        }

        public PlugInData(
            string name,
            string version,
            string publisher)
        {
            Category = ObjectType.Plugin.ToString();
            Name = name;
            Version = version;
            Publisher = publisher;
        }

        /// <summary>
        /// Copies identity fields from a discovered add-in token. AssemblyName.FullName is the full
        /// display name, with version and culture, not just the simple name.
        /// </summary>
        public PlugInData(AddInToken token, OSPlugInType type, bool loaded)
        {
            Category = ObjectType.Plugin.ToString();
            PlugInFullName = token.AddInFullName;
            Description = token.Description;
            Name = token.Name;
            Publisher = token.Publisher;
            Version = token.Version;
            Loaded = loaded;
            PlugInType = type;
            PlugInAssemblyName = token.AssemblyName.FullName;
        }

        /// <summary>
        /// Constructors for serialization
        /// </summary>
        protected PlugInData(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }

        [DataMember]
        public Guid PlugInId
        {
            get
            {
                var id = (string)Properties["PlugInId"];
                // A missing key yields Guid.Empty. Text that is not a valid Guid makes the Guid
                // constructor throw FormatException.
                if (id == null)
                {
                    return Guid.Empty;
                }

                return new Guid(id);
            }
            // Stored with Guid.ToString(), the hyphenated form that the getter parses back.
            set { Properties["PlugInId"] = value.ToString(); }
        }

        /// <summary>
        /// the type of the plugin, could be a service plugin, an agent plugin, or shared
        /// </summary>
        [DataMember]
        public OSPlugInType PlugInType
        {
            get
            {
                // ServicePlugIn is both the default when nothing is stored and the value used to
                // obtain the enum's converter.
                var convertToType = OSPlugInType.ServicePlugIn;
                TypeConverter tc = TypeDescriptor.GetConverter(convertToType);
                var typeNameString = Properties["PlugInType"];
                if (typeNameString == null)
                {
                    return convertToType;
                }
                // The enum converter parses the stored name back, and a name that matches no
                // member throws.
                convertToType = (OSPlugInType)tc.ConvertFrom(typeNameString);
                return convertToType;
            }
            set
            {
                var convertToType = OSPlugInType.ServicePlugIn;
                TypeConverter tc = TypeDescriptor.GetConverter(convertToType);
                // Writes the enum value as its name, for example ServicePlugIn, so the stored text
                // matches what the getter parses.
                var typeNameString = (string)tc.ConvertTo(value, typeof(string));

                Properties["PlugInType"] = typeNameString;
            }
        }

        [DataMember]
        public string PlugInFullName
        {
            get { return (string)Properties["PlugInFullName"]; }
            set { Properties["PlugInFullName"] = value; }
        }

        [DataMember]
        public string PlugInAssemblyName
        {
            get { return (string)Properties["PlugInAssemblyName"]; }
            set { Properties["PlugInAssemblyName"] = value; }
        }

        [DataMember]
        public string Version
        {
            get { return (string)Properties["Version"]; }
            set { Properties["Version"] = value; }
        }

        [DataMember]
        public string Publisher
        {
            get { return (string)Properties["Publisher"]; }
            set { Properties["Publisher"] = value; }
        }

        [DataMember]
        public string Description
        {
            get
            {
                var description = (string)Properties["Description"];
                // Unlike the other string properties, a missing description reads as empty rather
                // than null.
                if (description == null)
                {
                    return string.Empty;
                }

                return description;
            }
            set { Properties["Description"] = value; }
        }

        [DataMember]
        public bool Loaded
        {
            get { return _loaded; }
            set { _loaded = value; }
        }

        [DataMember]
        public string Status
        {
            // An auto-property, so like Loaded it is kept outside Properties.
            get;
            set;
        }

        // The plugin state per some client
        [DataMember]
        private string State
        {
            // Private, so other code reaches it only through SetPlugInState and GetPlugInState.
            get { return (string)Properties["State"]; }
            set { Properties["State"] = value; }
        }

        public void SetPlugInState(string state)
        {
            State = state;
        }

        public string GetPlugInState()
        {
            // Returns null when no state has been set.
            return State;
        }
    }
}

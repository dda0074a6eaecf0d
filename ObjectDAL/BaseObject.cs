/*
 * A generic storable record: a row with a database identity, name, category, the assembly file
 * name and full type name of the class that created it, one free-form Data value and a keyed
 * property bag. LINQ to SQL maps the persisted properties to the DataObject table through the
 * Column attributes. Binary serialization, XML serialization and Clone each round-trip the same
 * fields in a fixed order. Most setters raise PropertyChanged with the property or bag key name
 * when the value changes. Both constructors subscribe an empty handler first, so raising the event
 * never meets a null delegate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ObjectDAL
{
    /// <summary>
    /// This is the main workhorse class.  It is the equivalent of a Row in a SQL database.
    /// 
    /// </summary>
    [Table(Name = "DataObject")]
    [Serializable()]
    public class BaseObject : INotifyPropertyChanged, IDataObject, IXmlSerializable, ISerializable, System.ICloneable
    {

        #region Constructors

        /// <summary>
        /// Records the runtime type's assembly file name and the full type name, so a derived
        /// instance stores its own type rather than BaseObject. The file name is the part of the
        /// location after the last backslash: a location ending in \Model.dll gives Model.dll, and
        /// a location with no backslash is kept whole.
        /// </summary>
        public BaseObject()
        {
			// Subscribing this empty handler keeps PropertyChanged non-null. OnPropertyChanged
			// invokes the event without a null check, so the setters called below would otherwise
			// throw.
			PropertyChanged += new PropertyChangedEventHandler(BaseObjectPropertyChanged);

            // Get the assembly by first getting the type
            Type type = GetType();

            // Save this assembly for de-serialization purposes.
            AssemblyName = type.Assembly.Location.Substring(type.Assembly.Location.LastIndexOf("\\") + 1);

            // Save the class name of this object.
            ClassName = type.FullName;

        }

        /// <summary>
        /// Constructor for De-Serialization only.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected BaseObject(SerializationInfo info, StreamingContext context)
        {
            // This is the same empty subscription as in the parameterless constructor, and it must
            // come before the setters below, which raise PropertyChanged.
            PropertyChanged += new PropertyChangedEventHandler(BaseObjectPropertyChanged);

            // Keys and types must match those written by GetObjectData; SerializationInfo throws
            // on a key it does not hold.
            UniqueID = info.GetInt32("UniqueID");
            Name = info.GetString("Name");
            AssemblyName = info.GetString("AssemblyName");
            ClassName = info.GetString("ClassName");
            Category = info.GetString("Category");
            Data = info.GetValue("Data", typeof(object));
            Properties = (PropertyCollection)info.GetValue("Properties", typeof(PropertyCollection));
            // IsLoaded is not serialized, so every object rebuilt here reports true, including the
            // result of Clone.
            IsLoaded = true;
        }
        #endregion

        #region Public method

		/// <summary>
		/// Copies the scalar fields, and from the property bag only the keys the destination
		/// already holds. Keys the destination lacks are skipped, and its other keys keep their
		/// values. Data and bag values are assigned as they are with no cloning, and IsLoaded is
		/// left alone.
		/// </summary>
		public void CopyTo(BaseObject destination)
		{
			destination.UniqueID = this.UniqueID;
			destination.Name = this.Name;
			destination.Category = this.Category;
			destination.AssemblyName = this.AssemblyName;
			destination.ClassName = this.ClassName;
			destination.Data = this.Data;

			foreach (DictionaryEntry item in Properties)
			{
				// Example: source keys {A, B} and destination keys {B, C} copy only B, and going
				// through the indexer raises PropertyChanged for B if its value differs.
				if (destination.Properties.Contains(item.Key as string))
				{
					destination[(item.Key as string)] = item.Value;
				}
			}
		}
        #endregion

        #region Helper methods

        /// <summary>
        /// Helper method that wraps the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(String propertyName)
        {
            // Relies on the constructors' subscription for a non-null delegate.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Event handlers

        private void BaseObjectPropertyChanged(
             object sender,
             PropertyChangedEventArgs e)
        {
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// This is a compound event to handle all property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Persisted fields
        private int _uniqueID;
        /// <summary>
        /// The database generates this primary key on insert and syncs it back, so a new object
        /// holds 0 until it is set or inserted.
        /// </summary>
        [Column(Name="DataObjectID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        [DataMember]
        public int UniqueID
        {
            get { return _uniqueID; }
            set
            {
                if ((_uniqueID != value))
                {
                    _uniqueID = value;
                    OnPropertyChanged("UniqueID");
                }
            }
        }

        private string _name;
        [Column(DbType = "NVarChar(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        [DataMember()]
        public string Name
        {
            get { return this._name; }
            set
            {
                if ((_name != value))
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _category;
        /// <summary>
        /// Category and the two type-name columns are NOT NULL in the mapping, so they need a value
        /// before an insert.
        /// </summary>
        [Column(DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [DataMember()]
        public string Category
        {
            get { return this._category; }
            set
            {
                if ((_category != value))
                {
                    _category = value;
                    OnPropertyChanged("Category");
                }
            }
        }
        
        
         /// <summary>
         /// Data has no Column attribute, so LINQ to SQL does not map it; the mapped Data column is
         /// DataString below.
         /// </summary>
         private object _data;

         [DataMember()]
        public object Data
        {
            get { return this._data; }
            set
            {
                // When the stored value is null, the new value is always taken and the event
                // raised, even if it is also null; otherwise Equals decides.
                if ((_data == null) || (!_data.Equals(value)))
                { 
                    _data = value;
                    OnPropertyChanged("Data");
                }
            }
        }


        private string _assemblyName;
        [Column(DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [DataMember()]
        public string AssemblyName
        {
            get { return this._assemblyName; }
            set
            {
                if ((_assemblyName != value))
                {
                    _assemblyName = value;
                    OnPropertyChanged("AssemblyName");
                }
            }
        }

        private string _className;
        [Column(DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [DataMember()]
        public string ClassName
        {
            get { return this._className; }
            set
            {
                if ((_className != value))
                {
                    _className = value;
                    OnPropertyChanged("ClassName");
                }
            }
        }

        /// <summary>
        /// The bag starts empty, so the indexer and CopyTo work on a new object without setup.
        /// </summary>
        private PropertyCollection _properties = new PropertyCollection();

        /// <summary>
        /// Not written by any serializer here; the deserialization constructor and
        /// BaseObjectFactory.CreateByReflection set it to true.
        /// </summary>
        [XmlIgnore()]
        public bool IsLoaded { get; set; }

        [DataMember()]
        public object this[string propertyName]
        {
            get
            {
                return _properties[propertyName];
            }
            // Adds a missing key, and replaces an existing one only when static Equals reports a
            // difference, which also treats two nulls as equal. Either way, PropertyChanged
            // carries the key itself as the property name.
            set
            {
                if (_properties.Contains(propertyName))
                {
                    if (!Equals(_properties[propertyName], value))
                    {
                        _properties[propertyName] = value;
                        OnPropertyChanged(propertyName);
                    }
                }
                else
                {
                    _properties.Add(propertyName, value);
                    OnPropertyChanged(propertyName);
                }
            }
        }

        [DataMember()]
        public PropertyCollection Properties
        {
            get
            {
                return _properties;
            }
            // Replaces the whole bag with no equality check, so every assignment raises the event.
            set
            {
                _properties = value;
                OnPropertyChanged("Properties");
            }
        }

        #endregion
        #region Helper Fields
        /// <summary>
        /// These internal fields exist only as columns, mapped to DataAssemblyQualifiedName and
        /// Data. They take no part in XML, binary serialization or CopyTo.
        /// </summary>
        private string _assemblyQualifiedName;
        [Column(Storage="_assemblyQualifiedName", DbType="NVarChar(MAX) NULL", CanBeNull = true, IsPrimaryKey = false, AutoSync = AutoSync.Default, UpdateCheck = UpdateCheck.Never, Name="DataAssemblyQualifiedName")]
        internal string AssemblyQualifiedName
        {
            get { return _assemblyQualifiedName; }
            set
            {
                if (_assemblyQualifiedName != value)
                {
                    _assemblyQualifiedName = value;
                    OnPropertyChanged("AssemblyQualifiedName");
                }
            }
        }

        private string _dataString;
        [Column(Name = "Data", DbType = "Variant", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        internal string DataString
        {
            get { return _dataString; }
            set
            {
                // Unlike the other setters, this one raises no PropertyChanged.
                if (_dataString != value)
                {
                    _dataString = value;
                }
            }
        }

        #endregion
        #region ISerializable
        /// <summary>
        /// This method is required for the ISerializable implementation.
        /// This is called when the item is being serialized.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Key names pair with the deserialization constructor, and the bag is stored as one
            // PropertyCollection value.
            info.AddValue("UniqueID", UniqueID);
            info.AddValue("Name", Name);
            info.AddValue("AssemblyName", AssemblyName);
            info.AddValue("ClassName", ClassName);
            info.AddValue("Category", Category);
            info.AddValue("Data", Data);
            info.AddValue("Properties", Properties);
        }
        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the fields in the exact order WriteXml writes them: UniqueID, Name, AssemblyName,
        /// ClassName, Category, Data, then the bag. Each ReadElementContentAs call consumes one
        /// element and moves on, so reordering either method breaks the other.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
			// If the reader is not on the UniqueID element, it advances a single node before
			// reading, for example past whitespace or an enclosing start tag.
			if (reader.Name != "UniqueID")
			{
				reader.Read();
			}
            UniqueID = reader.ReadElementContentAsInt();
            Name = reader.ReadElementContentAsString();
            AssemblyName = reader.ReadElementContentAsString();
            ClassName = reader.ReadElementContentAsString();
            Category = reader.ReadElementContentAsString();

			// Strings are stored as base64 of their UTF-8 bytes. Text that fails to decode is kept
			// as written, so Data is always a string after reading.
			String base64String = reader.ReadElementContentAsString();
			try
			{
				Data = null;

				if (base64String != null)
				{
					byte[] data = Convert.FromBase64String(base64String);
					Data = System.Text.Encoding.UTF8.GetString(data);
				}
			}
			catch (Exception)
			{
				// not a base64 string so we will just take it raw
				Data = base64String;
			}			

			// The bag reads its own part from here; WriteXml wraps the bag's output in the
			// Properties element.
			Properties.ReadXml(reader);
        }

        /// <summary>
        /// Writes child elements only; the caller supplies the enclosing element, as
        /// BaseObjectCollection does with Object.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("UniqueID", UniqueID.ToString());
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("AssemblyName", AssemblyName);
            writer.WriteElementString("ClassName", ClassName);
            writer.WriteElementString("Category", Category);

			// Only exact string values are encoded: "hi" becomes UTF-8 bytes 0x68 0x69 and is
			// written as aGk=. Any other type is written as its ToString text and comes back from
			// ReadXml as a string.
			if ((Data != null) && (Data.GetType() == typeof(String)))
			{
				string dataString = (string)Data;

				byte[] data = System.Text.Encoding.UTF8.GetBytes(dataString);
				string encoded = Convert.ToBase64String(data);

				writer.WriteElementString("Data", encoded);
			}
			else
			{
				writer.WriteElementString("Data", (Data == null ? null : Data.ToString()));
			}

            // The element name comes from Constants so it matches what other readers expect.
            writer.WriteStartElement(Constants.XmlPropertiesElement);
            this.Properties.WriteXml(writer);
            writer.WriteEndElement();

        }
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Deep-copies the object by running it through BinaryFormatter, which calls GetObjectData
		/// and then the protected constructor. The copy has IsLoaded true and no outside
		/// PropertyChanged subscribers. A derived type needs its own serialization constructor to
		/// be cloned.
		/// </summary>
		public object Clone()
		{
			MemoryStream memoryStream = new MemoryStream();
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, this);

			// Rewinds so Deserialize reads from the first byte written.
			memoryStream.Seek(0, SeekOrigin.Begin);

			object result = binaryFormatter.Deserialize(memoryStream);
			memoryStream.Close();

			return result;
		}

		#endregion

	}
}

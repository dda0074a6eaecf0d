namespace ObjectDAL
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Reflection;
	using System.Xml.XPath;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using System.Security;
	using System.Transactions;
	using System.ComponentModel;

	/// <summary>
	///	I implemented this class as I could not find a simple (or native) 
	/// way to persist an ArrayList of Object names and Object values.
	/// 
	/// The 'trick' to using this class is to ensure that the Object Values
	/// added are only String, Int32, or any <u>serializable class</u>!
	/// </summary>
	[Serializable()]
	public class PropertyCollection : DictionaryBase, ISerializable, IXmlSerializable, INotifyPropertyChanged
	{
		/// <summary>
		/// Default Class Constructor
		/// </summary>
		public PropertyCollection() : base()
		{

		}

		/// <summary>
		/// Class Constructor for loading serialized objects
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected PropertyCollection(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator PropertyEnumerator = info.GetEnumerator();
			while(PropertyEnumerator.MoveNext())
			{
				SerializationEntry CurrentProperty = PropertyEnumerator.Current;
				this[CurrentProperty.Name] = CurrentProperty.Value;
			}
		}

		/// <summary>
		/// Default Indexer for PropertyCollection class
		/// </summary>
		[DataMember] public object this[string key]
		{
			get { return Dictionary[key]; }
			set { Dictionary[key] = value; }
		}

		/// <summary>
		/// Returns an ICollection object containing all keys
		/// </summary>
		[DataMember] public ICollection Keys { get { return Dictionary.Keys; } }

		/// <summary>
		/// Returns an Icollection object containing all values
		/// </summary>
		[DataMember] public ICollection Values { get { return Dictionary.Values; } }

		/// <summary>
		/// Wrapper for Hashtable Add method
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, object value)
		{
			Dictionary.Add(key, value);
		}

		/// <summary>
		/// Wrapper for Hashtable Contains Method
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool Contains(string key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// Wrapper for Hashtable Remove method
		/// </summary>
		/// <param name="key"></param>
		public void Remove(string key)
		{
			Dictionary.Remove(key);
		}


		#region ISerialization members

		/// <summary>
		/// For serializing the private HashTable
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			foreach(string key in Keys)
			{
				info.AddValue(key, this[key]);
			}
		}
		#endregion


		#region IXmlSerialization members
		private string FindAttributeValue(XmlReader reader, string attributeName)
		{
			// If there are no attributes, stop now.
			if (!reader.HasAttributes)
				return null;

			// Look for the attribute.
			if (!reader.MoveToAttribute(attributeName))
				return null;
			string val = reader.Value;
			// Position the reader back on the element node.
			reader.MoveToElement();
			return val;
		}

		private void ProcessAutoSerialize(XmlWriter writer, System.Collections.DictionaryEntry obj)
		{
			// Create a serializer for the specific type of object added to the property collection
			StringWriter output = new StringWriter();
			XmlSerializer ser = new XmlSerializer(obj.Value.GetType());
			ser.Serialize(output, obj.Value);
			string item = output.ToString();
			output.Close();

			// Find where to strip off the XML Header (<?xml version="1.0"?>)
			// because we don't need it in the middle of an existing XML Document
			int i = item.IndexOf("?>", 0);
			item = item.Substring(i + 2);

			// Write the start of the property element
			writer.WriteStartElement(obj.Key.ToString());

			// This triggers our custom deserialization logic (so we know how to deserialize this node)
			writer.WriteAttributeString(Constants.XmlAutoSerializeAttribute, "true");

			// Figure out what assembly & type this property represents so we can load it later
			Type objType = obj.Value.GetType();
			writer.WriteAttributeString(Constants.XmlAssemblyNameAttribute, objType.Assembly.Location);
			writer.WriteAttributeString(Constants.XmlClassNameAttribute, objType.FullName);

			// Write out the serialized object, raw so the encoding doesn't get messed up
			writer.WriteRaw(item);
			writer.WriteEndElement();
		}

		private object ProcessAutoDeSerialize(XmlReader reader, string name)
		{
			// Check for custom serialization attributes
			string assemblyName = FindAttributeValue(reader, Constants.XmlAssemblyNameAttribute);
			string className = FindAttributeValue(reader, Constants.XmlClassNameAttribute);
			if (assemblyName == null || className == null)
			{
				throw new XmlException("XML Property '" + name + "' found that does not contain AssemblyName or ClassName attributes");
			}

			// The custom serialized objects start with an XML Header which we need
			// because it specifies the encoding format (UTF-8 in most cases) so take
			// only the latter part and use it in a string.
			string item = reader.ReadInnerXml();
			// Create a new document so we can prepend the XML header we need
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(item);
			XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, null);
			doc.InsertBefore(dec, doc.DocumentElement);

			// Create a temp XML Text Reader so we can use the existing custom serialization code
			XmlTextReader treader = new XmlTextReader(new StringReader(doc.OuterXml));
			treader.DtdProcessing = DtdProcessing.Prohibit;
			treader.XmlResolver = null;

			// Try & deserialize the object
			try
			{
				Assembly asm = BaseObjectFactory.LoadAssembly(assemblyName);
				Type[] types = asm.GetTypes();
				Type ObjectType = types.FirstOrDefault(type => type.FullName.Equals(className));
				// Only DataContract types are written with auto-serialization
				if (ObjectType == null || !ObjectType.IsDefined(typeof(DataContractAttribute), false))
				{
					throw new XmlException("XML Property '" + name + "' refers to a type that is not a DataContract type");
				}
				XmlSerializer ser = new XmlSerializer(ObjectType);
				return ser.Deserialize(treader);
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Could not De-Serialize object from XML!", ex);
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
		public void ReadXml(XmlReader reader)
		{
			// Read the root PropertyCollection element start
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement(Constants.XmlPropertiesElement);
			// If the element has content and an end tag
            if (!isEmpty)
			{
                while (reader.NodeType == XmlNodeType.Element)
				{
					string name;
					object val = null;
					name = reader.Name;
					string processed = FindAttributeValue(reader, Constants.XmlAutoSerializeAttribute);
                    if (processed != null)
					{
						val = ProcessAutoDeSerialize(reader, name);
					}
					else
					{
						// Just read it like normal because it's a primitive
						val = reader.ReadElementContentAsObject();
					}
					Add(name, val);
				}
				reader.ReadEndElement();
			}
		}


		/// <summary>
		/// For serializing the private HashTable
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
            bool processed;
			string value;
			Type objType;
			object[] attrs;
			foreach (DictionaryEntry entry in this)
			{
                processed = false;
				value = Convert.ToString(entry.Value);
                objType = entry.Value == null ? typeof(string) : entry.Value.GetType();
				attrs = objType.GetCustomAttributes(false);
				foreach (object attr in attrs)
				{
                    // Auto-Serialize any type that specifies the DataContract attribute
					if (attr.GetType().Equals(typeof(DataContractAttribute)))
					{
                        ProcessAutoSerialize(writer, entry);
                        processed = true;
					}
				}
                if (!processed)
                {
                    writer.WriteElementString((string)entry.Key, value);
                }
			}
		}
		#endregion

        #region INotifyPropertyChanged Members 
 
		private PropertyChangedEventHandler propertyChangedHandler; 
		public event PropertyChangedEventHandler PropertyChanged 
		{ 
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				this.propertyChangedHandler = this.propertyChangedHandler + value; 
			} 
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{ 
				this.propertyChangedHandler = this.propertyChangedHandler - value; 
			} 
		}
		 
		#endregion
    }

}

/*
 * A named, directed link between two BaseObject rows. LINQ to SQL maps it to the
 * DataObjectRelation table as two object ids, a relationship string and an optional CustomData
 * payload. The linked objects are fetched lazily by id from the global ObjectStore when first
 * read, and setting either one records its current UniqueID. Binary serialization stores the two
 * objects themselves. XML stores only their ids, the relationship and CustomData, which goes
 * through XmlSerializer and is tagged with its type's assembly location and full name so ReadXml
 * can load that type again.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.IO;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace ObjectDAL
{
    /// <summary>
    /// This class handles relationships between DataObjects.  It stores the relationship
    /// as 2 integer ids that are foreign keys.
    /// </summary>
    [Table(Name = "DataObjectRelation")]
    [Serializable()]
    public class DataObjectRelation : IDataObjectRelation, ISerializable, IXmlSerializable
    {
        #region Constructors

        public DataObjectRelation()
        {

        }

        /// <summary>
        /// This is for serialization only.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DataObjectRelation(SerializationInfo info, StreamingContext context)
            : this()
        {
            // The objects come back whole and their setters copy their UniqueIDs into the id
            // fields; key names must match GetObjectData.
            FirstObject = (BaseObject)info.GetValue("FirstObject", typeof(BaseObject));
            RelatedObject = (BaseObject)info.GetValue("RelatedObject", typeof(BaseObject));
            Relationship = info.GetString("Relationship");
            CustomData = info.GetValue("CustomData", typeof(object));
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Returns null when the element has no attributes or lacks the named one. On success, it
        /// moves back to the element so the caller can go on reading its content.
        /// </summary>
        private string FindAttributeValue(XmlReader reader, string attributeName)
        {
            if (!reader.HasAttributes)
                return null;

            if (!reader.MoveToAttribute(attributeName))
                return null;
            string result = reader.Value;
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Writes CustomData as a CustomData element whose inner XML is XmlSerializer output for
        /// its runtime type. The element carries the AutoSerialize flag and the type's assembly
        /// location and full name as attributes for ProcessAutoDeSerialize.
        /// </summary>
        private void ProcessAutoSerialize(XmlWriter writer)
        {
            StringWriter sw = new StringWriter();

            // A null payload is replaced by an empty string on the object itself, so XmlSerializer
            // always has a type to work with; after an XML round trip CustomData is an empty
            // string rather than null.
            if (CustomData == null)
                CustomData = String.Empty;

            XmlSerializer serializer = new XmlSerializer(CustomData.GetType());
            serializer.Serialize(sw, CustomData);

            string xml = sw.ToString();
            sw.Close();

            //get rid of <?xml version="1.0" encoding="utf-8"?>
            int index = xml.IndexOf("?>", 0);
            // Cutting after the first ?> leaves only the root element, so the payload can be
            // embedded as raw child content.
            xml = xml.Substring(index + 2);

            writer.WriteStartElement("CustomData");
            writer.WriteAttributeString(Constants.XmlAutoSerializeAttribute, "true");
            Type type = CustomData.GetType();
            // The full file location is written, and BaseObjectFactory.LoadAssembly compares it
            // against loaded assemblies' locations when reading.
            writer.WriteAttributeString(Constants.XmlAssemblyNameAttribute, type.Assembly.Location);
            writer.WriteAttributeString(Constants.XmlClassNameAttribute, type.FullName);

            // WriteRaw inserts the payload without escaping, so it must already be well-formed
            // XML, as XmlSerializer output is.
            writer.WriteRaw(xml);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the CustomData element. Only the AssemblyName and ClassName
        /// attributes are consulted, not AutoSerialize, and ReadInnerXml consumes the whole
        /// element.
        /// </summary>
        private object ProcessAutoDeSerialize(XmlReader reader)
        {
            String assemblyName = FindAttributeValue(reader, Constants.XmlAssemblyNameAttribute);
            String className = FindAttributeValue(reader, Constants.XmlClassNameAttribute);

            if ((assemblyName == null) || (className == null))
                throw new XmlException("DataObjectRelation CustomData does not contain AssemblyName or ClassName attributes");

            string xml = reader.ReadInnerXml();

            // need to recreate xmldocument for .net deserializer 
            XmlDocument doc = new XmlDocument();
            // No resolver is set on the document or on the reader built from it, so external
            // resources named in the payload are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlDeclaration xmldecl;
            // Re-adds a version declaration in front of the root so the reader sees a complete
            // document.
            xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.InsertBefore(xmldecl, doc.DocumentElement);
            XmlTextReader textReader = new XmlTextReader(new StringReader(doc.OuterXml));
            textReader.XmlResolver = null;

            try
            {
                Assembly assembly = BaseObjectFactory.LoadAssembly(assemblyName);
                Type[] types = assembly.GetTypes();

                // The type is matched by exact full name among all types of the assembly. If none
                // matches, type is null, the XmlSerializer constructor throws, and that ends in
                // the ArgumentException below.
                Type type = types.FirstOrDefault(t => t.FullName.Equals(className));
               
                XmlSerializer serializer = new XmlSerializer(type);
                return serializer.Deserialize(textReader);
            }
            catch (Exception exception)
            {
                // Any failure to load the assembly, find the type or deserialize surfaces as this
                // exception, with the cause as inner exception.
                throw new ArgumentException("Could not De-Serialize object from XML!", exception);
            }
        }
        #endregion

        #region Persisted Fields

        private int _uniqueID;
        /// <summary>
        /// Only this class can set the property; LINQ to SQL writes the _uniqueID field named as
        /// Storage after the database generates it.
        /// </summary>
        [Column(Storage = "_uniqueID", Name = "DataObjectrelationID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int UniqueID
        {
            get { return _uniqueID; }
            private set { _uniqueID = value; }
        }

        private BaseObject _firstObject;
        public BaseObject FirstObject
        {
            get
            {
                // Looks up only when nothing is cached and the id is set and non-zero, so 0 and
                // null both mean no first object. ObjectStore.Instance throws if no store has been
                // set.
                if (_firstObject == null)
                {
                    if (_firstObjectID != null && _firstObjectID.Value != 0)
                    {
                        _firstObject = (BaseObject)ObjectStore.Instance.GetObject(_firstObjectID.Value);
                    }
                }
                return _firstObject;
            }
            set
            {
                // The id is copied at assignment time, so assign an object only after its UniqueID
                // has its final value.
                _firstObject = value;
                if (value == null)
                    _firstObjectID = null;
                else
                    _firstObjectID = value.UniqueID;
            }
        }

        private BaseObject _relatedObject;
        public BaseObject RelatedObject
        {
            get
            {
                // Unlike FirstObject, this looks up whenever nothing is cached, whatever the id.
                if (_relatedObject == null)
                {
                    _relatedObject = (BaseObject)ObjectStore.Instance.GetObject(_relatedObjectID);
                }
                return _relatedObject;
            }
            set
            {
                _relatedObject = value;
                // A null object records id 0.
                _relatedObjectID = value == null ? 0 : value.UniqueID;
            }
        }

        private string _relationship;
        [Column(Storage = "_relationship", DbType = "NVarChar(256) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string Relationship
        {
            get { return _relationship; }
            set { _relationship = value; }
        }

        public object CustomData { get; set; }
        #endregion
        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Reading FirstObject and RelatedObject here may trigger their lazy lookups through
            // ObjectStore.
            info.AddValue("FirstObject", FirstObject);
            info.AddValue("RelatedObject", RelatedObject);
            info.AddValue("Relationship", Relationship);
            info.AddValue("CustomData", CustomData);
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the ObjectRelation start tag that WriteXml writes, then reads elements in
            // its order: FirstObjectID, SecondObjectID, Relationship and CustomData.
            reader.ReadStartElement();
            // Ids go straight into the fields, so no object is looked up until the properties are
            // read.
            _firstObjectID = reader.ReadElementContentAsInt();
            _relatedObjectID = reader.ReadElementContentAsInt();
            Relationship = reader.ReadElementContentAsString();
            CustomData = ProcessAutoDeSerialize(reader);

            // Consumes the closing ObjectRelation tag after CustomData.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ObjectRelation");
            // A missing first object is written as 0, which the FirstObject getter also treats as
            // none, so the absence survives a round trip.
            writer.WriteElementString("FirstObjectID", _firstObjectID.GetValueOrDefault().ToString());

            writer.WriteElementString("SecondObjectID", _relatedObjectID.ToString());
            writer.WriteElementString("Relationship", Relationship);


            ProcessAutoSerialize(writer);

            writer.WriteEndElement();
        }
        #endregion

        #region Helper Fields

        /// <summary>
        /// These column-mapped id fields back both the lazy properties and LINQ to SQL; the first
        /// id is nullable in the table and the related id is not.
        /// </summary>
        private int? _firstObjectID;
        [Column(Storage = "_firstObjectID", DbType = "Int NULL", UpdateCheck = UpdateCheck.Never, Name = "FirstDataObjectID")]
        internal int? FirstDataObjectID
        {
            get
            {
                if (_firstObjectID.HasValue)
                    return _firstObjectID.Value;
                else
                    return null;
            }
            set
            {
                if (_firstObjectID != value)
                    _firstObjectID = value;
            }
        }

        private int _relatedObjectID;
        [Column(Storage = "_relatedObjectID", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never, Name = "RelatedDataObjectID")]
        internal int RelatedDataObjectID
        {
            get
            {
                return _relatedObjectID;
            }
            set
            {
                if (_relatedObjectID != value)
                {
                    _relatedObjectID = value;
                }
            }
        }

        /// <summary>
        /// These fields exist only as columns, for CustomData's type name and stored form.
        /// CustomData itself has no mapping, and neither XML nor binary serialization uses these
        /// fields.
        /// </summary>
        private String _assemblyQualifiedName;
        [Column(Storage = "_assemblyQualifiedName", Name = "CustomDataAssemblyQualifiedName", DbType = "NVarChar(max) NULL", UpdateCheck = UpdateCheck.Never)]
        internal String AssemblyQualifiedName
        {
            get { return _assemblyQualifiedName; }
            set
            {
                if (_assemblyQualifiedName != value)
                {
                    _assemblyQualifiedName = value;
                }
            }
        }

        private String _customDataString;
        [Column(Name = "CustomData", DbType = "Variant", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        internal string CustomDataString
        {
            get { return _customDataString; }
            set
            {
                if (_customDataString != value)
                {
                    _customDataString = value;
                }
            }
        }
        #endregion
    }
}

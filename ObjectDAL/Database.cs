/*
 * A container pairing a BaseObjectCollection with a DataObjectRelationCollection. In binary it is
 * serialized under the keys Objects and Relations. In XML it is an Objects element followed by a
 * Relations element, inside whatever element the caller writes around them.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace ObjectDAL
{
    [Serializable()]
    public class Database : IXmlSerializable, ISerializable
    {
        public BaseObjectCollection Objects { get; set; }
        public DataObjectRelationCollection Relations { get; set; }

        #region Constructors

        protected Database(SerializationInfo info, StreamingContext context)
        {
            Objects = (BaseObjectCollection)info.GetValue("Objects", typeof(BaseObjectCollection));
            Relations = (DataObjectRelationCollection)info.GetValue("Relations", typeof(DataObjectRelationCollection));
        }

        public Database()
        {
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
             // Moves to the enclosing element and steps into it; the two collections must then be
             // read in the order WriteXml writes them.
             reader.MoveToContent();
            reader.Read();

            // Fresh collections replace any existing ones, so reading never appends.
            Objects = new BaseObjectCollection();
            Relations = new DataObjectRelationCollection();
            Objects.ReadXml(reader);
            Relations.ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Both collections must be set before writing.
            Objects.WriteXml(writer);
            Relations.WriteXml(writer);
        }

        #endregion
        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Objects", Objects); 
            info.AddValue("Relations", Relations);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Data.Linq;
using System.Runtime.Serialization;

namespace ObjectDAL
{
    /// <summary>
    /// This is a collection of BaseObject.
    /// </summary>
    [Serializable()]
    public class BaseObjectCollection : List<BaseObject>, IXmlSerializable, ISerializable
    {
        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Objects", this);
        }

        #endregion
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.MoveToAttribute("Count");
            Int32 total = Int32.Parse(reader.Value);
            reader.MoveToElement();
            reader.Read();

            for (int i = 0; i < total; i++)
            {
                BaseObject baseObject = new BaseObject();
                reader.ReadStartElement();
                baseObject.ReadXml(reader);
                reader.ReadEndElement();
                this.Add(baseObject);
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Objects");
            writer.WriteAttributeString("Count", Count.ToString());

            foreach (BaseObject baseObject in this)
            {
                writer.WriteStartElement("Object");
                baseObject.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}

/*
 * A list of BaseObject that round-trips in two ways. Binary serialization stores a Count plus one
 * entry per item. XML uses an Objects element with a Count attribute and one Object element per
 * item, and each item writes and reads its own fields inside that wrapper. XML reading creates
 * plain BaseObject instances; the stored assembly and class names stay as data.
 */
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
        #region Constructors

        /// <summary>
        /// Reads back entries named Object0 up to Object(Count-1), the keys GetObjectData writes,
        /// keeping list order.
        /// </summary>
        protected BaseObjectCollection(SerializationInfo info, StreamingContext context)
        {
            int total = info.GetInt32("Count");

            for (int i = 0; i < total; i++)
            {
                this.Add((BaseObject)info.GetValue("Object" + i.ToString(), typeof(BaseObject)));
            }
        }

        public BaseObjectCollection()
            : base()
        {
        }
        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", this.Count);

            for (int i = 0; i < this.Count; i++)
            {
                info.AddValue("Object" + i.ToString(), this[i]);
            }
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
            // the serializer hands the reader its own element around the Objects element
            bool wrapped = reader.Name != "Objects";
            if (wrapped)
            {
                reader.ReadStartElement();
                reader.MoveToContent();
            }
            reader.MoveToAttribute("Count");
            // The Count attribute, not the number of child elements, sets how many items are read;
            // it must be present and numeric for Parse to succeed.
            Int32 total = Int32.Parse(reader.Value);
            reader.MoveToElement();
            // An empty <Objects Count="0"/> has no end tag, so this flag decides whether an end
            // element is consumed after the loop.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();

            for (int i = 0; i < total; i++)
            {
                BaseObject baseObject = new BaseObject();
                // Each item is an Object element: its start tag is consumed here,
                // BaseObject.ReadXml reads the fields inside, and its end tag is consumed after.
                reader.ReadStartElement();
                baseObject.ReadXml(reader);
                reader.ReadEndElement();
                this.Add(baseObject);
            }
            if (!isEmpty)
            {
                reader.ReadEndElement();
            }
            if (wrapped)
            {
                reader.ReadEndElement();
            }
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

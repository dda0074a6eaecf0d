/*
 * A list of DataObjectRelation that round-trips in two ways. Binary serialization stores a Count
 * plus entries Relation0, Relation1 and so on. XML uses a Relations element with a Count
 * attribute, around each relation's own ObjectRelation element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Data.Linq;

namespace ObjectDAL
{
    /// <summary>
    /// This is a collection of DataObjectRelations that is used to serialize and
    /// de-serialize these objects.
    /// </summary>
    [Serializable()]
    public class DataObjectRelationCollection : List<DataObjectRelation>, IXmlSerializable, ISerializable
    {
        #region Constructors

        /// <summary>
        /// Rebuilds the list in index order from the keys GetObjectData writes.
        /// </summary>
        protected DataObjectRelationCollection(SerializationInfo info, StreamingContext context)
        {
            int total = info.GetInt32("Count");

            for (int i = 0; i < total; i++)
            {
                string relationName = "Relation" + i.ToString();

                DataObjectRelation dataObjectRelation = (DataObjectRelation)info.GetValue(relationName, typeof(DataObjectRelation));
                this.Add(dataObjectRelation);
            }
        }

        public DataObjectRelationCollection()
            : base()
        {
        }
        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", this.Count);

            // The running index yields the same keys, Relation0 up to Relation(Count-1), that the
            // constructor reads.
            int index = 0;
            foreach (DataObjectRelation relation in this)
            {
                info.AddValue("Relation" + index.ToString(), relation);
                index++;
            }
        }
        #endregion

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            // The Count attribute drives the loop, so it must be present and numeric.
            reader.MoveToAttribute("Count");
            Int32 total = Int32.Parse(reader.Value);
            reader.MoveToElement();
            // Steps past the Relations start tag so each DataObjectRelation.ReadXml begins at its
            // own ObjectRelation element.
            reader.Read();

            for (int i = 0; i < total; i++)
            {
                DataObjectRelation dataObjectrelation = new DataObjectRelation();
                // Each relation consumes its own start and end tags, unlike BaseObject items,
                // whose Object wrapper is consumed by their collection.
                dataObjectrelation.ReadXml(reader);
                this.Add(dataObjectrelation);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Relations");
            writer.WriteAttributeString("Count", this.Count.ToString());

            foreach (DataObjectRelation relation in this)
            {
                relation.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}

/*
 * Keeps data objects and the relations between them in memory, loaded from and saved to one XML
 * file through XmlSerializer and a Database type with Objects and Relations collections. The
 * constructor loads the file at once, and Load rebuilds three collections: a flat list of all
 * objects, a flat list of relations, and a sorted map from category to that category's objects.
 * AddObject and RemoveObject keep the flat list and the category buckets in step, and RemoveObject
 * also drops every relation that names the removed object. Changes stay in memory until Commit
 * rewrites the whole file; only Load and Commit take the file lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;


namespace ObjectDAL
{
    public class XmlObjectStore : IObjectStore
    {
        #region Class Data Members
        /// <summary>
        /// Maps a category name to a List&lt;IDataObject&gt;, with keys compared ignoring case
        /// under the invariant culture, so "Books" and "books" share one bucket whose key keeps the
        /// casing of the first object added.
        /// </summary>
        SortedList _CategoryBuckets;
        /// <summary>
        /// Every object in insertion order; the id and name lookups, UpdateObject and RemoveObject
        /// all scan it linearly.
        /// </summary>
        List<IDataObject> _AllObjects;
        List<IDataObjectRelation> _AllRelations;
        string _Filename;
        /// <summary>
        /// Held by Load and Commit so this instance never reads and rewrites the file at the same
        /// time; the in-memory collections are not guarded by it elsewhere.
        /// </summary>
        private object _XmlFileLock = new object();
        #endregion

        /// <summary>
        /// A missing file gives an empty store, while a file that fails to deserialize throws out
        /// of the constructor.
        /// </summary>
        public XmlObjectStore(string filename)
        {
            _Filename = filename;
            Load();
        }

        #region Private Methods
        /// <summary>
        /// Collections are replaced before reading so nothing from an earlier state survives;
        /// objects then go through AddObject so each one lands in its category bucket.
        /// </summary>
        private void Load()
        {
            // initialize the data members
            lock (_XmlFileLock)
            {
                _CategoryBuckets = new SortedList(StringComparer.InvariantCultureIgnoreCase);
                _AllObjects = new List<IDataObject>();
                _AllRelations = new List<IDataObjectRelation>();

                // check for the file, further bomb-proofing
                if (File.Exists(_Filename))
                {

                    FileStream input = null;

                    try
                    {
                        input = new FileStream(_Filename, FileMode.Open);

                        // Deserialize the xml into allObjects
                        XmlSerializer serializer = new
                          XmlSerializer(typeof(Database));

                        // Setting XmlResolver to null stops the reader from resolving external
                        // resources the file refers to, and IgnoreWhitespace drops whitespace-only
                        // nodes before deserialization.
                        Database defaultDB = (Database)serializer.Deserialize(
                          XmlReader.Create(input, new XmlReaderSettings { XmlResolver = null, IgnoreWhitespace = true }));

                        // tuck the data in the appropriate arrays
                        foreach (BaseObject baseObj in defaultDB.Objects)
                        {
                            // Each deserialized object is rebuilt by
                            // BaseObjectFactory.CreateByReflection; an object stored with UniqueID
                            // 0 is given an id inside AddObject.
                            AddObject(BaseObjectFactory.CreateByReflection(baseObj));
                        }

                        foreach (DataObjectRelation baseRel in
                          defaultDB.Relations)
                        {
                            AddObjectRelationship(baseRel);
                        }

                        // reset ObjectStore.NextID to the highest UniqueID + 1
                        int maxID = 0;
                        // Each object is cast to BaseObject here. Example: ids 3, 7 and 5 give
                        // maxID 7, so the next id becomes 8; with no objects, or no id above 0,
                        // NextID is left as it was.
                        foreach (BaseObject baseObj in _AllObjects)
                        {
                            if (baseObj.UniqueID > maxID)
                            {
                                maxID = baseObj.UniqueID;
                            }
                        }

                        if (maxID > 0)
                        {
                            ObjectStore.NextID = maxID + 1;
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrowing keeps the original exception and stack, and the finally block
                        // still closes the stream.
                        throw;
                    }
                    finally
                    {
                        if (input != null)
                        {
                            input.Close();
                        }
                    }
                }
            }
        }
        #endregion

        #region IObjectStore Members

        public bool IsDirty
        {
            get;
            set;
        }

        public bool CommitRequired
        {
            get
            {
                // always return true for this datastore
                return true;
            }
        }

        /// <summary>
        /// Rewrites the entire file from memory under the file lock; FileMode.Create truncates any
        /// existing file as soon as it is opened.
        /// </summary>
        public void Commit()
        {
            lock (_XmlFileLock)
            {
                FileStream output = null;

                try
                {
                    // create/overwrite an xml serializer to dump the bits
                    output = new FileStream(_Filename, FileMode.Create);

                    Database defaultDB = new Database();

                    BaseObjectCollection bocSave = new BaseObjectCollection();
                    foreach (IDataObject iobj in _AllObjects)
                    {
                        // The Database collections are typed, so objects go in as BaseObject and
                        // relations as DataObjectRelation; an instance of any other implementation
                        // becomes null through the as cast.
                        bocSave.Add(iobj as BaseObject);
                    }
                    defaultDB.Objects = bocSave;

                    DataObjectRelationCollection relationsSave =
                        new DataObjectRelationCollection();
                    foreach (IDataObjectRelation relation in _AllRelations)
                    {
                        relationsSave.Add(relation as ObjectDAL.DataObjectRelation);
                    }
                    defaultDB.Relations = relationsSave;

                    XmlSerializer serializer = new XmlSerializer(typeof(
                      Database));
                    serializer.Serialize(output, defaultDB);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (output != null)
                    {
                        output.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Scans the buckets and matches on the Category of each bucket's first object, ignoring
        /// case, instead of using the key. It returns the bucket's own list, which AddObject and
        /// RemoveObject change in place; an unknown or null category gives a new empty list that is
        /// not stored. Reading objs[0] depends on buckets never being empty, which RemoveObject
        /// keeps by dropping emptied buckets.
        /// </summary>
        public List<IDataObject> GetObjectsFromCategory(string categoryName)
        {
            IDictionaryEnumerator dict = _CategoryBuckets.GetEnumerator();
            while (dict.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry)dict.Current;
                List<IDataObject> objs = (List<IDataObject>)de.Value;

                if (objs[0].Category.Equals(categoryName,
                  StringComparison.InvariantCultureIgnoreCase))
                {
                    return objs;
                }
            }
            return new List<IDataObject>();
        }

        /// <summary>
        /// Keys come back in the sorted order of the SortedList, with the casing of the first
        /// object added to each bucket.
        /// </summary>
        public string[] GetCategories()
        {
            string[] categories = new string[_CategoryBuckets.Count];
            int count = 0;
            IDictionaryEnumerator dict = _CategoryBuckets.GetEnumerator();
            while (dict.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry)dict.Current;
                categories[count++] = (string)de.Key;
            }
            return categories;
        }

        public void AddObject(IDataObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // An id of 0 means not yet assigned. Duplicates are not checked: adding the same
            // object twice puts it twice in both the flat list and its bucket.
            if (obj.UniqueID == 0)
            {
                obj.UniqueID = ObjectStore.NextID;
            }

            _AllObjects.Add(obj);

            List<IDataObject> objectsCategories =
              GetObjectsFromCategory(obj.Category);
            // A non-empty result is an existing bucket, so appending to it updates the map without
            // another lookup.
            if (objectsCategories.Count > 0)
            {
                objectsCategories.Add(obj);
            }
            else
            {
                objectsCategories = new List<IDataObject>();
                objectsCategories.Add(obj);

                // SortedList rejects a null key, so an object whose Category is null throws here.
                _CategoryBuckets.Add(obj.Category, objectsCategories);
            }

            // indicate that the objects need to be committed
            IsDirty = true;
        }

        public IDataObject GetObject(int uniqueID)
        {
            return _AllObjects.Where(obj => obj.UniqueID ==
              uniqueID).FirstOrDefault();
        }

        /// <summary>
        /// Names use == and so match ordinally and case-sensitively, unlike categories; the first
        /// match wins and null means none.
        /// </summary>
        public IDataObject GetObject(string name)
        {
            return _AllObjects.Where(obj => obj.Name ==
              name).FirstOrDefault();
        }

        /// <summary>
        /// Matches on UniqueID only and returns silently when no stored object has it. The new
        /// state is copied onto the stored instance, so the references held in _AllObjects and in
        /// its bucket stay the same; both objects must be BaseObject for the casts to succeed.
        /// </summary>
        public void UpdateObject(IDataObject updatedObject)
        {
            if (updatedObject == null)
            {
                throw new ArgumentNullException("updatedObject");
            }

            // Access/change object does not update the reference in the
            // category bucket. So we do not have to search for the object,
            // update it in _AllObjects and then find the correct bucket and
            // then update the object in the bucket.

            // get the original object
            IDataObject origObject = null;
            foreach (IDataObject obj in _AllObjects)
            {
                // compare the UniqueID
                if (obj.UniqueID == updatedObject.UniqueID)
                {
                    // break and hold onto this object
                    origObject = obj;
                    break;
                }
            }
            // no matches? just return
            if (origObject == null)
            {
                return;
            }

            // this internal code is necessary for gathering the custom
            // properties which will be merged later
            ((BaseObject)updatedObject).CopyTo((BaseObject)origObject);
        }

        public void RemoveObject(IDataObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // bail out if the UniqueID is 0
            if (obj.UniqueID == 0)
            {
                return;
            }

            // find the object and remove it
            IDataObject objToRemove = null;
            // Keeps the last object with the id, whereas GetObject(int) returns the first.
            foreach (IDataObject curObject in
              _AllObjects.Where(curObject => curObject.UniqueID ==
              obj.UniqueID))
            {
                objToRemove = curObject;
            }

            if (objToRemove != null)
            {
                // look for the relationships and delete them as well
                IDataObjectRelation relationship = null;
                // Finds one relation that names the object, searching only RelatedObject when the
                // relation being visited has no FirstObject and either end otherwise, and stops at
                // the first hit.
                foreach (IDataObjectRelation curRelation in _AllRelations)
                {
                    if (curRelation.FirstObject == null)
                    {
                        relationship = (from rel in
                                        _AllRelations where rel.RelatedObject.UniqueID ==
                                        objToRemove.UniqueID select
                                        rel).FirstOrDefault();
                    }
                    else
                    {
                        relationship = (from rel in
                                        _AllRelations where (rel.FirstObject != null &&
                                        rel.FirstObject.UniqueID ==
                                        objToRemove.UniqueID) ||
                                        rel.RelatedObject.UniqueID ==
                                        objToRemove.UniqueID select
                                        rel).FirstOrDefault();
                    }
                    if (relationship != null) break;
                }
                // Relations are removed one at a time with a fresh query after each removal,
                // because _AllRelations cannot change while it is being enumerated. Example: for
                // object 5 with relations 5 to 9 and 2 to 5, the first is found and removed, the
                // query then finds the second, and a null result ends the loop.
                while (relationship != null)
                {
                    RemoveObjectRelationship(relationship);
                    relationship = _AllRelations.FirstOrDefault(rel => (rel.FirstObject != null &&
                                        rel.FirstObject.UniqueID == objToRemove.UniqueID) ||
                                        rel.RelatedObject.UniqueID == objToRemove.UniqueID);
                }

                // The bucket is looked up by the argument's Category; dropping an emptied bucket
                // keeps the non-empty rule GetObjectsFromCategory relies on.
                List<IDataObject> objectList =
                    GetObjectsFromCategory(obj.Category);
                objectList.Remove(objToRemove);

                // if the category bucket is empty, remove the category
                if (objectList.Count == 0)
                {
                    _CategoryBuckets.Remove(objToRemove.Category);
                }

                _AllObjects.Remove(objToRemove);
            }
        }

        public void AddObjectRelationship(IDataObjectRelation relationship)
        {
            if (relationship == null)
            {
                throw new ArgumentNullException("relationship");
            }

            // Relations are appended as given with no duplicate check; the lookups here read
            // RelatedObject.UniqueID, so a relation without RelatedObject makes them throw.
            _AllRelations.Add(relationship);
        }

        public void RemoveObjectRelationship(IDataObjectRelation relationship)
        {
            if (relationship == null)
            {
                throw new ArgumentNullException("relationship");
            }

            IDataObjectRelation objToRemove = null;

            // A null FirstObject marks a relation with only one end. A match needs the same end
            // ids and the same Relationship string compared with ==, only the first match is
            // removed, and no match is ignored.
            if (relationship.FirstObject == null)
            {
                objToRemove =
                    (from relation in
                     _AllRelations where relation.FirstObject == null &&
                     relation.RelatedObject.UniqueID ==
                     relationship.RelatedObject.UniqueID && relation.Relationship
                     == relationship.Relationship select
                     relation).FirstOrDefault();
            }
            else
            {
                objToRemove =
                    (from relation in
                     _AllRelations where relation.FirstObject != null &&
                     relation.FirstObject.UniqueID ==
                     relationship.FirstObject.UniqueID &&
                     relation.RelatedObject.UniqueID ==
                     relationship.RelatedObject.UniqueID && relation.Relationship
                     == relationship.Relationship select
                     relation).FirstOrDefault();
            }

            if (objToRemove != null)
            {
                _AllRelations.Remove(objToRemove);
            }
        }

        /// <summary>
        /// Matches Relationship exactly and case-sensitively and returns a new collection on each
        /// call, though the relation objects in it are the stored ones.
        /// </summary>
        public DataObjectRelationCollection GetObjectRelationships(
            string relationshipType)
        {
            DataObjectRelationCollection doc;

            doc = new DataObjectRelationCollection();

            foreach (DataObjectRelation relation in
              _AllRelations.Where(relation => relation.Relationship ==
              relationshipType))
            {
                doc.Add(relation);
            }

            return doc;
        }

        /// <summary>
        /// A uniqueID1 of 0 selects relations without FirstObject, so (0, 9) finds a one-ended
        /// relation to object 9, while (4, 9) needs FirstObject 4 and RelatedObject 9; direction
        /// matters, so (9, 4) does not find it, and the Relationship type is not compared.
        /// </summary>
        public DataObjectRelation GetObjectRelationship(int uniqueID1,
          int uniqueID2)
        {
            if (uniqueID1 == 0)
            {
                return _AllRelations.Cast<DataObjectRelation>().
                    FirstOrDefault(relation => relation.FirstObject == null &&
                                   relation.RelatedObject.UniqueID ==
                                   uniqueID2);
            }
            else
            {
                return _AllRelations.Cast<DataObjectRelation>().
                    FirstOrDefault(relation => relation.FirstObject != null &&
                                   relation.FirstObject.UniqueID ==
                                   uniqueID1 && relation.RelatedObject.UniqueID
                                   == uniqueID2);
            }
        }
        #endregion
    }
}

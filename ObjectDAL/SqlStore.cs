using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Transactions;
using System.Xml.Serialization;

namespace ObjectDAL
{
    /// <summary>
    /// Object store that uses an SQL server to store objects
    /// </summary>
    public class SqlStore : IObjectStore
    {
        private readonly string _connString = string.Empty;

        /// <summary>
        /// Creates a new sql store object with a connection string to a database
        /// </summary>
        /// <param name="connString">The connection string to use</param>
        public SqlStore(string connString)
        {
            _connString = connString;
        }

        /// <summary>
        /// Gets the connection string for the database in use
        /// </summary>
        public string ConnectionString
        {
            get { return _connString; }
        }

        /// <summary>
        /// Gets whether the data store requires committing 
        /// </summary>
        public bool CommitRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Gets all of the available categories for objects of the entire database
        /// </summary>
        /// <returns>Returns a string array of categores</returns>
        public string[] GetCategories()
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var query = (from c in db.BaseObjects
                                 select c.Category).Distinct();
                    return query.ToArray();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets all of the objects assigned to the given category
        /// </summary>
        /// <param name="category">The category to retrieve objects from</param>
        /// <returns>Returns a BaseObjectCollection of BaseObject objects which have been saved to the given category</returns>
        public List<IDataObject> GetObjectsFromCategory(string category)
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var query = from c in db.BaseObjects
                                where c.Category == category
                                select c;
                    if (query.Count() == 0)
                        return null;

                    List<BaseObject> objects = query.ToList();
                    List<IDataObject> toReturn = new List<IDataObject>();

                    foreach (var objToCheck in objects)
                    {
                        objToCheck.Data = DeserializeObject(objToCheck.AssemblyQualifiedName, objToCheck.DataString);
                        var queryProperties = from bop in db.BaseObjectProperties
                                              where bop.BaseObject.UniqueID == objToCheck.UniqueID
                                              select bop;
                        foreach (var property in queryProperties)
                        {
                            objToCheck.Properties[property.PropertyKey] = DeserializeObject(property.AssemblyQualifiedName, property.PropertyValue.ToString());
                        }
                        toReturn.Add(BaseObjectFactory.CreateByReflection(objToCheck));
                    }

                    return toReturn;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// commits changes to the underlying data store
        /// </summary>
        public void Commit()
        {

        }

        /// <summary>
        /// adds a new BaseObject to the data store
        /// </summary>
        /// <param name="obj">The BaseObject to save</param>
        public void AddObject(IDataObject obj)
        {
            try
            {
                if (obj == null)
                {
                    throw new ArgumentNullException("obj");
                }

                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    //if this an abstract object (i.e. inheriting from BaseObject)
                    BaseObject addObj = ConvertToBaseObject(obj, (BaseObject)obj);

                    //if there is a .NET object instance contained in the object property "Data", serialize it
                    if(addObj.Data != null)
                    {
                        addObj.AssemblyQualifiedName = addObj.Data.GetType().AssemblyQualifiedName;              
                        addObj.DataString = SerializeObject(addObj.Data);
                    }

                    db.BaseObjects.InsertOnSubmit(addObj);

                    Func<string, BaseObjectProperty> BuildBaseObjectPropertyForKey = (key) => BuildBaseObjectProperty(addObj, key);
                    foreach (var property in addObj.Properties.Keys.Cast<string>().Select(BuildBaseObjectPropertyForKey))
                    {
                        db.BaseObjectProperties.InsertOnSubmit(property);
                    }

                    db.SubmitChanges();

                    obj.UniqueID = addObj.UniqueID;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// gets a BaseObject with the given unique identifier
        /// </summary>
        /// <param name="uniqueID">The uniqueID of the BaseObject database row</param>
        /// <returns>returns the BaseObject object with the given unique identifier</returns>
        public IDataObject GetObject(int uniqueID)
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var obj = (from bo in db.BaseObjects
                               where bo.UniqueID == uniqueID
                               select bo).Single();

                    obj.Data = DeserializeObject(obj.AssemblyQualifiedName, obj.DataString);
                    var properties = from bop in db.BaseObjectProperties
                                     where bop.BaseObject.UniqueID == obj.UniqueID
                                     select bop;
                    foreach (var property in properties)
                    {
                        obj.Properties[property.PropertyKey] = DeserializeObject(property.AssemblyQualifiedName, property.PropertyValue.ToString());
                    }

                    return BaseObjectFactory.CreateByReflection(obj);
                }
            }
            catch (System.InvalidOperationException) //if the row is not found, a System.InvalidOperationException is thrown
            {
                return null;
            }
        }

        /// <summary>
        /// gets a single BaseObject with the given name, regardless of category or ancestry
        /// </summary>
        /// <param name="name">The name of the BaseObject</param>
        /// <returns>returns the BaseObject in the database which matches the name given, if it is found, else it returns null</returns>
        public IDataObject GetObject(string name)
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var obj = (from bo in db.BaseObjects
                               where bo.Name == name
                               select bo).Single();

                    obj.Data = DeserializeObject(obj.AssemblyQualifiedName, obj.DataString);
                    var properties = from bop in db.BaseObjectProperties
                                     where bop.BaseObject.UniqueID == obj.UniqueID
                                     select bop;
                    foreach (var property in properties)
                    {
                        obj.Properties[property.PropertyKey] = DeserializeObject(property.AssemblyQualifiedName, property.PropertyValue.ToString());
                    }

                    return BaseObjectFactory.CreateByReflection(obj);
                }
            }
            catch (System.InvalidOperationException) //if the row is not found, a System.InvalidOperationException is thrown
            {
                return null;
            }
        }

        /// <summary>
        /// updates an existing BaseObject with new values
        /// </summary>
        /// <param name="obj">The updated BaseObject to be saved</param>
        public void UpdateObject(IDataObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            try
            {
                if (GetObject(obj.UniqueID) == null)
                    return;

                //on SqlServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (ObjectDALDataContext db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {

                    //LINQ to SQL doesn't have an Update function, however because of the way it tracks changes to objects
                    //there is a way to mimic an update functionality.  The Attach function tells the LINQ to SQL object tracker
                    //that an object from before has now been changed.  The Refresh "refreshes" the data in the DataContext with
                    //the data in the database.  This way when an object is submitted for changes, LINQ propagates only 
                    //the differences between the DataContext object and the database.  In Refresh, we specify the mode as 
                    //RefreshMode.KeepCurrentValues, which means only the properties in the database that differ from those on
                    //the DataContext get updated - the DataContext values are left untouched.  So, we modify the database w/o
                    //touching the DataContext properties - calling it Update.

                    BaseObject updateObj = ConvertToBaseObject(obj, (BaseObject)obj);

                    db.BaseObjects.Attach(updateObj);
                    db.Refresh(RefreshMode.KeepCurrentValues, updateObj);

                    //if there is a .NET object instance contained in the object property "Data", serialize it
                    if(updateObj.Data != null)
                    {
                        updateObj.AssemblyQualifiedName = updateObj.Data.GetType().AssemblyQualifiedName;              
                        updateObj.DataString = SerializeObject(updateObj.Data);
                    }

                    //Delete and update specific properties
                    var properties = from bop in db.BaseObjectProperties
                                     where bop.BaseObject.UniqueID == updateObj.UniqueID
                                     select bop;

                    foreach (var property in properties)
                    {
                        //if this object contains a key which is no longer in the object properties container, remove it from storage
                        if (!updateObj.Properties.Contains(property.PropertyKey))
                        {
                            db.BaseObjectProperties.DeleteOnSubmit(property);
                        }
                        else //update the key-value pair
                        {
                            property.AssemblyQualifiedName = updateObj.Properties[property.PropertyKey].GetType().AssemblyQualifiedName;
                            property.BaseObject = updateObj;
                            property.PropertyKey = property.PropertyKey;
                            property.PropertyValue = SerializeObject(updateObj.Properties[property.PropertyKey]);
                        }                       
                    }

                    //Add new key-value pairs to the database
                    Func<string, bool> PropertyDoesntExist = (keyVal) => db.BaseObjectProperties.Where(bop => bop.BaseObject.UniqueID == updateObj.UniqueID).Where(bop => bop.PropertyKey == keyVal).Count() == 0;
                    Func<string, BaseObjectProperty> BuildNewBaseObjectPropertyForKey = (keyVal) => BuildBaseObjectProperty(updateObj, keyVal);
                    foreach (var property in updateObj.Properties.Keys.Cast<string>().Where(PropertyDoesntExist).Select(BuildNewBaseObjectPropertyForKey))
                    {
                        db.BaseObjectProperties.InsertOnSubmit(property);
                    }

                    db.SubmitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// removes a stored object from the data store
        /// </summary>
        /// <param name="obj">the BaseObject to delete from the database</param>
        public void RemoveObject(IDataObject obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var ts = new TransactionScope();
                    try
                    {
                        //Deleting a foreign key object needs to be done first (according to CodeProject), so the object can be properly removed from the database
                        //Next, clean up any relationships
                        db.DataObjectRelations.DeleteAllOnSubmit(from dro in db.DataObjectRelations
                                                                 where dro.FirstDataObjectID == obj.UniqueID || dro.RelatedDataObjectID == obj.UniqueID
                                                                 select dro
                                                                     );
                        db.SubmitChanges();

                        //Next, clean up any properties in BaseObjectProperty table
                        db.BaseObjectProperties.DeleteAllOnSubmit(from bop in db.BaseObjectProperties
                                                                  where bop.BaseObject.UniqueID == obj.UniqueID
                                                                  select bop
                                                                    );
                        db.SubmitChanges();

                        //Finally, delete the object from the BaseObject table
                        db.BaseObjects.DeleteAllOnSubmit(from bo in db.BaseObjects
                                                         where bo.UniqueID == obj.UniqueID
                                                         select bo
                                                        );
                        db.SubmitChanges();

                        ts.Complete();
                    }
                    finally
                    {
                        ts.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds an object to object relationship to the data store - enabling one-to-*many* object relationships on objects (such as cascading delete)
        /// </summary>
        /// <param name="relationship">The Relationship object to add to the database store</param>
        public void AddObjectRelationship(IDataObjectRelation relationship)
        {
            try
            {
                if (relationship == null)
                {
                    throw new ArgumentNullException("relationship");
                }

                DataObjectRelation relshp = (DataObjectRelation)relationship;

                //Both objects of the relationship have to be saved to the database before the relationship can be stored
                if (relshp.FirstDataObjectID.HasValue && relshp.FirstDataObjectID == 0)
                {
                    throw new ArgumentException("FirstObject has not yet been saved to the database.");
                }
                else if (relshp.RelatedDataObjectID == 0)
                {
                    throw new ArgumentException("RelatedObject has not yet been saved to the database.");
                }

                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    if(relshp.CustomData != null)
                    {
                        relshp.AssemblyQualifiedName = relationship.CustomData.GetType().AssemblyQualifiedName;
                        relshp.CustomDataString = SerializeObject(relshp.CustomData);
                    }
 
                    db.DataObjectRelations.InsertOnSubmit(relshp);
                    db.SubmitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a relationship involving two objects - enabling one-to-*many* object relationships on objects (such as cascading delete)
        /// </summary>
        /// <param name="uniqueID1">The uniqueID of the first database object (preceding object) involved in the relationship</param>
        /// <param name="uniqueID2">The uniqueID of the second database object (dependent) involved in the relationship</param>
        /// <returns>Returns a relationship object if one exists, otherwise null</returns>
        public DataObjectRelation GetObjectRelationship(int uniqueID1, int uniqueID2)
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    var relationships = from dor in db.DataObjectRelations
                                        select dor;

                    DataObjectRelation retObj;
                    if(uniqueID1 == 0)
                    {
                        retObj = (from relation in relationships
                                        where relation.FirstDataObjectID == null
                                        where relation.RelatedDataObjectID == uniqueID2
                                        select relation).FirstOrDefault();
                    }
                    else
                    {
                        retObj = (from relation in relationships
                                        where relation.FirstDataObjectID == uniqueID1
                                        where relation.RelatedDataObjectID == uniqueID2
                                        select relation).FirstOrDefault();
                    }

                    if (retObj != null)
                    {
                        GetRelationBaseObjects(db, retObj);
                        retObj.CustomData = DeserializeObject(retObj.AssemblyQualifiedName, retObj.CustomDataString);
                    }

                    return retObj;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a collection of DataObjectRelationship objects where the databse cell Relationship has the value of the relationshipType argument - enabling one-to-*many* object relationships on objects (such as cascading delete)
        /// </summary>
        /// <param name="relationshipType">The type of relationships to retrieve</param>
        /// <returns>Returns a array of the DataObjectRelationship objects of type of relationshipType</returns>
        public DataObjectRelationCollection GetObjectRelationships(string relationshipType)
        {
            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    DataObjectRelationCollection retCollection = new DataObjectRelationCollection();

                    //get all relationships of the given type
                    var relationships = from dor in db.DataObjectRelations
                                        where dor.Relationship == relationshipType
                                        select dor;

                    retCollection.AddRange(relationships);

                    foreach (var rel in retCollection)
                    {
                        GetRelationBaseObjects(db, rel);
                        rel.CustomData = DeserializeObject(rel.AssemblyQualifiedName, rel.CustomDataString);
                    }

                    return retCollection;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the two objects involved in the relationship given
        /// </summary>
        /// <param name="db">The ObjectDAL DataContext being used to retrieve the object relationships</param>
        /// <param name="relation">The relation where the Object's should be retrieved</param>
        private static void GetRelationBaseObjects(ObjectDALDataContext db, DataObjectRelation relation)
        {
            if (relation.FirstDataObjectID.HasValue)
            {
                relation.FirstObject = (from bo in db.BaseObjects
                                        where bo.UniqueID == relation.FirstDataObjectID
                                        select bo).First();
            }

            relation.RelatedObject = (from bo in db.BaseObjects
                                      where bo.UniqueID == relation.RelatedDataObjectID
                                      select bo).First();
        }

        /// <summary>
        /// Removes the DataObjectRelation from the database
        /// </summary>
        /// <param name="relationship">The DataObjectRelation to be removed</param>
        public void RemoveObjectRelationship(IDataObjectRelation relationship)
        {
            if (relationship == null)
            {
                throw new NullReferenceException("relationship parameter is null");
            }
            else if (relationship.RelatedObject == null)
            {
                throw new NullReferenceException("related object is null");
            }

            try
            {
                //on SQLServer express only a maximum connection pool of 100 is allowed, so we have to close connections to the server properly
                using (var db = new ObjectDALDataContext(new SqlConnection(_connString)))
                {
                    IQueryable<DataObjectRelation> queryDelete;
                    DataObjectRelation deleteObj = (DataObjectRelation)relationship;

                    //the relationship has a saved predecessor, remove it through its identifier
                    if (deleteObj.FirstDataObjectID.HasValue && deleteObj.FirstDataObjectID != 0) 
                    {
                        queryDelete = from dro in db.DataObjectRelations
                                      where 
                                        dro.FirstDataObjectID == deleteObj.FirstDataObjectID &&
                                        dro.RelatedDataObjectID == deleteObj.RelatedDataObjectID &&
                                        dro.Relationship == deleteObj.Relationship 
                                        select dro;
                    }
                    //there is no predecessor, remove it through this method
                    else
                    {
                        queryDelete = from dro in db.DataObjectRelations
                                      where
                                        dro.FirstDataObjectID == null &&
                                        dro.RelatedDataObjectID == deleteObj.RelatedDataObjectID &&
                                        dro.Relationship == deleteObj.Relationship
                                      select dro;
                    }

                    db.DataObjectRelations.DeleteAllOnSubmit(queryDelete);

                    db.SubmitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        //Have to make anonymous delegates into classes, otherwise LINQ to SQL can't evaluate the call
        #region CodeSplicing

        private static BaseObjectProperty BuildBaseObjectProperty(BaseObject objToStore, string key)
        {
            return new BaseObjectProperty
            {
                AssemblyQualifiedName = objToStore.Properties[key].GetType().AssemblyQualifiedName,
                BaseObject = objToStore,
                PropertyKey = key,
                PropertyValue = SerializeObject(objToStore.Properties[key])
            };
        }

        private static string SerializeObject(object val)
        {
            if (val == null)
                return null;
            XmlSerializer xmlSerializer = new XmlSerializer(val.GetType());
            StringWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, val);
            return textWriter.ToString();            

        }

        private static object DeserializeObject(string assemblyQualifiedName, string data)
        {
            if (data == null)
                return null;
            Type objType = Type.GetType(assemblyQualifiedName);
            XmlSerializer xmlSerializer = new XmlSerializer(objType);
            StringReader textReader = new StringReader(data);
            return xmlSerializer.Deserialize(textReader);
        }

        private static BaseObject ConvertToBaseObject(IDataObject obj, BaseObject objToStore)
        {
            if (!obj.GetType().Equals(typeof(BaseObject)))
            {
                objToStore = new BaseObject()
                {
                    AssemblyName = ((BaseObject)obj).AssemblyName,
                    Category = obj.Category,
                    ClassName = ((BaseObject)obj).ClassName,
                    Data = obj.Data,
                    Name = obj.Name,
                    Properties = obj.Properties,
                    UniqueID = obj.UniqueID
                };
            }
            return objToStore;
        }



        #endregion
    }
}

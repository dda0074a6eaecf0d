using System;
using System.Collections.Generic;


namespace ObjectDAL
{
    public interface IObjectStore
    {
        #region Methods
        /// <summary>
        /// Indicates if there are changes to the datastore
        /// </summary>
        bool CommitRequired { get; }

        /// <summary>
        /// Get array of categories available in the datastore.
        /// </summary>
        /// <returns>Array of categories available in the datastore.</returns>
        string[] GetCategories();

        /// <summary>
        /// Gets the IDataObjects that fall into a category.
        /// </summary>
        /// <param name="category">Name of the category.</param>
        /// <returns>List of IDataObjects.</returns>
        List<IDataObject> GetObjectsFromCategory(string category);

        /// <summary>
        /// Saves information to the store.
        /// </summary>
        void Commit();

        /// <summary>
        /// Adds a IDataObject to the object store.
        /// </summary>
        /// <param name="obj">IDataObject instance to add to the store.</param>
        void AddObject(IDataObject obj);

        /// <summary>
        /// Gets a IDataObject by unique id.
        /// </summary>
        /// <param name="uniqueID">UniqueID of object to get.</param>
        /// <returns>IDataObject instance from the store.</returns>
        IDataObject GetObject(int uniqueID);

        /// <summary>
        /// Gets a IDataObject by name.
        /// </summary>
        /// <param name="name">Name of object to get.</param>
        /// <returns>IDataObject instance from the store.</returns>
        IDataObject GetObject(string name);

        /// <summary>
        /// Updates a IDataObject object in the store.
        /// </summary>
        /// <param name="obj">IDataObject object to update.</param>
        void UpdateObject(IDataObject obj);

        /// <summary>
        /// Deletes a IDataObject object from the store.
        /// </summary>
        /// <param name="obj">IDataObject object to delete.</param>
        void RemoveObject(IDataObject obj);

        /// <summary>
        /// Creates a new object relationship in the store.
        /// </summary>
        /// <param name="relationship">IDataObjectRelation that defines the
        /// relationship.</param>
        void AddObjectRelationship(IDataObjectRelation relationship);

        /// <summary>
        /// Gets a DataObjectRelation from the store for the two objects.
        /// </summary>
        /// <param name="uniqueID1">UniqueID of first object.</param>
        /// <param name="uniqueID2">UniqueID of the second object.</param>
        /// <returns>DataObjectRelation instance.</returns>
        DataObjectRelation GetObjectRelationship(int uniqueID1, int uniqueID2);

        /// <summary>
        /// Gets a DataObjectRelationCollection from the store.
        /// </summary>
        /// <param name="relationshipType">Relationship to get collection
        /// for.</param>
        /// <returns>DataObjectRelationCollection
        /// instance.</returns>
        DataObjectRelationCollection GetObjectRelationships(
          string relationshipType);

        /// <summary>
        /// Removes an object releationship by two unique ids.
        /// </summary>
        /// <param name="relationship">DataObjectRelation object containing
        /// two unique ids. </param>
        void RemoveObjectRelationship(IDataObjectRelation relationship);
        #endregion
    }
}

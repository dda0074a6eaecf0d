namespace ObjectDAL
{
    public interface IDataObject
    {
        #region Properties
        /// <summary>
        /// Gets or sets a unique integer for the object.
        /// </summary>
        /// <value>ObjectStore.NextID</value>
        int UniqueID { get; set; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        string Category { get; set; }

        /// <summary>
        /// Gets or sets an untyped object to hold data in the DataObject.
        /// </summary>
        object Data { get; set; }

        /// <summary>
        /// Gets or sets a collection of properties that define the object.
        /// </summary>
        PropertyCollection Properties { get; set; }

        /// <summary>
        /// Searchs for matching properties and returns value of the first
        /// match.
        /// </summary>
        object this[string propertyName] { get; set; }
        #endregion
    }
}

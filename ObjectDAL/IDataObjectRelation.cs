namespace ObjectDAL
{
    public interface IDataObjectRelation
    {

        #region Properties
        /// <summary>
        /// Gets a unique integer for the object.
        /// </summary>
        int UniqueID { get; }

        BaseObject FirstObject { get; set; }

        BaseObject RelatedObject { get; set; }

        string Relationship { get; set; }

        object CustomData { get; set; }
        #endregion
    }
}

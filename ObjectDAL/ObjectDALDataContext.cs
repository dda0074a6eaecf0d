/*
 * A LINQ to SQL data context over an existing connection that exposes tables for objects, their
 * properties and their relations, mapped from the entity classes' attributes.
 */
using System.Data.SqlClient;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;


namespace ObjectDAL
{
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name = "DataSource")]
    internal class ObjectDALDataContext : global::System.Data.Linq.DataContext
    {
        /// <summary>
        /// The constructor sets eager loading of BaseObject.Properties because a DataContext
        /// accepts LoadOptions only before it has run a query.
        /// </summary>
        void Initialize()
        {
            DataLoadOptions ops = new DataLoadOptions();
            ops.LoadWith<BaseObject>(bo=>bo.Properties);
            LoadOptions = ops;
        }

        /// <summary>
        /// Every context instance shares one attribute mapping source, so the mapping is built from
        /// the attributes once rather than per context.
        /// </summary>
        private static global::System.Data.Linq.Mapping.MappingSource _mappingSource = new AttributeMappingSource();

        internal ObjectDALDataContext(global::System.Data.IDbConnection connection) :
            base(connection, _mappingSource)
        {
            Initialize();
        }

        public global::System.Data.Linq.Table<BaseObject> BaseObjects
        {
            get
            {
                return this.GetTable<BaseObject>();

            }
        }

        public global::System.Data.Linq.Table<DataObjectRelation> DataObjectRelations
        {
            get
            {
                return this.GetTable<DataObjectRelation>();
            }
        }

        public global::System.Data.Linq.Table<BaseObjectProperty> BaseObjectProperties
        {
            get
            {
                return this.GetTable<BaseObjectProperty>();
            }
        }

    }
}

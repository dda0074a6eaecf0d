/*
 * A LINQ to SQL entity for one row of dbo.DataObjectProperty. A row holds a key, a value stored as
 * a variant, the value's assembly-qualified type name, and the DataObjectID foreign key linking it
 * to its owning BaseObject row. The foreign key is exposed only through a private mapped property.
 * The owner is held in an EntityRef so the data context can load or assign it. Setters raise
 * PropertyChanged when the value changes, and the constructor subscribes an empty handler so
 * raising never meets a null delegate.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace ObjectDAL
{
    [Table(Name = "dbo.DataObjectProperty")]
    internal class BaseObjectProperty : INotifyPropertyChanged
    {
        #region Constructors

        public BaseObjectProperty()
        {
            PropertyChanged += new PropertyChangedEventHandler(BaseObjectPropertyPropertyChanged);
            // An empty EntityRef reports no loaded or assigned value until the owner is loaded or
            // the BaseObject setter runs.
            _baseObject = default(EntityRef<BaseObject>);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Persisted fields

        private int _uniqueID;
        /// <summary>
        /// The database generates this primary key on insert and syncs it back, so a new row holds
        /// 0 until then.
        /// </summary>
        [Column(Storage = "_uniqueID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never, Name="DataObjectPropertyID")]
        public int UniqueID
        {
            get
            {
                return _uniqueID;
            }
            set
            {
                if (_uniqueID != value)
                {
                    _uniqueID = value;
                    OnPropertyChanged("UniqueID");
                }
            }
        }

        private string _propertyKey;
        /// <summary>
        /// The column type limits keys to 256 characters.
        /// </summary>
        [Column(Storage = "_propertyKey", DbType = "NVarChar(256) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string PropertyKey
        {
            get
            {
                return _propertyKey;
            }
            set
            {
                if (_propertyKey != value)
                {
                    _propertyKey = value;
                    OnPropertyChanged("PropertyKey");
                }
            }
        }

        private object _propertyValue;
        /// <summary>
        /// The column is NOT NULL, so a row cannot be inserted with a null value.
        /// </summary>
        [Column(Storage = "_propertyValue", DbType = "Variant NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public object PropertyValue
        {
            get
            {
                return _propertyValue;
            }
            set
            {
                if (_propertyValue != value)
                {
                    _propertyValue = value;
                    OnPropertyChanged("PropertyValue");
                }
            }
        }


        private int _baseObjectID;
        /// <summary>
        /// This property is private and mapped to DataObjectID, and the association below uses it
        /// as ThisKey.
        /// </summary>
        [Column(Storage = "_baseObjectID", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never, Name = "DataObjectID")]
        private int BaseObjectID
        {
            get { return _baseObjectID; }
            set
            {
                if (_baseObjectID != value)
                {
                    // Once the owner reference has been loaded or assigned, the raw key can no
                    // longer be changed here.
                    if (_baseObject.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    _baseObjectID = value;
                    OnPropertyChanged("BaseObjectID");
                }
            }
        }


        private EntityRef<BaseObject> _baseObject;
        [Association(Name = "DataObject_DataObjectProperty", Storage = "_baseObject", ThisKey = "BaseObjectID", OtherKey = "UniqueID", IsForeignKey = true)]
        public BaseObject BaseObject
        {
            get
            {
                return _baseObject.Entity;
            }
            set
            {
                BaseObject previousValue = _baseObject.Entity;
                // Runs when the owner changes or when nothing has been assigned yet. So even a
                // first assignment of the current value, including null, marks the reference as
                // assigned.
                if (((previousValue != value) || (_baseObject.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        _baseObject.Entity = null;
                    }
                    _baseObject.Entity = value;
                    OnPropertyChanged("BaseObject");
                }
            }
        }
        #endregion

        #region Helper Fields
        private string _assemblyQualifiedName;

        [Column(Storage = "_assemblyQualifiedName", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never, Name = "AssemblyQualifiedName")]
        public string AssemblyQualifiedName
        {
            get { return _assemblyQualifiedName; }
            set
            {
                if (_assemblyQualifiedName != value)
                {
                    _assemblyQualifiedName = value;
                    OnPropertyChanged("AssemblyQualifiedName");
                }
            }
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// Copies the key, value, type name and UniqueID. The owner reference and foreign key are
        /// not copied, so the destination keeps its own owner.
        /// </summary>
        public void CopyTo(BaseObjectProperty destination)
        {
            destination.AssemblyQualifiedName = this.AssemblyQualifiedName;
            destination.PropertyKey = this.PropertyKey;
            destination.PropertyValue = this.PropertyValue;
            destination.UniqueID = this.UniqueID;
        }

        #endregion

        #region Event handlers

        private void OnPropertyChanged(String propertyName)
        {
            // Invokes without a null check, relying on the constructor's subscription.
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BaseObjectPropertyPropertyChanged(
             object sender,
             PropertyChangedEventArgs e)
        {
        }

        #endregion
    }
}

/*
 * Holds the single IObjectStore instance for the process and a counter that hands out ids. Each is
 * guarded by its own lock, so id requests do not wait on store access. The store must be assigned
 * once before any reader asks for it, such as DataObjectRelation's lazy lookups.
 */
namespace ObjectDAL
{
    #region Using directives

    using System;

    #endregion

    /// <summary>
    ///  The public class to manage the object storage.
    /// </summary>
    public static class ObjectStore
    {
        #region Member fields
        private static IObjectStore _ObjectStoreInstance = null;
        private static object _LockObj = new object();
        private static object _IdLockObj = new object();

        private static int _NextID = 1;
        #endregion

        #region Accessors

        /// <summary>
        /// Access the storage instance - this should have been set already
        /// </summary>
        public static IObjectStore Instance
        {
            get
            {
                lock (_LockObj)
                {
                    if (_ObjectStoreInstance == null)
                    {
                        throw new ApplicationException("Object Storage has not been set yet.");
                    }

                    return _ObjectStoreInstance;
                }
            }

            set
            {
                lock (_LockObj)
                {
                    // Only the first non-null assignment is kept; assigning null while unset
                    // leaves it unset, so a later non-null assignment still succeeds.
                    if (_ObjectStoreInstance != null)
                    {
                        throw new ApplicationException("Object storage has already been set!  You cannot set it a 2nd time.");
                    }

                    _ObjectStoreInstance = value;
                }
            }
        }

        public static int NextID
        {
            get
            {
                int id;
                lock (_IdLockObj)
                {
                    // Returns the current value, then increments: starting at 1, successive calls
                    // give 1, 2, 3.
                    id = _NextID++;
                }
                return id;
            }

            internal set
            {
                lock (_IdLockObj)
                {
                    // Resets the counter; the next read returns exactly this value.
                    _NextID = value;
                }
            }
        }
        #endregion
    }
}

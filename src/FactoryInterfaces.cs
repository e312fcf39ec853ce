// Kept out of the build (see README): these interfaces belong to another version of the
// library and need Business, CachedFactory<T> and Factory<T>, which this one does not have.
namespace Utilities
{
    public interface ICachedFactory<T> where T : Utilities.Business
    {

        event CachedFactory<T>.AllObjectsDeletedEventHandler AllObjectsDeleted;
        
        event CachedFactory<T>.ObjectsDeletedEventHandler ObjectsDeleted;
        
        event CachedFactory<T>.ObjectsUpdatedEventHandler ObjectsUpdated;
        
        /// <summary>
        /// Create a new business object.
        /// </summary>
        /// <returns>
        /// The business object.
        /// </returns>
        T Create();
        
        /// <summary>
        /// Delete an instance from the storage engine and remove it from the cache.
        /// </summary>
        /// <param name="obj">
        /// The instance of T to delete.
        /// </param>
        void Delete(T obj);
        
        void DeleteAll();
        
        System.Collections.Generic.List<T> GetAll();
        
        /// <summary>
        /// Get a list of objects specified by arrIds.
        /// </summary>
        /// <param name="arrIds">
        /// List of guids of instances to get.
        /// </param>
        /// <returns>
        /// A list of T.
        /// </returns>
        System.Collections.Generic.List<T> GetByIDs(System.Collections.Generic.List<System.Guid> arrIds);
        
        /// <summary>
        /// Get an item specified by id.
        /// </summary>
        /// <param name="id">
        /// The guid of the item to retrieve.
        /// </param>
        /// <returns>
        /// Instance of a T.
        /// </returns>
        T GetObject(System.Guid id);
        
        void onObjectsUpdated(System.Collections.Generic.List<T> arrObjects);
        
        void onObjectUpdated(T obj);
        
        void Update(System.Collections.Generic.List<T> arrObjects);
        
        void Update(T obj);
    }

    /// <summary>
    /// Summary description for IFactory.
    /// </summary>
    public interface IFactory<T>
        where T : Business
    {
        event Factory<T>.AllObjectsDeletedEventHandler AllObjectsDeleted;
        
        event Factory<T>.ObjectsDeletedEventHandler ObjectsDeleted;
        event Factory<T>.ObjectsUpdatedEventHandler ObjectsUpdated;
        
        T Create();
        
        void Delete(T obj);
        
        void DeleteAll();
        
        System.Collections.Generic.List<T> GetAll();
        
        T GetObject(System.Guid id);
        
        void onObjectUpdated(T obj);
        
        void Update(System.Collections.Generic.List<T> arrObjects);
        
        void Update(T obj);
    }
}

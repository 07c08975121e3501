/*
 * Gets database tables by type, by type and id, or by type and index, with a count per type.
 */
namespace Libs.Services.Storage.DB
{
    public interface IDBTableMgr
    {
        T Get<T>() where T : class;
        T Get<T>(int tableId) where T : class;

        int Count<T>() where T : class;
        T GetByIdx<T>(int idx) where T : class;
    }
}

/*
 * Read-only view of an indexed collection: an item count and an indexer getter.
 */
namespace Libs.Util.Container
{
    public interface IConstArray<T>
    {
        int Count { get; }

        T this[int index] { get; }
    }
}

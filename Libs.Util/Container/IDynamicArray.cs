/*
 * Extends the read-only view with the mutating operations that DynamicArray implements, plus
 * change-begin listeners.
 */
namespace Libs.Util.Container
{
    public interface IDynamicArray<T> : IConstArray<T>
    {
        void AddEventListener(DynamicArrayOnChangeBegin onChange);

        void RemoveEventListener(DynamicArrayOnChangeBegin onChange);

        /// <summary>
        /// Redeclared with new to add a setter over the inherited read-only indexer.
        /// </summary>
        new T this[int index] { get; set; }

        int Capacity { get; }

        void Clear();

        void Add(T obj);

        void Add(IConstArray<T> array);

        bool Contains(T obj);

        void Remove(T obj);

        void Remove(IConstArray<T> array);

        void RemoveFast(T obj);

        void RemoveFast(IConstArray<T> array);
    }
}

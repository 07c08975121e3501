/*
 * Creates a new T through its parameterless constructor on each Alloc call.
 */
namespace Libs.Util.Pattern
{
    public class Factory<T> where T : class, new()
    {
        public T Alloc()
        {
            return new T();
        }
    }
}

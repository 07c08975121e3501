/*
 * Generic table factory: Alloc returns a new T via its parameterless constructor.
 */
namespace Libs.Services.Storage.DB.Util
{
	public class GenericDBTableFactory<T> : IDBTableFactory where T : DBTableBase, new()
	{
		public DBTableBase Alloc()
		{
			return new T();
		}
	}
}

/*
 * Factory that allocates one database table instance.
 */
namespace Libs.Services.Storage.DB
{
	public interface IDBTableFactory
	{
        DBTableBase Alloc();
	}
}

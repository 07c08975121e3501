/*
 * Indexed list of table factories, with a count.
 */
namespace Libs.Services.Storage.DB
{
	public interface IDBTableRegistry
	{
		int Count { get; }
		IDBTableFactory this[int index] { get; }
	}
}

namespace Libs.Services.Storage.DB
{
    public delegate void DPersistentContentChanged();

    public interface IDBTable
    {
        /// <summary>
        /// Raised when persistent content changes; the delegate carries no details.
        /// </summary>
        event DPersistentContentChanged OnChanged;

        void BeginUpdate();

        // better use this, although it is not mandatory
        void EndUpdate();

        void SetToDefault();
    }
}

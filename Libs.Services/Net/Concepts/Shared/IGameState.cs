namespace Libs.Services.Net.Concepts.Shared
{
    // this cant be an IShadowable since its used by the client!
    public interface IGameState
    {
        /// <summary>
        /// Only a reset is required here; no Shadow serialization members belong to this contract.
        /// </summary>
        void SetToDefaults();
    }
}

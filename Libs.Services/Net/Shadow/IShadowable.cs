namespace Libs.Services.Net.Shadow
{
    // Identifiable objects that support (Shadow) Serialization and Deserialization
    public interface IShadowable
    {
        ShadowTag SYS_Tag { get; set; }

        /// <summary>
        /// One method serves both normal writes and class field scans, told apart by the flag.
        /// </summary>
        void Serialize(IShadowWriter writer, bool bIsClassFieldScan);
        void Deserialize(IShadowReader reader);
        void DeserializationComplete();
    }
}

/*
 * Base for command writers. Begin clears the shared buffer and writes the target as its first
 * byte, subclasses append commands, and End only clears the in-update flag, so Content stays
 * readable until the next Begin.
 */
namespace Libs.Services.Net.Shadow.Shared
{
    using BeltaRo.Container;

    internal abstract class CmdWriter
    {
        private bool m_bInUpdate;
        protected FixedSerializedArray m_array = new FixedSerializedArray(0xa000);

        protected CmdWriter()
        {
        }

        public void Begin(NetCommandTarget target)
        {
            this.m_array.Clear();
            this.m_array.Write((byte) target);
            this.m_bInUpdate = true;
        }

        public void End()
        {
            this.m_bInUpdate = false;
        }

        protected bool InUpdate
        {
            get
            {
                return this.m_bInUpdate;
            }
        }

        public FixedSerializedArray Content
        {
            get
            {
                return this.m_array;
            }
        }

        /// <summary>
        /// Anything beyond the target byte means at least one command was appended.
        /// </summary>
        public bool ContainsMessage
        {
            get
            {
                return (this.m_array.Length > 1);
            }
        }
    }
}

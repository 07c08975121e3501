namespace BeltaRo.Input
{
    /// <summary>
    /// Direction buttons as <c>uint</c>, to compare with <c>(uint)</c> of a <see cref="VirtualButtons"/>:
    /// PAD* are the gamepad's d-pad, PADk* the keyboard's cursor keys.
    /// </summary>
    public static class GamePadConstant
    {
        /// <summary>
        /// These are compile-time constants, so code in another assembly keeps the old numbers if
        /// VirtualButtons changes, until it is rebuilt.
        /// </summary>
        public const uint PADu  = (uint)VirtualButtons.DPadUp;
        public const uint PADd  = (uint)VirtualButtons.DPadDown;
        public const uint PADl  = (uint)VirtualButtons.DPadLeft;
        public const uint PADr  = (uint)VirtualButtons.DPadRight;
        public const uint PADku = (uint)VirtualButtons.PadUp;
        public const uint PADkd = (uint)VirtualButtons.PadDown;
        public const uint PADkl = (uint)VirtualButtons.PadLeft;
        public const uint PADkr = (uint)VirtualButtons.PadRight;
    }
}

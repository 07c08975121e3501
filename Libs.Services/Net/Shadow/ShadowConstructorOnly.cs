namespace Libs.Services.Net.Shadow
{
    public enum ShadowConstructorOnly // make compiler happy and prevent usage of default constructor
    {
        /// <summary>
        /// This is the only member; passing it carries no data.
        /// </summary>
        DUMMY
    }
}

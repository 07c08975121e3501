/*
 * Shadowable that also fills a dynamic class record, such as its content class id.
 */
namespace Libs.Services.Net.Shadow
{
    public interface IShadowableEx : IShadowable
    {
        void FillDynamicClassRecord(out ShadowDynamicClassRecord record);
    }
}

/*
 * Gives AwardInfoBase a public parameterless constructor that forwards the DUMMY marker, so
 * registries can create it with new.
 */
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Shadow;

namespace Libs.Services.Net.Concepts.Client
{
    public class AwardInfoShadow : AwardInfoBase
    {
        public AwardInfoShadow()
            : base(ShadowConstructorOnly.DUMMY)
        {
        }
    }
}

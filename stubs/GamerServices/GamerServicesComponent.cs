// Stand-in for Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (XNA 3.1), which pumped
// the LIVE services each frame. With no LIVE services it is a plain game component.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// XNA's component updates the gamer services each frame; this one adds no work to
    /// GameComponent.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}

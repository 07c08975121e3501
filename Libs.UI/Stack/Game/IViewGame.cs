using BeltaRo.Input;

namespace Libs.UI.Stack.Game
{
    public interface IViewGame
    {
        void Dispose();

        /// <summary>
        /// The view manager is passed in so handlers can push or close views.
        /// </summary>
        void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed);
        void Update(IViewMgr viewMgr);
        void Draw();
        bool DEBUG_HasPendingCmd
        {
            get;
        }
        bool CloseRequested
        {
            get;
        }
        void SetFocus(bool bHasFocus);
    }
}

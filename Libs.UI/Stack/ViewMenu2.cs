/*
 * Base for menu views built on one widget: the two shorter constructors create a ListBox through
 * Init, and the three-argument constructor creates a Grid instead. OnButtonStatusChanged turns
 * virtual button presses into moves or widget events. The widget raises those events back through
 * OnWidgetEventCatcher, which first offers them to the derived class's OnWidgetEvent and otherwise
 * plays menu sounds and closes the view on Back. Update lays out the ListBox again every frame
 * from Position and the AutoCenter flags, so changes to them apply on the next Update.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BeltaRo.Input;
using BeltaRo.UI;
using BeltaRo.UI.Widgets; 
using Libs.Services.Audio;
using Microsoft.Xna.Framework.Content;
using Libs.Util;
using Libs.Util.Xna;

namespace Libs.UI.Stack
{
    public abstract class ViewMenu2 : ViewBaseEx
    {
        protected ViewBaseServices m_baseServices;
        protected WindowBaseServices m_winBaseServices;
        /// <summary>
        /// Only one of these two is created for a given menu, and Dispose nulls both.
        /// </summary>
        private ListBox m_listBox;
        private Grid m_grid;
        private Point m_pos;
        private bool m_bAutoCenterX;
        private bool m_bAutoCenterY;

        /// <summary>
        /// Set only while OnButtonStatusChanged runs and null otherwise; it is the view manager
        /// passed to OnWidgetEvent and used for Close on Back.
        /// </summary>
        private IViewMgr m_viewMgr;

        private AudioMgr m_audioMgr;
        private ISoundManager m_soundMgr;
        private SpriteFont m_font;

        protected bool AutoCenterX
        {
            get { return m_bAutoCenterX; }
            set { m_bAutoCenterX = value; }
        }

        protected bool AutoCenterY
        {
            get { return m_bAutoCenterY; }
            set { m_bAutoCenterY = value; }
        }

        protected Point Position
        {
            get { return m_pos; }
            set { m_pos = value; }
        }

        protected ListBox ListBox
        {
            get { return m_listBox; }
        }

        protected Grid Grid
        {
            get { return m_grid; }
        }

        /// <summary>
        /// These menu properties reach only the ListBox; on a Grid menu the getters return None,
        /// null or zero and the setters do nothing. MenuColor is the exception and also reaches the
        /// Grid.
        /// </summary>
        public SelectionEffect MenuSelectionEffect
        {
            get
            {
                if (m_listBox != null)
                    return m_listBox.SelectionEffect;
                return SelectionEffect.None;
            }
            set
            {
                if (m_listBox != null)
                    m_listBox.SelectionEffect = value;
            }
        }

        public Texture2D MenuBarTexture
        {
            get
            {
                if (m_listBox != null)
                    return m_listBox.BarTexture;
                return null;
            }
            set
            {
                if (m_listBox != null)
                    m_listBox.BarTexture = value;
            }
        }

        public Vector4 MenuBarColor
        {
            get
            {
                if (m_listBox != null)
                    return m_listBox.ColorBar;
                return Vector4.Zero;
            }
            set
            {
                if (m_listBox != null)
                    m_listBox.ColorBar = value;
            }
        }

        /// <summary>
        /// The getter prefers the ListBox colour; the setter writes whichever widgets exist.
        /// </summary>
        public Vector4 MenuColor
        {
            get
            {
                if (m_listBox != null)
                    return m_listBox.ColorEx;
                else if (m_grid != null)
                    return m_grid.Color;

                return Vector4.Zero;
            }
            set
            {
                if (m_listBox != null)
                    m_listBox.ColorEx = value;
                if (m_grid != null)
                    m_grid.Color = value;
            }
        }

        /// <summary>
        /// bSmallFont picks the small UI font; the one-argument overload always uses the regular
        /// font. Both build a ListBox menu through Init.
        /// </summary>
        public ViewMenu2(ViewBaseServices baseServices, bool bSmallFont)
            : base(baseServices)
        {
            m_baseServices = baseServices;

            if (bSmallFont)
                m_font = baseServices.UITexMgr.FontSmall;
            else
                m_font = baseServices.UITexMgr.Font;

            Init();
        }

        public ViewMenu2(ViewBaseServices baseServices)
            : base(baseServices)
        {
            m_baseServices = baseServices;

            m_font = baseServices.UITexMgr.Font;

            Init();
        }

        /// <summary>
        /// Takes defaults from config: an auto-centred axis starts at 0, otherwise at
        /// DefaultMenuOffset. Example with offset (100, 50), no centring and a 1280x720 viewport:
        /// ActualScreenSpaceRect becomes (100, 50, 1180, 670), reaching the bottom-right corner so
        /// the ListBox can scroll through all items itself.
        /// </summary>
        private void Init()
        {
            m_soundMgr = m_baseServices.SoundMgr;
            m_audioMgr = m_baseServices.AudioMgr;

            ContentManager content = m_baseServices.ContentMgr;

            AutoCenterX = m_baseServices.Config.DefaultForceCenterMenuX;
            AutoCenterY = m_baseServices.Config.DefaultForceCenterMenuY;
            Position = new Point(
                            AutoCenterX ? 0 : m_baseServices.Config.DefaultMenuOffset.X,
                            AutoCenterY ? 0 : m_baseServices.Config.DefaultMenuOffset.Y);

            // want to transition like menus
            m_winBaseServices = new WindowBaseServices(m_baseServices.Device, m_font, content,
                                                      m_baseServices.Config.MenuTransitionSteps);

            m_listBox = new ListBox(m_winBaseServices, true, m_baseServices.Config.MenuTransitionSteps);
            m_listBox.OnEvent += OnWidgetEventCatcher;
            // Unselected items start yellow and the selected item white; ArrowUpAngle is three
            // quarter turns, 3π/2 radians.
            m_listBox.ColorEx = new Vector4(1.0f, 1.0f, 0.0f, 1.0f);
            m_listBox.ColorSelected = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            m_listBox.ArrowTexture = m_baseServices.UITexMgr.MenuArrow;
            m_listBox.ArrowUpAngle = MathHelper.PiOver2 * 3.0f;

            Rectangle r = m_listBox.ScreenSpaceRect;
            IMenuConfig dc = m_baseServices.Config;
            Viewport vp = m_baseServices.Device.Viewport;

            //
            // We want want to be able to see all the menu items,
            //  and allow roll over. This allows ListBox to
            //  manually handle scrolling.
            //
            int x = Position.X;
            int y = Position.Y;
            m_listBox.ActualScreenSpaceRect =
                    new Rectangle(
                        x,
                        y,
                        vp.Width - x,
                        vp.Height - y);
        }

        /// <summary>
        /// Grid variant: no ListBox is created, so the ListBox-only properties have no effect.
        /// Unlike Init, Position takes DefaultMenuOffset unchanged even on auto-centred axes. The
        /// Grid gets the same transition steps and arrow setup as the ListBox.
        /// </summary>
        public ViewMenu2(ViewBaseServices baseServices, bool bSmallFont, bool bTmp)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            m_soundMgr = baseServices.SoundMgr;
            m_audioMgr = m_baseServices.AudioMgr;

            ContentManager content = baseServices.ContentMgr;

            if (bSmallFont)
                m_font = baseServices.UITexMgr.FontSmall;
            else
                m_font = baseServices.UITexMgr.Font;

            // want to transition like menus
            m_winBaseServices = new WindowBaseServices(baseServices.Device, m_font, content,
                                                      baseServices.Config.MenuTransitionSteps);

            AutoCenterX = baseServices.Config.DefaultForceCenterMenuX;
            AutoCenterY = baseServices.Config.DefaultForceCenterMenuY;
            Position = baseServices.Config.DefaultMenuOffset;

            m_grid = new Grid(m_winBaseServices, true, baseServices.Config.MenuTransitionSteps);
            m_grid.OnEvent += OnWidgetEventCatcher;
            m_grid.ArrowTexture = baseServices.UITexMgr.MenuArrow;
            m_grid.ArrowUpAngle = MathHelper.PiOver2 * 3.0f;

            Rectangle r = m_grid.ScreenSpaceRect;

            // An all-zero rect means the Grid has no area yet, so it is given the whole viewport;
            // a Grid that already reports a rect keeps it.
            if (r.X == 0 && r.Y == 0 && r.Width == 0 && r.Height == 0)
            {
                IMenuConfig dc = m_baseServices.Config;
                Viewport vp = m_baseServices.Device.Viewport;

                //
                // We want want to be able to see all the menu items,
                //  and allow roll over. This allows ListBox to
                //  manually handle scrolling.
                //
                int x = 0;
                int y = 0;
                m_grid.ScreenSpaceRect =
                        new Rectangle(
                            x,
                            y,
                            vp.Width - x,
                            vp.Height - y);
            }
        }

        protected SpriteFont MenuFont
        {
            get { return m_font; }
        }

        #region ViewBaseEx

        /// <summary>
        /// Unhooks the handler before clearing and dropping each widget, so later widget events no
        /// longer reach OnWidgetEventCatcher; the null checks make repeat calls skip the widgets.
        /// </summary>
        public override void Dispose()
        {
            if (m_listBox != null)
            {
                m_listBox.OnEvent -= OnWidgetEventCatcher;
                m_listBox.Clear();
                m_listBox = null;
            }

            if (m_grid != null)
            {
                m_grid.OnEvent -= OnWidgetEventCatcher;
                m_grid.Clear();
                m_grid = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Acts on presses only, and on none while the guide is shown. The ListBox branch wins if
        /// both widgets exist. With a Grid, Left and Right move the selection; the ListBox receives
        /// them as Left and Right events. DevSelect is ignored outside dev mode.
        /// </summary>
        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // no input while showing guide
            if (GuideEx.IsVisible)
                return;

            // only interested in button presses
            if (bPressed == false)
                return;

            // Stored so that events the widget raises while handling this press reach
            // OnWidgetEvent and Close with the current view manager; it is cleared again at the
            // end.
            m_viewMgr = viewMgr;

            if (m_listBox != null)
            {
                switch (btn)
                {
                    case VirtualButtons.MenuUp:
                    case VirtualButtons.MenuPageUp:
                    case VirtualButtons.MenuUPageDPad:
                        // Up, page-up and D-pad page-up share one MoveUp call, so the page buttons
                        // move the same way Up does; Down and its variants work the same way.
                        m_listBox.MoveUp();
                        break;
                    case VirtualButtons.MenuDown:
                    case VirtualButtons.MenuPageDown:
                    case VirtualButtons.MenuDPageDPad:
                        m_listBox.MoveDown();
                        break;
                    case VirtualButtons.MenuBack:
                    case VirtualButtons.MenuCancel:
                        m_listBox.SendEvent(WidgetEvent.Back);
                        break;
                    case VirtualButtons.MenuAccept:
                    case VirtualButtons.MenuStart:
                        m_listBox.SendEvent(WidgetEvent.Select);
                        break;
                    case VirtualButtons.MenuAlt:
                        m_listBox.SendEvent(WidgetEvent.SelectContext);
                        break;
                    case VirtualButtons.DevSelect:
                        if (!Config.IsDevMode)
                            break;
                        m_listBox.SendEvent(WidgetEvent.SelectDev);
                        break;
                    case VirtualButtons.MenuLeft:
                    case VirtualButtons.MenuLeftBumper:
                    case VirtualButtons.MenuLBumperDPad:
                        m_listBox.SendEvent(WidgetEvent.Left);
                        break;
                    case VirtualButtons.MenuRight:
                    case VirtualButtons.MenuRightBumper:
                    case VirtualButtons.MenuRBumperDPad:
                        m_listBox.SendEvent(WidgetEvent.Right);
                        break;
                    default:
                        break;
                }
            }
            else if (m_grid != null)
            {
                switch (btn)
                {
                    case VirtualButtons.MenuUp:
                    case VirtualButtons.MenuPageUp:
                    case VirtualButtons.MenuUPageDPad:
                        m_grid.MoveUp();
                        break;
                    case VirtualButtons.MenuDown:
                    case VirtualButtons.MenuPageDown:
                    case VirtualButtons.MenuDPageDPad:
                        m_grid.MoveDown();
                        break;
                    case VirtualButtons.MenuBack:
                    case VirtualButtons.MenuCancel:
                        m_grid.SendEvent(WidgetEvent.Back);
                        break;
                    case VirtualButtons.MenuAccept:
                    case VirtualButtons.MenuStart:
                        m_grid.SendEvent(WidgetEvent.Select);
                        break;
                    case VirtualButtons.MenuAlt:
                        m_grid.SendEvent(WidgetEvent.SelectContext);
                        break;
                    case VirtualButtons.DevSelect:
                        if (!Config.IsDevMode)
                            break;
                        m_grid.SendEvent(WidgetEvent.SelectDev);
                        break;
                    case VirtualButtons.MenuLeft:
                    case VirtualButtons.MenuLeftBumper:
                    case VirtualButtons.MenuLBumperDPad:
                        m_grid.MoveLeft();
                        break;
                    case VirtualButtons.MenuRight:
                    case VirtualButtons.MenuRightBumper:
                    case VirtualButtons.MenuRBumperDPad:
                        m_grid.MoveRight();
                        break;
                    default:
                        break;
                }
            }

            m_viewMgr = null;
        }

        public override void Update(IViewMgr viewMgr)
        {
            if (m_listBox != null)
            {
                // The list box fades together with the view's transition alpha.
                m_listBox.BaseAlpha = ViewAlpha;
                m_listBox.Update();
                m_listBox.AutoCenterX = AutoCenterX;
                m_listBox.AutoCenterY = AutoCenterY;

                Rectangle r = m_listBox.ScreenSpaceRect;
                IMenuConfig dc = m_baseServices.Config;
                Viewport vp = m_baseServices.Device.Viewport;

                //
                // We want want to be able to see all the menu items,
                //  and allow roll over. This allows ListBox to
                //  manually handle scrolling.
                //
                int x = AutoCenterX ? 0 : Position.X;
                int y = AutoCenterY ? 0 : Position.Y;
                m_listBox.ScreenSpaceRect =
                    new Rectangle(
                        x,
                        y,
                        vp.Width - x,
                        vp.Height - y);

                m_listBox.Alignment = AutoCenterX ? ListBox.FieldAlignment.Center : ListBox.FieldAlignment.Left;
            }

            if (m_grid != null)
            {
                m_grid.BaseAlpha = ViewAlpha;
                m_grid.Update();
            }

            base.Update(viewMgr); // must be last
        }

        public override void Draw()
        {
            if (m_listBox != null)
                m_listBox.Draw();
            if (m_grid != null)
                m_grid.Draw();
        }

        /// <summary>
        /// Menus default to transparent singletons; a derived view can override this, for example
        /// to draw as solid.
        /// </summary>
        public override ViewRenderMode RenderMode
        {
            get
            {
                return ViewRenderMode.TransparentSingleton;
            }
        }

        /// <summary>
        /// A derived class returns true to claim an event and skip the defaults. By default Select,
        /// SelectContext and SelectDev play the select sound; Back plays the out sound and closes
        /// this view through m_viewMgr; Up and Down play the move sound; Left, Right and all other
        /// events are silent.
        /// </summary>
        private void OnWidgetEventCatcher(object sender, WidgetEvent widgetEvent)
        {
            // first test for custom event...
            if (OnWidgetEvent(m_viewMgr, sender, widgetEvent) == false)
            {
                switch (widgetEvent)
                {
                    case WidgetEvent.Select:
                    case WidgetEvent.SelectContext:
                    case WidgetEvent.SelectDev:
                        m_audioMgr.Play(m_soundMgr.GetMenuSound(MenuSound.Select));
                        break;
                    case WidgetEvent.Back:
                        m_audioMgr.Play(m_soundMgr.GetMenuSound(MenuSound.Out));
                        m_viewMgr.Close(this);
                        break;
                    case WidgetEvent.Up:
                    case WidgetEvent.Down:
                        m_audioMgr.Play(m_soundMgr.GetMenuSound(MenuSound.Move));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Called first for every widget event, with the view manager from the button press in
        /// progress; return true when the event is handled.
        /// </summary>
        protected abstract bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent);

        #endregion
    }
}

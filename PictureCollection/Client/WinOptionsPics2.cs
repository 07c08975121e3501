/*
 * Shows an animated picture selector: a tiled filmstrip of checkable thumbnails that tilts, scales
 * and scrolls between a full-screen view of one picture and a rotated strip. Update runs the
 * states Begin → FadeIn → Running → FadeOut → Hidden; each state sets targets on the transitions,
 * and Update then applies their values to the strip and advances them. Button presses move the
 * selection over unlocked pictures, toggle whether a picture is enabled, or confirm the choice.
 * Confirming sets SelectedPic and PicId for the owner. Hidden starts saving the player profile and
 * closes the window.
 */
using System;
using System.Linq;
using Libs.Services.Storage.Profile.DB;
using Libs.UI;
using Libs.UI.Widgets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Input;
using BeltaRo.Transition;
using Libs.Core.WindowManager;
using PictureCollection.Client.Profile.DB;
using Libs.UI.Stack;
using PictureCollection.Client.Core;
using PictureCollection.Client.View.Game;
using BeltaRo;
using PictureCollection.EngineBridge;
using Libs.Core.WindowManager.Effects;
using Libs.Util;
using Libs.Util.Xna;


namespace PictureCollection.Client
{
    class WinOptionsPics2 : EngineWindow
    {
        IGameOptions m_options;

        new GameBaseServices m_baseServices;

        BackgroundImage m_bgImage;
        ListBox m_listbox;
        TransitionVector2 m_centerBar;
        TransitionVector2 m_centerBarScale;
        TransitionValue m_centerBarAngle;
        WindowEffectRotate m_effectRotate;
        TransitionVector4 m_color;

        Vector2 m_centerBarPos;
        int m_picId;
        int m_selectedPicId;
        /// <summary>
        /// m_value drives the scroll in every state except Running, where the 15-frame linear
        /// m_value2 drives it; each hand-over copies one value into the other so the scroll does
        /// not jump.
        /// </summary>
        TransitionValue m_value;
        LinearTransitionValue m_value2;

        bool m_bSelected;
        enum State
        {
            Begin,
            Hidden,
            FadeIn,
            Running,
            FadeOut,
        }
        State m_state;
        int m_delay;
        float m_imageOffset;

        public WinOptionsPics2(GameBaseServices baseServices, int picId)
            : base(baseServices)
        {
            m_picId = picId;
            m_selectedPicId = picId;
            m_baseServices = baseServices;

            int frames = 30;
            m_centerBar = new TransitionVector2(frames);
            m_centerBarAngle = new TransitionValue(frames);
            m_centerBarScale = new TransitionVector2(frames);
            m_value = new TransitionValue(frames);
            m_color = new TransitionVector4(frames);
            m_value2 = new LinearTransitionValue(15);

            IsTransparent = true;
        }

        public bool SelectedPic
        {
            get { return m_bSelected; }
        }
        public int PicId
        {
            get { return m_picId; }
        }

        public void HackOnButtonStatusChanged(VirtualButtons btn, bool bPressed)
        {
            if (!bPressed) return;

            // Presses are ignored during Begin, FadeOut and Hidden; Back and Start may end the
            // selector during FadeIn, but navigation needs Running.
            if (m_state == State.Running || m_state == State.FadeIn)
            {
                // Close window
                switch (btn)
                {
                    case VirtualButtons.Back:
                    case VirtualButtons.Start:
                        m_state = State.FadeOut;
                        // The fade-out scroll starts from where the Running scroll currently is.
                        m_value.ActualValue = m_value2.Value;
                        break;
                }

                if (m_state == State.Running &&
                    m_listbox != null)
                {
                    switch (btn)
                    {
                        case VirtualButtons.DpadUp:
                        case VirtualButtons.DpadLeft:
                        case VirtualButtons.MouseWheelUp:
                            int t = m_selectedPicId;
                            // Steps back past locked pictures. Example: selected 3, pictures 2 and
                            // 1 locked, 0 unlocked, so it lands on 0. If 0 is also locked, the
                            // loop reaches -1, clamps to 0, finds it locked and restores 3.
                            do
                            {
                                m_selectedPicId--;
                            }
                            while (m_selectedPicId >= 0 &&
                                    m_options.IsPicLocked(m_selectedPicId));
                            if (m_selectedPicId < 0)
                            {
                                m_selectedPicId = 0;
                            }
                            if (m_options.IsPicLocked(m_selectedPicId))
                            {
                                m_selectedPicId = t;
                            }
                            break;
                        case VirtualButtons.DpadDown:
                        case VirtualButtons.DpadRight:
                        case VirtualButtons.MouseWheelDown:
                            int s = m_selectedPicId;
                            // This mirrors the upward case: it skips locked pictures forward,
                            // clamps to Count - 1, and keeps the old selection if that last
                            // picture is locked.
                            do
                            {
                                m_selectedPicId++;
                            }
                            while (m_selectedPicId < m_listbox.Count &&
                                    m_options.IsPicLocked(m_selectedPicId));
                            if (m_selectedPicId >= m_listbox.Count)
                            {
                                m_selectedPicId = m_listbox.Count - 1;
                            }
                            if (m_options.IsPicLocked(m_selectedPicId))
                            {
                                m_selectedPicId = s;
                            }
                            break;

                        case VirtualButtons.Enter:
                            m_state = State.FadeOut;
                            m_value.ActualValue = m_value2.Value;
                            m_bSelected = true;
                            // Only Enter commits the highlighted picture to PicId; Back and Start
                            // fade out on the original picture.
                            m_picId = m_selectedPicId;
                            break;

                        case VirtualButtons.MouseRightButton:
                            // Right-click flips the enabled flag in the profile options; Update
                            // shows the new state on the next frame.
                            m_options.SetPicEnabled(m_selectedPicId, !m_options.IsPicEnabled(m_selectedPicId));
                            break;
                    }
                }
            }
        }

        public override void Init(IWindowMgr winMgr)
        {
            base.Init(winMgr);

            // The options come from the profile of the last controlling player, and Hidden saves
            // that same profile.
            m_options = GameServices.StorageMgr.GetPlayerProfile(InputConfig.LastControllingPlayer).Get<IGameOptions>();


            SpriteBatchEx sbStd = GameServices.SpriteBatchEx;

            Texture2D texNeg = GameServices.TexMgr.Negative;

            
            int borderX = m_baseServices.IsWideScreen ? 134 : 100;
            // Add the list box 
            m_listbox = new ListBox(GameServices);
            m_listbox.ItemBorder = new Point(borderX, 14);
            Rectangle winSpace = new Rectangle(0, 0, sbStd.ScreenWidth, sbStd.ScreenHeight);
            
            int c = GameServices.TexMgr.GetNofImages;
            // One checkable item per texture image, so item index equals picture id; the scroll
            // and lock logic rely on this.
            for (int i = 0; i < c; i++)
            {
                Checkable mw = new Checkable(GameServices);
                mw.TextureChecked = GameServices.TexMgr.Enabled;
                mw.TextureNotChecked = GameServices.TexMgr.Disabled;

                Image open1 = new Image(GameServices);
                open1.Content = GameServices.TexMgr.Image(i);
                open1.ScalePolicy = ((this.BaseServices.IsWideScreen ? ItemScalePolicy.FitKeepAR : ItemScalePolicy.FitHeight));
                mw.Widget = open1;
                mw.Checked = m_options.IsPicEnabled(i);

                m_listbox.Add(mw);
            }

            // Make space for center bar
            int centerOffset = (int)(winSpace.Height * 0.3f);
            // The bar is 30% taller than the screen and starts half that extra above it. Example:
            // height 1080 gives an offset of 324, a bar height of 1404 and a Y of -162, so it
            // overhangs 162 at the top and the bottom.
            int barHeight = winSpace.Height + centerOffset;
            int barWidth = m_baseServices.IsWideScreen ? texNeg.Width : (int)(texNeg.Width * 0.75f);
            int centerX = m_baseServices.IsWideScreen ? 240 : 430;

            // Store where center bar is
            m_centerBarPos = new Vector2(centerX, -centerOffset / 2);
            

            // Create a window with a slide image
            m_bgImage = new BackgroundImage(GameServices);
            m_bgImage.Content = GameServices.TexMgr.Negative;
            m_bgImage.Widget = m_listbox;
            m_bgImage.Rect = new Rectangle((int)m_centerBarPos.X, (int)m_centerBarPos.Y, barWidth, barHeight);
            m_bgImage.ScalePolicy = ItemScalePolicy.Fit;
            m_bgImage.FillPolicy = ItemFillPolicy.Tile;
            m_bgImage.AllowScroll = true;

            winMgr.AddChild(this, m_bgImage);

            m_effectRotate = new WindowEffectRotate(GameServices);
            m_effectRotate.HackUseSpriteBatchEx= true;

            // The rotate effect on the strip applies the angle and scale set each frame in Update.
            winMgr.SetEffect(m_bgImage, m_effectRotate);
        }

        public override void Update(IWindowMgr winMgr)
        {
            // The window is transparent only in Begin, which makes Draw skip the background while
            // the start pose is being set up.
            IsTransparent = (m_state == State.Begin);
            switch (m_state)
            {
                case State.Begin:
                    Hidden();
                    m_delay++;
                    // m_delay starts at 0, so Begin runs three frames (1, 2, 3) before FadeIn is
                    // chosen.
                    if (m_delay > 2)
                    {
                        m_state = State.FadeIn;
                    }
                    break;
    
                case State.FadeIn:
                    FadeIn();
                    break;
                case State.FadeOut:
                    FadeOut();
                    break;
                case State.Running:
                    Running();
                    break;

                case State.Hidden:
                    // The profile save begins before the close, so any enabled toggles made in the
                    // selector are stored.
                    m_baseServices.StorageMgr.BeginSaveProfile(InputConfig.LastControllingPlayer);
                    winMgr.Close(this);
                    Hidden();
                    break;
            }

            IGameTextureManager texMgr = m_baseServices.TexMgr;

            for (int i = 0; i < m_listbox.Count; i++)
            {
                Checkable check = (Checkable)m_listbox.At(i);
                check.TextureNotChecked = (m_options.IsPicLocked(i) ? texMgr.DisabledTrial : texMgr.Disabled);
                check.WindowColor = m_color.Value;
                check.Checked = m_options.IsPicEnabled(i);
            }
            m_bgImage.Position = new Point((int)m_centerBar.Value.X, (int)m_centerBar.Value.Y);
            m_effectRotate.Angle = m_centerBarAngle.Value;
            m_effectRotate.Scale = m_centerBarScale.Value;
            // Scroll is vertical only and comes from m_value2 in Running and from m_value
            // otherwise.
            m_listbox.ScrollOffset = new Point(0, (int)((m_state != State.Running) ? m_value.Value : m_value2.Value));

            // The transitions advance after their values have been applied, so changes made to
            // targets this frame appear on the next frame.
            m_centerBar.Update();
            m_centerBarAngle.Update();
            m_centerBarScale.Update();
            m_value.Update();
            m_value2.Update();
            m_color.Update();

            base.Update(winMgr);
        }

        void Hidden()
        {
            // Hidden sets the off-screen pose at once through ActualValue: invisible, unrotated,
            // and scaled so one thumbnail fills the window.
            m_color.ActualValue = new Vector4(1, 1, 1, 0);
            m_centerBar.ActualValue = Vector2.Zero;
            m_centerBarAngle.ActualValue = 0;

            SpriteBatchEx sbStd = BaseServices.SpriteBatchEx;
            Image img = (Image)((Checkable)m_listbox.At(0)).Widget;
            Point imgSize = img.ScaledDimensions;
            Point imgSize2 = sbStd.ToActualScreenspaceEx(imgSize);

            
            // The scale is the window size divided by the thumbnail size in actual screen space.
            m_centerBarScale.ActualValue = new Vector2(Rect.Width / (float)imgSize2.X, Rect.Height / (float)imgSize2.Y);

            Vector2 s = m_centerBarScale.Value;

            Point pribar = m_bgImage.Dimensions;
            pribar = sbStd.ToActualScreenspaceEx(pribar);

            Point itemBorder = sbStd.ToActualScreenspaceEx(m_listbox.ItemBorder);
                
            // The offset is the scaled half-size of the bar minus the border, less the unscaled
            // half-size. Example: a half-width of 500, a border of 134 and a scale of 2 give 2 ×
            // (500 − 134) − 500 = 232.
            Vector2 rt = new Vector2(pribar.X / 2, pribar.Y / 2);
            Vector2 rs = new Vector2(s.X * (rt.X - itemBorder.X), s.Y * (rt.Y - itemBorder.Y));
            Vector2 mv = new Vector2(rs.X - rt.X, rs.Y - rt.Y);
            mv = sbStd.FromActualScreenspace(mv);

            m_centerBar.ActualValue = new Vector2(mv.X, mv.Y);

            // This scroll puts picture m_picId at the top. Example: id 2, height 300 and border 14
            // give −2 × (300 + 28) = −656.
            m_value.ActualValue = -m_picId * (imgSize.Y + m_listbox.ItemBorder.Y * 2);
            m_imageOffset = m_value.ActualValue;
        }

        void FadeIn()
        {
            m_color.Value = new Vector4(1, 1, 1, 1);
            SpriteBatchEx sbStd = BaseServices.SpriteBatchEx;
            Image img = (Image)((Checkable)m_listbox.At(0)).Widget;
            
            // The target adds half of the bar height left over after one image, which centres the
            // picture vertically in the bar.
            m_value.Value = m_imageOffset + (m_bgImage.Rect.Height - img.ScaledDimensions.Y) / 2;
            // The target tilt is π/18 (10°), and Draw subtracts the same amount, so the background
            // stands upright once the tilt is reached.
            m_centerBarAngle.Value = (float)Math.PI / 18;
            m_centerBarScale.Value = new Vector2(1, 1);
            m_centerBar.Value = m_centerBarPos;

            // Running begins only when the tilt and the position have both finished; the scale and
            // scroll may still be moving.
            if (m_centerBarAngle.IsCompleted && m_centerBar.IsCompleted)
            {
                Texture2D texLeft = GameServices.TexMgr.BarLeft;
                Texture2D texRight = GameServices.TexMgr.BarRight;

                // m_value2 takes over from the current scroll so the change of driver does not
                // jump.
                m_value2.ActualValue = m_value.Value;
                m_state = State.Running;
            }

        }

        /// <summary>
        /// FadeOut aims for the same targets that Hidden sets instantly, but through Value so they
        /// animate, and it scrolls to PicId, which is the committed picture if Enter was pressed.
        /// </summary>
        void FadeOut()
        {
            m_color.Value = new Vector4(1, 1, 1, 0);
            m_centerBarAngle.Value = 0;
            SpriteBatchEx sbStd = BaseServices.SpriteBatchEx;
            Image img = (Image)((Checkable)m_listbox.At(0)).Widget;
            Point imgSize = img.ScaledDimensions;
            Point imgSize2 = sbStd.ToActualScreenspaceEx(imgSize);

            m_centerBarScale.Value = new Vector2(Rect.Width / (float)imgSize2.X, Rect.Height / (float)imgSize2.Y);


            Vector2 s = m_centerBarScale.ActualValue;

            Point pribar = m_bgImage.Dimensions;
            pribar = sbStd.ToActualScreenspaceEx(pribar);

            Point itemBorder = sbStd.ToActualScreenspaceEx(m_listbox.ItemBorder);
            Vector2 rt = new Vector2(pribar.X / 2, pribar.Y / 2);
            Vector2 rs = new Vector2(s.X * (rt.X - itemBorder.X), s.Y * (rt.Y - itemBorder.Y));
            Vector2 mv = new Vector2(rs.X - rt.X, rs.Y - rt.Y);
            mv = sbStd.FromActualScreenspace(mv);

            m_centerBar.Value = new Vector2(mv.X, mv.Y);

            m_value.Value = -m_picId * (imgSize.Y + m_listbox.ItemBorder.Y * 2);

            // Hidden comes only after the tilt and the position transitions have completed.
            if (m_centerBarAngle.IsCompleted && m_centerBar.IsCompleted)
            {
                m_state = State.Hidden;
            }
        }

        void Running()
        {
            SpriteBatchEx sbStd = BaseServices.SpriteBatchEx;
            Image img = (Image)((Checkable)m_listbox.At(0)).Widget;

            Point imgSize = img.ScaledDimensions;
            // Same spacing as in Hidden, but for the highlighted picture and centred in the bar,
            // so each navigation step starts a 15-frame scroll.
            float offset = -m_selectedPicId * (imgSize.Y + m_listbox.ItemBorder.Y * 2);
            m_value2.Value = offset + (m_bgImage.Rect.Height - img.ScaledDimensions.Y) / 2;
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);

            if (IsTransparent == false)
            {
                Texture2D texture = m_baseServices.TexMgr.BackgroundOptions;
                SpriteBatch sb = m_baseServices.SpriteBatch;

                Point dim = Dimensions;
                Vector2 WinCenter = new Vector2(dim.X / 2, dim.Y / 2);
                Vector2 s = m_centerBarScale.Value;
                Vector2 TexCenter = new Vector2(texture.Width / 2, texture.Height / 2);
                Vector2 TexScale = new Vector2(dim.X / (float)texture.Width, dim.Y / (float)texture.Height);
                // The background turns by the bar angle minus 10°: it is upright in Running and
                // tilted −10° while hidden.
                float angle = -((float)Math.PI / 18) + m_centerBarAngle.Value;
                TexScale *= s;
                // The two factors enlarge the background more than the bar itself. Example: a
                // scale of 2 gives 2 × 1.5 = 3 times the window-fitting size; a scale of 1 leaves
                // it unchanged.
                TexScale *= 0.5f * (s - Vector2.One) + Vector2.One;

                sb.Begin(SpriteBlendMode.AlphaBlend);
                sb.Draw(texture, WinCenter, null, Color.White, angle, TexCenter, TexScale, SpriteEffects.None, 0.0f);
                sb.End();
            }
        }
    }
}

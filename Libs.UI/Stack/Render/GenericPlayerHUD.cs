/*
 * Lays out and draws a player panel around one position held in a TransitionState: an icon with an
 * optional frame and up to four overlay layers, two text fields (Field1 holds the name, Field2 the
 * points) and a BlackMenu frame behind the texts. An owner must call Update once per frame before
 * Draw. Update turns the alignment, location and layout settings into an angle and distance for
 * each text field relative to the icon, converts those and the position into screen rectangles,
 * advances every transition and then sizes the menu frame to enclose both text rectangles. Draw
 * renders the menu frame, then the icon layers in one SpriteBatch pass, then the texts. Every icon
 * layer colour is multiplied by the shared transition Color, so that one value tints or fades all
 * of them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Libs.Services;
using Libs.UI.Stack.Transition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BeltaRo;
using BeltaRo.Math2;
using BeltaRo.Transition;
using BeltaRo.Render;

namespace Libs.UI.Stack.Render
{
   /// <summary>
   /// Generic player HUD. To use it, it must be updated from an outside entity.
   /// </summary>
   public class GenericPlayerHUD :
      ITransitionState
   {
      /// <summary>
      /// Default sizes in screen pixels. The icon box and text field sizes feed both the layout
      /// distances in CalcLayout and the drawing sizes; the borders pad the menu frame around the
      /// texts and half of each is added to the text distance.
      /// </summary>
      private const int DEFAULT_ICON_WIDTH = 64;
      private const int DEFAULT_ICON_HEIGHT = 64;
      private const int DEFAULT_TEXTFIELD_WIDTH = 256;
      private const int DEFAULT_TEXTFIELD_HEIGHT = 34;
      private const int DEFAULT_BORDER_X = 14;
      private const int DEFAULT_BORDER_Y = 6;

      /// <summary>
      /// Selects which CalcPointsDistAndAngle* method places the fields and, unless decoupled, the
      /// alignment of the text inside both fields. Any value outside Left and Right falls back to
      /// Center.
      /// </summary>
      public enum FieldAlignment
      {
         Left, Center, Right
      }

      /// <summary>
      /// Alignment of text inside a single field; used only when internal alignment is decoupled,
      /// and mapped through ToTextRectTextAlignment.
      /// </summary>
      public enum InternalFieldAlignment
      {
         Left, Center, Right
      }

      /// <summary>
      /// How the name field (Field1) and the points field (Field2) sit relative to each other:
      /// stacked vertically for Above/Below, side by side for Before/After.
      /// </summary>
      public enum FieldLayout
      {
         NameAbovePoints,
         NameBelowPoints,
         NameBeforePoints,
         NameAfterPoints,
      }

      /// <summary>
      /// Side of the icon on which the two text fields are placed.
      /// </summary>
      public enum FieldLocation
      {
         Left,
         Right,
         Above,
         Below,
      }

      /// <summary>
      /// Supplies the graphics device, the viewport used for screen conversions, the shared
      /// SpriteBatch and the small font.
      /// </summary>
      ViewBaseServices m_baseServices;

      // transitions
      TransitionState m_transition = null;
      /// <summary>
      /// Colour transitions, one per icon layer; DrawIcon multiplies each by the shared transition
      /// Color through ToColor.
      /// </summary>
      TransitionVector4 m_transitionStateIconFrame;
      TransitionVector4 m_transitionStateIcon;
      TransitionVector4 m_transitionStateIconOverlay1;
      TransitionVector4 m_transitionStateIconOverlay2;
      TransitionVector4 m_transitionStateIconOverlay3;
      TransitionVector4 m_transitionStateIconOverlay4;
      /// <summary>
      /// Polar offsets of the name (Field1) and points (Field2) centres from the icon centre in
      /// world units, written by CalcLayout and read back by FromWorldToScreen.
      /// </summary>
      TransitionValue m_transitionStateTextAngleField1;
      TransitionValue m_transitionStateTextAngleField2;
      TransitionValue m_transitionStateTextDistanceField1;
      TransitionValue m_transitionStateTextDistanceField2;
      TransitionVector3 m_transitionStatePosMod;

      // text rects
      TextRect m_textRectField1;
      /// <summary>
      /// Field1 shows the name text and Field2 the points text; their Rect is reassigned on every
      /// Update.
      /// </summary>
      TextRect m_textRectField2;

      // this is for drawing the icon
      Vector2 m_iconLocation;

      /// <summary>
      /// Layout choices read by CalcLayout on every Update, so changes take effect on the next
      /// frame without any extra call.
      /// </summary>
      FieldLocation m_textLocation;
      FieldAlignment m_textFieldAlignment;
      FieldLayout m_textFieldLayout;

      // decoupling
      bool m_bTextFieldInternalAlignemntDecoupled;
      /// <summary>
      /// When true, the two internal alignments below are applied to the text fields; when false,
      /// CalcLayout overwrites both with the overall field alignment.
      /// </summary>
      InternalFieldAlignment m_textNameFieldInternalAlignment;
      InternalFieldAlignment m_textPointsFieldInternalAlignment;

      /// <summary>
      /// Frame drawn behind the texts; Update sets its size, position and alpha from the text
      /// rectangles each frame.
      /// </summary>
      BlackMenu m_menu;
      TransitionValue m_frameAlpha;

      /// <summary>
      /// Texts copied into the text rectangles at each Update, so a change shows only after the
      /// next Update.
      /// </summary>
      string m_strPlayerField1 = string.Empty;
      string m_strPlayerField2 = string.Empty;

      /// <summary>
      /// Sizes in pixels; the icon box is the area the icon is fitted into and the area the frame
      /// and overlays are centred on.
      /// </summary>
      int m_textFieldWidth;      
      int m_textFieldHeight;     
      int m_iconWidth;
      int m_iconHeight;
      int m_borderX;
      int m_borderY;

      /// <summary>
      /// When true, the icon is scaled uniformly instead of stretched to the icon box.
      /// </summary>
      bool m_bKeepAspectRatio;

      /// <summary>
      /// Icon layers; any that is null is skipped in DrawIcon.
      /// </summary>
      Texture2D m_texIcon;
      Texture2D m_texIconFrame;
      Texture2D m_texIconOverlay1;
      Texture2D m_texIconOverlay2;
      Texture2D m_texIconOverlay3;
      Texture2D m_texIconOverlay4;

      /// <summary>
      /// Creates every transition with the same step count and the two text fields with the small
      /// font, applies the default sizes and sets unit scale so the icon layers draw at their
      /// native size until Scale is changed.
      /// </summary>
      public GenericPlayerHUD(  ViewBaseServices baseServices,
                                Texture2D texFrame,
                                int ownerId,
                                int transitionSteps
                              )
      {
         m_baseServices = baseServices;         

         // transitions
         m_transition = new TransitionState(ownerId, transitionSteps);
         m_transitionStateIconFrame = new TransitionVector4(transitionSteps);
         m_transitionStateIcon = new TransitionVector4(transitionSteps);
         m_transitionStateIconOverlay1 = new TransitionVector4(transitionSteps);
         m_transitionStateIconOverlay2 = new TransitionVector4(transitionSteps);
         m_transitionStateIconOverlay3 = new TransitionVector4(transitionSteps);
         m_transitionStateIconOverlay4 = new TransitionVector4(transitionSteps);

         // text rectangles
         m_textRectField1 = new TextRect(baseServices.SpriteBatch,
                                         baseServices.UITexMgr.FontSmall,
                                         transitionSteps);
         m_textRectField2 = new TextRect(baseServices.SpriteBatch,
                                         baseServices.UITexMgr.FontSmall,
                                         transitionSteps);

         // menu frame
         m_menu = new BlackMenu(baseServices.Device,
                                texFrame);

         m_frameAlpha = new TransitionValue(transitionSteps);

         BorderX = DEFAULT_BORDER_X;
         BorderY = 6;                        
         IconWidth = DEFAULT_ICON_WIDTH;
         IconHeight = DEFAULT_ICON_HEIGHT;
         TextFieldWidth = DEFAULT_TEXTFIELD_WIDTH;
         TextFieldHeight = DEFAULT_TEXTFIELD_HEIGHT;

         // DrawIcon takes the X and Y of this scale as sprite scale, so a zero scale would hide
         // the icon layers.
         m_transition.Scale = Vector3.One;
         // Pushes the step count to every transition member through the one method, including
         // those not created above with a step count.
         SetTransitionSteps(transitionSteps);
      }

      /// <summary>
      /// Target alpha of the menu frame; Update copies the transition's value into the menu each
      /// frame.
      /// </summary>
      public float FrameAlpha
      {
         get { return m_frameAlpha.Value; }
         set { m_frameAlpha.Value = value; }
      }

      public bool IconKeepAspectRatio
      {
         get { return m_bKeepAspectRatio; }
         set { m_bKeepAspectRatio = value; }
      }

      /// <summary>
      /// Applies one step count to all twelve transition members and both text fields so they stay
      /// in step; overriding classes should call this to keep that.
      /// </summary>
      public virtual void SetTransitionSteps(int steps)
      {
         m_transition.SetTransitionSteps(steps);
         m_transitionStateIconFrame.SetTransitionSteps(steps);
         m_transitionStateIcon.SetTransitionSteps(steps);
         m_transitionStateIconOverlay1.SetTransitionSteps(steps);
         m_transitionStateIconOverlay2.SetTransitionSteps(steps);
         m_transitionStateIconOverlay3.SetTransitionSteps(steps);
         m_transitionStateIconOverlay4.SetTransitionSteps(steps);
         m_transitionStateTextAngleField1.SetTransitionSteps(steps);
         m_transitionStateTextAngleField2.SetTransitionSteps(steps);
         m_transitionStateTextDistanceField1.SetTransitionSteps(steps);
         m_transitionStateTextDistanceField2.SetTransitionSteps(steps);
         m_transitionStatePosMod.SetTransitionSteps(steps);

         m_textRectField1.SetTransitionSteps(steps);
         m_textRectField2.SetTransitionSteps(steps);
      }

      /// <summary>
      /// Sets the font on both text fields; the getter reports only Field1's font, so it matches
      /// Field2 only when set through this property.
      /// </summary>
      public SpriteFont Font
      {
         set
         {
            m_textRectField1.Font = value;
            m_textRectField2.Font = value;
         }
         get
         {
            return m_textRectField1.Font;
         }
      }

      /// <summary>
      /// Horizontal padding of the menu frame beyond the text and, halved, part of the icon-to-text
      /// distance in CalcLayout; the right and left layouts also use it in their offsets.
      /// </summary>
      public int BorderX
      {
         get
         {
            return m_borderX;
         }
         set
         {
            m_borderX = value;
         }
      }

      /// <summary>
      /// Vertical padding of the menu frame above and below the texts and, halved, part of the
      /// vertical icon-to-text distance.
      /// </summary>
      public int BorderY
      {
         get
         {
            return m_borderY;
         }
         set
         {
            m_borderY = value;
         }
      }

      /// <summary>
      /// Width of the icon box; the icon is scaled to it, and the frame and overlays are centred on
      /// it.
      /// </summary>
      public int IconWidth
      {
         get { return m_iconWidth; }
         set { m_iconWidth = value; }
      }

      public int IconHeight
      {
         get { return m_iconHeight; }
         set { m_iconHeight = value; }
      }

      /// <summary>
      /// Name text, shown in Field1 after the next Update.
      /// </summary>
      public string Field1Text
      {
         get { return m_strPlayerField1; }
         set { m_strPlayerField1 = value; }
      }

      /// <summary>
      /// Colour is passed straight to the text field, unlike the text, which waits for Update.
      /// </summary>
      public Vector4 Field1TextColor
      {
         get { return m_textRectField1.Color; }
         set { m_textRectField1.Color = value; }
      }

      /// <summary>
      /// Points text, shown in Field2 after the next Update.
      /// </summary>
      public string Field2Text
      {
         get { return m_strPlayerField2; }
         set { m_strPlayerField2 = value; ; }
      }

      public Vector4 Field2TextColor
      {
         get { return m_textRectField2.Color; }
         set { m_textRectField2.Color = value; }
      }

      /// <summary>
      /// Size given to each of the two text rectangles; both fields always share it.
      /// </summary>
      public int TextFieldWidth
      {
         get { return m_textFieldWidth; }
         set { m_textFieldWidth = value; }
      }

      public int TextFieldHeight
      {
         get { return m_textFieldHeight; }
         set { m_textFieldHeight = value; }
      }

      /// <summary>
      /// Read by CalcLayout on the next Update together with the alignment and layout below.
      /// </summary>
      public FieldLocation TextFieldLocation
      {
         get { return m_textLocation; }
         set { m_textLocation = value; }
      }

      public FieldAlignment TextFieldAlignment
      {
         get { return m_textFieldAlignment; }
         set { m_textFieldAlignment = value; }
      }

      public FieldLayout TextFieldLayout
      {
         get
         {
            return m_textFieldLayout;
         }
         set
         {
            m_textFieldLayout = value;
         }
      }

      /// <summary>
      /// See the decoupled field: the two internal alignments only apply while this is true.
      /// </summary>
      public bool TextFieldInternalAlignemntDecoupled
      {
         get { return m_bTextFieldInternalAlignemntDecoupled; }
         set { m_bTextFieldInternalAlignemntDecoupled = value; }
      }

      public InternalFieldAlignment TextNameFieldInternalAlignment
      {
         get { return m_textNameFieldInternalAlignment; }
         set { m_textNameFieldInternalAlignment = value; }
      }

      public InternalFieldAlignment TextPointsFieldInternalAlignment
      {
         get { return m_textPointsFieldInternalAlignment; }
         set { m_textPointsFieldInternalAlignment = value; }
      }

      public Texture2D TextureIcon
      {
         get { return m_texIcon; }
         set { m_texIcon = value; }
      }

      public Texture2D TextureIconFrame
      {
         get { return m_texIconFrame; }
         set { m_texIconFrame = value; }
      }

      /// <summary>
      /// Icon layer colours write the Value of the per-layer transition, which Update advances and
      /// DrawIcon reads.
      /// </summary>
      public Vector4 ColorIcon
      {
         get { return m_transitionStateIcon.Value; }
         set { m_transitionStateIcon.Value = value; }
      }

      public Vector4 ColorIconFrame
      {
         get { return m_transitionStateIconFrame.Value; }
         set { m_transitionStateIconFrame.Value = value; }
      }

      public Vector4 ColorIconOverlay1
      {
         get { return m_transitionStateIconOverlay1.Value; }
         set { m_transitionStateIconOverlay1.Value = value; }
      }

      public Vector4 ColorIconOverlay2
      {
         get { return m_transitionStateIconOverlay2.Value; }
         set { m_transitionStateIconOverlay2.Value = value; }
      }

      public Vector4 ColorIconOverlay3
      {
         get { return m_transitionStateIconOverlay3.Value; }
         set { m_transitionStateIconOverlay3.Value = value; }
      }

      public Vector4 ColorIconOverlay4
      {
         get { return m_transitionStateIconOverlay4.Value; }
         set { m_transitionStateIconOverlay4.Value = value; }
      }

      /// <summary>
      /// Overlays are drawn in number order after the icon and frame, so Overlay4 ends up on top.
      /// </summary>
      public Texture2D TextureIconOverlay1
      {
         get { return m_texIconOverlay1; }
         set { m_texIconOverlay1 = value; }
      }

      public Texture2D TextureIconOverlay2
      {
         get { return m_texIconOverlay2; }
         set { m_texIconOverlay2 = value; }
      }

      public Texture2D TextureIconOverlay3
      {
         get { return m_texIconOverlay3; }
         set { m_texIconOverlay3 = value; }
      }

      public Texture2D TextureIconOverlay4
      {
         get { return m_texIconOverlay4; }
         set { m_texIconOverlay4 = value; }
      }

      /// <summary>
      /// Computes layout first so the text rectangles have their new Rect before their own Update,
      /// and sizes the menu frame last from those updated rectangles; moving the frame block
      /// earlier would make it trail one frame behind.
      /// </summary>
      public virtual void Update()
      {
         Viewport viewport = m_baseServices.Device.Viewport;
         CalcLayout(viewport.Width, viewport.Height);

         // set text rects
         m_textRectField1.Text = m_strPlayerField1;
         // Texts are copied here each frame rather than in the property setters.
         m_textRectField2.Text = m_strPlayerField2;

         // update transitions
         m_frameAlpha.Update();

         m_transitionStateIconFrame.Update();
         m_transitionStateIcon.Update();
         m_transitionStateIconOverlay1.Update();
         m_transitionStateIconOverlay2.Update();
         m_transitionStateIconOverlay3.Update();
         m_transitionStateIconOverlay4.Update();

         m_transitionStateTextAngleField1.Update();
         m_transitionStateTextAngleField2.Update();
         m_transitionStateTextDistanceField1.Update();
         m_transitionStateTextDistanceField2.Update();
         m_transitionStatePosMod.Update();

         // The main transition supplies the position, scale and colour used by CalcLayout and
         // DrawIcon.
         m_transition.Update();

         // update transitionable components
         m_textRectField1.Update();
         m_textRectField2.Update();

         // menu background
         Viewport viewPort = m_baseServices.Device.Viewport;
         // Frame bounds in screen pixels: horizontally from the text fields' UsedRect, vertically
         // from their full Rect, each padded by the border. The icon is not included. Example:
         // used text spanning x 612..868 and rects spanning y 167..235 give left 598, top 161,
         // right 882 and bottom 241.
         float playerHUDWidth = Math.Min(m_textRectField1.UsedRect.Left, m_textRectField2.UsedRect.Left) - m_borderX;
         float playerHUDHeight = Math.Min(m_textRectField1.Rect.Top, m_textRectField2.Rect.Top) - m_borderY;
         float playerHUDRight = Math.Max(m_textRectField1.UsedRect.Right, m_textRectField2.UsedRect.Right) + m_borderX;
         float playerHUDBottom = Math.Max(m_textRectField1.Rect.Bottom, m_textRectField2.Rect.Bottom) + m_borderY;

         // With the example above this yields a 284 by 80 frame; the float edges are truncated to
         // int.
         int width = (int)(playerHUDRight - playerHUDWidth);
         int height = (int)(playerHUDBottom - playerHUDHeight);

         Vector2 rectOrigin = new Vector2(playerHUDWidth, playerHUDHeight);

         // convert the 2d rectangle to 3D space
         MathHelperEx.FromScreenSpace(viewPort.Width, viewPort.Height, ref rectOrigin, out rectOrigin);

         m_menu.Alpha = m_frameAlpha.Value;
         m_menu.Width = width;
         m_menu.Height = height;
         // The menu is positioned by its centre; subtracting half the height moves down from the
         // top edge, matching the upward world Y used in FromWorldToScreen.
         m_menu.Position = new Vector3(rectOrigin.X + width / 2, rectOrigin.Y - height / 2, 0);
      }

      /// <summary>
      /// Menu first so the icon layers and texts are drawn over it.
      /// </summary>
      public virtual void Draw()
      {
         // render the menu frame itself
         m_menu.Draw();

         DrawIcon();
      }

      /// <summary>
      /// Draws the icon layers in one SpriteBatch pass and then the two text fields, using
      /// m_iconLocation from the last Update.
      /// </summary>
      private void DrawIcon()
      {
         // Depth testing is switched off so the sprites are not rejected by depth left by earlier
         // 3D drawing.
         m_baseServices.Device.RenderState.DepthBufferEnable = false;

         // scaling
         Vector3 transScale = m_transition.Scale;
         Vector2 positionScale = new Vector2(transScale.X, transScale.Y);

         // Each layer colour is tinted by the shared transition Color before conversion.
         Color iconColor = new Color(ToColor(m_transitionStateIcon.Value));
         Color iconColorFrame = new Color(ToColor(m_transitionStateIconFrame.Value));
         Color iconColorOver1 = new Color(ToColor(m_transitionStateIconOverlay1.Value));
         Color iconColorOver2 = new Color(ToColor(m_transitionStateIconOverlay2.Value));
         Color iconColorOver3 = new Color(ToColor(m_transitionStateIconOverlay3.Value));
         Color iconColorOver4 = new Color(ToColor(m_transitionStateIconOverlay4.Value));

         SpriteBatch batch = m_baseServices.SpriteBatch;
         // All icon layers share this batch and are drawn in call order: icon, frame, then
         // overlays 1 to 4.
         batch.Begin(SpriteBlendMode.AlphaBlend);

         if (null != m_texIcon)
         {
            Vector2 iconSize;
            // Uses the ratio of the axis with the larger size mismatch for both axes. Example: a
            // 128x64 texture in a 64x64 box gives diffs 64 and 0, so both axes scale by 64/128 =
            // 0.5 and the icon draws 64x32.
            if (m_bKeepAspectRatio)
            {
               float backgroundWidthDiff = Math.Abs(m_texIcon.Width - m_iconWidth);
               float backgroundHeightDiff = Math.Abs(m_texIcon.Height - m_iconHeight);
               if (backgroundWidthDiff >= backgroundHeightDiff)
               {
                  float scaleFactor = (float)m_iconWidth / (float)m_texIcon.Width;
                  iconSize = new Vector2(positionScale.X * scaleFactor, positionScale.Y * scaleFactor);
               }
               else
               {
                  float scaleFactor = (float)m_iconHeight / (float)m_texIcon.Height;
                  iconSize = new Vector2(positionScale.X * scaleFactor, positionScale.Y * scaleFactor);
               }
            }
            else
            {
               // Stretches each axis separately; the 128x64 example becomes scales 0.5 and 1.0,
               // filling the whole 64x64 box.
               iconSize = new Vector2(positionScale.X * ((float)m_iconWidth / m_texIcon.Width), positionScale.Y * ((float)m_iconHeight / m_texIcon.Height));
            }

            // Rotating and scaling about the texture centre, placed at the icon box centre, keeps
            // the icon centred whatever its scale.
            Vector2 origin = new Vector2(m_texIcon.Width / 2, m_texIcon.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + m_iconWidth / 2, m_iconLocation.Y + m_iconHeight / 2);
            batch.Draw(m_texIcon, pos, null, iconColor, 0,
                 origin, iconSize, SpriteEffects.None, 0f);
         }

         if (null != m_texIconFrame)
         {
            // The frame keeps its native size times the transition scale and is centred on the
            // icon box. Example: an 80x80 frame with a 64x64 box gives origin 40 and pos =
            // location + 40 - 8 = location + 32, the box centre.
            Vector2 origin = new Vector2(m_texIconFrame.Width / 2, m_texIconFrame.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + origin.X, m_iconLocation.Y + origin.Y);
            pos.X -= (m_texIconFrame.Width - m_iconWidth) / 2;
            pos.Y -= (m_texIconFrame.Height - m_iconHeight) / 2;
            batch.Draw(m_texIconFrame, pos, null, iconColorFrame, 0,
                 origin, positionScale, SpriteEffects.None, 0f);
         }

         // Overlays use the same centring as the frame, so a texture larger than the icon box
         // overhangs it evenly on each side.
         if (null != m_texIconOverlay1)
         {
            Vector2 origin = new Vector2(m_texIconOverlay1.Width / 2, m_texIconOverlay1.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + origin.X, m_iconLocation.Y + origin.Y);
            pos.X -= (m_texIconOverlay1.Width - m_iconWidth) / 2;
            pos.Y -= (m_texIconOverlay1.Height - m_iconHeight) / 2;
            batch.Draw(m_texIconOverlay1, pos, null, iconColorOver1, 0,
                 origin, positionScale, SpriteEffects.None, 0f);
         }

         if (null != m_texIconOverlay2)
         {
            Vector2 origin = new Vector2(m_texIconOverlay2.Width / 2, m_texIconOverlay2.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + origin.X, m_iconLocation.Y + origin.Y);
            pos.X -= (m_texIconOverlay2.Width - m_iconWidth) / 2;
            pos.Y -= (m_texIconOverlay2.Height - m_iconHeight) / 2;
            batch.Draw(m_texIconOverlay2, pos, null, iconColorOver2, 0,
                 origin, positionScale, SpriteEffects.None, 0f);
         }

         if (null != m_texIconOverlay3)
         {
            Vector2 origin = new Vector2(m_texIconOverlay3.Width / 2, m_texIconOverlay3.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + origin.X, m_iconLocation.Y + origin.Y);
            pos.X -= (m_texIconOverlay3.Width - m_iconWidth) / 2;
            pos.Y -= (m_texIconOverlay3.Height - m_iconHeight) / 2;
            batch.Draw(m_texIconOverlay3, pos, null, iconColorOver3, 0,
                 origin, positionScale, SpriteEffects.None, 0f);
         }

         if (null != m_texIconOverlay4)
         {
            Vector2 origin = new Vector2(m_texIconOverlay4.Width / 2, m_texIconOverlay4.Height / 2);
            Vector2 pos = new Vector2(m_iconLocation.X + origin.X, m_iconLocation.Y + origin.Y);
            pos.X -= (m_texIconOverlay4.Width - m_iconWidth) / 2;
            pos.Y -= (m_texIconOverlay4.Height - m_iconHeight) / 2;
            batch.Draw(m_texIconOverlay4, pos, null, iconColorOver4, 0,
                 origin, positionScale, SpriteEffects.None, 0f);
         }

         batch.End();

         // render the texts
         m_textRectField1.Draw();
         m_textRectField2.Draw();
      }

      /// <summary>
      /// Turns the field alignment, location and layout into polar offsets of the two text field
      /// centres from the icon centre, stores them in the angle and distance transitions, then
      /// converts everything to screen rectangles.
      /// </summary>
      private void CalcLayout(int screenWidth, int screenHeight)
      {
         FieldLocation textLocation = m_textLocation;
         int distX = 10;
         int distY = 10;
         int textRectWidth = m_textFieldWidth / 2;
         int textRectHeight = m_textFieldHeight / 2;

         // Distance from the icon centre to a text field centre: half the icon, half the border,
         // half the field and a 10-pixel gap. Defaults give 32 + 7 + 128 + 10 = 177 horizontally
         // and 32 + 3 + 17 + 10 = 62 vertically.
         int finalDistX = m_iconWidth / 2 + m_borderX / 2 + textRectWidth + distX;
         int finalDistY = m_iconHeight / 2 + m_borderY / 2 + textRectHeight + distY;

         FieldAlignment textFieldAlignment = this.TextFieldAlignment;
         FieldLayout textFieldLayout = this.TextFieldLayout;
         float fDistPoints, fDistName;
         float fAnglePoints, fAngleName;
         bool bTextFieldInternalAlignemntDecoupled = this.TextFieldInternalAlignemntDecoupled;
         // Decoupled alignments are set first so the switch below can leave them untouched.
         if (bTextFieldInternalAlignemntDecoupled)
         {
            // set decoupled alignment via properties
            m_textRectField1.Alignment = ToTextRectTextAlignment(m_textNameFieldInternalAlignment);
            m_textRectField2.Alignment = ToTextRectTextAlignment(m_textPointsFieldInternalAlignment);
         }
         // Every branch writes all four out values, so they are assigned before the transitions
         // below.
         switch (textFieldAlignment)
         {
            case FieldAlignment.Left:
               if (!bTextFieldInternalAlignemntDecoupled)
               {
                  // hard-wire alignment to left
                  m_textRectField1.Alignment = TextRect.TextAlignment.Left;
                  m_textRectField2.Alignment = TextRect.TextAlignment.Left;
               }
               CalcPointsDistAndAngleLeft(textLocation, textFieldLayout, finalDistX, finalDistY, out fDistName, out fAngleName, out fDistPoints, out fAnglePoints);
               break;

            case FieldAlignment.Right:
               if (!bTextFieldInternalAlignemntDecoupled)
               {
                  // hard-wire alignment to right
                  m_textRectField1.Alignment = TextRect.TextAlignment.Right;
                  m_textRectField2.Alignment = TextRect.TextAlignment.Right;
               }
               CalcPointsDistAndAngleRight(textLocation, textFieldLayout, finalDistX, finalDistY, out fDistName, out fAngleName, out fDistPoints, out fAnglePoints);
               break;

            case FieldAlignment.Center:
            default:
               if (!bTextFieldInternalAlignemntDecoupled)
               {
                  // hard-wire alignment to center
                  m_textRectField1.Alignment = TextRect.TextAlignment.Center;
                  m_textRectField2.Alignment = TextRect.TextAlignment.Center;
               }
               CalcPointsDistAndAngleCenter(textLocation, textFieldLayout, finalDistX, finalDistY, out fDistName, out fAngleName, out fDistPoints, out fAnglePoints);
               break;
         }

         // set distance and angle transitions
         m_transitionStateTextAngleField1.Value = fAngleName;
         m_transitionStateTextAngleField2.Value = fAnglePoints;
         m_transitionStateTextDistanceField1.Value = fDistName;
         m_transitionStateTextDistanceField2.Value = fDistPoints;

         // convert world position to screen space and
         // calc the text rects position (in screen space)
         FromWorldToScreen(screenWidth, screenHeight);
      }

      /// <summary>
      /// Converts the world position and the polar text offsets into screen pixels, where the world
      /// origin is the viewport centre and world Y grows upward, so Y is subtracted from the screen
      /// centre.
      /// </summary>
      private void FromWorldToScreen(int screenWidth, int screenHeight)
      {
         Vector3 position = m_transition.Position;
         int centerX = (int)position.X;
         int centerY = (int)position.Y;

         float textField1Distance = m_transitionStateTextDistanceField1.Value;
         float textField1Angle = m_transitionStateTextAngleField1.Value;
         // Rebuilds the cartesian offset from angle and distance; the int cast truncates toward
         // zero, so a distance of 92.5 straight up becomes 92.
         int distX1 = (int)(Math.Cos(textField1Angle) * textField1Distance);
         int distY1 = (int)(Math.Sin(textField1Angle) * textField1Distance);

         float textField2Distance = m_transitionStateTextDistanceField2.Value;
         float textField2Angle = m_transitionStateTextAngleField2.Value;
         int distX2 = (int)(Math.Cos(textField2Angle) * textField2Distance);
         int distY2 = (int)(Math.Sin(textField2Angle) * textField2Distance);

         // convert positions to screen space
         int centerXScreen = screenWidth / 2;
         int centerYScreen = screenHeight / 2;

         // icon position
         int iconX = centerX - m_iconWidth / 2 + centerXScreen;
         int iconY = centerYScreen - centerY - m_iconHeight / 2;
         m_iconLocation = new Vector2(iconX, iconY);

         // Top-left of the name field: its centre minus half its size. With the example above and
         // an offset of (0, 92), x1 = 100 + 0 - 128 + 640 = 612 and y1 = 360 - (50 + 92 + 17) =
         // 201.
         int x1 = centerX + distX1 - m_textFieldWidth / 2 + centerXScreen;
         int y1 = centerYScreen - (centerY + distY1 + m_textFieldHeight / 2);
         m_textRectField1.Rect = new Rectangle(x1, y1, m_textFieldWidth, m_textFieldHeight);

         int x2 = centerX + distX2 - m_textFieldWidth / 2 + centerXScreen;
         int y2 = centerYScreen - (centerY + distY2 + m_textFieldHeight / 2);
         m_textRectField2.Rect = new Rectangle(x2, y2, m_textFieldWidth, m_textFieldHeight);
      }

      /// <summary>
      /// Offsets for right-aligned fields: in stacked layouts both fields shift left so their right
      /// edges line up near the icon's right edge; the result goes out as a distance and an angle
      /// per field.
      /// </summary>
      private void CalcPointsDistAndAngleRight( FieldLocation textLocation,
                                                FieldLayout fieldLayout,
                                                int distX,
                                                int distY,
                                                out float rDistName,
                                                out float rAngleName,
                                                out float rDistPoints,
                                                out float rAnglePoints
                                              )
      {
         // The extra half unit is dropped again by the int casts in FromWorldToScreen when the
         // offset lies along an axis.
         float fDistX = distX + 0.5f;
         float fDistY = distY + 0.5f;

         // offs = offset
         float offsXName = 0; ;
         float offsYName = 0;
         float offsXPoints = 0;
         float offsYPoints = 0;
         float offsWidthName = 0;
         float offsWidthPoints = 0;

         // inverse points and name order (for below cases)
         float inv = 1f;

         switch (fieldLayout)
         {
            // name above points
            case FieldLayout.NameAbovePoints:
               // Defaults give -((256 + 14 - 1) / 2 - 32) = -(134 - 32) = -102, so the 256-wide
               // field ends at x = 26, about half a border inside the icon's right edge at 32.
               offsXName = -((m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2);
               offsXPoints = -((m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2);
               // The name sits one field height above the points in the Above location; the Below
               // branch swaps the offsets so the name stays above there too.
               offsYName = m_textFieldHeight;
               break;

            // name below points
            case FieldLayout.NameBelowPoints:
               offsXName = -((m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2);
               offsXPoints = -((m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2);
               offsYPoints = m_textFieldHeight;
               inv = -1;
               break;
            
            // name before points
            case FieldLayout.NameBeforePoints:            
               // The points field ends at the icon's right edge (-96 + 128 = 32) and the name is
               // one field width further left, at -352.
               offsXPoints = -((m_textFieldWidth / 2 - m_iconWidth / 2) );
               offsXName = offsXPoints - m_textFieldWidth;
               offsWidthPoints = m_textFieldWidth;
               inv = 0;
               break;

            // name after points
            case FieldLayout.NameAfterPoints:
               // this must appear always on the right side and be positioned before the points
               offsXName = -(m_textFieldWidth / 2 - m_iconWidth / 2);
               offsXPoints = offsXName - m_textFieldWidth;
               offsWidthName = m_textFieldWidth;
               inv = 0;
               break;
         }

         // calc position depending on icon
         Vector2 posPointName = Vector2.Zero;
         Vector2 posPointPoints = Vector2.Zero;

         // Above: the vertical distance is reduced by 4 so the fields sit slightly closer to the
         // icon; Below has no such overlap.
         if (textLocation == FieldLocation.Above)
         {
            int overlap = 4;
            posPointName.X = offsXName;
            posPointName.Y = fDistY + offsYName - overlap;
            posPointPoints.X = offsXPoints;
            posPointPoints.Y = fDistY + offsYPoints - overlap;
         }

         else if (textLocation == FieldLocation.Below)
         {
            // Below: the Y offsets are swapped between the fields, so with NameAbovePoints the
            // name lands at -62.5 and the points at -96.5 for the defaults, keeping the name on
            // top.
            posPointName.X = offsXName;
            posPointName.Y = -(fDistY + offsYPoints);
            posPointPoints.X = offsXPoints;
            posPointPoints.Y = -(fDistY + offsYName);
         }

         else if (textLocation == FieldLocation.Left)
         {
            // Left and Right ignore the alignment offsets; the width offsets push one field a
            // further field width outward. Name before points in the Left location gives name at
            // -177.5 - 256 = -433.5 and points at -177.5.
            posPointName.X = -fDistX - offsWidthPoints;
            posPointName.Y = m_textFieldHeight / 2 * inv;
            posPointPoints.X = -fDistX - offsWidthName;
            posPointPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         else if (textLocation == FieldLocation.Right)
         {
            // Right location: NameBeforePoints gives name at 177.5 and points at 177.5 + 256 =
            // 433.5; NameAfterPoints swaps them.
            posPointName.X = fDistX + offsWidthName;
            posPointName.Y = m_textFieldHeight / 2 * inv;
            posPointPoints.X = fDistX + offsWidthPoints;
            posPointPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         Vector2 vecX;

         // calculate names distance
         vecX = posPointName;
         // Distance and angle of each offset are taken separately so their transitions work on
         // polar values rather than on x and y.
         rDistName = vecX.Length();

         // calculate name angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAngleName);

         // calculate points distance
         vecX = posPointPoints;
         rDistPoints = vecX.Length();

         // calculate points angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAnglePoints);
      }

      /// <summary>
      /// Mirror of the right-aligned method with the X offsets' signs flipped, so stacked fields
      /// start near the icon's left edge.
      /// </summary>
      private void CalcPointsDistAndAngleLeft(  FieldLocation textLocation,
                                                FieldLayout fieldLayout,
                                                int distX,
                                                int distY,
                                                out float rDistName,
                                                out float rAngleName,
                                                out float rDistPoints,
                                                out float rAnglePoints
                                              )
      {
         float fDistX = distX + 0.5f;
         float fDistY = distY + 0.5f;

         // offs = offset
         float offsXName = 0; ;
         float offsYName = 0;
         float offsXPoints = 0;
         float offsYPoints = 0;
         float offsWidthName = 0;
         float offsWidthPoints = 0;

         // inverse points and name order (for below cases)
         float inv = 1f;

         switch (fieldLayout)
         {
            // name above points
            case FieldLayout.NameAbovePoints:
               
               // Defaults give (269 / 2) - 32 = 102, putting the field's left edge at 102 - 128 =
               // -26, about half a border inside the icon's left edge at -32.
               offsXName = (m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2;
               offsXPoints = (m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2;
               offsYName = m_textFieldHeight;
               break;

            // name below points
            case FieldLayout.NameBelowPoints:
               offsXName = (m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2;
               offsXPoints = (m_textFieldWidth + m_borderX - 1) / 2 - m_iconWidth / 2;
               offsYPoints = m_textFieldHeight;
               inv = -1;
               break;

            // name before points
            case FieldLayout.NameBeforePoints:
               // The points field starts at the icon's left edge (96 - 128 = -32) and the name is
               // placed one field width further right, at 352.
               offsXPoints = (m_textFieldWidth / 2 - m_iconWidth / 2);
               offsXName = offsXPoints + m_textFieldWidth;
               offsWidthPoints = m_textFieldWidth;
               inv = 0;
               break;

            // name after points
            case FieldLayout.NameAfterPoints:
               // The name starts at the icon's left edge and the points follow one field width to
               // the right.
               offsXName = m_textFieldWidth / 2 - m_iconWidth / 2 ;
               offsXPoints = offsXName + m_textFieldWidth;
               offsWidthName = m_textFieldWidth;
               inv = 0;
               break;
         }

         // calc final position depending on location
         Vector2 posName = Vector2.Zero;
         Vector2 posPoints = Vector2.Zero;

         if (textLocation == FieldLocation.Above)
         {
            int overlap = 4;
            posName.X = offsXName;
            posName.Y = fDistY + offsYName - overlap;
            posPoints.X = offsXPoints;
            posPoints.Y = fDistY + offsYPoints - overlap;
         }

         else if (textLocation == FieldLocation.Below)
         {
            posName.X = offsXName;
            posName.Y = -(fDistY + offsYPoints);
            posPoints.X = offsXPoints;
            posPoints.Y = -(fDistY + offsYName);
         }

         else if (textLocation == FieldLocation.Left)
         {
            posName.X = -fDistX - offsWidthPoints;
            posName.Y = m_textFieldHeight / 2 * inv;
            posPoints.X = -fDistX - offsWidthName;
            posPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         else if (textLocation == FieldLocation.Right)
         {
            posName.X = fDistX + offsWidthName;
            posName.Y = m_textFieldHeight / 2 * inv;
            posPoints.X = fDistX + offsWidthPoints;
            posPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         Vector2 vecX;

         // calculate names distance
         vecX = posName;
         rDistName = vecX.Length();

         // calculate name angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAngleName);

         // calculate points distance
         vecX = posPoints;
         rDistPoints = vecX.Length();

         // calculate points angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAnglePoints);
      }

      /// <summary>
      /// Offsets for centred fields: stacked layouts keep both fields on the icon's vertical axis,
      /// side-by-side layouts split them half a field to each side.
      /// </summary>
      private void CalcPointsDistAndAngleCenter(FieldLocation textLocation, 
                                                FieldLayout fieldLayout,
                                                int distX, 
                                                int distY,
                                                out float rDistName,
                                                out float rAngleName,
                                                out float rDistPoints,
                                                out float rAnglePoints
                                               )
      {
         float fDistX = distX + 0.5f;
         float fDistY = distY + 0.5f;

         // offs = offset
         float offsXName = 0; ;
         float offsYName = 0;
         float offsXPoints = 0;
         float offsYPoints = 0;
         float offsWidthName = 0;
         float offsWidthPoints = 0;

         // inverse points and name order (for below cases)
         float inv = 1f;

         switch (fieldLayout)
         {
            // name above points
            case FieldLayout.NameAbovePoints:               
               // Example for Above with defaults: name at (0, 62.5 + 34 - 4) = (0, 92.5) and
               // points at (0, 58.5), so the name is one field height higher.
               offsYName = m_textFieldHeight;
               break;

            // name below points
            case FieldLayout.NameBelowPoints:
               offsYPoints = m_textFieldHeight;
               inv = -1;
               break;

            // name before points
            case FieldLayout.NameBeforePoints:
               // Name left of centre at -128 and points right at +128, so the pair is centred over
               // or under the icon.
               offsXName = -(m_textFieldWidth / 2);
               offsXPoints = (m_textFieldWidth / 2);
               offsWidthPoints = m_textFieldWidth;
               inv = 0;
               break;

            // name after points
            case FieldLayout.NameAfterPoints:
               offsXName = m_textFieldWidth / 2;
               offsXPoints = -(m_textFieldWidth / 2);
               offsWidthName = m_textFieldWidth;
               inv = 0;
               break;
         }

         // calc final position depending on location
         Vector2 posName = Vector2.Zero;
         Vector2 posPoints = Vector2.Zero;

         // Above keeps the 4-unit overlap used by the other alignments.
         if (textLocation == FieldLocation.Above)
         {
            int overlap = 4;
            posName.X = offsXName;
            posName.Y = fDistY + offsYName - overlap;
            posPoints.X = offsXPoints;
            posPoints.Y = fDistY + offsYPoints - overlap;
         }

         else if (textLocation == FieldLocation.Below)
         {
            posName.X = offsXName;
            posName.Y = -(fDistY + offsYPoints);
            posPoints.X = offsXPoints;
            posPoints.Y = -(fDistY + offsYName);
         }

         else if (textLocation == FieldLocation.Left)
         {
            // Same width offsets as the other alignments, since Left and Right ignore the X
            // offsets chosen above.
            posName.X = -fDistX - offsWidthPoints;
            posName.Y = m_textFieldHeight / 2 * inv;
            posPoints.X = -fDistX - offsWidthName;
            posPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         else if (textLocation == FieldLocation.Right)
         {
            posName.X = fDistX + offsWidthName;
            posName.Y = m_textFieldHeight / 2 * inv;
            posPoints.X = fDistX + offsWidthPoints;
            posPoints.Y = -(m_textFieldHeight / 2) * inv;
         }

         Vector2 vecX;

         // calculate names distance
         vecX = posName;
         // Zero offsets give distance 0; the angle then comes from SafeVectorToAngle for a zero
         // vector.
         rDistName = vecX.Length();

         // calculate name angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAngleName);

         // calculate points distance
         vecX = posPoints;
         rDistPoints = vecX.Length();

         // calculate points angle
         MathHelperEx.SafeVectorToAngle(ref vecX, out rAnglePoints);
      }

      private void DEBUG_DrawRotation(TransitionValue angle, TransitionValue distance)
      {
         // rotation: draw diagonal
         Vector3 position = m_transition.Position;
         float ang = angle.Value;
         float dist = distance.Value;
         Vector2 posOff = new Vector2((float)Math.Cos(ang) * dist, (float)Math.Sin(ang) * dist);

         GraphicsDevice dev = m_baseServices.Device;
         Viewport view = dev.Viewport;
         int screencenterX = view.Width / 2;
         int screencenterY = view.Height / 2;

         VertexPositionColor[] fractionVertices = new VertexPositionColor[2];
         fractionVertices[0].Position.X = position.X;
         fractionVertices[0].Position.Y = position.Y;
         fractionVertices[0].Position.Z = -5;
         fractionVertices[1].Position.X = position.X + posOff.X;
         fractionVertices[1].Position.Y = position.Y + posOff.Y;
         fractionVertices[1].Position.Z = -5;

         // enqueue stroke line
         dev.RenderState.DepthBufferEnable = false;
         BasicEffect fractionEffect = new BasicEffect(dev);
         fractionEffect.Projection = Matrix.CreateOrthographic(view.Width, view.Height, 1, 100);
         fractionEffect.World = Matrix.Identity;
         fractionEffect.View = Matrix.Identity;
         dev.VertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexElements);
         fractionEffect.TextureEnabled = false;
         fractionEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
         fractionEffect.Begin();
         foreach (EffectPass pass in fractionEffect.CurrentTechnique.Passes)
         {
            pass.Begin();
            dev.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, fractionVertices, 0, fractionVertices.Length - 1);
            pass.End();
         }
         fractionEffect.End();
      }

      private void DEBUG_DrawSpriteBatchRect(Rectangle rect)
      {
         GraphicsDevice dev = m_baseServices.Device;
         Viewport view = dev.Viewport;
         int screencenterX = view.Width / 2;
         int screencenterY = view.Height / 2;

         VertexPositionColor[] fractionVertices = new VertexPositionColor[5];
         fractionVertices[0].Position.X = rect.Left - screencenterX;
         fractionVertices[0].Position.Y = screencenterY - rect.Top;
         fractionVertices[0].Position.Z = -5;
         fractionVertices[1].Position.X = rect.Right - screencenterX;
         fractionVertices[1].Position.Y = screencenterY - rect.Top;
         fractionVertices[1].Position.Z = -5;
         fractionVertices[2].Position.X = rect.Right - screencenterX;
         fractionVertices[2].Position.Y = screencenterY - rect.Bottom;
         fractionVertices[2].Position.Z = -5;
         fractionVertices[3].Position.X = rect.Left - screencenterX;
         fractionVertices[3].Position.Y = screencenterY - rect.Bottom;
         fractionVertices[3].Position.Z = -5;
         fractionVertices[4].Position.X = rect.Left - screencenterX;
         fractionVertices[4].Position.Y = screencenterY - rect.Top;
         fractionVertices[4].Position.Z = -5;
    
         // enqueue stroke line
         dev.RenderState.DepthBufferEnable = false;
         BasicEffect fractionEffect = new BasicEffect(dev);
         fractionEffect.Projection = Matrix.CreateOrthographic(view.Width, view.Height, 1, 100);
         fractionEffect.World = Matrix.Identity;
         fractionEffect.View = Matrix.Identity;
         dev.VertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexElements);
         fractionEffect.TextureEnabled = false;
         fractionEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
         fractionEffect.Begin();
         foreach (EffectPass pass in fractionEffect.CurrentTechnique.Passes)
         {
            pass.Begin();
            dev.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, fractionVertices, 0, fractionVertices.Length - 1);
            pass.End();
         }
         fractionEffect.End();
      }      

      /// <summary>
      /// Maps the per-field alignment to the text field's own enum; any value outside Right and
      /// Center maps to Left.
      /// </summary>
      public TextRect.TextAlignment ToTextRectTextAlignment(InternalFieldAlignment alignment)
      {
         switch (alignment)
         {
            case InternalFieldAlignment.Right:
               return TextRect.TextAlignment.Right;

            case InternalFieldAlignment.Center:
               return TextRect.TextAlignment.Center;

            case InternalFieldAlignment.Left:
            default:
               return TextRect.TextAlignment.Left;
         }
      }

      /// <summary>
      /// Identifies the owner and used to avoid transitions when
      /// the component changes the tile it's bound to for a short while.
      /// </summary>
      public int OwnerId
      {
         set { m_transition.OwnerId = value; }
         get { return m_transition.OwnerId; }
      }

      /// <summary>
      /// Identifies the state. If the user sets a new position and scale,
      /// the transition state checkes whether the state is equal the the one
      /// in the buffers. In this case no transition is happening and the
      /// current state is taken over.
      /// </summary>
      public int OwnerValue
      {
         set { m_transition.OwnerValue = value; }
         get { return m_transition.OwnerValue; }
      }

      /// <summary>
      /// Color of the tile's texture. Color.WHITE means, that all
      /// components on the target image will be multiplied by 1.
      /// (0.5 results in half the color)
      /// </summary>
      public Vector4 Color
      {
         set { m_transition.Color = value; }
         get { return m_transition.Color; }
      }

      /// <summary>
      /// Overlay color for the tile's texture.
      /// </summary>
      public Vector4 ColorOverlay
      {
         set { m_transition.ColorOverlay = value; }
         get { return m_transition.ColorOverlay; }
      }

      /// <summary>
      /// Rotation angle parameters.
      /// X: Rotation about the x axis.
      /// Y: Rotation about the y axis.
      /// Z: Rotation about the z axis.
      /// 
      /// One whole circle are 360° or 2 * PI rad 
      /// respectivly.
      /// </summary>
      public Vector3 Angle
      {
         set { m_transition.Angle = value; }
         get { return m_transition.Angle; }
      }

      /// <summary>
      /// The actual position used for 3D rendering.
      /// </summary>
      protected Vector3 ActualPosition
      {
         set { m_transition.ActualPosition = value; }
         get { return m_transition.ActualPosition; }
      }

      /// <summary>
      /// Writes ActualValue of the points field's distance and angle transitions for subclasses,
      /// alongside the Value that CalcLayout sets on every Update.
      /// </summary>
      protected float ActualTextField2Distance
      {
         set { m_transitionStateTextDistanceField2.ActualValue = value; }
         get { return m_transitionStateTextDistanceField2.ActualValue; }
      }

      protected float ActualField2Angle
      {
         set { m_transitionStateTextAngleField2.ActualValue = value; }
         get { return m_transitionStateTextAngleField2.ActualValue; }
      }

      /// <summary>
      /// The position of the tile. For 3D rendering, calculations are
      /// done on the axis as follows:
      ///
      /// For x values increasing from -x to +max_x we go from the left
      /// side to the right side of the playground.
      ///
      /// For y values increasing from -y to +max_y we go from the down
      /// side slightly into spacial view up higher towards the top of
      /// the screen.
      /// 
      /// For z values increasing from -z to +max_z we go from
      /// the player behind the radial ground directly to the map.
      /// </summary>
      public Vector3 Position
      {
         get { return m_transition.Position; }
         set { m_transition.Position = value; }
      }

      /// <summary>
      /// Position converted between world units and screen pixels through MathHelperEx, using the
      /// current viewport.
      /// </summary>
      public Vector2 ScreenSpacePosition
      {
         get
         {
            Vector3 pos3d = m_transition.Position;
            Viewport viewPort = m_baseServices.Device.Viewport;
            Vector2 pos2d = new Vector2(pos3d.X, pos3d.Y);
            MathHelperEx.ToScreenSpace(viewPort.Width, viewPort.Height, ref pos2d, out pos2d);
            return pos2d;
         }
         set
         {
            Vector2 pos2d;
            Viewport viewPort = m_baseServices.Device.Viewport;
            // The setter always sets Z to 0, dropping any depth given through Position.
            MathHelperEx.FromScreenSpace(viewPort.Width, viewPort.Height, ref value, out pos2d);
            m_transition.Position = new Vector3(pos2d.X, pos2d.Y, 0);
         }
      }

      /// <summary>
      /// Size of the dialog.
      /// </summary>
      public Vector3 Scale
      {
         set { m_transition.Scale = value; }
         get { return m_transition.Scale; }
      }

      /// <summary>
      /// Component-wise product with the shared transition Color; a Color of (1, 1, 1, 0.5) halves
      /// every layer's alpha.
      /// </summary>
      private Vector4 ToColor(Vector4 col)
      {
         return new Vector4(
            m_transition.Color.X * col.X,
            m_transition.Color.Y * col.Y,
            m_transition.Color.Z * col.Z,
            m_transition.Color.W * col.W);
      }
   }
}

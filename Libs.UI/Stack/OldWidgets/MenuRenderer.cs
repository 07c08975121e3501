/*
 * Measures, animates and draws a vertical text menu with a fixed row pitch. CalcDimensions gives
 * the pixel size a menu needs. Update sets each item's color, alpha and scale every frame and
 * makes the focused item pulse between 1.0 and 0.9. RenderMenu draws, in one sprite batch, each
 * item's trailing old captions and then the caption itself with a drop shadow. The renderer's
 * Alpha reaches the items only through Update, so Update has to run for a change to Alpha to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Libs.UI.Stack.OldWidgets
{
    /// <summary>
    /// メニューを描画する。
    /// </summary>
    public class MenuRenderer
    {
        /// <summary>
        /// Vertical distance in pixels between the tops of consecutive rows.
        /// </summary>
        const int Y_SPACING = 40;

        MenuManager m_menuMgr;
        SpriteBatch m_spriteBatch;
        SpriteFont m_font;
        float m_alpha;
        /// <summary>
        /// Which way the focused item's pulse last went. It flips each time the item's scale
        /// animation completes.
        /// </summary>
        bool m_bScaleDown;

        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        public SpriteFont Font { get { return m_font; } }

        /// <param name="menuMgr">メニュー</param>
        public MenuRenderer(
            MenuManager menuMgr,
            GraphicsDevice graphicsDevice,
            SpriteBatch spriteBatch,
            ContentManager contentManager)
        {
            m_menuMgr = menuMgr;
            m_spriteBatch = spriteBatch;
            m_font = contentManager.Load<SpriteFont>("Fonts/Pesca");
        }

        /// <summary>
        /// メニューのための画面の大きさ(x方向、y方向)を計算する。
        /// </summary>
        public void CalcDimensions(MenuList menu, out int rPixelWidth, out int rPixelHeight)
        {
            rPixelWidth = 0;
            rPixelHeight = 0;
            float yPitch = 0;
            // Height is the pitch times the item count no matter what the captions hold, so three
            // items give 120. Width is the widest caption, rounded. An empty menu gives 0 by 0,
            // and a null caption adds height but no width.
            for (int idx = 0; idx < menu.Count(); idx++)
            {
                MenuItem item = menu.ItemAt(idx);
                string strCaption = item.Caption();
                Vector2 frameSize;
                if (strCaption != null)
                {
                    frameSize = m_font.MeasureString(strCaption);
                }
                else
                {
                    frameSize = Vector2.Zero;
                }
                yPitch += Y_SPACING;

                if (frameSize.X >= rPixelWidth)
                {
                    rPixelWidth = (int)System.Math.Round(frameSize.X);
                }
            }
            rPixelHeight = (int)System.Math.Round(yPitch);
        }

        /// <summary>
        ///  時系列処理を実行する
        /// </summary>
        public void Update(MenuList menu)
        {
            if (menu != null)
            {
                // An alpha below 0.99 is treated as a fade in progress and is passed to every item
                // together with the flag.
                bool bFadeInOut = m_alpha < 0.99f;
                Vector3 colorFocused = new Vector3(1, 1, 1);
                // The focused item is white and all the others are yellow.
                Vector3 colorNotFocused = new Vector3(1, 1, 0);


                int itemIndex;
                MenuItem keyItem = menu.CurrentItem(out itemIndex);
                for (int idx = 0; idx < menu.Count(); idx++)
                {
                    MenuItem menuItem = menu.ItemAt(idx);
                    menuItem.Color = (menuItem == keyItem) ? colorFocused : colorNotFocused;
                    menuItem.SetAlpha(bFadeInOut, m_alpha);
                    // Unfocused items are reset to full scale, so only the focused item pulses.
                    if (menuItem != keyItem)
                    {
                        menuItem.Scale = 1.0f;
                    }
                    menuItem.Update();
                }
                if (keyItem != null)
                {
                    // Each time the focused item's scale animation completes, its scale is set to
                    // the other of 0.9 and 1.0, which keeps the pulse going.
                    if (keyItem.IsScaleCompleted())
                    {
                        if (m_bScaleDown)
                        {
                            keyItem.Scale = 1.0f;
                            m_bScaleDown = false;
                        }
                        else
                        {
                            keyItem.Scale = 0.9f;
                            m_bScaleDown = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 画面を描画する。
        /// </summary>
        public void RenderMenu(MenuList menu, int xOffset, int yOffset)
        {
            if (menu == null)
            {
                return;
            }

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            int itemIndex;
            MenuItem.OldItems[] bgItems;
            int bgItemsCount;

            Vector2 frameSize = Vector2.Zero;
            MenuItem keyItem = menu.CurrentItem(out itemIndex);

            for (int idx = 0; idx < menu.Count(); idx++)
            {
                // 現在あるMenuItem
                MenuItem item = menu.ItemAt(idx);
                item.GetOldItems(out bgItems, out bgItemsCount);

                // 古い選択アイテム
                if (bgItems != null && bgItemsCount >= 0)
                {
                    for (int oldIdx = 0; oldIdx < bgItemsCount; oldIdx++)
                    {
                        MenuItem.OldItems oldItem = bgItems[oldIdx];
                        Color itemColor = new Color(oldItem.Color.Value);
                        float itemScale = oldItem.Scale.Value;
                        string strCaption = oldItem.strCaption;

                        if (strCaption != null)
                        {
                            // The origin is at the left edge and half the text height, and the
                            // position adds the same half height. Scaling therefore shrinks toward
                            // the row's vertical middle. For example, with text 30 high, row 2 and
                            // yOffset 100, the origin is (0, 15) and the position y is 195, so at
                            // scale 1 the top lands at 180, which is 100 + 2 * 40.
                            frameSize = m_font.MeasureString(oldItem.strCaption);
                            frameSize.X = 0;
                            frameSize.Y = frameSize.Y / 2;
                            m_spriteBatch.DrawString(
                                m_font,
                                strCaption,
                                new Vector2((float)xOffset, frameSize.Y + yOffset + idx * Y_SPACING),
                                itemColor,
                                0.0f,
                                frameSize,
                                itemScale,
                                SpriteEffects.None,
                                0);
                        }
                    }
                }

                // 描画アイテム
                Vector3 itemColor3 = item.Color;
                float itemScale2 = item.Scale;

                Color color = new Color(itemColor3.X, itemColor3.Y, itemColor3.Z, item.Alpha);
                Color colorShadow = new Color(0, 0, 0, item.Alpha);
                string strCaption2 = item.Caption();
                if (strCaption2 != null)
                {
                    frameSize = m_font.MeasureString(strCaption2);
                    frameSize.X = 0;
                    frameSize.Y = frameSize.Y / 2;
                    // The shadow is drawn first, in black at the item's alpha, 2 pixels right and
                    // down, so the colored caption drawn next lies over it. Old captions were
                    // drawn earlier, so the current caption is on top of them too.
                    m_spriteBatch.DrawString(
                        m_font,
                        strCaption2,
                        new Vector2((float)(xOffset + 2), frameSize.Y + 2 + yOffset + idx * Y_SPACING),
                        colorShadow,
                        0.0f,
                        frameSize,
                        itemScale2,
                        SpriteEffects.None,
                        0);
                    m_spriteBatch.DrawString(
                        m_font,
                        strCaption2,
                        new Vector2((float)xOffset, frameSize.Y + yOffset + idx * Y_SPACING),
                        color,
                        0.0f,
                        frameSize,
                        itemScale2,
                        SpriteEffects.None,
                        0);
                }
            }
            m_spriteBatch.End();
        }
    }
}

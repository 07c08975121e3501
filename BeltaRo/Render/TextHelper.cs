/*
 * Draws text with a 2-pixel black drop shadow, optionally beside a button texture, placed inside a
 * rectangle. The RenderString family shrinks text to fit the rectangle and draws into a
 * SpriteBatch the caller has already begun. The Draw* helpers call Begin/End themselves, so they
 * must be called while no Begin/End pair is open on that batch. The two- and three-button layouts
 * split the area into slots and pass each slot to the left, right or centered single-button
 * helpers. All placement comes from font.MeasureString, with integer casts that truncate
 * fractional pixels.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.Render
{
  /// <summary>
  /// Has no fields or state; every member is static, so calls are independent of each other.
  /// </summary>
  public class TextHelper
  {
    /// <summary>
    /// Draws str with its top edge on constraintsRect.Y, shrinking it to fit the rectangle. It
    /// makes no Begin/End calls, so it must run between the caller's Begin and End.
    /// </summary>
    public static void RenderString(SpriteBatch spriteBatch, SpriteFont font, string str, Color color, 
      Rectangle constraintsRect, bool bLeftAlign)
    {
      float maxWidth = constraintsRect.Width;
      float maxHeight = constraintsRect.Height;

      //Maintain aspect:
      Vector2 strMeasures = font.MeasureString(str);
      // Starting at 1 means text that already fits is drawn at its natural size; the scale can
      // only go down, never up.
      Vector2 textScale = Vector2.One;

      // Each axis is scaled on its own and only when it overflows: text 300 px wide in a 200 px
      // rect gets X scale 0.667, while Y stays 1 if the height fits, so the glyphs get narrower.
      if (strMeasures.X > maxWidth)
        textScale.X = maxWidth / strMeasures.X;

      if (strMeasures.Y > maxHeight)
        textScale.Y = maxHeight / strMeasures.Y;

      //Adjust for bLeftAlign
      Vector2 pos;
      
      // For right alignment the scaled width is used: with Right = 600 and scaled width 200,
      // drawing starts at x = 400, so the text ends flush with the right edge.
      if (bLeftAlign == true)
        pos = new Vector2(constraintsRect.X, constraintsRect.Y);
      else
        pos = new Vector2(constraintsRect.Right - strMeasures.X * textScale.X, constraintsRect.Y);


      // Draw the shadow
      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      // The shadow uses the same scale as the text but sits 2 px right and 2 px down, in unscaled
      // screen pixels.
      Vector2 shadowPos = pos;
      shadowPos.X += 2;
      shadowPos.Y += 2;
      spriteBatch.DrawString(font, str, shadowPos, shadowColor, 0, Vector2.Zero, textScale,
        SpriteEffects.None, 0);

      // The main text is drawn after the shadow so it lands on top of it.
      spriteBatch.DrawString(font, str, pos, color, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
    }


    /// <summary>
    /// Same layout and scaling as the string overload, but it takes a StringBuilder, which
    /// MeasureString and DrawString accept directly.
    /// </summary>
    public static void RenderString(SpriteBatch spriteBatch, SpriteFont font, StringBuilder str, 
      Color color, Rectangle constraintsRect, bool bLeftAlign)
    {
      float maxWidth = constraintsRect.Width;
      float maxHeight = constraintsRect.Height;

      //Maintain aspect:
      Vector2 strMeasures = font.MeasureString(str);
      Vector2 textScale = Vector2.One;

      if (strMeasures.X > maxWidth)
        textScale.X = maxWidth / strMeasures.X;

      if (strMeasures.Y > maxHeight)
        textScale.Y = maxHeight / strMeasures.Y;

      //Adjust for bLeftAlign
      Vector2 pos;

      if (bLeftAlign == true)
        pos = new Vector2(constraintsRect.X, constraintsRect.Y);
      else
        pos = new Vector2(constraintsRect.Right - strMeasures.X * textScale.X, constraintsRect.Y);


      // Draw the shadow
      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      Vector2 shadowPos = pos;
      shadowPos.X += 2;
      shadowPos.Y += 2;
      spriteBatch.DrawString(font, str, shadowPos, shadowColor, 0, Vector2.Zero, textScale,
        SpriteEffects.None, 0);

      spriteBatch.DrawString(font, str, pos, color, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
    }

    /// <summary>
    /// Centers str in both axes inside constraintsRect, after the same per-axis shrink-to-fit as
    /// RenderString; it also needs a batch the caller has already begun.
    /// </summary>
    public static void RenderCenteredString(SpriteBatch spriteBatch, SpriteFont font, string str, 
      Color color, Rectangle constraintsRect)
    {
      float maxWidth = constraintsRect.Width;
      float maxHeight = constraintsRect.Height;

      //Maintain aspect:
      Vector2 strMeasures = font.MeasureString(str);
      Vector2 textScale = Vector2.One;

      if (strMeasures.X > maxWidth)
        textScale.X = maxWidth / strMeasures.X;

      if (strMeasures.Y > maxHeight)
        textScale.Y = maxHeight / strMeasures.Y;

      // The centering uses the scaled size: a rect at X = 100, width 400, with text scaled to 200
      // wide gives x = 100 + (400 - 200) / 2 = 200.
      Vector2 pos = new Vector2(
        constraintsRect.X + (constraintsRect.Width - strMeasures.X * textScale.X) / 2.0f,
        constraintsRect.Y + (constraintsRect.Height - strMeasures.Y * textScale.Y) / 2.0f);


      // Draw the shadow
      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      Vector2 shadowPos = pos;
      shadowPos.X += 2;
      shadowPos.Y += 2;
      spriteBatch.DrawString(font, str, shadowPos, shadowColor, 0, Vector2.Zero, textScale,
        SpriteEffects.None, 0);

      spriteBatch.DrawString(font, str, pos, color, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
    }

    /// <summary>
    /// Centers str horizontally across the span from 0 to screenWidth, with its top at yPos. It
    /// opens and closes its own AlphaBlend batch.
    /// </summary>
    public static void DrawCenteredText(SpriteBatch spriteBatch, SpriteFont font, int yPos, int screenWidth, string str, Color color, 
      int yAdjust)
    {
      Vector2 strDimensions = font.MeasureString(str);

      // With screenWidth 1280 and text 301 px wide, xPos = (int)489.5 = 489; the cast truncates
      // the fraction.
      int xPos = (int) ((screenWidth - strDimensions.X) / 2);

      Vector2 pos = new Vector2(xPos, yPos);

      // Draw the menu:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);  

      // Draw the shadow
      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      // Draws the shadow first at the offset position and then moves back, so the main text lands
      // on the computed position on top of its shadow.
      pos.X += 2;
      pos.Y += 2;
      spriteBatch.DrawString(font, str, pos, shadowColor);

      pos.X -= 2;
      pos.Y -= 2;
      spriteBatch.DrawString(font, str, pos, color);

      spriteBatch.End();
    }

    //Parameter: yAdjust - # of pixels to shift the text down.  This is to adjust to fonts easier so 
    //           the user doesn't need to do it on a config file.
    public static void DrawCenteredText(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, 
      string str, Color color, int yAdjust)
    {
      // Centers str inside screenArea in both axes, shifts it down by yAdjust, and wraps the
      // drawing in its own Begin/End.
      Vector2 strDimensions = font.MeasureString(str);

      //Vertically center the text:
      int yPos = (int)((screenArea.Height - strDimensions.Y) / 2) + yAdjust;

      //Horizontally center the text:
      int xPos = screenArea.X + (int)((screenArea.Width - strDimensions.X) / 2);

      //Calculate vertical location:
      int yLoc = screenArea.Y + yPos;

      // Example: area (100, 50, 400, 60) with text 200×30 and yAdjust 2 gives xPos = 100 + 100 =
      // 200 and yLoc = 50 + 15 + 2 = 67.
      Vector2 pos = new Vector2(xPos, yLoc);

      // Draw the menu:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      // Draw the shadow
      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      pos.X += 2;
      pos.Y += 2;
      spriteBatch.DrawString(font, str, pos, shadowColor);

      pos.X -= 2;
      pos.Y -= 2;
      spriteBatch.DrawString(font, str, pos, color);

      spriteBatch.End();
    }

    /// <summary>
    /// Puts the button square at the left edge of screenArea with the text right after it, each
    /// centered vertically on its own. Either texBtn or str may be null, and that part is then
    /// skipped.
    /// </summary>
    public static void DrawLeftBtnAndText(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, Texture2D texBtn, int btnSize,
      string str, Color color, int yAdjust)
    {
      // A null string measures as zero, which keeps the layout math below valid when only the
      // button is shown.
      Vector2 strDimensions = (str != null) ? font.MeasureString(str) : Vector2.Zero;

      //Vertically center the text and the button:
      int yBtn = (screenArea.Height - btnSize) / 2;
      // The button and the text are centered separately: in a 60 px tall area, a 32 px button sits
      // 14 px down, and 30 px tall text sits 15 + yAdjust px down.
      int yPos = (int)((screenArea.Height - strDimensions.Y) / 2) + yAdjust;

      //Calculate vertical location:
      int btnYLoc = screenArea.Y + yBtn;
      int strYLoc = screenArea.Y + yPos;

      Rectangle btnRect = new Rectangle(screenArea.X, btnYLoc, btnSize, btnSize);
      // The text starts right where the button square ends. The slot is still reserved when texBtn
      // is null, so the text keeps the same x either way.
      Vector2 strPos = new Vector2(screenArea.X + btnRect.Width, strYLoc);

      //Begin drawing:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      // The button texture is tinted with the same color as the text.
      if (texBtn != null)
        spriteBatch.Draw(texBtn, btnRect, color);

      if (str != null)
      {
        // Draw the shadow
        Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

        strPos.X += 2;
        strPos.Y += 2;
        spriteBatch.DrawString(font, str, strPos, shadowColor);

        strPos.X -= 2;
        strPos.Y -= 2;
        spriteBatch.DrawString(font, str, strPos, color);
      }

      spriteBatch.End();
    }

    /// <summary>
    /// Centers the button and the text as one group inside screenArea. Unlike the left and right
    /// helpers, it has no null checks on str or texBtn.
    /// </summary>
    public static void DrawCenteredBtnAndText(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, Texture2D texBtn, int btnSize,
      string str, Color color, int yAdjust)
    {
      // The group width is the text width plus btnSize. With area X = 0, width 400, text 100 and
      // btnSize 32, xBtn = (400 - 132) / 2 = 134 and the text starts at 166.
      Vector2 strDimensions = font.MeasureString(str);

      //Vertically center the text and the button:
      int yBtn = (screenArea.Height - btnSize) / 2;
      int yPos = (int)((screenArea.Height - strDimensions.Y) / 2) + yAdjust;

      //Horizontally center them both:
      int xBtn = screenArea.X + (int)((screenArea.Width - strDimensions.X - btnSize) / 2);

      //Calculate vertical location:
      int btnYLoc = screenArea.Y + yBtn;
      int strYLoc = screenArea.Y + yPos;

      Rectangle btnRect = new Rectangle(xBtn, btnYLoc, btnSize, btnSize);
      // The text follows right after the button, just as in DrawLeftBtnAndText.
      Vector2 strPos = new Vector2(xBtn + btnRect.Width, strYLoc);

      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      // Draw the menu:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      //Shadow:
      strPos.X += 2;
      strPos.Y += 2;
      spriteBatch.DrawString(font, str, strPos, shadowColor);

      //Back to normal:
      strPos.X -= 2;
      strPos.Y -= 2;

      //Write the text and draw the texture:
      spriteBatch.Draw(texBtn, btnRect, color);
      spriteBatch.DrawString(font, str, strPos, color);

      spriteBatch.End();
    }

    /// <summary>
    /// Lays out str1, then the button, then str2 on one line, and centers the whole group in
    /// screenArea.
    /// </summary>
    public static void DrawCenteredBtnAndText(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, string str1,
      Texture2D texBtn, int btnSize, string str2, Color color, int yAdjust)
    {
      Vector2 strDimensions1 = font.MeasureString(str1);
      Vector2 strDimensions2 = font.MeasureString(str2);

      // Both strings share one vertical position, based on the taller of the two, so their tops
      // line up even when their heights differ.
      int textHeight = (int) Math.Max(strDimensions1.Y, strDimensions2.Y);

      //Vertically center the text and the button:
      int yBtn = (screenArea.Height - btnSize) / 2;
      int yPos = (int)((screenArea.Height - textHeight) / 2) + yAdjust;

      //Horizontally center them both:
      int xPos = screenArea.X + (int)((screenArea.Width - strDimensions1.X - strDimensions2.X - btnSize) / 2);

      //Calculate vertical locations:
      int btnYLoc = screenArea.Y + yBtn;
      int strYLoc = screenArea.Y + yPos;

      //Figure out possitions:
      float pos = xPos;

      // Walks a running x from left to right: str1 starts at xPos, the button at xPos + width of
      // str1, and str2 right after the button.
      Vector2 strPos1 = new Vector2(pos, strYLoc);
      pos += strDimensions1.X;

      Rectangle btnRect = new Rectangle((int)pos, btnYLoc, btnSize, btnSize);
      pos += btnRect.Width;

      Vector2 strPos2 = new Vector2(pos, strYLoc);


      Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

      // Draw the menu:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      //Draw the shadow
      strPos1.X += 2;
      strPos1.Y += 2;

      strPos2.X += 2;
      strPos2.Y += 2;

      // Both shadows are drawn before either main string, so a shadow never covers the other
      // string's text.
      spriteBatch.DrawString(font, str1, strPos1, shadowColor);
      spriteBatch.DrawString(font, str2, strPos2, shadowColor);

      //Back to normal position:
      strPos1.X -= 2;
      strPos1.Y -= 2;

      strPos2.X -= 2;
      strPos2.Y -= 2;

      //Draw the strings and the texture:
      spriteBatch.DrawString(font, str1, strPos1, color);
      spriteBatch.Draw(texBtn, btnRect, color);
      spriteBatch.DrawString(font, str2, strPos2, color);

      spriteBatch.End();
    }

    /// <summary>
    /// Aligns the button and the text to the right edge of screenArea, with the button placed just
    /// left of the text. Either one may be null and is then skipped.
    /// </summary>
    public static void DrawRightBtnAndText(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, Texture2D texBtn, int btnSize,
      string str, Color color, int yAdjust)
    {
      // With str null, its width is zero, so the button sits flush against the right edge.
      Vector2 strDimensions = (str != null) ? font.MeasureString(str) : Vector2.Zero;

      //Vertically center the text and the button:
      int yBtn = (screenArea.Height - btnSize) / 2;
      int yPos = (int)((screenArea.Height - strDimensions.Y) / 2) + yAdjust;

      //Horizontally align them both to the right:
      int xBtn = screenArea.X + (int) (screenArea.Width - strDimensions.X - btnSize);

      //Calculate vertical location:
      int btnYLoc = screenArea.Y + yBtn;
      int strYLoc = screenArea.Y + yPos;

      // Example: area X = 0, width 1200, text 150, btnSize 32 gives xBtn = 1018 and the text from
      // 1050 to 1200.
      Rectangle btnRect = new Rectangle(xBtn, btnYLoc, btnSize, btnSize);
      Vector2 strPos = new Vector2(xBtn + btnRect.Width, strYLoc);

      //Begin drawing:
      spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      if (texBtn != null)
        spriteBatch.Draw(texBtn, btnRect, color);

      if (str != null)
      {
        Color shadowColor = new Color(0, 0, 0, (int)color.A);  //Black with original's alpha

        //Shadow:
        strPos.X += 2;
        strPos.Y += 2;
        spriteBatch.DrawString(font, str, strPos, shadowColor);

        //Back to normal:
        strPos.X -= 2;
        strPos.Y -= 2;

        spriteBatch.DrawString(font, str, strPos, color);
      }

      spriteBatch.End();
    }

    /// <summary>
    /// Draws one button and text group on the left and another on the right of a single row, inset
    /// by xSafe on both sides; each group has its own color.
    /// </summary>
    public static void Draw2BtnStrings(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Color col1, Texture2D texBtn2, string str2, Color col2, int xSafe, int yAdjust)
    {
      Rectangle entireRect = screenArea;
      // The horizontal inset is applied on both sides: X = 0, width 1280, xSafe 64 gives a rect
      // from 64 to 1216.
      entireRect.X = screenArea.X + xSafe;
      entireRect.Width = screenArea.Width - 2 * xSafe;

      //Draw left:
      DrawLeftBtnAndText(spriteBatch, font, entireRect, texBtn1, btnSize, str1, col1, yAdjust);

      //Draw right:
      DrawRightBtnAndText(spriteBatch, font, entireRect, texBtn2, btnSize, str2, col2, yAdjust);
    }

    /// <summary>
    /// Same as the overload above, but both groups share one color.
    /// </summary>
    public static void Draw2BtnStrings(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Texture2D texBtn2, string str2, Color col, int xSafe, int yAdjust)
    {
      Rectangle entireRect = screenArea;
      entireRect.X = screenArea.X + xSafe;
      entireRect.Width = screenArea.Width - 2 * xSafe;

      //Draw left:
      DrawLeftBtnAndText(spriteBatch, font, entireRect, texBtn1, btnSize, str1, col, yAdjust);

      //Draw right:
      DrawRightBtnAndText(spriteBatch, font, entireRect, texBtn2, btnSize, str2, col, yAdjust);
    }

    /// <summary>
    /// Draws up to four button and text groups in two rows, with a left column and a right column.
    /// A group is drawn only when both its texture and its string are non-null.
    /// </summary>
    public static void Draw2BtnStrings2(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Texture2D texBtn2, string str2, 
      Texture2D texBtn3, string str3, Texture2D texBtn4, string str4,
      Color col, int xSafe, int yAdjust)
    {
      // Each row gets half the height. Rectangle is a struct, so changing the parameter here does
      // not affect the caller's value.
      screenArea.Height /= 2;

      int left = (str2 != null) ? (int)font.MeasureString(str2).X : 0;
      left += (texBtn2 != null) ? btnSize : 0;

      int right = (str4 != null) ? (int)font.MeasureString(str4).X : 0;
      right += (texBtn4 != null) ? btnSize : 0;

      // The right column's x comes from the wider of its two entries, so both right entries start
      // at the same x and the wider one ends at the safe edge. The widths count a string or a
      // texture even when its partner is null.
      int margin = Math.Max(left, right);

      int x = screenArea.X + xSafe;

      // Upper Row.
      if (texBtn1 != null && str1 != null)
      {
        screenArea.X = x;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn1, btnSize, str1, col, yAdjust);
      }

      if (texBtn2 != null && str2 != null)
      {
        // Example: X = 0, xSafe 40, width 1280 and margin 232 give 40 + 1280 - 80 - 232 = 1008, so
        // the widest right entry ends at 1240.
        screenArea.X = x + screenArea.Width - 2 * xSafe - margin;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn2, btnSize, str2, col, yAdjust);
      }

      // Moves down one half-height for the bottom row. Width is unchanged, so the right-column
      // math stays the same.
      screenArea.Y += screenArea.Height;

      // Bottom Row.
      if (texBtn3 != null && str3 != null)
      {
        screenArea.X = x;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn3, btnSize, str3, col, yAdjust);
      }


      if (texBtn4 != null && str4 != null)
      {
        screenArea.X = x + screenArea.Width - 2 * xSafe - margin;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn4, btnSize, str4, col, yAdjust);
      }
    }

    /// <summary>
    /// Same two-row layout as above, but each of the four groups has its own color.
    /// </summary>
    public static void Draw2BtnStrings2(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Color col1, Texture2D texBtn2, string str2, Color col2,
      Texture2D texBtn3, string str3, Color col3, Texture2D texBtn4, string str4, Color col4,
      int xSafe, int yAdjust)
    {
      screenArea.Height /= 2;

      int left = (str2 != null) ? (int)font.MeasureString(str2).X : 0;
      left += (texBtn2 != null) ? btnSize : 0;

      int right = (str4 != null) ? (int)font.MeasureString(str4).X : 0;
      right += (texBtn4 != null) ? btnSize : 0;

      int margin = Math.Max(left, right);

      int x = screenArea.X + xSafe;

      // Upper Row.
      if (texBtn1 != null && str1 != null)
      {
        screenArea.X = x;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn1, btnSize, str1, col1, yAdjust);
      }

      if (texBtn2 != null && str2 != null)
      {
        screenArea.X = x + screenArea.Width - 2 * xSafe - margin;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn2, btnSize, str2, col2, yAdjust);
      }

      screenArea.Y += screenArea.Height;

      // Bottom Row.
      if (texBtn3 != null && str3 != null)
      {
        screenArea.X = x;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn3, btnSize, str3, col3, yAdjust);
      }


      if (texBtn4 != null && str4 != null)
      {
        screenArea.X = x + screenArea.Width - 2 * xSafe - margin;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn4, btnSize, str4, col4, yAdjust);
      }
    }

    /// <summary>
    /// Draws up to three button and text groups on one row: left, centered and right. Each group is
    /// drawn only when both its texture and its string are non-null.
    /// </summary>
    public static void Draw3BtnStrings(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Texture2D texBtn2, string str2, Texture2D texBtn3, string str3, 
      Color col, int xSafe, int yAdjust)
    {
      //First draw left:
      if (texBtn1 != null && str1 != null)
      {
        // The left group starts at the absolute x = xSafe; screenArea's own X is overwritten, not
        // added to.
        screenArea.X = xSafe;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn1, btnSize, str1, col, yAdjust);
      }


      //Draw middle:
      if (texBtn2 != null && str2 != null)
      {
        // The middle group is centered in the span from 0 to screenArea.Width.
        screenArea.X = 0;
        DrawCenteredBtnAndText(spriteBatch, font, screenArea, texBtn2, btnSize, str2, col, yAdjust);
      }

      //Draw right:
      if (texBtn3 != null && str3 != null)
      {
        // The width is reduced only here, for the last group, so the right group ends at
        // screenArea.Width - xSafe without moving the earlier groups.
        screenArea.X = 0;
        screenArea.Width -= xSafe;
        DrawRightBtnAndText(spriteBatch, font, screenArea, texBtn3, btnSize, str3, col, yAdjust);
      }
    }

    /// <summary>
    /// Same three-slot layout as above, but each group has its own color.
    /// </summary>
    public static void Draw3BtnStrings(SpriteBatch spriteBatch, SpriteFont font, Rectangle screenArea, int btnSize,
      Texture2D texBtn1, string str1, Color col1, Texture2D texBtn2, string str2, Color col2, 
      Texture2D texBtn3, string str3, Color col3, int xSafe, int yAdjust)
    {
      //First draw left:
      if (texBtn1 != null && str1 != null)
      {
        screenArea.X = xSafe;
        DrawLeftBtnAndText(spriteBatch, font, screenArea, texBtn1, btnSize, str1, col1, yAdjust);
      }

      //Draw middle:
      if (texBtn2 != null && str2 != null)
      {
        screenArea.X = 0;
        DrawCenteredBtnAndText(spriteBatch, font, screenArea, texBtn2, btnSize, str2, col2, yAdjust);
      }

      //Draw right:
      if (texBtn3 != null && str3 != null)
      {
        screenArea.X = 0;
        screenArea.Width -= xSafe;
        DrawRightBtnAndText(spriteBatch, font, screenArea, texBtn3, btnSize, str3, col3, yAdjust);
      }
    }
  }
}

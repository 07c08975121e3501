/*
 * A widget that holds positioned strings and a font. Update defers to the base widget, and Draw
 * renders nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.UI.Stack.Render;
using BeltaRo.Transition;
using BeltaRo.UI.Widgets;

namespace Libs.UI.Stack.Render
{
    class TextList : AWidget
    {
        /// <summary>
        /// Stores the caller's list reference as given, not a copy; each entry pairs a position
        /// with its text.
        /// </summary>
        List<TextCoords> m_textList;
        SpriteFont m_font;

        public TextList(BeltaRo.UI.WindowBaseServices baseServices, List<TextCoords> textList, SpriteFont font)
            : base(baseServices)
        {
            this.m_textList = textList;
            this.m_font = font;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Draw()
        {
        }
    }
}

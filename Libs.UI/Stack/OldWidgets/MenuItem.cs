/*
 * Holds one animated menu entry: caption, colour, scale and alpha transitions, plus up to four
 * fading copies of earlier captions. Changing the caption stores the old one with the current
 * colour, alpha and scale, sets its colour alpha to transition to zero, and sets the item's own
 * alpha ActualValue to zero. Update steps every transition and drops old copies whose colour
 * transition has completed. The scale setters copy each new value onto the live old copies as
 * well, so all captions scale together.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;


namespace Libs.UI.Stack.OldWidgets
{
    public class MenuItem
    {
        #region Constants
        /// <summary>
        /// The same length is passed to the alpha transition and to each old copy's colour and
        /// scale transitions.
        /// </summary>
        private const int OLDNEW_TIME = 25;
        #endregion

        #region Field declarations
        private string m_caption;
        private TransitionVector3 m_color = new TransitionVector3(15);
        private TransitionValue m_scale = new TransitionValue(60);
        private TransitionValue m_alpha = new TransitionValue(OLDNEW_TIME);

        /// <summary>
        /// Fixed pool of four; entries below m_numOldItems are live, oldest first.
        /// </summary>
        private OldItems[] m_oldItems = new OldItems[4];
        private int m_numOldItems = 0;
        #endregion

        #region Member Properties
        public Vector3 Color { get { return m_color.Value; } set { m_color.Value = value; } }
        public float Alpha { get { return m_alpha.Value; } }
        public float Scale 
        { 
            get  { return m_scale.Value; } 
            set  
            { 
                
                for (int i = 0; i < m_numOldItems; i++)
                {
                    m_oldItems[i].Scale.Value = value;
                } 
                m_scale.Value = value; 
            } 
        }

        public bool IsScaleCompleted()
        {
            return m_scale.IsCompleted;
        }

        public float ActualScale
        {
            get { return m_scale.ActualValue; }
            set 
            {
                for (int i = 0; i < m_numOldItems; i++)
                {
                    m_oldItems[i].Scale.ActualValue = value;
                }
                m_scale.ActualValue = value; 
            }
        }
        public Vector3 ActualColor { get { return m_color.ActualValue; } set { m_color.ActualValue = value; } }

        /// <summary>
        /// Returns the internal array itself, not a copy; only the first numOldItems entries are
        /// meaningful.
        /// </summary>
        public void GetOldItems(out OldItems[] rOldItems, out int numOldItems)
        {
            rOldItems = m_oldItems;
            numOldItems = m_numOldItems;
        }
        #endregion

        #region Initialization Methosd
        public MenuItem()
        {
            m_scale.ActualValue = 1f;
            m_color.ActualValue = Vector3.One;
            PrepareOldItems();
        }

        public MenuItem(string caption)
        {
            m_caption = caption;
            m_scale.ActualValue = 1f;
            m_color.ActualValue = Vector3.One;
            PrepareOldItems();
        }
        #endregion

        #region Operations
        /// <summary>
        /// bForceAlpha assigns the alpha transition's ActualValue, the same member AddOldItem sets
        /// to zero; otherwise Value is assigned.
        /// </summary>
        public void SetAlpha(bool bForceAlpha, float alpha)
        {
            if (bForceAlpha)
            {
                m_alpha.ActualValue = alpha;
            }
            else
            {
                m_alpha.Value = alpha;
            }
        }
        public void Update()
        {
            m_color.Update();
            m_scale.Update();
            m_alpha.Update();
            // Steps live old copies and removes those whose colour transition has completed.
            for (int i = 0; i < m_numOldItems; i++)
            {
                m_oldItems[i].Update();
                if (m_oldItems[i].IsCompleted)
                {
                    RemoveOldItem(i);
                    // Removal shifts later entries down, so i steps back to revisit the slot that
                    // now holds the next entry.
                    i--;
                }
            }
        }
        public string Caption()
        {
            return m_caption;

        }

        public void Caption(string caption)
        {
            // Assigning the same caption does nothing. A first assignment after the parameterless
            // constructor still records the earlier null caption as an old copy.
            if (m_caption != caption)
            {
                /// Cycle
                AddOldItem(m_caption);
                m_caption = caption;
            }
        }

        #endregion

        #region Utilities
        public struct OldItems
        {
            public TransitionVector4 Color;
            public TransitionValue Scale;
            public string strCaption;

            /// <summary>
            /// Completion depends only on the colour transition, which carries the fading alpha;
            /// Scale is not checked.
            /// </summary>
            public bool IsCompleted
            {
                get { return Color.IsCompleted; }
            }

            public void Update()
            {
                Color.Update();
                Scale.Update();
            }
        };

        private void PrepareOldItems()
        {
            for (int i = 0; i < m_oldItems.Length; i++)
            {
                m_oldItems[i].strCaption = null;
                m_oldItems[i].Color = new TransitionVector4(OLDNEW_TIME);
                m_oldItems[i].Scale = new TransitionValue(OLDNEW_TIME);
            }
        }

        private void AddOldItem(string strOldCaption)
        {
            // With all four slots in use, the oldest entry is dropped by shifting the rest down,
            // which frees the last slot for the new copy.
            if (m_numOldItems >= m_oldItems.Length)
            {
                /// Kill one.
                for (int i = 0; i < m_oldItems.Length - 1; i++)
                {
                    m_oldItems[i] = m_oldItems[i + 1];
                }
                m_numOldItems--;
            }

            
            /// Replace newest with new stuff.
            Vector3 color = m_color.Value;
            /// First assign current params.
            m_oldItems[m_numOldItems].Color.ActualValue = new Vector4(color.X, color.Y, color.Z, m_alpha.Value);
            // The old copy's scale starts from the item's scale Value.
            m_oldItems[m_numOldItems].Scale.ActualValue = m_scale.Value;
            m_oldItems[m_numOldItems].strCaption = strOldCaption;
            /// Then transition to the alpha of 0.
            m_oldItems[m_numOldItems].Color.Value = new Vector4(color.X, color.Y, color.Z, 0);

            /// New item has all alphas at 0 so that they transition upon change.
            m_alpha.ActualValue = 0;
            m_numOldItems++;
        }

        private void RemoveOldItem(int idx)
        {
            if (idx <= m_numOldItems) 
            {
                // Shifts every later slot down one place over idx.
                for (int i = idx; i < m_oldItems.Length - 1; i++)
                {
                    m_oldItems[i] = m_oldItems[i + 1];
                }
                m_numOldItems--;

            }
        }
        #endregion
    }
}

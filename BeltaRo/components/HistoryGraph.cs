using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.components
{
    /// <summary>
    /// Constructs a history graph using <c>VertexPositionColor</c>.
    /// </summary>
    public class HistoryGraph : DrawableGameComponent
    {
        /// <value>Flag, enables or disables extensive scaling.</value>
        private const uint FLAG_EnableScaling = 1u << 0;
        /// <value>Flag, shows or hides the highlight limit lines.</value>
        private const uint FLAG_ShowHighlight = 1u << 1;

        #region Private members
        /// <summary>
        /// One two-point segment shared by all horizontal lines; X spans the graph width, and Y is
        /// overwritten for each line before drawing.
        /// </summary>
        private VertexPositionColor[] m_verticesHorz = new VertexPositionColor[2];
        private List<GraphRecord> m_graphs = new List<GraphRecord>();
        /// <summary>
        /// Line ids are list indexes; nothing removes entries, so ids stay valid. The first two are
        /// the highlight min and max lines added by the constructor.
        /// </summary>
        private List<LineRecord> m_horzLines = new List<LineRecord>(3);

        /// <value>Graphic engine.</value>
        private GraphicsDevice m_device;
        /// <value>Constructed vertices.</value>
        private VertexDeclaration m_vertexDecl;
        /// <value>Effect.</value>
        private BasicEffect m_effect;
        private Rectangle m_winView;
        /// <summary>
        /// World transform that shifts values so the visible range fits the projection;
        /// HighlightUpdate rebuilds it.
        /// </summary>
        private Matrix m_tran = Matrix.Identity;
        private int m_lineIdHighlightMin;
        private int m_lineIdHighlightMax;

        private float m_highlightMin;
        private float m_highlightMax;

        private uint m_flags;
        public int LineHighlightMinId { get { return m_lineIdHighlightMin; } }
        public int LineHighlightMaxId { get { return m_lineIdHighlightMax; } }

        public int X
        {
            get { return m_winView.X; }
            set { m_winView.X = value; }
        }

        public int Y
        {
            get { return m_winView.Y; }
            set { m_winView.Y = value; }
        }

        /// <summary>
        /// Dynamically scales graphs to display everything between highlight min and max.
        /// Highlights will no longer be visible if this property is true.
        /// </summary>
        /// <remarks>This property performs calculations upon setting it, do not set it under
        /// active use if avoidable.</remarks>
        public bool EnableScaling
        {
            get { return !((m_flags & FLAG_EnableScaling) == 0u); }
            set 
            { 
                // Clears the bit before setting it, so false turns it off. Rebuilds the projection
                // at once, or in Initialize if the effect does not exist yet.
                m_flags &= ~FLAG_EnableScaling; 
                m_flags |= value ? FLAG_EnableScaling : (uint)0;
                HighlightUpdate();
            }
        }

        public bool ShowHighlightLimits
        {
            get { return !((m_flags & FLAG_ShowHighlight) == 0u); }
            set
            {
                m_flags &= ~FLAG_ShowHighlight;
                m_flags |= value ? FLAG_ShowHighlight : (uint)0;
                // Indexes the two highlight lines, so they must exist before this is set.
                bool showLimits = ShowHighlightLimits;
                m_horzLines[m_lineIdHighlightMin].bEnabled = showLimits;
                m_horzLines[m_lineIdHighlightMax].bEnabled = showLimits;
            }
        }
        #endregion

        /// <summary>
        /// Constructs object.
        /// </summary>
        /// <param name="game">Game the component belongs to.</param>
        public HistoryGraph(Game game)
            : base(game)
        {
            X = 0;
            Y = 0;
            // Order matters: the highlight lines must exist before ShowHighlightLimits indexes
            // them. The graph is created while the width is still 0 and gets its 320 points from
            // SetDimensions. The highlight and scaling calls only store values here, because the
            // effect is created in Initialize.
            m_lineIdHighlightMin = AddLine(0.0f, Color.Blue);
            m_lineIdHighlightMax = AddLine(0.0f, Color.Red);
            this.AddGraph(Color.White);
            SetDimensions(320, 240);
            SetHighlight(-120, 240);
            EnableScaling = true;
            // Lines are added enabled, so this hides the two highlight lines by default.
            ShowHighlightLimits = false;
            
        }

        public override void Initialize()
        {
            base.Initialize();

            m_device = base.GraphicsDevice;
            m_effect = new BasicEffect(m_device);

            // Create our vertex declaration. Our vertices are simple, they just have a position
            // & color.
            m_vertexDecl = new VertexDeclaration(
                VertexPositionColor.VertexElements
            );

            #region Setup view
            // Moves z = 0 vertices one unit in front of the camera, onto the near plane of 1 that
            // every projection in HighlightUpdate uses.
            m_effect.View = Matrix.CreateTranslation(0.0f, 0.0f, -1.0f);
            #endregion
            // Applies the settings stored before the effect existed.
            HighlightUpdate();
        }

        /// <summary>
        /// Draws the graphs; should be called once every frame.
        /// </summary>
        /// <param name="gameTime">Game time, not used.</param>
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = m_device.Viewport;
            Viewport tmp = viewport;
            tmp.X = m_winView.X;
            tmp.Y = m_winView.Y;
            tmp.Width = m_winView.Width;
            tmp.Height = m_winView.Height;
            // Draws only inside m_winView; the caller's viewport is restored afterwards.
            m_device.Viewport = tmp;

            m_device.VertexDeclaration = m_vertexDecl;
            m_effect.Begin();
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                // Within each pass, lines are drawn before graphs, so graph points draw over them.
                DrawHorzLines(pass);
                DrawGraph(pass);
            }
            m_effect.End();
            
            m_device.Viewport = viewport;
        }

        /// <summary>
        /// Adds another graph; this graph will mix with existing graphs.
        /// </summary>
        /// <param name="color">Color of graph line.</param>
        /// <returns>Id of graph.</returns>
        public int AddGraph(Vector3 color)
        {
            // The graph gets one point per pixel of the current width, all at Y 0; ids are list
            // indexes.
            m_graphs.Add(new GraphRecord(m_winView.Width, color));
            return m_graphs.Count - 1;
        }
        
        /// <summary>
        /// Adds another graph; this graph will mix with existing graphs.
        /// </summary>
        /// <param name="color">Color of graph line.</param>
        /// <returns>Id of graph.</returns>
        public int AddGraph(Color color)
        {
            return AddGraph(ToVec3(color));
        }

        /// <summary>
        /// Adds another line; this line will mix with existing lines.
        /// </summary>
        /// <param name="pos">Position of line.</param>
        /// <param name="color">Color of graph line.</param>
        /// <returns>Id of line.</returns>
        public int AddLine(float pos, Vector3 color)
        {
            LineRecord rec = new LineRecord(true, pos, color);
            m_horzLines.Add(rec);
            return m_horzLines.Count - 1;
        }

        /// <summary>
        /// Adds another line; this line will mix with existing lines.
        /// </summary>
        /// <param name="pos">Position of line.</param>
        /// <param name="color">Color of graph line.</param>
        /// <returns>Id of line.</returns>
        public int AddLine(float pos, Color color)
        {
            return AddLine(pos, ToVec3(color));
        }

        /// <summary>
        /// Sets line position.
        /// </summary>
        /// <param name="id">Id of line, from <see cref="AddLine(float,Vector3)"/>.</param>
        /// <param name="pos">Position of line.</param>
        public void SetLinePos(int id, float pos)
        {            
            m_horzLines[id].pos = pos;
        }

        /// <summary>
        /// Sets line color.
        /// </summary>
        /// <param name="id">Id of line, from <see cref="AddLine(float,Vector3)"/>.</param>
        /// <param name="color">Color of graph line.</param>
        public void SetLinePos(int id, Vector3 color)
        {
            // Despite the name, this overload and the Color one set the color, not the position.
            m_horzLines[id].color = color;
        }

        /// <summary>
        /// Sets line color.
        /// </summary>
        /// <param name="id">Id of line, from <see cref="AddLine(float,Vector3)"/>.</param>
        /// <param name="color">Color of graph line.</param>
        public void SetLinePos(int id, Color color)
        {
            SetLinePos(id, ToVec3(color));
        }

        /// <summary>
        /// Adds another point to the horizontal axis, for graph 0 (there may be 
        /// exceptaions form this behavior, if so then see notes about behavior of
        /// <see cref="AddPoint(int,float)"/>.
        /// </summary>
        /// <param name="point">Point in graph.</param>
        public void AddPoint(float point)
        {
            AddPoint(0, point);
        }

        /// <summary>
        /// Adds another point to the horizontal axis, for a graph.
        /// </summary>
        /// <param name="graphId">Id of graph, returned by <see cref="AddGraph(Vector3)"/>.</param>
        /// <param name="point">Point in graph.</param>
        /// <remarks>The number of graph elements is fixed to width of graph display; use
        /// <see cref="SetDimensions"/> to adjust display area, which will then also reset
        /// all graph data accumulated thus far.</remarks>
        public void AddPoint(int graphId, float point)
        {
            // Throws ArgumentOutOfRangeException for an id not returned by AddGraph.
            m_graphs[graphId].AddPoint(point);
        }

        /// <summary>
        /// Sets the highlight area; the area denoting highlight. Triggers rebuild of scaling.
        /// </summary>
        /// <param name="min">Minimum value for highlight.</param>
        /// <param name="num">Number of highlighted pixels above min, must be positive; otherwise
        /// the function won't do anything.</param>
        public void SetHighlight(float min, float num)
        {
            // Zero is accepted and gives min equal to max; negative counts are ignored. Example:
            // (-120, 240) gives min -120 and max 120.
            if (num >= 0)
            {
                m_highlightMin = min;
                m_highlightMax = min + num;
                HighlightUpdate();
            }
        }

        /// <summary>
        /// Denotes the horizontal axis and amount of values.
        /// X = 0 centered
        /// Y = 0 centered
        /// </summary>
        public void SetDimensions(int width, int height)
        {
            m_winView.Width = width;
            m_winView.Height = height;

            foreach (GraphRecord rec in m_graphs)
            {
                // Resizing reallocates every graph, discarding all points and restarting at index
                // 0.
                rec.SetSize(width);
            }

            m_verticesHorz[0].Position.Y = 0;
            int hwidth = width / 2;
            m_verticesHorz[0].Position.X = -hwidth;
            // Spans the same X range as the graph points: width 320 gives -160 to 159, and width
            // 321 gives -160 to 160.
            m_verticesHorz[1].Position.X = -hwidth + (width - 1);
            m_verticesHorz[1].Position.Y = 0;
        }

        /// <summary>
        /// Draws horizontal lines; no effects are required to be setup.
        /// </summary>
        /// <param name="pass">EffectPass.</param>
        private void DrawHorzLines(EffectPass pass)
        {
            m_effect.World = m_tran;

            for (int a = 0; a < m_horzLines.Count; ++a)
            {
                LineRecord rec = m_horzLines[a];
                if(rec.bEnabled)
                {
                    // The shared vertices and DiffuseColor are set before pass.Begin so the pass
                    // applies this line's values.
                    m_verticesHorz[0].Position.Y = rec.pos;
                    m_verticesHorz[1].Position.Y = rec.pos;
                    m_effect.DiffuseColor = rec.color;
                    pass.Begin();
                    // LineStrip with one primitive draws a single segment between the two
                    // vertices.
                    m_device.DrawUserPrimitives<VertexPositionColor>(
                        PrimitiveType.LineStrip,
                        m_verticesHorz,
                        0,
                        1);
                    pass.End();
                }                
            }
        }

        /// <summary>
        /// Draws all graphs.
        /// </summary>
        /// <param name="pass">EffectPass.</param>
        private void DrawGraph(EffectPass pass)
        {
            #region Step 1
            int step1dataAmount;
            int translateX;

            foreach (GraphRecord rec in m_graphs)
            {
                // The buffer is a ring: pos is the next write index and holds the oldest point.
                // The part from pos on is shifted left by pos to start at the left edge. The part
                // before pos is then shifted right by step1dataAmount to follow it. Example, width
                // 320 and pos 100: indices 100 to 318 land at X -160 to 58, and indices 0 to 99 at
                // 59 to 158.
                step1dataAmount = (rec.vertices.Length - 1) - rec.pos;

                m_effect.DiffuseColor = rec.color;

                // A count of zero is skipped rather than passed to DrawUserPrimitives.
                if (step1dataAmount > 0)
                {
                    m_effect.World = (m_tran * Matrix.CreateTranslation(-rec.pos, 0.0f, 0.0f));
                    
                    pass.Begin();

                    m_device.DrawUserPrimitives<VertexPositionColor>(
                        PrimitiveType.PointList,
                        rec.vertices,
                        rec.pos,
                        step1dataAmount);

                    pass.End();

                }

                // With pos 0 the first part already starts at index 0, so there is no wrapped
                // part.
                if (rec.pos != 0)
                {
                    translateX = step1dataAmount;
                    m_effect.World = m_tran * Matrix.CreateTranslation(translateX, 0.0f, 0.0f);

                    pass.Begin();

                    m_device.DrawUserPrimitives<VertexPositionColor>(
                        PrimitiveType.PointList,
                        rec.vertices,
                        0,
                        rec.pos);

                    pass.End();
                }
            }
            #endregion
        }

        #region Private utilities
        /// <summary>
        /// Converts a color to a vector3.
        /// </summary>
        private Vector3 ToVec3(Color color)
        {
            // Maps 0..255 channels to 0..1 and drops alpha.
            return new Vector3(color.R / 255.0f,
                color.G / 255.0f,
                color.B / 255.0f);
        }

        /// <summary>
        /// Updates highlight value calculations; updates projection and translation.
        /// </summary>
        private void HighlightUpdate()
        {
            // Does nothing until Initialize creates the effect; Initialize then calls it again.
            if (m_effect != null)
            {
                // Without scaling, the projection is one unit per pixel with height H centered on
                // 0. Shifting by -H/2 - min + 1 puts min one unit above the bottom edge, so values
                // from min to min + H - 1 fit. Example, H 240 and min -120: the shift is 1, so
                // -120 lands at -119.
                float hh = (m_winView.Height / 2f);
                float min = m_highlightMin;

                // Used to center all tranformations and draw everything on 0>winsize
                float centralizeY = -hh - min + 1;
                m_tran = Matrix.CreateTranslation(0.0f, centralizeY, 0.0f);

                if (!EnableScaling)
                {
                    m_effect.Projection = Matrix.CreateOrthographic(
                        m_winView.Width,
                        m_winView.Height,
                        1,
                        10);
                }
                else
                {                    
                    // With scaling, the projection height is the highlight span, so min to max - 1
                    // fill the window whatever its pixel height.
                    float height = m_highlightMax - m_highlightMin;
                    m_effect.Projection = Matrix.CreateOrthographic(
                        m_winView.Width,
                        height,
                        1,
                        10);

                    // Same centering as above, using the span instead of the window height.
                    float centralizeYRevise = (-height / 2) - min + 1;
                    m_tran = Matrix.CreateTranslation(0.0f, centralizeYRevise, 0.0f);
                }

                SetLinePos(m_lineIdHighlightMin, m_highlightMin);
                // Under scaling, max - 1 maps exactly to the top edge; max itself would sit one
                // unit above it.
                SetLinePos(m_lineIdHighlightMax, m_highlightMax - 1);
            }
        }
        #endregion

        #region Private types
        private class LineRecord
        {
            public bool bEnabled;
            public float pos;
            public Vector3 color;

            public LineRecord(bool bEnabled, float pos, Vector3 color)
            {
                this.bEnabled = bEnabled;
                this.pos = pos;
                this.color = color;
            }
        }

        public class GraphRecord
        {
            public Vector3 color;
            public VertexPositionColor[] vertices;
            public int pos;

            /// <summary>
            /// Construcs graph record; will cause instance to allocate memory!
            /// </summary>
            /// <param name="width">Width of graph.</param>
            public GraphRecord(int width, Vector3 color)
            {
                this.color = color;
                SetSize(width);
            }

            public void SetSize(int width)
            {
                // Reallocating discards all points. Every X is fixed at -width/2 + index, so only
                // Y changes as points are added.
                vertices = new VertexPositionColor[width];
                pos = 0;

                int hwidth = width / 2;
                for (int a = 0; a < vertices.Length; ++a)
                {
                    vertices[a].Position.X = (-hwidth + a);
                    vertices[a].Color = Color.White;
                }
            }

            /// <summary>
            /// Add point.
            /// </summary>
            /// <param name="point">Point to add.</param>
            public void AddPoint(float point)
            {
                // Overwrites the oldest point and wraps pos to 0 at the end. Needs a width of at
                // least 1, or the write throws IndexOutOfRangeException.
                vertices[pos].Position.Y = point;
                pos++;
                if(pos >= vertices.Length)
                {
                   pos = 0;
                }
            }
        }
        #endregion
    }
}

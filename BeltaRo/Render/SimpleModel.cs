using System;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.Render
{
    /// <summary>
    /// 当たり判定用のモデル
    /// </summary>
    public class SimpleModel
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public SimpleModel()
        {
        }

        /// <summary>
        /// Fields stay unset after construction; callers fill Vertices, Indices and PrimitiveCount
        /// themselves.
        /// </summary>
        public VertexPositionNormalTexture[] Vertices;  // 頂点座標
        public Int32[] Indices;                         // 頂点インデックス
        public Int32 PrimitiveCount;                    // プリミティブカウント
    } 
}

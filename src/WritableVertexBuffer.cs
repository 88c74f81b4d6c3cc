/*
 * Appends vertex batches into one dynamic vertex buffer and returns each batch's starting vertex
 * so callers can draw from it. When a batch would run past capacity, writing restarts at the front
 * with Discard, so the GPU can keep using the old contents while new data fills a fresh buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XFile
{
    public class WritableVertexBuffer<T> where T : struct
    {
        DynamicVertexBuffer vb;
        int currentPosition = 0;
        int maxElementCount = 0;

        public DynamicVertexBuffer VertexBuffer
        {
            get
            {
                return vb;
            }
        }

        public WritableVertexBuffer(GraphicsDevice device, int maxElementCount)
        {
            vb = new DynamicVertexBuffer(device, typeof(T), maxElementCount, BufferUsage.WriteOnly);
            this.maxElementCount = maxElementCount;
        }

        public int WriteData(T[] vertices)
        {
            return SetData(vertices, 0, vertices.Length);
        }
        public int SetData(T[] vertices, int startIndex, int elementCount)
        {
            // Example: capacity 100, currentPosition 90 and 20 elements give 110 > 100, so the
            // batch goes to 0 with Discard and the next write starts at 20; otherwise NoOverwrite
            // appends after the last batch.
            int position = currentPosition;
            SetDataOptions options = SetDataOptions.NoOverwrite;

            // 書き込み中にオーバーフローする場合、先頭から書き込み
            // （オーバーライト設定にして先頭から書き込みます）
            if (position + elementCount > maxElementCount)
            {
                position = 0;
                options = SetDataOptions.Discard;
            }

            int stride = vb.VertexDeclaration.VertexStride;
            // The offset is in bytes, so the element position is scaled by the declaration's
            // stride.
            vb.SetData(position * stride, vertices, startIndex, elementCount, stride, options);
            currentPosition = position + elementCount;
            return position;
        }

    }
}

/*
 * Bookkeeping for one serialized object: its identity (object, class id, object id), where its
 * record sits in the serialization buffer, which field is being written, and the LastTouch stamp
 * that keeps it from being queued twice in one pass.
 */
namespace Libs.Services.Net.Shadow
{
    public class ShadowTag
    {
        public IShadowable Obj;
        public int ClassId;
        public int ObjectId;

        // Serialization buffer
        public int StartOffset;
        /// <summary>
        /// Covers the whole record from StartOffset, header included.
        /// </summary>
        public int Length;
        /// <summary>
        /// Counts the fields written so far for the object in progress; DoSerialize resets it to 0.
        /// </summary>
        public int FieldIdx;
        

        // Scan queue
        public int LastTouch;

        // New obj
        public ShadowTag(IShadowable obj, int classId, int objectId, int lastTouch)
        {
            Obj = obj;
            ClassId = classId;
            ObjectId = objectId;
            LastTouch = lastTouch;

            StartOffset = 0;
            Length = 0;
            FieldIdx = 0;
        }

        // New from registry data
        public ShadowTag(IShadowable obj, int classId, int objectId, int startOffset, int length)
        {
            Obj = obj;
            ClassId = classId;
            ObjectId = objectId;
            LastTouch = 0;
            StartOffset = startOffset;
            Length = length;
            FieldIdx = 0;
        }

        /// <summary>
        /// Copies all seven fields, including the object reference, so both tags then refer to the
        /// same object.
        /// </summary>
        public void Copy(ShadowTag src)
        {
            Obj = src.Obj;
            ClassId = src.ClassId;
            ObjectId = src.ObjectId;
            LastTouch = src.LastTouch;
            StartOffset = src.StartOffset;
            Length = src.Length;
            FieldIdx = src.FieldIdx;
        }

    }
}

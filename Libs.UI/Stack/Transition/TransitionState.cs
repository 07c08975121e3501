/*
 * Holds the animated appearance of one UI element: colour, colour overlay, angle, position and
 * scale, each kept in its own transition object built with the same step count. Callers set
 * targets through the properties, call Update to advance all five, and poll IsCompleted per field.
 * Position is read with an extra offset from SetPositionMod added to the transitioned value.
 * OwnerId and OwnerValue are plain integers carried alongside.
 */
using Microsoft.Xna.Framework;
using BeltaRo.Transition;

namespace Libs.UI.Stack.Transition
{
    /// <summary>전환 상태 클래스</summary>
    public class TransitionState : ITransitionState
    {
        /// <summary>
        /// Each transition field is created in the constructor and never replaced, so the
        /// properties can use them without null checks; SetTransitionSteps changes their step
        /// counts in place.
        /// </summary>
        private TransitionVector4 m_color;
        private TransitionVector4 m_colorOverlay;
        private TransitionVector3 m_angle;
        private TransitionVector3 m_position;
        private TransitionVector3 m_scale;
        private int m_ownerId;
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        private int m_ownerValue;
        /// <summary>
        /// Offset added to the transitioned position on every Position read; starts as
        /// Vector3.Zero.
        /// </summary>
        private Vector3 m_positionMod;

        /// <summary>Constructor</summary>
        /// <param name="ownerId"></param>
        /// <param name="steps"></param>
        public TransitionState(int ownerId, int steps)
        {
            m_ownerId       = ownerId;
            m_color         = new TransitionVector4(steps);
            m_colorOverlay  = new TransitionVector4(steps);
            m_angle         = new TransitionVector3(steps);
            m_position      = new TransitionVector3(steps);
            m_scale         = new TransitionVector3(steps);
        }


        /// <summary>owner string id</summary>
        public int OwnerId
        {
            get { return m_ownerId;  }
            set { m_ownerId = value; }
        }


        /// <summary>owner value id</summary>
        public int OwnerValue
        {
            get { return m_ownerValue; }
            set { m_ownerValue = value; }
        }



        /// <summary>색상</summary>
        public Vector4 Color
        {
            get { return m_color.Value; }
            set { m_color.Value = value; }
        }

        
        /// <summary>Color overlay</summary>
        public Vector4 ColorOverlay
        {
            get { return m_colorOverlay.Value; }
            set { m_colorOverlay.Value = value; }
        }



        /// <summary>각도</summary>
        public Vector3 Angle
        {
            get { return m_angle.Value; }
            set { m_angle.Value = value; }
        }


        /// <summary>위치</summary>
        public Vector3 Position
        {
            get
            {
                // The getter returns value plus offset, while the setter stores only the raw
                // value, so with an offset of (10,0,0), setting Position to (5,0,0) reads back as
                // (15,0,0).
                Vector3 vecPos = m_position.Value;
                Vector3.Add(ref vecPos, ref m_positionMod, out vecPos);
                return vecPos;
            }
            set 
            { 
                m_position.Value = value;
            }
        }


        /// <summary>위치 프로퍼티의 실제 값</summary>
        public Vector3 ActualPosition
        {
            // Bypasses m_positionMod and reads or writes the position transition's ActualValue
            // directly.
            get { return m_position.ActualValue; }
            set { m_position.ActualValue = value; }
        }


        /// <summary>크기</summary>
        public Vector3 Scale
        {
            get { return m_scale.Value; }
            set { m_scale.Value = value; }
        }



        /// <summary>전환 상태가 완료됐는지?</summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool IsCompleted(TransitionField field)
        {
            switch (field)
            {
            case TransitionField.Color:
                return m_color.IsCompleted;
            case TransitionField.ColorOverlay:
                return m_colorOverlay.IsCompleted;
            case TransitionField.Angle:
                return m_angle.IsCompleted;
            case TransitionField.Position:
                return m_position.IsCompleted;
            case TransitionField.Scale:
                return m_scale.IsCompleted;
            default:
                // Any field not listed here counts as finished, so a caller waiting on it does not
                // wait.
                return true;
            }
        }


        /// <summary>위치 보정 값을 지정</summary>
        /// <param name="vec"></param>
        public void SetPositionMod(Vector3 vec)
        {
            float fDistance;
            Vector3.Distance(ref vec, ref m_positionMod, out fDistance);
            // An offset within 0.001 of the current one is treated as unchanged and is only
            // stored.
            if (fDistance >= 0.001f)
            {
                Vector3 vecZero = Vector3.Zero;
                Vector3.Distance(ref vecZero, ref vec, out fDistance);
                // When the new offset is effectively zero, the old offset is folded into the
                // position: with a value of (5,0,0) and an old offset of (10,0,0), ActualValue
                // becomes (15,0,0) before the offset is cleared.
                if (fDistance <= 0.001f)
                {
                    Vector3 vecNow = m_position.Value;
                    Vector3.Add(ref vecNow, ref m_positionMod, out vecNow);
                    m_position.ActualValue = vecNow;
                }
            }
            // Stored in every case, including the near-equal one.
            m_positionMod = vec;
        }


        /// <summary>전환 스텝 수를 설정</summary>
        /// <param name="steps"></param>
        public void SetTransitionSteps(int steps)
        {
            // Applies one step count to all five transitions, matching how the constructor builds
            // them.
            m_color.SetTransitionSteps(steps);
            m_colorOverlay.SetTransitionSteps(steps);
            m_angle.SetTransitionSteps(steps);
            m_position.SetTransitionSteps(steps);
            m_scale.SetTransitionSteps(steps);
        }


        /// <summary>업데이트</summary>
        public void Update()
        {           
            // 전진
            m_color.Update();
            m_colorOverlay.Update();
            m_angle.Update();            
            m_position.Update();
            m_scale.Update();
        }
    }
}

// Stand-in for Cinemachine: virtual cameras keep their Priority, and the brain picks the live one
// as Cinemachine does (among the enabled cameras in active objects, the highest Priority, then the
// one enabled last). Nothing is rendered or moved. When the live camera changes from one camera to
// another, the brain blends for Cinemachine's default blend time (2 s) on the frame clock: ActiveBlend
// is set meanwhile and null otherwise. The first camera goes live at once (a cut, no blend).
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        private static int enableCount;
        internal int enabledOrder;

        public int Priority = 10;

        private void OnEnable() { enabledOrder = ++enableCount; }
    }

    public class CinemachineBlend
    {
        public CinemachineBlend(float duration) { Duration = duration; }

        public float Duration { get; }
        public float TimeInBlend { get; internal set; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>Cinemachine's default blend: 2 s.</summary>
        public const float DefaultBlendTime = 2f;

        public CinemachineVirtualCamera ActiveVirtualCamera { get; private set; }
        public CinemachineBlend ActiveBlend { get; private set; }
        public bool IsBlending { get { return ActiveBlend != null; } }

        private void LateUpdate()
        {
            CinemachineVirtualCamera live = FindObjectsOfType<CinemachineVirtualCamera>().Where(c => c.enabled)
                .OrderByDescending(c => c.Priority).ThenByDescending(c => c.enabledOrder).FirstOrDefault();
            if (live != ActiveVirtualCamera)
            {
                ActiveBlend = ActiveVirtualCamera != null && live != null ? new CinemachineBlend(DefaultBlendTime) : null;
                ActiveVirtualCamera = live;
            }
            else if (ActiveBlend != null)
            {
                ActiveBlend.TimeInBlend += Time.deltaTime;
                if (ActiveBlend.TimeInBlend >= ActiveBlend.Duration - 1e-5f) ActiveBlend = null;
            }
        }
    }
}

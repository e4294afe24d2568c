using System.Collections;
using Cinemachine;
using UniRx;
using UnityEngine;

/// <summary>
/// On the room's main camera: answers camera requests (1023 with a CameraData) by making the named
/// virtual camera the live one, and runs the request's callback once the brain has finished
/// blending to it. isMoveCamera is set while a placed reward drags the camera along.
/// </summary>
public class CameraMotor : MonoBehaviour
{
    public static bool isMoveCamera;

    private const int LivePriority = 20;
    private const int IdlePriority = 10;

    private CinemachineBrain brain;

    void Start()
    {
        brain = GetComponent<CinemachineBrain>();

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == ServiceShareData.MSG_ROOM_CAMERA_MOVE)
            .Subscribe(msg => StartCoroutine(SwitchTo((CameraData)msg.data)))
            .AddTo(this);
    }

    IEnumerator SwitchTo(CameraData data)
    {
        CinemachineVirtualCamera target = null;
        foreach (CinemachineVirtualCamera cam in FindObjectsOfType<CinemachineVirtualCamera>())
        {
            if (cam.name == data.cmName)
            {
                target = cam;
            }
            else
            {
                cam.Priority = IdlePriority;
            }
        }

        if (target != null)
        {
            if (data.hasLookPoint)
            {
                target.transform.position = data.lookPoint;
            }
            target.Priority = LivePriority;

            // The brain starts blending on its next update; the callback waits for it to end.
            yield return null;
            if (brain != null)
            {
                yield return new WaitWhile(() => brain.IsBlending);
            }
        }

        if (data.onArrived != null)
        {
            data.onArrived();
        }
    }
}

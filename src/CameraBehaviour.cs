using Lean.Touch;
using UnityEngine;

/// <summary>
/// The room camera; ServiceShareData.Camera holds the current one. While the room lives it hands
/// Lean Touch's fingers on to the room, also while the tutorials switch it off with the camera's
/// controls (a step that locks the room still waits for a tap): each finger is cast as a ray from
/// this camera through its screen point, what the ray hits first goes into ServiceShareData's
/// under-finger fields (an empty name and tag when it hits nothing), and then the matching
/// ServiceShareData event is raised, so every listener reads the same hit. cameraPos and cameraRot
/// keep its pose when the room is left, for the room to take it up again after a mini-game.
/// </summary>
public class CameraBehaviour : MonoBehaviour
{
    public static Vector3 cameraPos;
    public static Quaternion cameraRot;

    private Camera cam;

    void Awake()
    {
        cam = GetComponent<Camera>();

        LeanTouch.OnFingerDown += FingerDown;
        LeanTouch.OnFingerSet += FingerSet;
        LeanTouch.OnFingerUp += FingerUp;
        LeanTouch.OnFingerTap += FingerTap;
    }

    void OnEnable()
    {
        ServiceShareData.Camera = this;
    }

    void OnDisable()
    {
        cameraPos = transform.position;
        cameraRot = transform.rotation;
    }

    void OnDestroy()
    {
        LeanTouch.OnFingerDown -= FingerDown;
        LeanTouch.OnFingerSet -= FingerSet;
        LeanTouch.OnFingerUp -= FingerUp;
        LeanTouch.OnFingerTap -= FingerTap;
    }

    void FingerDown(LeanFinger finger)
    {
        CastFinger(finger);
        if (ServiceShareData.OnFingerDown != null)
        {
            ServiceShareData.OnFingerDown(finger);
        }
    }

    void FingerSet(LeanFinger finger)
    {
        CastFinger(finger);
        if (ServiceShareData.OnFinger != null)
        {
            ServiceShareData.OnFinger(finger);
        }
    }

    void FingerUp(LeanFinger finger)
    {
        CastFinger(finger);
        if (ServiceShareData.OnFingerUp != null)
        {
            ServiceShareData.OnFingerUp(finger);
        }
    }

    void FingerTap(LeanFinger finger)
    {
        CastFinger(finger);
        if (ServiceShareData.OnFingerTap != null)
        {
            ServiceShareData.OnFingerTap(finger);
        }
    }

    void CastFinger(LeanFinger finger)
    {
        Ray ray = cam.ScreenPointToRay(finger.ScreenPosition);
        RaycastHit hit;

        if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity))
        {
            ServiceShareData.gameObjectUnderFinger = hit.collider.gameObject;
            ServiceShareData.gameObjectNameUnderFinger = hit.collider.gameObject.name;
            ServiceShareData.gameObjectTagUnderFinger = hit.collider.gameObject.tag;
            ServiceShareData.pointUnderFinger = hit.point;
        }
        else
        {
            ServiceShareData.gameObjectUnderFinger = null;
            ServiceShareData.gameObjectNameUnderFinger = string.Empty;
            ServiceShareData.gameObjectTagUnderFinger = string.Empty;
        }
    }
}

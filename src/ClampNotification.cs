using UnityEngine;

public class ClampNotification : MonoBehaviour {

    [SerializeField] GameObject notificationImg;

    // Use this for initialization
    void Start () {
        // A serialized reference is overwritten by the tagged object. If nothing has the tag, the
        // value is null and Update does nothing.
        notificationImg = GameObject.FindGameObjectWithTag("GirlNotification");
    }

    // Update is called once per frame
    void Update () {
        if(notificationImg != null)
        {
            // The icon follows a point 3.5 world units above this object, converted to screen
            // pixels, which suits a screen-space overlay canvas.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * 3.5f);
            notificationImg.transform.position = screenPos;
        }
    }
}

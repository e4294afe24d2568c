/*
 * Pans an orthographic camera sideways when a press from RewardTransformation is held with the
 * mouse near a screen edge. Start sets the half-width of the view and a travel limit for the
 * current house. Each Update recomputes the edge bounds and publishes the mouse world point
 * through a static field. FixedUpdate then eases the camera toward the mouse x and sets isBoundCam
 * when the mouse is near either edge.
 */
using UnityEngine;
using DG.Tweening;

public class CameraMove : MonoBehaviour {

    public static Vector3 mousePosition;
    public static bool isBoundCam;

    [SerializeField]
    private float smoothSpeed = 0.125f;

    private float horBound;
    private float vertBound;
    private float leftBound;
    private float rightBound;
    private float offset;

    private Vector3 mPos;
    private float rangeX = 14;

	// Use this for initialization
	void Start () {

        vertBound = Camera.main.orthographicSize;
        // Half the visible width: for example, size 5 at 1920x1080 gives 5/1080*1920, about 8.89.
        horBound = Camera.main.orthographicSize / Screen.height * Screen.width;

        switch (MainRoot.Instance.mainModel.currentNumberHouse)
        {
            case 0:
                rangeX = 14f;
                break;
            case 1:
                rangeX = 17f;
                break;
            case 2:
                rangeX = 24f;
                break;
            case 3:
                rangeX = 29f;
                break;
            case 4:
                rangeX = 33f;
                break;
            default:
                Debug.Log("Such district not found...");
                break;
        }
    }

    private void Update()
    {
        // This uses the previous frame's bounds and is zero on the first frame. A width of 17.78
        // gives 7.11.
        offset = Mathf.Abs(rightBound - leftBound) / 2.5f;

        leftBound = -transform.position.x - horBound;
        rightBound = -transform.position.x + horBound;
        
        // The depth of 10 sets how far in front of the camera the screen point is placed.
        mPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 10.0f);
        mPos = Camera.main.ScreenToWorldPoint(mPos);
        mousePosition = mPos;
    }

    private void FixedUpdate()
    {
        // Each fixed step moves 0.125 of the remaining distance to the mouse x.
        Vector3 tempMove = Vector3.Lerp(transform.position, new Vector3(mPos.x, transform.position.y, transform.position.z), smoothSpeed);

        if(RewardTransformation.isOnDown && mPos.y > 0.3f)
        {
            // Moving right of the left edge is allowed only while x < rangeX, and moving left only
            // while x > -rangeX.
            if ((-mPos.x < leftBound + offset && transform.position.x < rangeX) || (-mPos.x > rightBound - offset && transform.position.x > -rangeX))
            {
                transform.position = new Vector3(tempMove.x, transform.position.y, transform.position.z);
            }
        }

        // The 0.3 margin puts this flag's zone slightly beyond the panning zone.
        if ((-mPos.x < leftBound + offset - 0.3f || -mPos.x > rightBound - offset + 0.3f))
        {
            isBoundCam = true;
        }
        else
        {
            isBoundCam = false;
        }
    }
}

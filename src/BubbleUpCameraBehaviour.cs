/*
 * Once the play button is hidden, eases the camera vertically toward a point height units above
 * the target, keeping the camera's own x and z.
 */
using UnityEngine;

public class BubbleUpCameraBehaviour : MonoBehaviour {

  public Transform target;
  public GameObject btnPlay;

  private Vector3 tempPos;

  private float height = 6;
  private float speed = 2;

	void Start () {
		
	}

  void FixedUpdate () {
    if (!btnPlay.gameObject.activeSelf) {
      tempPos = target.position;
      tempPos.x = transform.position.x;
      tempPos.z = transform.position.z;
      tempPos.y = tempPos.y + height;

      // Inside FixedUpdate, deltaTime is the fixed step, so 0.02 × 2 closes 4% of the gap each
      // step.
      transform.position = Vector3.Lerp (transform.position, tempPos, Time.deltaTime * speed);
    }
  }
}

/*
 * Moves a 2D physics body in fixed-size jumps and reports its death and coin pickups. JumpLeft and
 * JumpRight only raise flags, and the next FixedUpdate consumes them and sets the velocity, so
 * jump requests reach the body during the physics step. Hitting an obstacle publishes a dead
 * message with the current height, starts the death animation and hides the object after 1.25
 * seconds. Touching a coin hides the coin and publishes a coin message.
 */
using UnityEngine;
using System;
using UniRx;
using TMPro;

public class BubbleBehaviour : MonoBehaviour {

  private Rigidbody2D rigidBody;
  private TrailRenderer trailRenderer;
  private Animator animator;

  private bool isJumpLeft;
  private bool isJumpRight;

  public float jumpForce = 3f;

  private Vector2 vectorLeft = new Vector2 (-1f, 2f);
  private Vector2 vectorRight = new Vector2 (1f, 2f);

	void Start () {
    rigidBody = GetComponent<Rigidbody2D> ();
    animator = GetComponent<Animator> ();
    trailRenderer = GetComponent<TrailRenderer> ();

    trailRenderer.sortingLayerName = "Default";
    trailRenderer.sortingOrder = 2;
	}

  private void FixedUpdate () {
    if (isJumpLeft) {
      isJumpLeft = false;
      // The velocity is replaced rather than added to, so with jumpForce 3 a left jump always
      // gives (-3, 6).
      rigidBody.velocity = vectorLeft * jumpForce;
    }

    // If both flags are set in one step, the right jump runs second and wins.
    if (isJumpRight) {
      isJumpRight = false;
      rigidBody.velocity = vectorRight * jumpForce;
    }
  }

  public void JumpLeft () {
    isJumpLeft = true;
  }

  public void JumpRight () {
    isJumpRight = true;
  }

  void OnCollisionEnter2D (Collision2D coll) {
    if (coll.gameObject.tag == "obstacle") {
      MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_BUBBLE_DEAD, transform.position.y));
      animator.SetBool ("died", true);
      // AddTo ties the timer to this component's lifetime.
      Observable.Timer (System.TimeSpan.FromSeconds (1.25)).Subscribe (_ => {
        gameObject.SetActive (false);   
      }).AddTo (this);
    }
  }

  void OnTriggerEnter2D (Collider2D other) {
    if (other.gameObject.tag == "coin") {
      other.gameObject.SetActive (false);
      MessageBroker.Default.Publish (MessageBase.Create (this, ServiceShareData.MSG_BUBBLE_COIN, null));
    }
  }
}

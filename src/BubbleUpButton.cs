/*
 * Makes a clickable object sink by distance over time while it is held. It springs back when
 * released over it, or when the pointer drags off it while still held. The rest position is read
 * once in Start.
 */
using UnityEngine;
using DG.Tweening;

public class BubbleUpButton : MonoBehaviour {
		[SerializeField] private float distance;
		[SerializeField] private float time;

		private bool wasMouseDown;
		private bool isMouseOver;

		[HideInInspector] public Vector3 buttonPosition;
		public bool isInteractable = true;

		void Start () {
				buttonPosition = transform.localPosition;
		}

		public void OnMouseDown () {
				if (isInteractable) {
						transform.DOLocalMoveY (buttonPosition.y - distance, time);
						wasMouseDown = true;
				}
		}

		public void OnMouseUp () {
				if (isInteractable) {
						if (isMouseOver) {
								transform.DOLocalMoveY (buttonPosition.y, time);
						}
						wasMouseDown = false;
				}
		}

		public void OnMouseEnter () {
				isMouseOver = true;
				// A press that began here and left the object pushes it down again on re-entry.
				if (wasMouseDown) {
						transform.DOLocalMoveY (buttonPosition.y - distance, time);
				}
		}

		public void OnMouseExit () {
				isMouseOver = false;
				if (wasMouseDown) {
						transform.DOLocalMoveY (buttonPosition.y, time);
				}
		}
}

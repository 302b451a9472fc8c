/*
 * Gives a body simple falling motion: each Update adds gravity to the vertical velocity, caps the
 * fall at terminalVelocity, moves the body and stops the fall after a vertical collision.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELMEVIO.Demo {
	public class DemoCrate : MonoBehaviour {
		public float gravity;
		public float terminalVelocity;
		List<Body> collisionsHorizontal = new List<Body>();
		List<Body> collisionsVertical = new List<Body>();
		public Vector2 velocity;
		Body body;
		void Awake() {
			body = GetComponent<Body>();
		}
		void Update() {
			velocity.y += gravity;
			velocity.y = Mathf.Max(terminalVelocity, velocity.y);
			body.Move(velocity, this.collisionsHorizontal, this.collisionsVertical);
			if (collisionsVertical.Count > 0) {
				velocity.y = 0;
			}
		}
	}
}

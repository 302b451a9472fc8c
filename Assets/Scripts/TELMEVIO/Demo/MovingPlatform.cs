/*
 * Moves a body up and down by .04 units each Update, reversing direction once its y position
 * reaches 2.5 or -2.5.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

namespace TELMEVIO.Demo {
	public class MovingPlatform : MonoBehaviour {
		int dir = 1;
		internal Body body;
		List<Body> collisions = new List<Body>();
		void Awake() {
			body = GetComponent<Body>();
		}
		void Update () {
			if (transform.position.y >= 2.5f) {
				dir = -1;
			}
			if (transform.position.y <= -2.5f) {
				dir = 1;
			}
			body.Move(new Vector2(0, .04f * dir), this.collisions, null);
		}
	}
}

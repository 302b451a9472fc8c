/*
 * Integer axis-aligned rectangle on the pixel grid, stored as four edges plus an isNull flag that
 * marks an empty, unregistered box. The center and size are derived from the edges, and the
 * overlap, touch and containment tests compare edges directly, so every result is in whole pixels.
 */
using UnityEngine;
using System;

namespace TELMEVIO {
	[Serializable]
	public struct BoundingBox {

		// Fields
		public bool isNull;
		public int left, right, bottom, top;
		// Properties
		public static BoundingBox Null = new BoundingBox() { isNull = true };

		/// <summary>
		/// Center uses integer division, so odd spans truncate: left 0 and right 5 give x 2.
		/// Setting it shifts every edge by the same difference and keeps the size, so moving that
		/// box to x 4 gives left 2 and right 7.
		/// </summary>
		public Vector2Int position {
			get { return new Vector2Int ((left + right) / 2, (top + bottom) / 2); }
			set {
				Vector2Int d = value - position;
				left += d.x;
				right += d.x;
				top += d.y;
				bottom += d.y;
			}
		}
		/// <summary>
		/// Truncates odd spans, so a width of 5 gives a half width of 2.
		/// </summary>
		public Vector2Int halfSize {
			get { return new Vector2Int (Math.Abs (right - left) / 2, Math.Abs (top - bottom) / 2); }
		}
		public Vector2Int size {
			get { return new Vector2Int (Math.Abs (right - left), Math.Abs (top - bottom)); }
		}

		// Methods
		// Returns edge position if the object bounceAxis was pushed in bounceDir from bb
		public int GetEdge(Axes axis, float dir = 1) {
			// A negative dir picks the low edge; zero or positive picks the high edge.
			if (axis == Axes.Horizontal) {
				return dir < 0 ? left : right;
			} else {
				return dir < 0 ? bottom : top;
			}
		}
		/// <summary>
		/// Strict comparison: boxes that only share an edge do not overlap, but Touches below
		/// counts them.
		/// </summary>
		public bool Overlaps(BoundingBox other) {
			return other.left < right && other.right > left && other.bottom < top && other.top > bottom;
		}
		public bool Touches(BoundingBox other) {
			return other.left <= right && other.right >= left && other.bottom <= top && other.top >= bottom;
		}
		public bool Equals(BoundingBox box) {
			// A null box equals only another null box; edges are compared only when both are
			// non-null.
			if (isNull) {
				return box.isNull;
			}
			else if (box.isNull) {
				return isNull;
			}
			if (box.left != left) { return false; }
			if (box.right != right) { return false; }
			if (box.top != top) { return false; }
			if (box.bottom != bottom) { return false; }
			return true;
		}
		public override string ToString() {
			return "[[" + left + ", " + right + ", " + bottom + ", " + top + "]]";
		}
		public bool ContainsPoint(Vector2Int point) {
			if (point.x < left) { return false; }
			if (point.x > right) { return false; }
			if (point.y < bottom) { return false; }
			if (point.y > top) { return false; }
			return true;
		}
		public BoundingBox(int left, int right, int bottom, int top) {
			this.left = left;
			this.right = right;
			this.bottom = bottom;
			this.top = top;
			this.isNull = false;
		}
		public BoundingBox(Vector2Int position, Vector2Int halfSize) {
			left = position.x - halfSize.x;
			right = position.x + halfSize.x;
			top = position.y + halfSize.y;
			bottom = position.y - halfSize.y;
			isNull = false;
		}
	}
}

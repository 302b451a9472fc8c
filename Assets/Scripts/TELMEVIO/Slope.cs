/*
 * Solid box whose collision shape depends on the box it is tested against: for the TopSlopeUpwards
 * type, the top edge is lowered along a ramp beneath the other box's right edge. The type and edge
 * mode are pinned to Solid and All. The overlap and edge queries both go through
 * AdjustBoundingBox.
 */
using System;
using UnityEngine;

namespace TELMEVIO {
	public class Slope : Body {
		[SerializeField]
		private SlopeTypes slopeType;
		// Properties
		public override Types type {
			get { return base.type; }
			// The setter ignores the assigned value and always stores Solid.
			set { base.type = Types.Solid; }
		}

		public SlopeTypes SlopeType {
			get {
				return slopeType;
			}
			set {
				if (type != Types.Solid) {
					type = Types.Solid;
				}
				if (edgeMode != EdgeModes.All) {
					edgeMode = EdgeModes.All;
				}
				slopeType = value;
			}
		}
		public BoundingBox AdjustBoundingBox(BoundingBox relativeTo, bool full) {
			// Starts from the body's rectangle at pixelPosition plus offset, using half of size as
			// the half extents.
			BoundingBox bb = new BoundingBox (pixelPosition + ToPixelGrid (offset), ToPixelGrid (size / 2));
			int top = bb.top;
			int bottom = bb.bottom;
			switch (slopeType) {
			case SlopeTypes.TopSlopeUpwards:
				// This is the fraction of the slope's width that the other box's right edge has
				// reached, and Mathf.Lerp clamps it to 0..1. For a slope spanning 0 to 100 in both
				// x and y, relativeTo.right 25 gives a top of 25.
				float l = (float)(relativeTo.right - bb.left) / bb.size.x;
				top = Mathf.RoundToInt (Mathf.Lerp (bb.bottom, bb.top, l));
				break;
			case SlopeTypes.TopSlopeDownwards:
				break;
			case SlopeTypes.BottomSlopeUpwards:
				break;
			case SlopeTypes.BottomSlopeDownwards:
				break;
			}
			bb.bottom = bottom;
			bb.top = top;
			// With full, the left edge also moves the same fraction across, to 25 in the example,
			// and a magenta debug line marks it.
			if (full) {
				int left = bb.left;
				int right = bb.right;
				switch (slopeType) {
				case SlopeTypes.TopSlopeUpwards:
					float l = (float)(relativeTo.right - bb.left) / bb.size.x;
					left = Mathf.RoundToInt (Mathf.Lerp (bb.left, bb.right, l));
					break;
				case SlopeTypes.TopSlopeDownwards:
					break;
				case SlopeTypes.BottomSlopeUpwards:
					break;
				case SlopeTypes.BottomSlopeDownwards:
					break;
				}
				bb.left = left;
				bb.right = right;
				Debug.DrawLine (FromPixelGrid(new Vector2Int(bb.left, -1000)), FromPixelGrid(new Vector2Int(bb.left, 1000)), Color.magenta);
			}
			return bb;
		}
		// Returns edge position if the object bounceAxis was pushed in bounceDir from bb.
		public override int GetEdge (Axes axis, float dir, BoundingBox relativeTo, bool full = false) {
			BoundingBox bb = AdjustBoundingBox(relativeTo, full);
			return bb.GetEdge (axis, dir);
		}
		/// <summary>
		/// Tests the other box against the ramp shape computed relative to that same box.
		/// </summary>
		public override bool OverlapsBoundingBox(BoundingBox bb) { 
			return AdjustBoundingBox(bb, false).Overlaps(bb);
		}
		public override void OnValidate() {
			base.OnValidate ();
			type = Types.Solid;
			edgeMode = EdgeModes.All;
			SlopeType = slopeType;
		}
		// Types
		public enum SlopeTypes {
			TopSlopeUpwards,
			TopSlopeDownwards,
			BottomSlopeUpwards,
			BottomSlopeDownwards,
			TopHalfSlopeUpwards1,
			TopHalfSlopeUpwards2,
			TopHalfSlopeDownwards1,
			TopHalfSlopeDownwards2,
			BottomHalfSlopeUpwards1,
			BottomHalfSlopeUpwards2,
			BottomHalfSlopeDownwards1,
			BottomHalfSlopeDownwards2,
		}
	}
}

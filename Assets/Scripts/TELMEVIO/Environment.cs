/*
 * Spatial index for collision boxes: the plane is split into square sectors measured in pixel-grid
 * units, and each box is listed in every sector its padded bounding box reaches. Register and
 * Unregister keep the sector lists and the global bodies and nonSolids lists in step with each
 * box's last registered bounding box. Overlap searches only the sectors a query box spans. Helpers
 * convert between world units and the integer grid BoundingBox uses, and one instance can be
 * marked as the shared default.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TELMEVIO {
	public class Environment : MonoBehaviour, ISerializationCallbackReceiver {
		public static Environment defaultInstance = null;
		/// <summary>
		/// Sectors are created on first request and never removed, so queries over empty space also
		/// add entries.
		/// </summary>
		private Dictionary<Vector2Int, Sector> sectors = new Dictionary<Vector2Int, Sector> ();
		// Contains all bodies
		public List<Body> bodies = new List<Body>(1500);
		// Contains all non-solid bodies
		public List<Body> nonSolids = new List<Body>(1500);
		public float pixelSize = .01f;
		public Vector2 minBodySize = Vector2.one;
		public float sectorSize = 2.56f;

		[SerializeField]
		private bool _isDefault = false;

		/// <summary>
		/// The sector range is widened by one pixel on every side, as in Register. With
		/// sectorSizePixelGrid 256, a box spanning x 0 to 100 checks sector columns -1 and 0. A box
		/// found in several sectors goes into results once, and the return value says whether
		/// anything matched.
		/// </summary>
		public virtual bool Overlap<T> (BoundingBox bb, List<T> results, Box.Filter? filter = null) where T : Box {
			results.Clear ();
			int sx0 = Mathf.FloorToInt((bb.left - 1f) / sectorSizePixelGrid);
			int sx = Mathf.FloorToInt((bb.right + 1f) / sectorSizePixelGrid);
			int sy0 = Mathf.FloorToInt((bb.bottom - 1f) / sectorSizePixelGrid);
			int sy = Mathf.FloorToInt((bb.top + 1f) / sectorSizePixelGrid);
			for (int x = sx0; x <= sx; x++) {
				for (int y = sy0; y <= sy; y++) {
					Sector s = GetSector(x, y);
					for (int i = 0; i < s.boxes.Count; i++) {
						Box box = s.boxes[i];
						if (box != this) {
							if (box is T) {
								if (box.OverlapsBoundingBox(bb)) {
									if (filter != null) {
										if (!filter.Value.Qualify(box)) {
											continue;
										}
									}
									if (!results.Contains(box as T)) {
										results.Add(box as T);
									}
								}
							}
						}
					}
				}
			}
			return results.Count > 0;
		}
		public Sector GetSector(int x, int y) {
			return GetSector (new Vector2Int (x, y));
		}
		public Sector GetSector(Vector2Int coordinates) {
			Sector s;
			if (sectors.TryGetValue (coordinates, out s)) {
				return s;
			}
			s = new Sector (this, coordinates);
			sectors.Add (coordinates, s);
			return s;
		}
		/// <summary>
		/// Rounds to the nearest grid step: with pixelSize .01, 1.234 becomes 123.
		/// </summary>
		public int ToPixelGrid(float v) {
			return Mathf.RoundToInt(v / pixelSize);
		}
		public Vector2Int ToPixelGrid(Vector2 v) {
			return new Vector2Int (Mathf.RoundToInt (v.x / pixelSize), Mathf.RoundToInt (v.y / pixelSize));
		}
		public float FromPixelGrid(int v) {
			return v * pixelSize;
		}
		public Vector2 FromPixelGrid(Vector2Int v) {
			return (Vector2)v * pixelSize;
		}
		public Vector2 Snap(Vector2 v) {
			return FromPixelGrid (ToPixelGrid (v));
		}
		public bool isDefault {
			get { return _isDefault; }
			set { 
				_isDefault = value;
				// Turning the flag on takes it away from every other loaded Environment, including
				// ones FindObjectsOfTypeAll finds outside the scene; turning it off leaves
				// defaultInstance untouched.
				if (value) {
					defaultInstance = this;
					Environment[] envs = Resources.FindObjectsOfTypeAll<Environment>();
					foreach (Environment e in envs) {
						if (e != this) {
							e._isDefault = false;
						}
					}
				}
			}
		}
		public Vector2Int minBodySizePixelGrid {
			get {
				return ToPixelGrid (minBodySize);
			}
		}
		public int sectorSizePixelGrid {
			get {
				return ToPixelGrid (sectorSize);
			}
		}

		/// <summary>
		/// Reapplies the default flag after Inspector edits and keeps sectorSize at least .01, so
		/// at the default pixelSize the sector grid size does not round to zero.
		/// </summary>
		private void OnValidate() {
			isDefault = _isDefault;
			if (sectorSize < 0.01f) {
				sectorSize = 0.01f;
			}
		}
		public void OnAfterDeserialize() {
			defaultInstance = _isDefault ? this : defaultInstance;
		}
		public void OnBeforeSerialize() {}

		/// <summary>
		/// Moves a box between sectors by difference: it leaves sectors covered only by the old
		/// range, joins sectors covered only by the new one, and leaves the overlap alone.
		/// Sector.Register does not check for duplicates, so this difference is what keeps a box
		/// listed once per sector. An unchanged box returns early.
		/// </summary>
		public void Register(Box box, BoundingBox bb) {
			if (box.prevRegisteredBoundingBox.Equals (bb)) {
				return;
			}
			int sx0 = Mathf.FloorToInt((bb.left - 1f) / sectorSizePixelGrid);
			int sx = Mathf.FloorToInt((bb.right + 1f) / sectorSizePixelGrid);
			int sy0 = Mathf.FloorToInt((bb.bottom - 1f) / sectorSizePixelGrid);
			int sy = Mathf.FloorToInt((bb.top + 1f) / sectorSizePixelGrid);
			int psx0 = 0, psx = 0, psy0 = 0, psy = 0;
			if (!box.prevRegisteredBoundingBox.isNull) {
				BoundingBox pbb = box.prevRegisteredBoundingBox;
				psx0 = Mathf.FloorToInt ((pbb.left - 1f) / sectorSizePixelGrid);
				psx = Mathf.FloorToInt ((pbb.right + 1f) / sectorSizePixelGrid);
				psy0 = Mathf.FloorToInt ((pbb.bottom - 1f) / sectorSizePixelGrid);
				psy = Mathf.FloorToInt ((pbb.top + 1f) / sectorSizePixelGrid);
				for (int x = psx0; x <= psx; x++) {
					for (int y = psy0; y <= psy; y++) {
						if (x < sx0 || x > sx || y < sy0 || y > sy) {
							GetSector (new Vector2Int (x, y)).Unregister (box);
						}
					}
				}
			}
			for (int x = sx0; x <= sx; x++) {
				for (int y = sy0; y <= sy; y++) {
					// When the box was never registered, the previous range means nothing, so
					// every sector in the new range is joined.
					if (box.prevRegisteredBoundingBox.isNull || x < psx0 || x > psx || y < psy0 || y > psy) {
						GetSector (new Vector2Int (x, y)).Register (box);
					}
				}
			}
			// The global lists gain a body only on its first registration; later moves leave them
			// alone.
			if (box.prevRegisteredBoundingBox.isNull) {
				if (box is Body) {
					Body b = box as Body;
					bodies.Add (b);
					if (b.type != Body.Types.Solid) {
						nonSolids.Add (b);
					}
				}
			}
			// Records the box's own boundingBox as the registered one, which the next call
			// compares against and diffs from.
			box.prevRegisteredBoundingBox = box.boundingBox;
		}
		/// <summary>
		/// No padding here: this is the single sector that contains the point. Floor division sends
		/// negative coordinates to negative sectors, so x -1 with 256-pixel sectors is sector -1.
		/// </summary>
		public Sector GetSectorForCoordinates(Vector2Int point) {
			int xG = Mathf.FloorToInt ((float)point.x / sectorSizePixelGrid);
			int yG = Mathf.FloorToInt ((float)point.y / sectorSizePixelGrid);
			return GetSector (xG, yG);
		}
		/// <summary>
		/// Removes the box from every sector of its last registered range and from the global
		/// lists, then marks it null so the next Register treats it as new.
		/// </summary>
		public void Unregister(Box box) {
			if (box.prevRegisteredBoundingBox.isNull) {
				return;
			}
			BoundingBox bb = box.prevRegisteredBoundingBox;
			int sx0 = Mathf.FloorToInt((bb.left - 1f) / sectorSizePixelGrid);
			int sx = Mathf.FloorToInt((bb.right + 1f) / sectorSizePixelGrid);
			int sy0 = Mathf.FloorToInt((bb.bottom - 1f) / sectorSizePixelGrid);
			int sy = Mathf.FloorToInt((bb.top + 1f) / sectorSizePixelGrid);
			for (int x = sx0; x <= sx; x++) {
				for (int y = sy0; y <= sy; y++) {
					GetSector (new Vector2Int (x, y)).Unregister (box);
				}
			}
			if (box is Body) {
				Body b = box as Body;
				bodies.Remove (b);
				if (b.type != Body.Types.Solid) {
					nonSolids.Remove (b);
				}
			}
			box.prevRegisteredBoundingBox.isNull = true;
		}
		/// <summary>
		/// One grid cell's contents, with bodies also split by type so callers can scan only solids
		/// or only actors; SolidActor bodies go into both lists.
		/// </summary>
		[Serializable]
		public class Sector {
			public Vector2Int coordinates;
			public Environment environment;
			public List<Box> boxes = new List<Box> (1024);
			public List<Body> bodies = new List<Body> (1024);
			public List<Body> solids = new List<Body> (1024);
			public List<Body> actors = new List<Body> (1024);
			public Sector(Environment environment, Vector2Int coordinates) {
				this.coordinates = coordinates;
				this.environment = environment;
			}
			public void Register(Box box) {
				boxes.Add (box);
				if (box is Body) {
					Body b = box as Body;
					bodies.Add (b);
					if (b.type == Body.Types.Solid || b.type == Body.Types.SolidActor) {
						solids.Add (b);
					}
					if (b.type == Body.Types.Actor || b.type == Body.Types.SolidActor) {
						actors.Add (b);
					}
				}
			}
			public void Unregister(Box box) {
				boxes.Remove(box);
				if (box is Body) {
					Body b = box as Body;
					bodies.Remove (b);
					if (b.type == Body.Types.Solid || b.type == Body.Types.SolidActor) {
						solids.Remove (b);
					}
					if (b.type == Body.Types.Actor || b.type == Body.Types.SolidActor) {
						actors.Remove (b);
					}
				}
			}
			/// <summary>
			/// Outlines the cell in world units with Debug.DrawLine, in white unless a color is
			/// given.
			/// </summary>
			public void Draw(Color? c = null) {
				Color cc = c ?? Color.white;
				float y = coordinates.y * environment.sectorSizePixelGrid * environment.pixelSize;
				float y2 = (coordinates.y + 1) * environment.sectorSizePixelGrid * environment.pixelSize;
				float x = coordinates.x * environment.sectorSizePixelGrid * environment.pixelSize;
				float x2 = (coordinates.x + 1) * environment.sectorSizePixelGrid * environment.pixelSize;
				Debug.DrawLine (new Vector2 (x, y2), new Vector2 (x2, y2), cc);
				Debug.DrawLine (new Vector2 (x, y), new Vector2 (x2, y), cc);
				Debug.DrawLine (new Vector2 (x, y2), new Vector2 (x, y), cc);
				Debug.DrawLine (new Vector2 (x2, y2), new Vector2 (x2, y), cc);
			}
		}
		/// <summary>
		/// Edit mode only: draws faint sector grid lines for sector indices -10 to 10, each line
		/// running from -10 to 10 world units.
		/// </summary>
		private void OnDrawGizmos() {
			if (Application.isPlaying) {
				return;
			}
			Gizmos.color = new Color (1, 1, 1, .2f);
			for (int x = -10; x <= 10; x++) {
				Gizmos.DrawLine (new Vector2 (x * sectorSizePixelGrid * pixelSize, 10), new Vector2 (x * sectorSizePixelGrid * pixelSize, -10));
				Gizmos.DrawLine (new Vector2 (-10, x * sectorSizePixelGrid * pixelSize), new Vector2 (10, x * sectorSizePixelGrid * pixelSize));
			}
		}
	}
}

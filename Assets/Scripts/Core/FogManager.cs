/*
 * Precomputes, once for every level of every chapter, a mesh of horizontal strips covering the
 * empty cells directly above tiles, together with an emission amount. Show then uses that mesh as
 * the fog particle system's emission shape. The static instance is set whenever this component is
 * deserialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class FogManager : MonoBehaviour, ISerializationCallbackReceiver
{
	public struct Box
	{
		public Vector2 topLeft;

		public Vector2 bottomRight;
	}

	public static FogManager instance;

	private static bool initialized;

	public ParticleSystem particles;

	public void OnAfterDeserialize()
	{
		// Whichever FogManager is deserialized last becomes the instance.
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	internal static void Init()
	{
		if (initialized)
		{
			return;
		}
		for (int i = 0; i < LevelData.chapters.Count; i++)
		{
			LevelData.Chapter chapter = LevelData.chapters[i];
			for (int j = 0; j < chapter.levels.Count; j++)
			{
				GenerateFogMesh(chapter.levels[j]);
			}
		}
		initialized = true;
	}

	private static void GenerateFogMesh(Level level)
	{
		// Used as a set of occupied positions, so tiles on several layers at the same cell count
		// once.
		Dictionary<Vector2Int, bool> tiles = new Dictionary<Vector2Int, bool>();
		for (int i = 0; i < level.layers.Count; i++)
		{
			Level.Layer layer = level.layers[i];
			for (int j = 0; j < layer.tiles.Count; j++)
			{
				Level.Tile tile = layer.tiles[j];
				if (!tiles.ContainsKey(tile.position))
				{
					tiles.Add(tile.position, true);
				}
			}
		}
		bool[,] fogCells = new bool[Miremex.LevelManager.mapWidth, Miremex.LevelManager.mapHeight];
		int fogCount = 0;
		foreach (KeyValuePair<Vector2Int, bool> item in tiles)
		{
			Vector2Int key = item.Key;
			// Only tiles with y below 20 are considered; a cell becomes fog when it lies directly
			// above a tile and is itself empty.
			if (key.y < 20 && !tiles.ContainsKey(key + new Vector2Int(0, 1)))
			{
				fogCells[key.x, key.y + 1] = true;
				fogCount++;
			}
		}
		List<Box> boxes = new List<Box>();
		for (int y = 0; y < Miremex.LevelManager.mapHeight; y++)
		{
			for (int x = 0; x < Miremex.LevelManager.mapWidth; x++)
			{
				if (fogCells[x, y])
				{
					int end;
					// Merges a horizontal run into one box and clears the merged cells so they are
					// not boxed again. The end+1 index stops at 39. Fog at x=3, 4, 5 gives one box
					// from x=2.5 to 5.5.
					for (end = x; end <= 38 && fogCells[end + 1, y]; end++)
					{
						fogCells[end + 1, y] = false;
					}
					// The box spans y-0.5 to y+0.5 in cell units, then is scaled by UnitsInAPixel.
					Vector2 topLeft = new Vector2(x - 0.5f, y - 0.5f + 1f) * TELMEVIO.PixelGrid.UnitsInAPixel;
					Vector2 bottomRight = new Vector2(end + 0.5f, y - 0.5f) * TELMEVIO.PixelGrid.UnitsInAPixel;
					boxes.Add(new Box
					{
						topLeft = topLeft,
						bottomRight = bottomRight
					});
				}
			}
		}
		Mesh mesh = new Mesh();
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		int vertexIndex = 0;
		for (int l = 0; l < boxes.Count; l++)
		{
			Box box = boxes[l];
			float top = box.topLeft.y;
			float bottom = box.bottomRight.y;
			float left = box.topLeft.x;
			float right = box.bottomRight.x;
			vertices.Add(new Vector2(left, top));
			vertices.Add(new Vector2(right, top));
			vertices.Add(new Vector2(right, bottom));
			vertices.Add(new Vector2(left, bottom));
			// Each quad is two triangles, (0,1,3) and (1,2,3), over its four vertices.
			triangles.Add(vertexIndex);
			triangles.Add(vertexIndex + 1);
			triangles.Add(vertexIndex + 3);
			triangles.Add(vertexIndex + 1);
			triangles.Add(vertexIndex + 2);
			triangles.Add(vertexIndex + 3);
			vertexIndex += 4;
		}
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		level.fogMesh = mesh;
		// Show multiplies this by 0.65: 10 fog cells give 20, which is 13 particles per second.
		level.fogAmount = fogCount * 2;
	}

	public void Reset()
	{
		particles.gameObject.SetActive(false);
		particles.Clear();
	}

	public void Show(Level level)
	{
		ParticleSystem.ShapeModule shape = particles.shape;
		shape.mesh = level.fogMesh;
		ParticleSystem.EmissionModule emission = particles.emission;
		emission.rateOverTime = level.fogAmount * 0.65f;
		// The system is activated only when the level's mesh has triangles.
		particles.gameObject.SetActive(shape.mesh != null && shape.mesh.triangles.Length > 0);
	}
}

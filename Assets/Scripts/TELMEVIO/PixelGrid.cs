namespace TELMEVIO {
	/// <summary>
	/// Compile-time constants: C# copies their values into the code that reads them.
	/// </summary>
	public static class PixelGrid {
		// one map cell, in world units
		public const float UnitsInAPixel = 0.16f;
		// ray-march step in pixel-grid units (one cell)
		public const int Chunk = 16;
	}
}

namespace SOTSF
{
	/// <summary>
	/// A grid cell: X and Y on the map, Z the layer. A struct, so a copy can be changed without
	/// touching the original, and two cells are equal when their values are.
	/// </summary>
	public struct Vector3I
	{
		public int X;
		public int Y;
		public int Z;

		public Vector3I(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}

namespace SOTSF
{
	/// <summary>
	/// G, H and F are node scores; F is not computed here.
	/// </summary>
	public class PathNode
	{
		public Vector3I NodeLoc;
		public Vector3I NodeParent;
		public int G;
		public int H;
		public int F;
	}
}

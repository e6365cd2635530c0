namespace SOTSF
{
	/// <summary>
	/// G, H and F are node scores; F is G + H.
	/// </summary>
	public class PathNode
	{
		public Vector3I NodeLoc;
		public Vector3I NodeParent;
		public int G;
		public int H;
		public int F;

		public PathNode()
		{
		}

		/// <summary>
		/// G adds a step of 10, or 14 on a diagonal, to the parent's G; H is the cheapest such
		/// walk to the target over open ground.
		/// </summary>
		public PathNode(ref Vector3I Loc, ref Vector3I Parent, ref Vector3I Target, ref int ParentG)
		{
			NodeLoc = Loc;
			NodeParent = Parent;
			G = ParentG + 10;
			if (Loc.X != Parent.X && Loc.Y != Parent.Y) G = ParentG + 14;
			int DX = System.Math.Abs(Target.X - Loc.X);
			int DY = System.Math.Abs(Target.Y - Loc.Y);
			H = 10 * (DX + DY) - 6 * System.Math.Min(DX, DY);
			F = G + H;
		}
	}
}

namespace SOTSF
{
	/// <summary>
	/// Feats given by SPAWN SPECIAL. Their ids follow the NinjaFeat ids, so no other feat shares
	/// them.
	/// </summary>
	public class AbilityMasterList
	{
		public enum AbilityNameIndex
		{
			Fearmonger = 23
		}
	}
}

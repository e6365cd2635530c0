namespace SOTSF
{
	/// <summary>
	/// Holds the headshot ids that UnitDialog.NewDialog draws for each speaker.
	/// </summary>
	public class BoardMaster
	{
		public enum GlyphImageID
		{
			PirateArcher = 3,
			TempestNinja = 4,
			FrigateNinja = 5,
			PirateHunterNinja = 6,
			SharkBeard = 7,
			TheDarkOne = 8,
			TakaliuBro = 9
		}
	}
}

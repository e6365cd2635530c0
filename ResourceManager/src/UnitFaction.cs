namespace ResourceManager
{	
	/// <summary>
	/// Determines what team a unit belongs to...
	/// </summary>
	internal enum UnitFaction
	{
		/// <summary>
		/// None uses -1 so 0 stays the first real faction.
		/// </summary>
		None = -1,
		Pirate_A = 0,
		Pirate_B = 1,
		Pirate_C = 2,
		Pirate_E = 3,
		Sharkbeard = 4,
		Takaliu = 5,
		Ninja = 6
	}
}

using System;

namespace SOTSF
{
	/// <summary>
	/// Represents the main logic for the game.
	/// </summary>
	public class Client
	{
		private World GameWorld;

		// Stores all generic client-class game information.
		public Client(Microsoft.DirectX.Direct3D.Device device)
		{
			// Initialize the main world object for the game.
			GameWorld=new World(device);
		}

		/// <summary>
		/// Draw all of the game related stuff.
		/// </summary>
		/// <param name="sprite">Sprite to be used for drawing.</param>
		/// <param name="ElapsedTime">Time Elapsed Since Last Draw</param>
		/// <param name="ClientFont">Font object to be used for client.</param>
		public void Draw(Microsoft.DirectX.Direct3D.Sprite sprite,float ElapsedTime,
			Microsoft.DirectX.Direct3D.Font ClientFont)
		{
			// Both flags are checked on every draw, saving before loading, so one frame can save
			// and then load the file it just wrote.
			if (GameWorld.Save==true)
			{SaveGame();} // Save The Game, If needed.
			if (GameWorld.Load==true)
			{LoadGame();}

			// Draw All Client Parts
			GameWorld.Draw(sprite,ElapsedTime,ClientFont);
		}
		
		/// <summary>
		/// Reference To GameWorld's ArrayList Of TextEvents
		/// </summary>
		public System.Collections.ArrayList TextEvents
		{
			get {return GameWorld.TextEvents;}
		}

		/// <summary>
		/// Tells client.cs how much it should offset the client window.
		/// </summary>
		public Microsoft.DirectX.Vector2 ViewOffset
		{
			get {return GameWorld.ViewOffset;}
		}

		/// <summary>
		/// Called when user clicks using the left mouse button.
		/// </summary>
		/// <param name="ExitGame">(output) returns true if player is exiting game.</param>
		public void LeftClick(ref bool ExitGame)
		{
			GameWorld.LeftClick(ref ExitGame);
			
			// Once the world reports an exit it is dropped, so no other member of this client may
			// be called afterwards.
			if (ExitGame==true)
			{GameWorld=null;}
		}
		/// <summary>
		/// Called when user clicks using the right mouse button.
		/// </summary>
		public void RightClick()
		{
			GameWorld.RightClick();
		}
		/// <summary>
		/// Called when user double clicks using the right mouse button.
		/// </summary>
		public void DoubleRightClick()
		{
			GameWorld.DoubleRightClick();
		}
		/// <summary>
		/// Called when user presses the escape key.
		/// </summary>
		public void EscapeKey()
		{
			GameWorld.EscapeKey();
		}
		/// <summary>
		/// Writes the player's roster to SaveGame01.TXT. LoadGame reads it back purely by line
		/// position, so any change to the write order must be matched there.
		/// </summary>
		private void SaveGame()
		{
			string SaveMap=GameWorld.MapName;
			// Picks the map to resume on. Either LAST_MAP name is saved as LAST_MAP_A.
			if (SaveMap=="LAST_MAP_A" || SaveMap=="LAST_MAP_B")
			{SaveMap="LAST_MAP_A";} // LAST_MAP's Get Saved As LAST_MAP_A
			else
			{
				// Needs a map name of at least five characters; a shorter one throws here, outside
				// the try. For example ACT_2 followed by anything becomes ACT_2_A.SFM, while every
				// ACT_1 map becomes ACT_1_B.SFM.
				if (SaveMap.Substring(0,5)!="ACT_1")
				{SaveMap=SaveMap.Substring(0,5)+"_A.SFM";}
				else {SaveMap="ACT_1_B.SFM";}
			}

			/*** Write Everything To The SaveGame01.TXT File (See Manual.Doc) ***/
			if (System.IO.File.Exists("./SaveGame01.TXT")==true)
			{System.IO.File.Copy("./SaveGame01.TXT",
				"./SaveGame_Old.TXT",true);}
			// The backup copy must happen before this writer opens the file, because opening it
			// truncates the previous save.
			System.IO.StreamWriter TempSaveFile=new System.IO.StreamWriter(
				"./SaveGame01.TXT",false);

			// If writing fails partway, the file is left cut short and SaveGame_Old.TXT holds the
			// save from before.
			try // Ignore Any Error During The Write
			{
				TempSaveFile.WriteLine("*** SkyFire Open Save Game: See Manual.Doc Before Modification! ***");
				TempSaveFile.WriteLine(SaveMap);
				TempSaveFile.WriteLine("");
			
				/*** Save Unit Pool ***/
				System.Collections.ArrayList PoolArray=GameWorld.UnitPool;
				TempSaveFile.WriteLine("*** Unit Pool ***");
				// Only faction 6 units are written. Their count has to come first, since the
				// loader reads it to know how many unit blocks follow.
				int SaveUnitTotal=0;
				for (int i=0;i<PoolArray.Count;i++)
				{
					if (((Unit)PoolArray[i]).Faction==(int)UnitFaction.Ninja)
					{SaveUnitTotal++;} // Add To Number Of Units To Be Saved
				}
				TempSaveFile.WriteLine(SaveUnitTotal.ToString()); // Units In Pool
				TempSaveFile.WriteLine("*****************");
				for (int i=0;i<PoolArray.Count;i++)
				{
					if (((Unit)PoolArray[i]).Faction==(int)UnitFaction.Ninja)
					{
						// Each unit block is a blank line, the name, then label and value pairs.
						// The loader skips the labels by position rather than reading them.
						TempSaveFile.WriteLine("");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).Name);
						TempSaveFile.WriteLine("Strength:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).STR);
						TempSaveFile.WriteLine("Stamina:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).STA);
						TempSaveFile.WriteLine("Mental:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).MEN);
						TempSaveFile.WriteLine("Agility:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).AGI);
						TempSaveFile.WriteLine("Level:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).Level);
						TempSaveFile.WriteLine("Experience:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).XP);
						TempSaveFile.WriteLine("Feat Picks:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).FeatPicks);
						TempSaveFile.WriteLine("Stat Points:");
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).StatPoints);
						TempSaveFile.WriteLine("*** Number Of Known Feats ***");
						// The feat count comes before the feat IDs, one ID per line.
						TempSaveFile.WriteLine(((Unit)PoolArray[i]).Feats.Count);
						TempSaveFile.WriteLine("*** Feat IDs ***");
						for (int j=0;j<((Unit)PoolArray[i]).Feats.Count;j++)
						{TempSaveFile.WriteLine((int)((Unit)PoolArray[i]).Feats[j]);}
					} // Unit in player's faction, save it
				} // Save Unit Info
			}
			catch {}

			TempSaveFile.Close(); // All Game Status Has Been Saved (I Hope)
			// The flag is cleared even after a failed write, so the save is not retried.
			GameWorld.Save=false; // Save Process Is Done
		}
		private void LoadGame()
		{
			if (System.IO.File.Exists("./SaveGame01.TXT")==false)
			{GameWorld.Load=false; return;} // If The File Doesn't Exist, Just Return

			System.IO.StreamReader TempLoadFile=new System.IO.StreamReader(
				"./SaveGame01.TXT");
			try // Ignore Any Error During The Read
			{
				/*** Retrieve Everything From The SaveGame01.TXT File ***/
				TempLoadFile.ReadLine(); // Not Important
				// Header layout: title, map name, blank line, pool label, unit count, star line.
				string LoadMap=TempLoadFile.ReadLine();
				TempLoadFile.ReadLine();
				TempLoadFile.ReadLine();
				// A line that is not a number throws. The throw is caught, GameWorld.LoadGame is
				// never reached, and the partly built pool is discarded.
				int PoolUnitTotal=Convert.ToInt32(TempLoadFile.ReadLine());
				TempLoadFile.ReadLine();

				/*** Recreate Unit Pool Within GameWorld Class ***/
				System.Collections.ArrayList ArrayUnitPool=
					new System.Collections.ArrayList();
				for (int DrakkenLoad=0;DrakkenLoad<PoolUnitTotal;DrakkenLoad++)
				{
					TempLoadFile.ReadLine(); // Unit Start String
					Unit TempUnit=new Unit();
					// Index, energy, faction and health are not in the file and are set here.
					// Faction 6 matches the filter used when saving.
					TempUnit.UnitIndex=DrakkenLoad;
					TempUnit.Energy=100; // Units Start Out With No Energy
					TempUnit.Faction=(int)UnitFaction.Ninja; // Drakken's Force
					TempUnit.Name=TempLoadFile.ReadLine();
					TempLoadFile.ReadLine(); // STR: Comment
					TempUnit.STR=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // STA: Comment
					TempUnit.STA=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // MEN: Comment
					TempUnit.MEN=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // AGI: Comment
					TempUnit.AGI=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Level: Comment
					TempUnit.Level=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Experience: Comment
					TempUnit.XP=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Feat Picks: Comment
					TempUnit.FeatPicks=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Stat Points: Comment
					TempUnit.StatPoints=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Number of feats to follow comment
					int FeatTotal=Convert.ToInt32(TempLoadFile.ReadLine());
					TempLoadFile.ReadLine(); // Puerly visual string read
					for (int FeatLoad=0;FeatLoad<FeatTotal;FeatLoad++)
					{
						// Give Unit His Feats
						TempUnit.AddFeat(Convert.ToInt32(TempLoadFile.ReadLine()));
					}
					// Max health is recalculated only after every stat and feat has been read.
					// Health is then filled to it.
					TempUnit.RecalculateMaxHealth(); // Redefine Max HP
					TempUnit.Health=TempUnit.MaxHealth; // Give Full Life
					ArrayUnitPool.Add(TempUnit); // Add Completed Unit
				}

				// Reached only if every line parsed; otherwise the world keeps its current state.
				GameWorld.LoadGame(LoadMap,ArrayUnitPool); // All Load Info, Give To GameWorld
			}
			catch {}
			
			TempLoadFile.Close(); // All Game Status Has Been Loaded (I Hope)
			// Cleared even after a failed read, so the load is not retried.
			GameWorld.Load=false; // Load Process Is Done
		}
	} // Client Class
} // Namespace

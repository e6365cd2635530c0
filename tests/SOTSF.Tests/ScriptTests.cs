/*
 * Exercises the game end to end through a Client built on Play's shared device. Helpers move the
 * real cursor, call LeftClick, RightClick and EscapeKey, then advance frames with Client.Draw;
 * assertions read private fields of the world, nav bar, dialog and sound manager through Play.Get.
 * Client() sets the fields C and W, so any helper that reads the map or sends input needs Client,
 * NewGame or LoadParty to have run first in that test. Save files and H5_ scripts in the working
 * directory are shared by all tests; Clean wipes them before and after each one, and the assembly
 * attribute in Play turns off parallel runs so no two tests touch them at once. Script commands
 * are checked by writing their lines to a file, executing it and drawing frames until the effect
 * shows.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace SOTSF.Tests
{
	// Save, Load, Credits, map scripts, dialogue, story scrolls and the chain of maps, driven as the
	// player drives them: menu clicks, Continue clicks, walking, and frames through Client.Draw.
	// Small test scripts are written into ./Data/Scripts as H5_*.SFS and run through the world's
	// own ScriptMaster, as a map's start script or a step tile would run them.
	public class ScriptTests : IDisposable
	{
		/// <summary>
		/// The client under test; null until Client() runs, and then Play.Get on W or C throws, so
		/// no accessor below works before it.
		/// </summary>
		Client C;
		/// <summary>
		/// The client's private GameWorld, read once per Client() call; a new Client means a new
		/// World.
		/// </summary>
		World W;

		/// <summary>
		/// xUnit builds a fresh instance for each test and calls Dispose after it, so Clean
		/// brackets every test. Play.Init has an empty body, but calling it runs Play's static
		/// constructor, which creates the device and sets the current directory before any relative
		/// path here is used.
		/// </summary>
		public ScriptTests() { Play.Init(); Clean(); }
		public void Dispose() { Clean(); }

		static void Clean()
		{
			// File.Delete does nothing when the file is absent, so Clean also works on the first
			// run.
			File.Delete("./SaveGame01.TXT");
			File.Delete("./SaveGame_Old.TXT");
			// The H5_ pattern matches only the scripts the tests write, so the game's own scripts
			// in the same folder stay.
			foreach (string f in Directory.GetFiles("./Data/Scripts/", "H5_*"))
				File.Delete(f);
		}

		// ---- the program's parts, as it joins them ----
		Map CurrentMap { get { return Play.Get<Map>(W, "CurrentMap"); } }
		/// <summary>
		/// Each of these getters reads the private field again on every call, so after a Load or a
		/// transition they return the new map, script master or dialog rather than the old one.
		/// </summary>
		ScriptMaster Script { get { return Play.Get<ScriptMaster>(W, "Script"); } }
		NavBar Nav { get { return Play.Get<NavBar>(W, "GameInterface"); } }
		UnitDialog Dialog { get { return Play.Get<UnitDialog>(Nav, "CurrentDialog"); } }
		SoundManager Audio { get { return Play.Get<SoundManager>(W, "Audio"); } }
		/// <summary>
		/// Indexes the current map's UnitList: loaded or kept ninjas come first, from 0, and
		/// scripted spawns follow, which is why pirates appear here at 3 and up.
		/// </summary>
		Unit U(int i) { return (Unit)CurrentMap.UnitList[i]; }
		int State { get { return Nav.State; } }   // 0 menu, 1 field, 2 dialogue, 3 story scroll

		/// <summary>
		/// Strips the sound folder so assertions can compare bare file names; the order is the
		/// order of the manager's SoundArray.
		/// </summary>
		string[] Sounds()
		{
			return Play.Get<ArrayList>(Audio, "SoundArray").Cast<AudioTrack>().Select(t => t.Name.Replace("./Data/Sounds/", "")).ToArray();
		}
		/// <summary>
		/// Null when no music track is set, as HALT MUSIC leaves it.
		/// </summary>
		string Music()
		{
			AudioTrack m = Play.Get<AudioTrack>(Audio, "Music");
			return m == null ? null : m.Name.Replace("./Data/Music/", "");
		}

		/// <summary>
		/// The default 0.05 s a frame is 20 frames to a game second.
		/// </summary>
		void Frames(int n, float s = 0.05f) { Play.Frames(C, n, s); }

		/// <summary>
		/// LeftClick takes no position, so the real cursor is placed first; Exit must stay false,
		/// since no click here is meant to quit the client.
		/// </summary>
		void Click(int X, int Y)
		{
			Play.Cursor(X, Y);
			bool Exit = false;
			C.LeftClick(ref Exit);
			Assert.False(Exit);
		}

		/// <summary>
		/// The cursor is parked at (600, 400), away from the menu buttons at x 150 and the Continue
		/// button at (60, 750).
		/// </summary>
		void Client()
		{
			C = new Client(Play.Device);
			W = Play.Get<World>(C, "GameWorld");
			Play.Cursor(600, 400);
		}

		// Menu New Game, then the start script's first line is read out (Continue skips it).
		void NewGame(bool Continue = true)
		{
			// (150, 23) is the New Game button; three frames load the start map. With Continue
			// false, the start script's first line stays on screen.
			Client();
			Click(150, 23);
			Frames(3);
			Assert.Equal("ACT_1_START.SFM", CurrentMap.Name);
			if (Continue) this.Continue();
		}

		// Continue, bottom left, once the dialogue or scroll offers it; two frames let the script read on.
		void Continue()
		{
			// Twelve frames are enough for the dialogue to offer Continue: the talk test finds
			// CanContinue false after one frame and true after thirteen.
			Frames(12);
			Click(60, 750);
			// The cursor leaves the button before the next two frames are drawn.
			Play.Cursor(600, 400);
			Frames(2);
		}

		void Escape() { C.EscapeKey(); }
		/// <summary>
		/// Escape switches between menu and field, as the two escapes in the flow test show, so it
		/// is sent only when the menu is not already up.
		/// </summary>
		void Menu() { if (State != 0) Escape(); Assert.Equal(0, State); }

		/// <summary>
		/// Name must start with H5_ so Clean deletes the file afterwards; the two frames let the
		/// script master read the new script's lines.
		/// </summary>
		void Run(string Name, params string[] Lines)
		{
			File.WriteAllLines("./Data/Scripts/" + Name + ".SFS", Lines);
			Script.Execute(Name + ".SFS");
			Frames(2);
		}

		/// <summary>
		/// Builds one unit record in save order: a blank line, the name, eight label and value
		/// pairs, the feat count header and count, the feat ID header, then one line for each feat.
		/// With three feats that is 21 + 3 = 24 lines.
		/// </summary>
		static string[] Ninja(string Name, int Str, int Sta, int Men, int Agi, int Level, int XP, int Picks, int Points, params int[] Feats)
		{
			return new[] { "", Name, "Strength:", Str + "", "Stamina:", Sta + "", "Mental:", Men + "", "Agility:", Agi + "",
				"Level:", Level + "", "Experience:", XP + "", "Feat Picks:", Picks + "", "Stat Points:", Points + "",
				"*** Number Of Known Feats ***", Feats.Length + "", "*** Feat IDs ***" }.Concat(Feats.Select(f => f + "")).ToArray();
		}

		static string[] SaveFile(string Map, params string[][] Ninjas)
		{
			return new[] { "*** SkyFire Open Save Game: See Manual.Doc Before Modification! ***", Map, "", "*** Unit Pool ***",
				Ninjas.Length + "", "*****************" }.Concat(Ninjas.SelectMany(n => n)).ToArray();
		}

		/// <summary>
		/// Reads a unit back into the same layout, so a live unit compares line for line with what
		/// a save wrote for it.
		/// </summary>
		static string[] NinjaLines(Unit u)
		{
			return Ninja(u.Name, u.STR, u.STA, u.MEN, u.AGI, u.Level, u.XP, u.FeatPicks, u.StatPoints, u.Feats.Cast<int>().ToArray());
		}

		// Writes a save with Count ninjas and loads it the way the menu's Load does.
		void LoadParty(string Map, params int[] Levels)
		{
			// Ninja i gets Strength 10 + i, the given level, XP of 500 per level, i feat picks,
			// one stat point and feats 0, 1 and 2; for example levels 0, 2, 4 give XP 0, 1000 and
			// 2000.
			Client();
			string[][] n = new string[Levels.Length][];
			for (int i = 0; i < n.Length; i++)
				n[i] = Ninja("Ninja " + i, 10 + i, 10, 11, 12, Levels[i], 500 * Levels[i], i, 1, 0, 1, 2);
			File.WriteAllLines("./SaveGame01.TXT", SaveFile(Map, n));
			// Setting the world's Load flag stands in for the menu click; three frames let the
			// load and the map start finish.
			W.Load = true;
			Frames(3);
			Assert.Equal(Map, CurrentMap.Name);
		}

		// Right-clicks the centre of a tile and lets the selected ninja walk there.
		void Walk(int X, int Y, int FrameCount)
		{
			// RightClick takes no position, so the cursor is placed over the tile and one frame is
			// drawn before the click; FrameCount must cover the whole walk, 40 to 140 frames in
			// these tests.
			CurrentMap.FocusOnUnit(0);                         // the view on the ninja, clear of the tabs
			Microsoft.DirectX.Vector2 p = SOTSF.Map.TileToHardLoc(new Vector3I(X, Y, 0));
			// The tile's screen point plus the view offset, moved by 64 and 19 to reach the tile
			// centre.
			Play.Cursor((int)(CurrentMap.ViewOffset.X + p.X + 64), (int)(CurrentMap.ViewOffset.Y + p.Y + 19));
			Frames(1);
			C.RightClick();
			Frames(FrameCount);
		}

		// ================= Save =================

		[Fact]
		public void SaveFromTheMenuWritesThePartyAndKeepsThePreviousSave()
		{
			Client();
			// (150, 73) is Save; with no map loaded the click sets no save request and writes no
			// file.
			Click(150, 73);                                    // no map: no Save button
			Frames(1);
			Assert.False(W.Save);
			Assert.False(File.Exists("./SaveGame01.TXT"));

			NewGame();
			Unit n = U(0);
			n.Level = 3; n.XP = 1700; n.FeatPicks = 2; n.StatPoints = 4; n.AddFeat(17);
			Escape();
			Assert.Equal(0, State);
			Click(150, 73);
			// The click only sets the request and returns to the field unpaused; the file is
			// written on the next frame, which also clears W.Save.
			Assert.True(W.Save);
			Assert.Equal(1, State);
			Assert.False(CurrentMap.Pause);
			Frames(1);
			Assert.False(W.Save);
			// The save names ACT_1_B.SFM though the party stands on ACT_1_START.SFM; the next test
			// pins that rule.
			Assert.Equal(SaveFile("ACT_1_B.SFM", NinjaLines(n)), File.ReadAllLines("./SaveGame01.TXT"));
			Assert.Equal(new[] { 2, 1, 0, 17 }, n.Feats.Cast<int>().ToArray());
			// No old copy is made when no save existed before.
			Assert.False(File.Exists("./SaveGame_Old.TXT"));

			string[] First = File.ReadAllLines("./SaveGame01.TXT");
			n.XP = 1900;
			Escape();
			Click(150, 73);
			Frames(1);
			// The second save first moves the previous file to SaveGame_Old.TXT.
			Assert.Equal(First, File.ReadAllLines("./SaveGame_Old.TXT"));
			Assert.Equal("1900", File.ReadAllLines("./SaveGame01.TXT")[19]);
		}

		[Fact]
		public void SavedMapIsActOneBForActOneAndTheFirstFiveLettersPlusAOtherwise()
		{
			NewGame();
			foreach (string[] Case in new[] { new[] { "ACT_1_START.SFM", "ACT_1_B.SFM" }, new[] { "ACT_1_C.SFM", "ACT_1_B.SFM" },
				new[] { "ACT_2_A.SFM", "ACT_2_A.SFM" }, new[] { "ACT_2_C.SFM", "ACT_2_A.SFM" }, new[] { "ACT_3_B.SFM", "ACT_3_A.SFM" } })
			{
				CurrentMap.Name = Case[0];
				W.Save = true;
				Frames(1);
				Assert.Equal(Case[1], File.ReadAllLines("./SaveGame01.TXT")[1]);
			}
		}

		// ================= Load =================

		[Fact]
		public void LoadFromTheMenuRebuildsThePartyAtFullHealthAndStartsTheSavedMap()
		{
			Client();
			File.WriteAllLines("./SaveGame01.TXT", SaveFile("ACT_1_B.SFM",
				Ninja("Kage", 12, 10, 9, 14, 4, 2300, 1, 2, 0, 1, 2, 17),
				Ninja("Tora", 8, 16, 10, 11, 2, 1100, 0, 0, 2, 3),
				Ninja("Yuki", 15, 7, 13, 9, 1, 600, 2, 1)));
			Escape();
			Assert.Equal(0, State);
			// (150, 48) is Load; the request flag is set by the click and cleared by the one frame
			// that reads the file.
			Click(150, 48);
			Assert.True(W.Load);
			Frames(1);
			Assert.False(W.Load);
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			Assert.Equal(1, State);
			Assert.Equal(new[] { "Kage", "Tora", "Yuki" }, Enumerable.Range(0, 3).Select(i => U(i).Name).ToArray());
			Unit k = U(0);
			Assert.Equal(new[] { 12, 10, 9, 14, 4, 2300, 1, 2 }, new[] { k.STR, k.STA, k.MEN, k.AGI, k.Level, k.XP, k.FeatPicks, k.StatPoints });
			Assert.Equal(new[] { 0, 1, 2, 17 }, k.Feats.Cast<int>().ToArray());
			Assert.Equal(new[] { 2, 3 }, U(1).Feats.Cast<int>().ToArray());
			Assert.Empty(U(2).Feats);
			for (int i = 0; i < 3; i++)
			{
				// Every loaded ninja gets faction 6, a unit index equal to its place in the file,
				// full energy and health, and a NinjaSpawn tile.
				Assert.Equal(6, U(i).Faction);
				Assert.Equal(i, U(i).UnitIndex);
				Assert.Equal(100, U(i).Energy);
				Assert.True(U(i).IsAlive());
				Assert.Equal(U(i).MaxHealth, U(i).Health);
				Assert.True(CurrentMap.FieldTile[U(i).Tile.X, U(i).Tile.Y, 0].NinjaSpawn);
			}
			Assert.Equal(5 * 10 + 8 * 4 + 10, k.MaxHealth);           // Iron Guts Brag: 8 a level
			// Without feat 17 a level adds 5: Tora's STA 16 at level 2 gives 80 + 10 + 10 = 100.
			Assert.Equal(5 * 16 + 5 * 2 + 10, U(1).MaxHealth);

			// ACT_1_B.SFS: three pirates, then "Ninja! Get off our beach." from unit 3, a pirate
			Frames(2);
			// ACT_1_B's start script runs in these two frames and adds three pirates to the three
			// ninjas.
			Assert.Equal(6, CurrentMap.UnitList.Count);
			Assert.Equal(2, State);
			Assert.True(CurrentMap.Pause);
			// A pirate speaker's avatar is 3 plus its faction, which picks one of the pirate
			// portraits.
			Assert.Equal(3 + U(3).Faction, Play.Get<int>(Dialog, "_AvatarID"));
			Assert.Equal("& " + U(3).Name + " &\nNinja! Get off our beach.", Play.Get<string>(Dialog, "_DialogText"));
		}

		[Fact]
		public void SaveThenLoadGivesBackTheSameParty()
		{
			// Levels 0, 2 and 4; Continue clears the start script's opening line before the party
			// is changed.
			LoadParty("ACT_1_START.SFM", 0, 2, 4);
			Continue();
			U(1).AddFeat(9); U(2).Level = 7; U(2).XP = 3600; U(0).StatPoints = 5;
			string[][] Before = Enumerable.Range(0, 3).Select(i => NinjaLines(U(i))).ToArray();
			W.Save = true;
			Frames(1);
			Map Old = CurrentMap;
			// These changes come after the save, so the load must undo every one of them.
			for (int i = 0; i < 3; i++) { U(i).Health = 1; U(i).XP += 50; U(i).Name = "Changed"; }

			W.Load = true;
			Frames(1);
			Assert.NotSame(Old, CurrentMap);
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			// Only one frame after the load, so ACT_1_B's start script has not yet added its
			// pirates.
			Assert.Equal(3, CurrentMap.UnitList.Count);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(Before[i], NinjaLines(U(i)));
				Assert.Equal(U(i).MaxHealth, U(i).Health);
			}
			U(2).RecalculateMaxHealth();
			// The loaded health already matches the formula at the hand-set level 7: STA 10 gives
			// 50 + 35 + 10 = 95.
			Assert.Equal(5 * U(2).STA + 5 * 7 + 10, U(2).Health);
		}

		/// <summary>
		/// Expects the caller to be on ACT_1_START.SFM with one ninja, as NewGame leaves it; a null
		/// argument deletes the save instead of writing one.
		/// </summary>
		void LoadFromTheMenuChangesNothing(string[] File_)
		{
			Map Before = CurrentMap;
			Unit n = U(0);
			string[] Party = NinjaLines(n);
			if (File_ == null) File.Delete("./SaveGame01.TXT");
			else File.WriteAllLines("./SaveGame01.TXT", File_);
			Menu();
			Click(150, 48);
			Frames(2);
			// The same Map and Unit objects must survive, not equal copies.
			Assert.Same(Before, CurrentMap);
			Assert.Equal("ACT_1_START.SFM", CurrentMap.Name);
			Assert.Single(CurrentMap.UnitList);
			Assert.Same(n, U(0));
			Assert.Equal(Party, NinjaLines(n));
		}

		static readonly string[] Good = SaveFile("ACT_2_A.SFM", Ninja("A", 10, 10, 10, 10, 1, 500, 0, 0, 0, 1, 2), Ninja("B", 10, 10, 10, 10, 1, 500, 0, 0, 1));

		[Fact]
		public void MissingOrBrokenSaveLeavesTheGameAsItWas()
		{
			NewGame();
			// After a failed parse the load request must also be cleared.
			LoadFromTheMenuChangesNothing(Good.Select((l, i) => i == 4 ? "two" : l).ToArray());      // unit count
			Assert.False(W.Load);
			LoadFromTheMenuChangesNothing(Good.Select((l, i) => i == 9 ? "strong" : l).ToArray());   // a stat
			Assert.False(W.Load);
			LoadFromTheMenuChangesNothing(Good.Select((l, i) => i == 7 ? null : l).Where(l => l != null).ToArray());  // a line lost
			LoadFromTheMenuChangesNothing(null);                                                      // no file
		}

		[Fact]
		public void ALoadWithNoSaveFileIsNotCarriedOverToTheNextSave()
		{
			NewGame();
			LoadFromTheMenuChangesNothing(null);
			// The request must not stay behind: the next save would be loaded straight back,
			// restarting the party at ACT_1_B.
			Map Before = CurrentMap;
			Menu();
			Click(150, 73);
			Frames(2);
			Assert.True(File.Exists("./SaveGame01.TXT"));
			Assert.False(W.Load);
			Assert.Same(Before, CurrentMap);
		}

		// ================= Credits =================

		[Fact]
		public void CreditsScrollTheCentredCreditsUpWithScoreFourAndContinueReturns()
		{
			Client();
			// (150, 148) opens the credits as a story scroll, state 3.
			Click(150, 148);
			Assert.Equal(3, State);
			Assert.Equal(File.ReadAllText("./Data/CREDITS.TXT"), Play.Get<string>(Nav, "_StoryText"));
			Assert.True(Play.Get<bool>(Nav, "_ScrollCentered"));
			Assert.Equal("TURMOIL_SLOW.SF", Music());
			float y0 = Play.Get<float>(Nav, "_StoryScrollY");
			Frames(10, 0.5f);
			float y1 = Play.Get<float>(Nav, "_StoryScrollY");
			Assert.Equal(768f, y0);
			// The scroll starts at 768 and rises 8 px a second: ten frames of 0.5 s are 5 s, so
			// 768 - 40 = 728.
			Assert.Equal(768f - 8f * 5f, y1, 3);
			Click(60, 750);
			// With no map, Continue from the credits goes back to the menu; with a map it returns
			// to the field and unpauses it.
			Assert.Equal(0, State);

			NewGame();
			Escape();
			Click(150, 148);
			Assert.Equal(3, State);
			Assert.True(CurrentMap.Pause);
			Continue();
			Assert.Equal(1, State);
			Assert.False(CurrentMap.Pause);
		}

		// ================= Dialogue =================

		[Fact]
		public void TalkPausesTheMapSlidesThePortraitInAndContinueResumesTheScript()
		{
			NewGame(false);
			Assert.Equal(2, State);
			Assert.True(CurrentMap.Pause);
			Assert.Equal("ROLLING.SF", Music());
			// Avatar 0 is the first ninja, shown with PORTRAIT_NINJA_1.
			Assert.Equal(0, Play.Get<int>(Dialog, "_AvatarID"));
			Assert.Equal("PORTRAIT_NINJA_1", Play.Get<GraphicsSprite>(Dialog, "gsPortrait").TextureName);
			Assert.Equal("& " + U(0).Name + " &\nThe pirates have come ashore. Find them.", Play.Get<string>(Dialog, "_DialogText"));
			GraphicsSprite Portrait = Play.Get<GraphicsSprite>(Dialog, "gsPortrait");
			bool Left = Play.Get<bool>(Dialog, "_PortraitOnLeft");
			float x0 = Portrait.X;
			Frames(1);
			// One frame of 0.05 s at 2000 px a second moves the portrait 100 px, toward the screen
			// from whichever side it starts.
			Assert.Equal(Left ? x0 + 100 : x0 - 100, Portrait.X, 1);   // 2000 px a second
			Assert.False(Dialog.CanContinue);
			Frames(12);
			Assert.True(Dialog.CanContinue);
			Assert.True(Left ? Portrait.X > 0 : Portrait.X < 1024);

			// TALK takes the text and a speaker number; the script is queued while the opening
			// dialogue still holds the map paused.
			Run("H5_TALK", "TALK", "Still here?", "0", "GIVE XP", "100", "END");
			Assert.Equal(0, U(0).XP);                       // the map stays paused: nothing read yet
			Click(60, 750);                                 // Continue, bottom left
			Frames(4);
			Assert.Equal(2, State);
			Assert.Equal("& " + U(0).Name + " &\nStill here?", Play.Get<string>(Dialog, "_DialogText"));
			// GIVE XP follows the TALK, so no XP is given until that TALK is continued too.
			Assert.Equal(0, U(0).XP);
			Continue();
			Assert.Equal(1, State);
			Assert.False(CurrentMap.Pause);
			Assert.Equal(100, U(0).XP);
		}

		static readonly string[] Portraits = { "PORTRAIT_NINJA_1", "PORTRAIT_NINJA_2", "PORTRAIT_NINJA_3", "PORTRAIT_PIRATE_A",
			"PORTRAIT_PIRATE_B", "PORTRAIT_PIRATE_C", "PORTRAIT_PIRATE_E", "PORTRAIT_SHARKBEARD", "PORTRAIT_TAKALIU_A", "PORTRAIT_TAKALIU_B" };

		[Fact]
		public void TalkPicksTheSpeakerPortrait()
		{
			LoadParty("ACT_1_START.SFM", 0, 2, 4);
			Continue();
			// Three SPAWN lines add pirates as units 3, 4 and 5 so speaker 3 exists; the TALK
			// speakers then cover ninjas, a pirate, speakers 9 to 11, and 12 and -1.
			Run("H5_SPEAK", "SPAWN", "0", "2", "5", "2", "0", "", "", "WAIT", "SPAWN", "4", "AVG", "6", "6", "0", "", "", "WAIT",
				"SPAWN", "5", "AVG", "6", "2", "0", "", "", "WAIT", "TALK", "Two.", "2", "TALK", "One.", "1",
				"TALK", "Arr.", "3", "TALK", "Mine.", "9", "TALK", "Dark.", "10", "TALK", "Brother.", "11", "TALK", "Nobody.", "12",
				"TALK", "No one.", "-1", "END");
			// Each entry pairs the avatar expected with the text: speakers 9, 10 and 11 show named
			// characters as avatars 7, 8 and 9, while 12 and -1 give avatar -1 and the bare text
			// with no name line.
			object[][] Expect = {
				new object[] { 2, "& Ninja 2 &\nTwo." }, new object[] { 1, "& Ninja 1 &\nOne." },
				new object[] { 3 + U(3).Faction, "& " + U(3).Name + " &\nArr." }, new object[] { 7, "& Captain Sharkbeard &\nMine." },
				new object[] { 8, "& The Dark One &\nDark." }, new object[] { 9, "& Takaliu &\nBrother." }, new object[] { -1, "Nobody." },
				new object[] { -1, "No one." } };
			foreach (object[] e in Expect)
			{
				Assert.Equal(2, State);
				Assert.True(CurrentMap.Pause);
				Assert.Equal(e[0], Play.Get<int>(Dialog, "_AvatarID"));
				Assert.Equal(e[1], Play.Get<string>(Dialog, "_DialogText"));
				// Portraits is indexed by avatar; avatar -1 shows no portrait, so that check is
				// skipped.
				if ((int)e[0] >= 0)
					Assert.Equal(Portraits[(int)e[0]], Play.Get<GraphicsSprite>(Dialog, "gsPortrait").TextureName);
				Continue();
			}
			Assert.Equal(1, State);
		}

		// ================= Story scroll =================

		[Fact]
		public void StoryShowsTheNamedFileRisingAndContinueReturnsToTheField()
		{
			NewGame();
			// The second STORY names a file that does not exist, so its text becomes an error line
			// rather than a failure.
			Run("H5_STORY", "STORY", "END_ACT_1.TXT", "GIVE XP", "100", "STORY", "NO_SUCH.TXT", "END");
			Assert.Equal(3, State);
			Assert.True(CurrentMap.Pause);
			// Unlike the credits, a story scroll is not centred.
			Assert.False(Play.Get<bool>(Nav, "_ScrollCentered"));
			Assert.Equal(File.ReadAllText("./Data/END_ACT_1.TXT"), Play.Get<string>(Nav, "_StoryText"));
			float y = Play.Get<float>(Nav, "_StoryScrollY");
			Frames(4);
			Assert.True(Play.Get<float>(Nav, "_StoryScrollY") < y);
			Assert.Equal(0, U(0).XP);
			Continue();
			// The script reads on only after Continue, so GIVE XP lands between the two scrolls.
			Assert.Equal(100, U(0).XP);
			Assert.Equal(3, State);
			Assert.Equal("NO_SUCH.TXT story file not found!", Play.Get<string>(Nav, "_StoryText"));
			Continue();
			Assert.Equal(1, State);
			Assert.False(CurrentMap.Pause);
		}

		// ================= Map scripts =================

		[Fact]
		public void StepScriptRunsOnceAndIsRemovedFromTheTiles()
		{
			NewGame();
			// The start map puts ACT_1_STEP on (4, 1) and TRANS_ACT_1_B on (6, 6).
			Assert.Equal("ACT_1_STEP", CurrentMap.FieldTile[4, 1, 0].StepScript);
			Walk(4, 1, 80);
			Assert.Equal(new Vector3I(4, 1, 0), U(0).Tile);
			Assert.Equal(2, State);
			Assert.Equal("& " + U(0).Name + " &\nFootprints lead east, toward the bay.", Play.Get<string>(Dialog, "_DialogText"));
			// Once run, the step script is cleared from its tile, so walking off and back on at
			// 486 and 487 shows no dialogue.
			Assert.Equal("", CurrentMap.FieldTile[4, 1, 0].StepScript);
			Assert.Equal("TRANS_ACT_1_B", CurrentMap.FieldTile[6, 6, 0].StepScript);
			Continue();
			Walk(3, 1, 40);
			Walk(4, 1, 40);
			Assert.Equal(new Vector3I(4, 1, 0), U(0).Tile);
			Assert.Equal(1, State);

			// A TRANS script stays on its tile; any other is dropped from every tile once it runs.
			CurrentMap.FieldTile[0, 5, 0].StepScript = "H5_ONCE";
			CurrentMap.FieldTile[0, 6, 0].StepScript = "H5_ONCE";
			CurrentMap.FieldTile[0, 7, 0].StepScript = "TRANS_H5";
			// TRANS_H5 lacks the H5_ prefix, so Clean would not delete it; the finally block
			// removes it.
			File.WriteAllLines("./Data/Scripts/TRANS_H5.SFS", new[] { "END" });
			try
			{
				Run("H5_ONCE", "END");
				Script.Transition("TRANS_H5.SFS", new Vector3I(0, 7, 0));
				Frames(2);
				Assert.Equal("", CurrentMap.FieldTile[0, 5, 0].StepScript);
				Assert.Equal("", CurrentMap.FieldTile[0, 6, 0].StepScript);
				Assert.Equal("TRANS_H5", CurrentMap.FieldTile[0, 7, 0].StepScript);
			}
			finally { File.Delete("./Data/Scripts/TRANS_H5.SFS"); }
		}

		[Fact]
		public void SpawnAndSpawnSpecialPlaceThePiratesTheScriptNames()
		{
			LoadParty("ACT_1_START.SFM", 0, 2, 4);                  // levels 0, 2, 4: average 2, high 4
			Continue();
			// SPAWN reads faction, level, x, y, facing, two message lines and an AI word; level is
			// a number, LOW, HIGH or AVG. SPAWN SPECIAL adds a name and one more number.
			Run("H5_SPAWN", "SPAWN", "1", "9", "5", "2", "3", "msg", "msg", "WAIT",
				"SPAWN", "0", "LOW", "5", "3", "1", "", "", "PATROL",
				"SPAWN", "2", "HIGH", "5", "4", "1", "", "", "",
				"SPAWN", "3", "AVG", "5", "5", "1", "", "", "WAIT",
				"SPAWN SPECIAL", "0", "oops", "6", "2", "7", "", "", "WAIT", "Captain Hook", "1",
				"SPAWN SPECIAL", "0", "3", "6", "3", "7", "", "", "WAIT", "Mate", "7",
				"SPAWN", "4", "1", "6", "4", "0", "", "", "WAIT",
				"SPAWN", "5", "1", "6", "5", "0", "", "", "WAIT", "END");
			Assert.Equal(11, CurrentMap.UnitList.Count);
			int[][] Where = { new[] { 5, 2 }, new[] { 5, 3 }, new[] { 5, 4 }, new[] { 5, 5 }, new[] { 6, 2 }, new[] { 6, 3 }, new[] { 6, 4 }, new[] { 6, 5 } };
			// Units 3 to 10 are the eight spawns, each on the tile given in Where and holding its
			// own index on that tile.
			for (int i = 3; i < 11; i++)
			{
				Assert.Equal(i, U(i).UnitIndex);
				Assert.Equal(i, CurrentMap.FieldTile[Where[i - 3][0], Where[i - 3][1], 0].LocalUnitIndex);
				Assert.Equal(new[] { 1, 0, 2, 3, 0, 0, 4, 5 }[i - 3], U(i).Faction);
			}
			Assert.Equal(new Vector3I(5, 2, 0), U(3).Tile);
			Assert.Equal(3, U(3).Facing);
			Assert.Equal(new[] { 9, 2 }, new[] { U(3).Level, U(6).Level });
			Assert.InRange(U(5).Level, 3, 4);                  // HIGH: 1 or 2 above the average
			Assert.Equal(1, U(4).Level);                       // LOW: 0 or -1 both come out as level 1
			// Only the WAIT word gives AI state 1; PATROL and an empty word both give 0.
			Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { U(3).AIState, U(4).AIState, U(5).AIState, U(6).AIState });
			Assert.Equal("Captain Hook", U(7).Name);
			Assert.Equal(2, U(7).Level);                       // not a number: the average
			Assert.True(U(7).HasFeat(23));                        // Fearmonger
			Assert.Equal("Mate", U(8).Name);
			Assert.Equal(3, U(8).Level);
			Assert.False(U(8).HasFeat(23));
			// Factions 4 and 5 ignore the level given and use the highest party level, 4, plus 7
			// or plus 10.
			Assert.Equal(new[] { 4, 11 }, new[] { U(9).Faction, U(9).Level });      // Sharkbeard: high + 7
			Assert.Equal(new[] { 5, 14 }, new[] { U(10).Faction, U(10).Level });    // Takaliu: high + 10
			Assert.Equal(1, State);
		}

		[Fact]
		public void PauseExecuteGiveXpMoveAndEndDoWhatTheyRead()
		{
			// Levels 0 and 2 give XP 0 and 1000.
			LoadParty("ACT_1_START.SFM", 0, 2);
			Continue();
			File.WriteAllLines("./Data/Scripts/H5_NEXT.SFS", new[] { "GIVE XP", "50", "END" });
			// MOVE reads unit, x, y and facing; EXECUTE queues H5_NEXT to run after this script
			// rather than at once, and PAUSE stops reading with the map paused.
			Run("H5_FLOW", "EXECUTE", "H5_NEXT.SFS", "MOVE", "1", "5", "6", "6", "GIVE XP", "600", "PAUSE", "GIVE XP", "100", "END", "GIVE XP", "1000");
			Assert.True(CurrentMap.Pause);
			Assert.Equal(new[] { 600, 1600 }, new[] { U(0).XP, U(1).XP });
			// 600 XP lifts the first ninja to level 1 and 1600 lifts the second to level 3.
			Assert.Equal(new[] { 1, 3 }, new[] { U(0).Level, U(1).Level });
			Assert.Equal(new Vector3I(5, 6, 0), U(1).Tile);
			Assert.Equal(6, U(1).Facing);
			Assert.Equal(-1, CurrentMap.FieldTile[1, 2, 0].LocalUnitIndex);
			Assert.Equal(1, CurrentMap.FieldTile[5, 6, 0].LocalUnitIndex);
			Frames(5);
			Assert.Equal(600, U(0).XP);                          // paused: no line is read

			Escape(); Escape();                                  // menu and back: unpaused
			Frames(3);
			Assert.False(CurrentMap.Pause);
			// 0 + 600 + 100 + 50 = 750 and 1000 + 600 + 100 + 50 = 1750.
			Assert.Equal(new[] { 750, 1750 }, new[] { U(0).XP, U(1).XP });   // 100, END, then H5_NEXT's 50
			Frames(5);
			Assert.Equal(750, U(0).XP);                          // nothing after END runs

			// a script that runs out without END ends there, and the next one runs
			File.WriteAllLines("./Data/Scripts/H5_OPEN.SFS", new[] { "GIVE XP", "10" });
			Script.Execute("H5_OPEN.SFS");
			// H5_OPEN has no END; running the next script on a background thread with a 10 s join
			// turns a hang into a failed assertion instead of a stuck test run.
			System.Threading.Thread Frame = new System.Threading.Thread(() => { Run("H5_AFTER", "GIVE XP", "20", "END"); Frames(2); }) { IsBackground = true };
			Frame.Start();
			Assert.True(Frame.Join(10000));
			// 750 + 10 from H5_OPEN + 20 from H5_AFTER.
			Assert.Equal(780, U(0).XP);

			// a pirate gets no XP
			Run("H5_PIRATE", "SPAWN", "0", "1", "6", "6", "0", "", "", "WAIT", "GIVE XP", "400", "PAUSE", "END");
			Assert.Equal(0, U(2).XP);
			Assert.True(CurrentMap.Pause);
		}

		[Fact]
		public void SoundAndMusicCommandsPlayAndHalt()
		{
			NewGame();
			Assert.Equal(new[] { "AMBIENT_DAY.SF" }, Sounds());
			// SOUND plays a one-shot, SONG LOOP sets the music, and AMBIENT adds a named loop,
			// WIND giving AMBIENT_WIND.SF and INTERIOR RAIN giving AMBIENT_RAIN_INTERIOR.SF.
			Run("H5_SOUND", "SOUND", "GUNSHOT_1.SF", "SONG LOOP", "MOON.SF", "AMBIENT", "WIND", "AMBIENT", "INTERIOR RAIN", "END");
			Assert.Equal(new[] { "AMBIENT_DAY.SF", "GUNSHOT_1.SF", "AMBIENT_WIND.SF", "AMBIENT_RAIN_INTERIOR.SF" }, Sounds());
			Assert.Equal("MOON.SF", Music());
			// HALT SOUND empties every sound; MUSIC SCORE 3 gives KHAZ.SF.
			Run("H5_HALT", "HALT SOUND", "MUSIC SCORE", "3", "END");
			Assert.Empty(Sounds());
			Assert.Equal("KHAZ.SF", Music());
			Run("H5_MUSIC", "AMBIENT", "NIGHT", "AMBIENT", "DAY", "AMBIENT", "DAY", "HALT MUSIC", "END");
			Assert.Null(Music());
			// The second AMBIENT DAY adds no duplicate loop.
			Assert.Equal(new[] { "AMBIENT_NIGHT.SF", "AMBIENT_DAY.SF" }, Sounds());
			// With two scores in a row the last one sets the music.
			Run("H5_SCORE", "MUSIC SCORE", "6", "MUSIC SCORE", "9", "END");
			Assert.Equal("TURMOIL_FAST.SF", Music());
			Assert.Equal(1, State);
			Assert.False(CurrentMap.Pause);
		}

		// ================= Weather =================

		[Fact]
		public void WeatherCommandsSetTheMapFlagsTheAmbientLoopAndTheThunder()
		{
			NewGame();
			int[,] Rain = Play.Get<int[,]>(Nav, "iRain");
			GraphicsSprite Shadow = Play.Get<GraphicsSprite>(Play.Get<TileDrawManager>(W, "TileDraw"), "gsUnitShadow");
			// The shadow sprite is parked off screen; if a frame draws any unit shadow it moves it
			// back.
			Shadow.MoveTo(-999, -999);
			Frames(3);
			Assert.NotEqual(-999f, Shadow.X);                  // a unit shadow by day
			Assert.All(Rain.Cast<int>(), r => Assert.Equal(0, r));

			Run("H5_RAIN", "RAIN", "END");
			Assert.True(CurrentMap.Rain);
			Assert.Equal(new[] { "AMBIENT_RAIN.SF" }, Sounds());
			// RAIN sets the first thunder between 5 and 30 s ahead and replaces the day ambient
			// with the rain loop.
			Assert.InRange(Play.Get<float>(Audio, "_ThunderTime"), 5f, 30f);
			Frames(3);
			Assert.All(Rain.Cast<int>(), r => Assert.InRange(r, 1, 4));   // the rain overlay

			Run("H5_STORM", "STORM", "END");
			Assert.True(CurrentMap.Storm);
			Assert.False(CurrentMap.Rain);
			Assert.Equal(new[] { "AMBIENT_RAIN.SF" }, Sounds());
			// STORM keeps the rain loop but clears the Rain flag and sets a sooner first thunder,
			// 5 to 20 s.
			Assert.InRange(Play.Get<float>(Audio, "_ThunderTime"), 5f, 20f);
			bool Thunder = false;
			// Up to 25 one-second frames, longer than the 20 s limit above, so thunder must sound
			// within the loop.
			for (int i = 0; i < 25 && !Thunder; i++)
			{
				Frames(1, 1f);
				Thunder = Sounds().Any(s => s.StartsWith("THUNDER_"));
			}
			Assert.True(Thunder);
			// After a thunder the next one is set 20 to 50 s ahead.
			Assert.InRange(Play.Get<float>(Audio, "_ThunderTime"), 20f, 50f);

			Run("H5_NORAIN", "NO RAIN", "END");
			Assert.False(CurrentMap.Rain);
			Assert.False(CurrentMap.Storm);
			Assert.Empty(Sounds());
			// 80 s outlasts the longest thunder delay, so any thunder still pending would have
			// played.
			for (int i = 0; i < 80; i++)
				Frames(1, 1f);
			Assert.Empty(Sounds());                              // no thunder without rain

			Run("H5_NIGHT", "NIGHT", "END");
			Assert.True(CurrentMap.Night);
			Assert.Equal(new[] { "AMBIENT_NIGHT.SF" }, Sounds());
			Shadow.MoveTo(-999, -999);
			Frames(3);
			Assert.Equal(-999f, Shadow.X);                     // no unit shadows at night

			Run("H5_DAY", "DAY", "END");
			Assert.False(CurrentMap.Night);
			Assert.Equal(new[] { "AMBIENT_DAY.SF" }, Sounds());
			Frames(2);
			Assert.NotEqual(-999f, Shadow.X);

			// DUNGEON sets Night like NIGHT does but plays the wind loop.
			Run("H5_DUNGEON", "DUNGEON", "END");
			Assert.True(CurrentMap.Night);
			Assert.Equal(new[] { "AMBIENT_WIND.SF" }, Sounds());
		}

		// ================= Transitions =================

		[Fact]
		public void TransitionNeedsEveryLivingNinjaWithinFourTilesOfTheTrigger()
		{
			LoadParty("ACT_1_START.SFM", 0, 2);
			Continue();
			Map Start = CurrentMap;
			// MOVE places ninja 1 on (2, 6), facing 0.
			Run("H5_MOVE", "MOVE", "1", "2", "6", "0", "END");       // ninja 1 exactly 4 from (6,6)
			Script.Transition("TRANS_ACT_1_B.SFS", new Vector3I(6, 6, 0));
			Frames(2);
			Assert.Equal(2, State);                                  // ninja 0 at (1,1) is 7 away
			Assert.Equal("The party must be closer to advance.", Play.Get<string>(Dialog, "_DialogText"));
			Assert.Equal(-1, Play.Get<int>(Dialog, "_AvatarID"));
			Continue();
			// A refused transition keeps the same Map object.
			Assert.Same(Start, CurrentMap);

			Run("H5_MOVE2", "MOVE", "0", "1", "6", "0", "END");      // 5 away: still too far
			Script.Transition("TRANS_ACT_1_B.SFS", new Vector3I(6, 6, 0));
			Frames(2);
			Assert.Equal("The party must be closer to advance.", Play.Get<string>(Dialog, "_DialogText"));
			Continue();
			Assert.Same(Start, CurrentMap);

			// Forty frames let the zero-health ninja die before the next try.
			U(0).Health = 0;                                         // the dead do not hold the party back
			Frames(40);
			Assert.False(U(0).IsAlive());
			Script.Transition("TRANS_ACT_1_B.SFS", new Vector3I(6, 6, 0));
			Frames(2);
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			// The map left behind is kept in the world's MapStore.
			Assert.Same(Start, Play.Get<ArrayList>(W, "MapStore")[0]);
		}

		[Fact]
		public void WalkingOntoTransTilesMovesThePartyAndComingBackRestoresTheOldMap()
		{
			NewGame();
			Map Start = CurrentMap;
			Unit n = U(0);
			Walk(6, 6, 140);
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			ArrayList Kept = Play.Get<ArrayList>(W, "MapStore");
			Assert.Single(Kept);
			Assert.Same(Start, Kept[0]);
			Assert.Same(n, U(0));
			// The party arrives on (1, 1) of ACT_1_B.
			Assert.Equal(new Vector3I(1, 1, 0), n.Tile);
			Assert.Equal(4, CurrentMap.UnitList.Count);              // ACT_1_B.SFS spawned its pirates
			Assert.Equal("& " + U(3).Name + " &\nNinja! Get off our beach.", Play.Get<string>(Dialog, "_DialogText"));
			Assert.Empty(W.TextEvents);
			Continue();
			Map B = CurrentMap;
			Unit[] Pirates = { U(1), U(2), U(3) };

			Walk(0, 0, 60);                                          // TRANS_ACT_1_START
			Assert.Same(Start, CurrentMap);
			// Going back swaps the kept map: ACT_1_B now takes MapStore's only slot.
			Assert.Same(B, Kept[0]);
			Assert.Single(CurrentMap.UnitList);
			Assert.Equal(new Vector3I(6, 6, 0), n.Tile);             // where it left
			Assert.Equal(0, CurrentMap.FieldTile[6, 6, 0].LocalUnitIndex);
			// ACT_1_STEP is still on its tile, since this walk never stepped on it.
			Assert.Equal("ACT_1_STEP", CurrentMap.FieldTile[4, 1, 0].StepScript);
			Frames(5);
			Assert.Equal(1, State);                                  // its start script does not run again

			Play.Cursor(600, 400);
			Script.Transition("TRANS_ACT_1_B.SFS", new Vector3I(6, 6, 0));
			Frames(2);
			Assert.Same(B, CurrentMap);
			// ACT_1_B comes back with the same pirates in the same order, and the ninja arrives on
			// (0, 0).
			Assert.Equal(new object[] { n, Pirates[0], Pirates[1], Pirates[2] }, CurrentMap.UnitList.ToArray());
			Assert.Equal(new Vector3I(0, 0, 0), n.Tile);
			Assert.Equal(1, State);
		}

		// ================= LOAD MAP and GIVE NINJA =================

		[Fact]
		public void LoadMapSavesDropsKeptMapsAndAddsTheOwedNinjasAtTheAverageLevel()
		{
			LoadParty("ACT_1_START.SFM", 1, 4);
			Continue();
			// The trigger is a ninja's own tile, so both ninjas are within range and the
			// transition goes through.
			Script.Transition("TRANS_ACT_1_B.SFS", new Vector3I(1, 2, 0));
			Frames(2);
			Continue();
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			Assert.Single(Play.Get<ArrayList>(W, "MapStore"));
			U(0).Health = 5;
			U(1).Energy = 20;
			// GIVE NINJA owes one ninja; LOAD MAP requests a save and loads the map.
			Run("H5_LOAD", "GIVE NINJA", "LOAD MAP", "ACT_2_A.SFM", "END");
			Assert.True(W.Save);                                  // requested
			Frames(3);
			Assert.False(W.Save);
			Assert.Equal("ACT_2_A.SFM", CurrentMap.Name);
			// LOAD MAP drops every kept map.
			Assert.Empty(Play.Get<ArrayList>(W, "MapStore"));
			Assert.Equal(3, CurrentMap.NinjaCount());
			// average (1 + 4) / 2 = 2: XP 1000, and LevelUp runs for 0..2, three times from level 0
			Assert.Equal(new[] { 1000, 3 }, new[] { U(2).XP, U(2).Level });
			Assert.Equal(3, U(2).Feats.Count);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(i, U(i).UnitIndex);
				Assert.Equal(6, U(i).Faction);
				// Health 5 and energy 20, set above, are both restored on the new map.
				Assert.Equal(U(i).MaxHealth, U(i).Health);
				Assert.Equal(100, U(i).Energy);
				Assert.True(CurrentMap.FieldTile[U(i).Tile.X, U(i).Tile.Y, 0].NinjaSpawn);
				Assert.Equal(i, CurrentMap.FieldTile[U(i).Tile.X, U(i).Tile.Y, 0].LocalUnitIndex);
			}
			string[] Saved = File.ReadAllLines("./SaveGame01.TXT");
			// The save written on the way records the new map and three units, the added ninja
			// included.
			Assert.Equal(new[] { "ACT_2_A.SFM", "3" }, new[] { Saved[1], Saved[4] });
			Assert.True(CurrentMap.Rain);                         // ACT_2_A.SFS: score 2, RAIN, a pirate
			Assert.Equal("OSIRIS.SF", Music());
			Assert.Equal(4, CurrentMap.UnitList.Count);

			Run("H5_LOAD2", "LOAD MAP", "ACT_2_A.SFM", "END");     // nothing owed any more
			Frames(3);
			// The owed ninja was paid on the first load, so a second LOAD MAP adds no one.
			Assert.Equal(3, CurrentMap.NinjaCount());
		}

		// ================= The data chain =================

		[Fact]
		public void ActOneRunsFromStartToBToCAndAWipeThereEndsTheActIntoActTwo()
		{
			NewGame();
			Unit n = U(0);
			Walk(6, 6, 140);
			Assert.Equal("ACT_1_B.SFM", CurrentMap.Name);
			Continue();
			U(1).Health = 0;                                         // the party clears ACT_1_B
			U(2).Health = 0;
			U(3).Health = 0;
			// Thirty frames let the three pirates die.
			Frames(30);
			Assert.False(U(1).IsAlive() || U(2).IsAlive() || U(3).IsAlive());
			// On ACT_1_B, (6, 6) holds the trigger to ACT_1_C.
			Walk(6, 6, 140);                                         // onto TRANS_ACT_1_C
			Assert.Equal("ACT_1_C.SFM", CurrentMap.Name);
			Assert.True(CurrentMap.Night);
			Assert.Equal("TURMOIL_FAST.SF", Music());
			// Unit 1 on ACT_1_C is faction 4, which speaks as avatar 7.
			Assert.Equal(4, U(1).Faction);
			Assert.Equal(7, Play.Get<int>(Dialog, "_AvatarID"));
			Assert.Equal("& Captain Sharkbeard &\nYou will not leave this beach.", Play.Get<string>(Dialog, "_DialogText"));
			Continue();

			// With the only ninja dead, the map plays END_ACT_1.TXT as a story scroll.
			n.Health = 0;                                            // the party falls
			Frames(40);
			Assert.Equal(3, State);
			Assert.Equal(File.ReadAllText("./Data/END_ACT_1.TXT"), Play.Get<string>(Nav, "_StoryText"));
			Continue();
			Frames(2);
			Assert.Equal("ACT_2_A.SFM", CurrentMap.Name);
			Assert.Empty(Play.Get<ArrayList>(W, "MapStore"));
			Assert.Equal(2, CurrentMap.NinjaCount());
			Assert.Same(n, U(0));
			Assert.True(n.IsAlive());
			// The ninja from the fallen party is the same object on ACT_2_A, alive again at full
			// health.
			Assert.Equal(n.MaxHealth, n.Health);
			Assert.Equal("ACT_2_A.SFM", File.ReadAllLines("./SaveGame01.TXT")[1]);
			Assert.True(CurrentMap.Rain);
			Assert.Equal(1, State);
		}
	}
}

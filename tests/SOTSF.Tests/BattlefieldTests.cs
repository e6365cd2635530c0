using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.DirectX;
using Xunit;

namespace SOTSF.Tests
{
	// New Game and the battlefield on ACT_1_START: selecting, walking, burst run, scrolling, unit
	// tabs and Escape, driven through World as Base drives it (clicks, Escape, frames, the real
	// cursor under Xvfb), then the rules those jobs rest on.
	//
	// ACT_1_START is 8x8: NinjaSpawn on (1,1) (1,2) (2,1) (2,2), walls on the east edges of (3,3)
	// (3,4) (3,5), an object on (5,5), step script ACT_1_STEP on (4,1) and TRANS_ACT_1_B on (6,6).
	// Its start script makes ninja 0 talk, which centres the view on it.
	public class BattlefieldTests
	{
		// NavBar states: 0 main menu, 1 field, 2 dialogue, 3 story scroll, 4 character sheet.
		const int Menu = 0, Field = 1, Dialogue = 2, Story = 3, Sheet = 4;
		const int Ninja = 6;
		// A frame of 1/8 s: the move timers add up exactly, so a one-second step has its middle on
		// a frame boundary (the tests only look a frame before and a frame after it).
		const float Step = 0.125f;
		// A short frame, for clicks and set-up that should not move time along much.
		const float Tick = 0.01f;

		static readonly Vector3I NinjaStart = T(1, 1);

		public BattlefieldTests()
		{
			Play.Init();
		}

		// ---------- the jobs, one short test each ----------

		[Fact]
		public void NewGameButtonLoadsActOneStartWithOneNewSelectedNinjaAndRunsTheStartScript()
		{
			World GameWorld = new World(Play.Device);
			Assert.Equal(Menu, Nav(GameWorld).State);
			Play.Cursor(150, 24); // New Game, the first button of the menu column (112, 12)
			bool Exit = false;
			GameWorld.LeftClick(ref Exit);
			Assert.False(Exit);

			Map CurrentMap = MapOf(GameWorld);
			Assert.NotNull(CurrentMap);
			Assert.Equal("ACT_1_START.SFM", CurrentMap.Name);
			Assert.Equal("ACT_1_START.SFM", GameWorld.MapName);
			AssertMapMatchesFile(CurrentMap, "./Data/Maps/ACT_1_START.SFM");
			Assert.Equal(Field, Nav(GameWorld).State);

			Assert.Single(CurrentMap.UnitList);
			Unit NewNinja = (Unit)CurrentMap.UnitList[0];
			AssertFreshNinja(NewNinja, 0);
			Assert.True(CurrentMap.FieldTile[NewNinja.Tile.X, NewNinja.Tile.Y, 0].NinjaSpawn);
			Assert.Equal(0, NewNinja.Tile.Z);
			Assert.Equal(0, CurrentMap.FieldTile[NewNinja.Tile.X, NewNinja.Tile.Y, 0].LocalUnitIndex);
			Assert.Equal(0, CurrentMap.SelectedUnit);
			Assert.Same(CurrentMap.UnitList, GameWorld.UnitPool);

			// The start script (ACT_1_START.SFS) runs on the next frames: ninja 0 speaks, the map
			// pauses for the dialogue and the view is centred on the speaker.
			Play.Cursor(700, 600);
			RunUntil(GameWorld, () => Nav(GameWorld).State == Dialogue, 10, Tick);
			Assert.Equal(Dialogue, Nav(GameWorld).State);
			Assert.True(CurrentMap.Pause);
			Assert.Contains("The pirates have come ashore.", DialogueText(GameWorld));
			Assert.Contains(NewNinja.Name, DialogueText(GameWorld));
			AssertCentredOn(CurrentMap, NewNinja);
		}

		[Fact]
		public void LeftClickSelectsAPartyMemberTargetsALivingPirateAndClearsTheTargetOnEmptyGround()
		{
			World GameWorld = LoadOnField("ACT_1_START.SFM", 2);
			Map CurrentMap = MapOf(GameWorld);
			Unit First = (Unit)CurrentMap.UnitList[0];
			Unit Second = (Unit)CurrentMap.UnitList[1];
			int PirateIndex = AddStillPirate(CurrentMap, 1, 5);
			Assert.Equal(0, CurrentMap.SelectedUnit);

			// A party member: it becomes the selected ninja.
			LeftClickOn(GameWorld, Second.Tile.X, Second.Tile.Y);
			Assert.Equal(1, CurrentMap.SelectedUnit);

			// A living pirate: it becomes the selected ninja's target, and only that ninja's.
			LeftClickOn(GameWorld, 1, 5);
			Assert.Equal(1, CurrentMap.SelectedUnit);
			Assert.Equal(PirateIndex, Second.TargetIndex);
			Assert.Equal(-1, First.TargetIndex);

			// Empty ground: the target is cleared, the selection stays.
			LeftClickOn(GameWorld, 5, 2);
			Assert.Equal(-1, Second.TargetIndex);
			Assert.Equal(1, CurrentMap.SelectedUnit);

			// Back to the first ninja.
			LeftClickOn(GameWorld, First.Tile.X, First.Tile.Y);
			Assert.Equal(0, CurrentMap.SelectedUnit);
		}

		[Fact]
		public void RightClickOnEmptyTileWalksTheSelectedNinjaAlongTheAStarPathClaimingEachTileAtMidMove()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			Unit Walker = (Unit)CurrentMap.UnitList[0];
			Assert.Equal(NinjaStart, Walker.Tile);

			// (3,3) to (4,4) would cross the wall on the east edge of (3,3), so the path bends
			// around it.
			Vector3I Target = T(4, 4);
			List<Vector3I> Path = Tiles(CurrentMap.Pathfind(Walker.Tile, Target));
			Assert.True(Path.Count > 4);
			foreach (Vector3I Tile in Path)
				Assert.Equal("", CurrentMap.FieldTile[Tile.X, Tile.Y, 0].StepScript);

			Aim(GameWorld, Target.X, Target.Y);
			Assert.Equal(Target, CurrentMap.PickedTile);
			GameWorld.RightClick();

			// One tile a second: at 0.375 s the ninja still holds its start tile, at 0.625 s it has
			// claimed the next one and let the start go.
			Play.Frames(GameWorld, 3, Step);
			Assert.Equal(NinjaStart, Walker.Tile);
			Assert.Equal(0, LocalUnit(CurrentMap, NinjaStart));
			Assert.Equal(-1, LocalUnit(CurrentMap, Path[1]));
			Play.Frames(GameWorld, 2, Step);
			Assert.Equal(Path[1], Walker.Tile);
			Assert.Equal(0, LocalUnit(CurrentMap, Path[1]));
			Assert.Equal(-1, LocalUnit(CurrentMap, NinjaStart));

			List<Vector3I> Walked = FollowToTheEnd(GameWorld, Walker, Target, new List<Vector3I> { NinjaStart, Path[1] }, 100);
			Assert.Equal(Path, Walked);
			Assert.Equal(Map.TileToHardLoc(Target), Walker.HardLoc);
			Assert.Equal(Field, Nav(GameWorld).State);
		}

		[Fact]
		public void StepScriptRunsWhenTheNinjaEntersItsTile()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			Unit Walker = (Unit)CurrentMap.UnitList[0];
			Assert.Equal("ACT_1_STEP", CurrentMap.FieldTile[4, 1, 0].StepScript);

			Aim(GameWorld, 4, 1);
			GameWorld.RightClick();
			RunUntil(GameWorld, () => Walker.Tile.Equals(T(3, 1)), 60, Step);
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);

			RunUntil(GameWorld, () => Nav(GameWorld).State == Dialogue, 40, Step);
			Assert.Equal(T(4, 1), Walker.Tile);
			Assert.Equal(Dialogue, Nav(GameWorld).State);
			Assert.True(CurrentMap.Pause);
			Assert.Contains("Footprints lead east", DialogueText(GameWorld));
			// A step script that is not a TRANS script runs once: it is taken off the map.
			Assert.Equal("", CurrentMap.FieldTile[4, 1, 0].StepScript);
		}

		[Fact]
		public void DoubleRightClickRunsTheSameWayAtDoubleSpeedAndRushesToAPirate()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			Unit Runner = (Unit)CurrentMap.UnitList[0];
			Vector3I Target = T(1, 4);
			List<Vector3I> Path = Tiles(CurrentMap.Pathfind(Runner.Tile, Target));

			Aim(GameWorld, Target.X, Target.Y);
			DoubleRightClick(GameWorld);

			// Half a second a tile: the next tile is claimed by 0.375 s, where a walk is still on
			// its start tile.
			Play.Frames(GameWorld, 1, Step);
			Assert.Equal(NinjaStart, Runner.Tile);
			Play.Frames(GameWorld, 2, Step);
			Assert.Equal(Path[1], Runner.Tile);
			Assert.Equal(0, LocalUnit(CurrentMap, Path[1]));

			// Three tiles in well under the three seconds a walk needs.
			List<Vector3I> Ran = FollowToTheEnd(GameWorld, Runner, Target, new List<Vector3I> { NinjaStart, Path[1] }, 14);
			Assert.Equal(Path, Ran);
			Assert.Equal(Map.TileToHardLoc(Target), Runner.HardLoc);
			Assert.True(Runner.Energy < 100);

			// A double right click on a pirate: the pirate becomes the target and the ninja runs
			// to a tile next to it, (2,1), three tiles away.
			int PirateIndex = AddStillPirate(CurrentMap, 1, 0);
			Unit Pirate = (Unit)CurrentMap.UnitList[PirateIndex];
			Aim(GameWorld, 1, 0);
			Assert.Equal(Pirate.Tile, CurrentMap.PickedTile);
			DoubleRightClick(GameWorld);
			Assert.Equal(PirateIndex, Runner.TargetIndex);
			// Running, the third tile is claimed at 1.5 s; walking, not before 2.5 s.
			int Frames = RunUntil(GameWorld, () => World.DistanceBetweenTiles(Runner.Tile, Pirate.Tile) <= 1, 16, Step);
			Assert.True(World.DistanceBetweenTiles(Runner.Tile, Pirate.Tile) <= 1, "the ninja did not reach the pirate in 2 s");
			Assert.True(Frames <= 14, "reached the pirate after " + Frames + " frames");
			Assert.Equal(PirateIndex, Runner.TargetIndex);
			Assert.True(Pirate.IsAlive());
		}

		[Fact]
		public void CursorAtAScreenEdgeScrollsTheViewTheTileUnderItIsPickedAndTheFistShowsOverALivingPirate()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			int PirateIndex = AddStillPirate(CurrentMap, 1, 5);

			// Away from the edges the view stays put.
			Vector2 Before = CurrentMap.ViewOffset;
			Play.Cursor(700, 600);
			Play.Frames(GameWorld, 10, 1f / 64);
			Assert.Equal(Before, CurrentMap.ViewOffset);

			// At the left edge it moves right, 800 pixels a second.
			Play.Cursor(0, 384);
			Play.Frames(GameWorld, 5, 1f / 64);
			Assert.Equal(Before.X + 5 * 12, CurrentMap.ViewOffset.X);
			Assert.Equal(Before.Y, CurrentMap.ViewOffset.Y);

			// The tile under the cursor is the picked one, wherever the view now is.
			foreach (Vector3I Tile in new[] { T(0, 0), T(2, 3), T(6, 1), T(1, 6), T(4, 6), T(1, 1), T(7, 7) })
			{
				Aim(GameWorld, Tile.X, Tile.Y);
				Assert.Equal(Tile, CurrentMap.PickedTile);
				Assert.Equal(0, MouseState(GameWorld));
			}

			// Over the living pirate the cursor turns to the fist, and back off it.
			Aim(GameWorld, 1, 5);
			Assert.Equal(T(1, 5), CurrentMap.PickedTile);
			Assert.Same(CurrentMap.UnitList[PirateIndex], CurrentMap.GetLocalUnit(CurrentMap.PickedTile));
			Assert.Equal(1, MouseState(GameWorld));
			Aim(GameWorld, 2, 5);
			Assert.Equal(0, MouseState(GameWorld));
		}

		[Fact]
		public void EdgeScrollingStopsWithTheMapsCornerTileStillOnScreenOnEverySide()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			BattlefieldTile[,,] F = CurrentMap.FieldTile;

			// Left edge: until the left corner (0,7) has come fully in from the right.
			Vector2 Was = Scroll(GameWorld, 0, 384);
			Assert.True(CurrentMap.ViewOffset.X > Was.X);
			Assert.Equal(Was.Y, CurrentMap.ViewOffset.Y);
			Assert.InRange(F[0, 7, 0].ScreenLoc.X, 1024 - 128, 1024 - 1);

			// Right edge: until the right corner (7,0) reaches the left side of the screen.
			Was = Scroll(GameWorld, 1023, 384);
			Assert.True(CurrentMap.ViewOffset.X < Was.X);
			Assert.Equal(Was.Y, CurrentMap.ViewOffset.Y);
			Assert.InRange(F[7, 0, 0].ScreenLoc.X, -127, 0);

			// Top edge: until the top corner (0,0) is near the bottom.
			Was = Scroll(GameWorld, 512, 0);
			Assert.True(CurrentMap.ViewOffset.Y > Was.Y);
			Assert.Equal(Was.X, CurrentMap.ViewOffset.X);
			Assert.InRange(F[0, 0, 0].ScreenLoc.Y, 768 - 39, 768 - 1);

			// Bottom edge: until the bottom corner (7,7) is near the top.
			Was = Scroll(GameWorld, 512, 767);
			Assert.True(CurrentMap.ViewOffset.Y < Was.Y);
			Assert.Equal(Was.X, CurrentMap.ViewOffset.X);
			Assert.InRange(F[7, 7, 0].ScreenLoc.Y, -38, 0);
		}

		// Holds the cursor at a screen point for far longer than any scroll takes at 60 frames a
		// second, checks the view has come to rest there, and returns where it started.
		static Vector2 Scroll(World GameWorld, int X, int Y)
		{
			Map CurrentMap = MapOf(GameWorld);
			Vector2 Was = CurrentMap.ViewOffset;
			Play.Cursor(X, Y);
			Play.Frames(GameWorld, 300, 1f / 60);
			Vector2 Resting = CurrentMap.ViewOffset;
			Play.Frames(GameWorld, 10, 1f / 60);
			Assert.Equal(Resting, CurrentMap.ViewOffset);
			return Was;
		}

		[Fact]
		public void UnitTabsOneForEachNinjaLeftClickOpensTheCharacterSheetRightClickFocusesTheView()
		{
			World GameWorld = LoadOnField("ACT_1_START.SFM", 2);
			Map CurrentMap = MapOf(GameWorld);
			Unit First = (Unit)CurrentMap.UnitList[0];
			Unit Second = (Unit)CurrentMap.UnitList[1];
			AddStillPirate(CurrentMap, 5, 2);
			Play.Cursor(700, 600);
			Play.Frames(GameWorld, 2, Tick);

			// Right click on the second tab: the view centres on that ninja, which is selected.
			Assert.Equal(0, CurrentMap.SelectedUnit);
			AssertCentredOn(CurrentMap, First);
			Play.Cursor(120, 150); // tabs stack 100 pixels apart from (3, 5), 130x80 each
			GameWorld.RightClick();
			Assert.Equal(1, CurrentMap.SelectedUnit);
			AssertCentredOn(CurrentMap, Second);
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);

			// Left click on a tab's icon (64x64, 3 pixels in): that ninja's character sheet, over a
			// paused map.
			bool Exit = false;
			Play.Cursor(38, 140);
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(Sheet, Nav(GameWorld).State);
			Assert.True(CurrentMap.Pause);
			Assert.Same(Second, SheetUnit(GameWorld));

			GameWorld.EscapeKey();
			GameWorld.EscapeKey();
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);

			Play.Cursor(38, 40);
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(Sheet, Nav(GameWorld).State);
			Assert.Same(First, SheetUnit(GameWorld));
			GameWorld.EscapeKey();
			GameWorld.EscapeKey();

			// The pirate has no tab: where a third tab would be, a click opens nothing.
			Play.Cursor(38, 240);
			Play.Frames(GameWorld, 1, Tick);
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(Field, Nav(GameWorld).State);
			Play.Cursor(120, 250);
			GameWorld.RightClick();
			Assert.Equal(Field, Nav(GameWorld).State);
			AssertCentredOn(CurrentMap, Second);
			Assert.False(Exit);
		}

		static Unit SheetUnit(World GameWorld)
		{
			return Play.Get<Unit>(Play.Get<CharacterSheet>(Nav(GameWorld), "CurrentSheet"), "_FocusUnit");
		}

		[Fact]
		public void EscapeOpensTheMenuFromTheFieldAndReturnsFromTheMenuADialogueOrAStory()
		{
			World GameWorld = new World(Play.Device);
			Play.Cursor(150, 24);
			bool Exit = false;
			GameWorld.LeftClick(ref Exit);
			Map CurrentMap = MapOf(GameWorld);
			Play.Cursor(700, 600);
			RunUntil(GameWorld, () => Nav(GameWorld).State == Dialogue, 10, Tick);

			// From the start script's dialogue back to the field.
			Assert.True(CurrentMap.Pause);
			GameWorld.EscapeKey();
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);
			Play.Frames(GameWorld, 2, Tick);

			// From the field to the menu: the map is paused, so a walk already ordered holds still.
			Unit Walker = (Unit)CurrentMap.UnitList[0];
			Aim(GameWorld, 1, 5);
			GameWorld.RightClick();
			Play.Frames(GameWorld, 2, Step);
			GameWorld.EscapeKey();
			Assert.Equal(Menu, Nav(GameWorld).State);
			Assert.True(CurrentMap.Pause);
			Vector2 Held = Walker.HardLoc;
			Play.Cursor(700, 600);
			Play.Frames(GameWorld, 20, Step);
			Assert.Equal(Held, Walker.HardLoc);
			Assert.Equal(NinjaStart, Walker.Tile);

			// From the menu back to the field, and the walk goes on.
			GameWorld.EscapeKey();
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);
			Play.Frames(GameWorld, 4, Step);
			Assert.NotEqual(Held, Walker.HardLoc);

			// From a story (the menu's Credits) back to the field.
			GameWorld.EscapeKey();
			Play.Cursor(150, 148); // Credits (112, 137)
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(Story, Nav(GameWorld).State);
			Assert.True(CurrentMap.Pause);
			Play.Frames(GameWorld, 2, Tick);
			GameWorld.EscapeKey();
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(CurrentMap.Pause);
			Assert.False(Exit);
		}

		// ---------- the rules they rest on ----------

		[Fact]
		public void AMapWiderThanItIsTallIsDrawnWhole()
		{
			// ACT_1_START's first four rows of each column, as an 8x4 map.
			string[] Lines = File.ReadAllLines("./Data/Maps/ACT_1_START.SFM");
			List<string> Wide = Lines.Take(7).ToList();
			Wide[2] = "4";
			for (int k = 0; k < 5; k++)
				for (int c = 0; c < 8; c++)
					for (int d = 0; d < 4; d++)
						Wide.AddRange(Lines.Skip(7 + ((k * 8 + c) * 8 + d) * 10).Take(10));
			File.WriteAllLines("./Data/Maps/H5_WIDE.SFM", Wide);
			Map CurrentMap = new Map("H5_WIDE.SFM", null);
			File.Delete("./Data/Maps/H5_WIDE.SFM");

			CurrentMap.FocusOn(SOTSF.Map.TileToHardLoc(T(4, 2)));
			Assert.Equal(32, Play.Get<ArrayList>(CurrentMap, "DrawList").Cast<Vector3I>().Count(t => t.Z == 0));
		}

		[Fact]
		public void NinjaCellsTakeTheirSheetBy256()
		{
			// Cell 255 is the last of sheet -0: drawing it asks for that sheet, and a missing sheet is loaded again.
			TileDrawManager TileDraw = new TileDrawManager(Play.Device);
			AnimationMaster Animation = Play.Get<AnimationMaster>(TileDraw, "Animation");
			Animation.LoadAnimation(Ninja);
			TileDraw.Textures.Remove("ANIM_NINJA_F-0");
			Animation.Draw(Play.Sprite, System.Drawing.Color.White, 255, 4, Ninja, new Vector2(), new Vector2());
			Assert.True(TileDraw.Textures.ContainsKey("ANIM_NINJA_F-0"));
		}

		[Fact]
		public void PathfindGoesAroundAWallAndNeverSlipsThroughAWallCorner()
		{
			Map CurrentMap = new Map("ACT_1_START.SFM", null);

			// Open ground: the diagonal is taken.
			Assert.Equal(new List<Vector3I> { T(0, 0), T(1, 1), T(2, 2) }, Tiles(CurrentMap.Pathfind(T(0, 0), T(2, 2))));
			Assert.Equal(new List<Vector3I> { T(6, 1), T(6, 2), T(6, 3) }, Tiles(CurrentMap.Pathfind(T(6, 1), T(6, 3))));

			// Straight through the east wall of (3,4) is not possible: the way round is five steps
			// long, over the top of the wall or under it.
			List<Vector3I> Around = Tiles(CurrentMap.Pathfind(T(3, 4), T(4, 4)));
			AssertLegalPath(CurrentMap, Around, T(3, 4), T(4, 4));
			Assert.Equal(6, Around.Count);

			// And back the other way (a west step checks the wall on the tile it enters).
			List<Vector3I> Back = Tiles(CurrentMap.Pathfind(T(4, 4), T(3, 4)));
			AssertLegalPath(CurrentMap, Back, T(4, 4), T(3, 4));
			Assert.Equal(6, Back.Count);

			// The wall's end corners cannot be cut diagonally, either way round.
			Assert.Equal(new List<Vector3I> { T(3, 2), T(4, 2), T(4, 3) }, Tiles(CurrentMap.Pathfind(T(3, 2), T(4, 3))));
			Assert.Equal(new List<Vector3I> { T(4, 3), T(4, 2), T(3, 2) }, Tiles(CurrentMap.Pathfind(T(4, 3), T(3, 2))));
			List<Vector3I> Bottom = Tiles(CurrentMap.Pathfind(T(3, 6), T(4, 5)));
			AssertLegalPath(CurrentMap, Bottom, T(3, 6), T(4, 5));
			Assert.Equal(3, Bottom.Count);
			foreach (Vector3I[] Pair in new[] { new[] { T(3, 4), T(4, 3) }, new[] { T(4, 3), T(3, 4) }, new[] { T(3, 3), T(4, 4) }, new[] { T(4, 5), T(3, 4) } })
			{
				List<Vector3I> Path = Tiles(CurrentMap.Pathfind(Pair[0], Pair[1]));
				AssertLegalPath(CurrentMap, Path, Pair[0], Pair[1]);
				Assert.True(Path.Count > 2);
			}

			// Every path on the map, between any two open tiles, keeps to the same rules.
			for (int a = 0; a < 64; a += 3)
				for (int b = 0; b < 64; b += 5)
				{
					Vector3I From = T(a % 8, a / 8), To = T(b % 8, b / 8);
					if (From.Equals(To) || CurrentMap.FieldTile[From.X, From.Y, 0].Blocked || CurrentMap.FieldTile[To.X, To.Y, 0].Blocked)
						continue;
					AssertLegalPath(CurrentMap, Tiles(CurrentMap.Pathfind(From, To)), From, To);
				}
		}

		[Fact]
		public void PathfindReturnsNullForABlockedTargetAndRoutesAroundBlockedTiles()
		{
			Map CurrentMap = new Map("ACT_1_START.SFM", null);

			// (5,5) holds a large object.
			Assert.True(CurrentMap.FieldTile[5, 5, 0].Blocked);
			Assert.Null(CurrentMap.Pathfind(T(4, 5), T(5, 5)));
			Assert.Null(CurrentMap.Pathfind(T(0, 0), T(5, 5)));

			// Off the map.
			Assert.Null(CurrentMap.Pathfind(T(0, 0), T(8, 0)));
			Assert.Null(CurrentMap.Pathfind(T(0, 0), T(0, -1)));

			// A tile with a unit on it is blocked too, and paths go round it.
			CurrentMap.InsertPirate(World.CreateNewPirate(0, 1, new Random(1)), 6, 2);
			Assert.Equal(0, LocalUnit(CurrentMap, T(6, 2)));
			Assert.Null(CurrentMap.Pathfind(T(6, 0), T(6, 2)));
			List<Vector3I> Past = Tiles(CurrentMap.Pathfind(T(6, 1), T(6, 3)));
			AssertLegalPath(CurrentMap, Past, T(6, 1), T(6, 3));
			Assert.DoesNotContain(T(6, 2), Past);

			List<Vector3I> Round = Tiles(CurrentMap.Pathfind(T(4, 5), T(6, 5)));
			AssertLegalPath(CurrentMap, Round, T(4, 5), T(6, 5));
			Assert.DoesNotContain(T(5, 5), Round);
		}

		[Fact]
		public void PathfindGivesUpPastOneHundredFiftyExpansions()
		{
			// A corridor one tile high: reaching a tile d steps along takes about d expansions.
			string Folder = Path.Combine(Path.GetTempPath(), "sotsf-h3-" + Guid.NewGuid().ToString("N"));
			string Home = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(Path.Combine(Folder, "Data", "Maps"));
			try
			{
				File.WriteAllText(Path.Combine(Folder, "Data", "Maps", "CORRIDOR.SFM"), OpenMapText(200, 1));
				Directory.SetCurrentDirectory(Folder);
				Map Corridor = new Map("CORRIDOR.SFM", null);
				Assert.Equal(200, Corridor.GridWidth);

				Assert.Equal(101, Corridor.Pathfind(T(0, 0), T(100, 0)).Count);
				Assert.Equal(131, Corridor.Pathfind(T(0, 0), T(130, 0)).Count);
				Assert.Null(Corridor.Pathfind(T(0, 0), T(170, 0)));
				Assert.Null(Corridor.Pathfind(T(0, 0), T(199, 0)));
				Assert.Null(Corridor.Pathfind(T(199, 0), T(10, 0)));
			}
			finally
			{
				Directory.SetCurrentDirectory(Home);
				Directory.Delete(Folder, true);
			}
		}

		[Fact]
		public void BurstCostsFiveEnergyATileUnlessTheNinjaKnowsImprovedBurst()
		{
			// Two identical games, the same run of three tiles; only one ninja knows Improved
			// Burst (feat 20). Regeneration is the same in both, so the gap is the burst cost.
			int[] Ends = new int[2];
			for (int Game = 0; Game < 2; Game++)
			{
				World GameWorld = NewGameOnField();
				Map CurrentMap = MapOf(GameWorld);
				Unit Runner = (Unit)CurrentMap.UnitList[0];
				if (Game == 1)
					Runner.AddFeat(20);
				Runner.Energy = 50;

				Aim(GameWorld, 1, 4);
				DoubleRightClick(GameWorld);
				int Before = Runner.Energy;
				// The first tile is paid when it is claimed, half way into the half-second step.
				Play.Frames(GameWorld, 1, Step);
				Assert.Equal(Before, Runner.Energy);
				Play.Frames(GameWorld, 2, Step);
				Assert.Equal(T(1, 2), Runner.Tile);
				Assert.Equal(Game == 0 ? Before - 5 : Before, Runner.Energy);

				RunUntil(GameWorld, () => Runner.HardLoc.Equals(Map.TileToHardLoc(T(1, 4))), 16, Step);
				Assert.Equal(T(1, 4), Runner.Tile);
				Ends[Game] = Runner.Energy;
				Assert.True(Runner.Energy >= 50 - 15);
			}
			Assert.True(Ends[1] >= 50, "Improved Burst still cost energy: " + Ends[1]);
			Assert.Equal(15, Ends[1] - Ends[0]);
		}

		[Fact]
		public void BurstWithLessThanFiveEnergyFallsBackToAFreeWalk()
		{
			World GameWorld = NewGameOnField();
			Map CurrentMap = MapOf(GameWorld);
			Unit Runner = (Unit)CurrentMap.UnitList[0];
			Runner.Energy = 4;

			Aim(GameWorld, 1, 4);
			DoubleRightClick(GameWorld);
			Play.Frames(GameWorld, 3, Step);
			Assert.Equal(NinjaStart, Runner.Tile);
			Play.Frames(GameWorld, 2, Step);
			Assert.Equal(T(1, 2), Runner.Tile);
			Assert.True(Runner.Energy >= 4);
		}

		[Fact]
		public void SelectionRulesOnlyLivingUnitsCountAndOnlyTheSelectedNinjaActs()
		{
			World GameWorld = LoadOnField("ACT_1_START.SFM", 2);
			Map CurrentMap = MapOf(GameWorld);
			Unit First = (Unit)CurrentMap.UnitList[0];
			Unit Second = (Unit)CurrentMap.UnitList[1];
			int Living = AddStillPirate(CurrentMap, 1, 5);
			int Dead = AddStillPirate(CurrentMap, 4, 6);
			((Unit)CurrentMap.UnitList[Dead]).Health = 0;
			Play.Frames(GameWorld, 1, Tick);
			Assert.False(((Unit)CurrentMap.UnitList[Dead]).IsAlive());

			// A dead pirate is not a target; the old target stays.
			LeftClickOn(GameWorld, 1, 5);
			Assert.Equal(Living, First.TargetIndex);
			LeftClickOn(GameWorld, 4, 6);
			Assert.Equal(Living, First.TargetIndex);
			Assert.Equal(0, MouseState(GameWorld));

			// Clicking the selected ninja again changes nothing.
			LeftClickOn(GameWorld, First.Tile.X, First.Tile.Y);
			Assert.Equal(0, CurrentMap.SelectedUnit);
			Assert.Equal(Living, First.TargetIndex);

			// A right click walks only the selected ninja.
			Vector3I SecondHome = Second.Tile;
			Aim(GameWorld, 2, 3);
			GameWorld.RightClick();
			Play.Frames(GameWorld, 5, Step);
			Assert.NotEqual(NinjaStart, First.Tile);
			Assert.Equal(SecondHome, Second.Tile);
			RunUntil(GameWorld, () => First.HardLoc.Equals(Map.TileToHardLoc(T(2, 3))), 40, Step);
			Assert.Equal(T(2, 3), First.Tile);
			Assert.Equal(SecondHome, Second.Tile);
			Assert.Equal(Map.TileToHardLoc(SecondHome), Second.HardLoc);

			// A dead party member cannot be selected.
			Second.Status = -1;
			LeftClickOn(GameWorld, SecondHome.X, SecondHome.Y);
			Assert.Equal(0, CurrentMap.SelectedUnit);

			// With nobody selected, clicks on a pirate or the ground do nothing.
			CurrentMap.SelectedUnit = -1;
			First.TargetIndex = -1;
			LeftClickOn(GameWorld, 1, 5);
			Assert.Equal(-1, CurrentMap.SelectedUnit);
			Assert.Equal(-1, First.TargetIndex);
			Aim(GameWorld, 6, 3);
			GameWorld.RightClick();
			DoubleRightClick(GameWorld);
			Play.Frames(GameWorld, 12, Step);
			Assert.Equal(-1, CurrentMap.SelectedUnit);
			Assert.Equal(T(2, 3), First.Tile);
			Assert.Equal(Map.TileToHardLoc(T(2, 3)), First.HardLoc);
		}

		[Fact]
		public void StealthButtonTogglesStealthForFifteenEnergyOffActOneMaps()
		{
			// ACT_2_A's script spawns a pirate; it is stunned so it cannot interfere.
			World GameWorld = LoadOnField("ACT_2_A.SFM", 1);
			Map CurrentMap = MapOf(GameWorld);
			Assert.False(CurrentMap.Name.StartsWith("ACT_1"));
			foreach (Unit u in CurrentMap.UnitList)
				if (u.Faction != Ninja)
					u.StunUnit(10000f);
			Unit Hider = (Unit)CurrentMap.UnitList[0];
			Assert.Equal(100, Hider.Energy);
			Assert.Equal(1, Hider.Status);

			// The button sits right of the first tab's icon: (73, 8), 32 pixels square.
			bool Exit = false;
			Play.Cursor(89, 24);
			Play.Frames(GameWorld, 1, Tick);
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(Field, Nav(GameWorld).State);
			Play.Frames(GameWorld, 1, Tick);
			Assert.Equal(2, Hider.Status);
			Assert.Equal(85, Hider.Energy);

			// A second click leaves stealth at once, with nothing paid back.
			GameWorld.LeftClick(ref Exit);
			Assert.Equal(1, Hider.Status);
			Play.Frames(GameWorld, 1, Tick);
			Assert.Equal(1, Hider.Status);
			Assert.Equal(85, Hider.Energy);

			// With less than 15 energy the request is dropped.
			Hider.Energy = 14;
			GameWorld.LeftClick(ref Exit);
			Play.Frames(GameWorld, 2, Tick);
			Assert.Equal(1, Hider.Status);
			Assert.Equal(14, Hider.Energy);
			Assert.False(Exit);
		}

		[Fact]
		public void StealthButtonIsHiddenAndDoesNothingOnActOneMaps()
		{
			foreach (string MapName in new[] { "ACT_1_START.SFM", "ACT_1_B.SFM" })
			{
				World GameWorld = LoadOnField(MapName, 1);
				Map CurrentMap = MapOf(GameWorld);
				foreach (Unit u in CurrentMap.UnitList)
					if (u.Faction != Ninja)
						u.StunUnit(10000f);
				Unit Ninja0 = (Unit)CurrentMap.UnitList[0];
				Assert.Equal(100, Ninja0.Energy);

				bool Exit = false;
				foreach (System.Drawing.Point Spot in new[] { new System.Drawing.Point(89, 24), new System.Drawing.Point(4, 4) })
				{
					Play.Cursor(Spot.X, Spot.Y);
					Play.Frames(GameWorld, 1, Tick);
					GameWorld.LeftClick(ref Exit);
					Play.Frames(GameWorld, 2, Tick);
					Assert.Equal(1, Ninja0.Status);
					Assert.Equal(100, Ninja0.Energy);
				}
				Assert.Equal(Field, Nav(GameWorld).State);
			}
		}

		// ---------- helpers ----------

		static Vector3I T(int X, int Y)
		{
			return new Vector3I(X, Y, 0);
		}

		static Map MapOf(World GameWorld)
		{
			return Play.Get<Map>(GameWorld, "CurrentMap");
		}

		static NavBar Nav(World GameWorld)
		{
			return Play.Get<NavBar>(GameWorld, "GameInterface");
		}

		static int MouseState(World GameWorld)
		{
			return Play.Get<int>(GameWorld, "_MouseState");
		}

		static string DialogueText(World GameWorld)
		{
			return Play.Get<string>(Play.Get<UnitDialog>(Nav(GameWorld), "CurrentDialog"), "_DialogText");
		}

		static int LocalUnit(Map CurrentMap, Vector3I Tile)
		{
			return CurrentMap.FieldTile[Tile.X, Tile.Y, 0].LocalUnitIndex;
		}

		static List<Vector3I> Tiles(ArrayList Path)
		{
			Assert.NotNull(Path);
			return Path.Cast<Vector3I>().ToList();
		}

		// Runs frames until Done holds (checked before each frame), at most Max; returns the count.
		static int RunUntil(World GameWorld, Func<bool> Done, int Max, float Seconds)
		{
			int Count = 0;
			while (!Done() && Count < Max)
			{
				Play.Frames(GameWorld, 1, Seconds);
				Count++;
			}
			return Count;
		}

		// New Game from the menu, then past the start script's dialogue to the running field.
		static World NewGameOnField()
		{
			World GameWorld = new World(Play.Device);
			Play.Cursor(150, 24);
			bool Exit = false;
			GameWorld.LeftClick(ref Exit);
			ToField(GameWorld);
			Assert.Equal(NinjaStart, ((Unit)MapOf(GameWorld).UnitList[0]).Tile);
			return GameWorld;
		}

		// A party of fresh ninjas on the named map, as a loaded game arrives, then to the field.
		static World LoadOnField(string MapName, int NinjaCount)
		{
			World GameWorld = new World(Play.Device);
			ArrayList Party = new ArrayList();
			Random Dice = new Random(NinjaCount * 31 + MapName.Length);
			for (int i = 0; i < NinjaCount; i++)
				Party.Add(World.CreateNewNinja(i, Dice));
			GameWorld.LoadGame(MapName, Party);
			ToField(GameWorld);
			return GameWorld;
		}

		static void ToField(World GameWorld)
		{
			Play.Cursor(700, 600);
			// The start script opens on one frame and reads on the next; a TALK pauses it for a
			// dialogue, which Escape closes, and the frame after reads on to its END.
			Play.Frames(GameWorld, 3, Tick);
			if (Nav(GameWorld).State == Dialogue)
			{
				GameWorld.EscapeKey();
				Play.Frames(GameWorld, 2, Tick);
			}
			Assert.Equal(Field, Nav(GameWorld).State);
			Assert.False(MapOf(GameWorld).Pause);
		}

		// A pirate stunned for good, so its AI neither walks nor fights.
		static int AddStillPirate(Map CurrentMap, int X, int Y)
		{
			Unit Pirate = World.CreateNewPirate(0, 1, new Random(X * 8 + Y));
			CurrentMap.InsertPirate(Pirate, X, Y);
			Assert.Same(Pirate, CurrentMap.UnitList[Pirate.UnitIndex]);
			Pirate.StunUnit(10000f);
			Assert.True(Pirate.IsAlive());
			return Pirate.UnitIndex;
		}

		// Puts the cursor on the centre of a ground tile and lets one short frame pick it.
		static void Aim(World GameWorld, int X, int Y)
		{
			Map CurrentMap = MapOf(GameWorld);
			Vector2 Hard = Map.TileToHardLoc(T(X, Y));
			int ScreenX = (int)(CurrentMap.ViewOffset.X + Hard.X + 64);
			int ScreenY = (int)(CurrentMap.ViewOffset.Y + Hard.Y + 20);
			Assert.InRange(ScreenX, 140, 1000);
			Assert.InRange(ScreenY, 10, 750);
			Play.Cursor(ScreenX, ScreenY);
			Play.Frames(GameWorld, 1, Tick);
		}

		static void LeftClickOn(World GameWorld, int X, int Y)
		{
			Aim(GameWorld, X, Y);
			Assert.Equal(T(X, Y), MapOf(GameWorld).PickedTile);
			bool Exit = false;
			GameWorld.LeftClick(ref Exit);
			Assert.False(Exit);
		}

		// What Base sends for a double right click: the first press, then the second press
		// together with the double-click event.
		static void DoubleRightClick(World GameWorld)
		{
			GameWorld.RightClick();
			GameWorld.RightClick();
			GameWorld.DoubleRightClick();
		}

		// Steps frames until the unit stands still on Target, recording each tile it claims; at
		// every claim the new tile holds the unit and the tile it left is free.
		static List<Vector3I> FollowToTheEnd(World GameWorld, Unit Mover, Vector3I Target, List<Vector3I> Walked, int Max)
		{
			Map CurrentMap = MapOf(GameWorld);
			for (int f = 0; f < Max && !(Mover.Tile.Equals(Target) && Mover.HardLoc.Equals(Map.TileToHardLoc(Target))); f++)
			{
				Vector3I Was = Mover.Tile;
				Play.Frames(GameWorld, 1, Step);
				if (!Mover.Tile.Equals(Was))
				{
					Walked.Add(Mover.Tile);
					Assert.Equal(Mover.UnitIndex, LocalUnit(CurrentMap, Mover.Tile));
					Assert.Equal(-1, LocalUnit(CurrentMap, Was));
				}
			}
			return Walked;
		}

		static void AssertCentredOn(Map CurrentMap, Unit Focus)
		{
			// The unit's tile centre lands in the middle of the 1024x768 screen.
			Vector2 Screen = Focus.ScreenLoc(CurrentMap.ViewOffset);
			Assert.Equal(512f, Screen.X + 64);
			Assert.InRange(Screen.Y + 19.5f, 300f, 400f);
		}

		static void AssertFreshNinja(Unit NewNinja, int Index)
		{
			Assert.Equal(Index, NewNinja.UnitIndex);
			Assert.Equal(Ninja, NewNinja.Faction);
			Assert.False(string.IsNullOrEmpty(NewNinja.Name));
			Assert.Contains(NewNinja.Name, File.ReadAllLines("./Data/NinjaName.TXT"));
			foreach (int Stat in new[] { NewNinja.AGI, NewNinja.STR, NewNinja.MEN, NewNinja.STA })
				Assert.InRange(Stat, 3, 18);
			Assert.Equal(0, NewNinja.Level);
			Assert.Equal(100, NewNinja.Energy);
			Assert.Equal(5 * NewNinja.STA + 10, NewNinja.MaxHealth);
			Assert.Equal(NewNinja.MaxHealth, NewNinja.Health);
			Assert.True(NewNinja.IsAlive());
			Assert.Equal(-1, NewNinja.TargetIndex);
			// Star 0, Punch 1, Kick 2.
			Assert.Equal(new[] { 0, 1, 2 }, NewNinja.Feats.Cast<int>().OrderBy(f => f).ToArray());
		}

		// Every step moves to a neighbouring open tile; a straight step crosses no wall and a
		// diagonal touches no wall at the corner it passes (walls are east and south edges).
		static void AssertLegalPath(Map CurrentMap, List<Vector3I> Path, Vector3I From, Vector3I To)
		{
			Assert.NotNull(Path);
			Assert.Equal(From, Path[0]);
			Assert.Equal(To, Path[Path.Count - 1]);
			Assert.Equal(Path.Count, Path.Distinct().Count());
			BattlefieldTile[,,] F = CurrentMap.FieldTile;
			for (int i = 1; i < Path.Count; i++)
			{
				Vector3I A = Path[i - 1], B = Path[i];
				int DX = B.X - A.X, DY = B.Y - A.Y;
				string Where = "step " + A.X + "," + A.Y + " -> " + B.X + "," + B.Y;
				Assert.True(Math.Abs(DX) <= 1 && Math.Abs(DY) <= 1 && (DX != 0 || DY != 0), Where);
				Assert.False(F[B.X, B.Y, 0].Blocked, Where + " enters a blocked tile");
				if (DY == 0)
					Assert.False(F[Math.Min(A.X, B.X), A.Y, 0].Blocked_East, Where + " crosses a wall");
				else if (DX == 0)
					Assert.False(F[A.X, Math.Min(A.Y, B.Y), 0].Blocked_South, Where + " crosses a wall");
				else
				{
					// The corner shared by the four tiles of the 2x2 block the step crosses.
					int X0 = Math.Min(A.X, B.X), Y0 = Math.Min(A.Y, B.Y);
					Assert.False(F[X0, Y0, 0].Blocked_East || F[X0, Y0 + 1, 0].Blocked_East ||
						F[X0, Y0, 0].Blocked_South || F[X0 + 1, Y0, 0].Blocked_South, Where + " cuts a wall corner");
				}
			}
		}

		// Compares every tile of every layer with the map file: 8 texture ids, the spawn flag and
		// the step script, layer by layer, column by column.
		static void AssertMapMatchesFile(Map CurrentMap, string FileName)
		{
			string[] Lines = File.ReadAllLines(FileName);
			int Width = int.Parse(Lines[1]), Height = int.Parse(Lines[2]);
			Assert.Equal(Width, CurrentMap.GridWidth);
			Assert.Equal(Height, CurrentMap.GridHeight);
			Assert.Equal(bool.Parse(Lines[3]), CurrentMap.Rain);
			Assert.Equal(bool.Parse(Lines[5]), CurrentMap.Night);
			Assert.Equal(Lines[6], CurrentMap.StartScript);
			int Line = 7;
			for (int k = 0; k < 5; k++)
				for (int x = 0; x < Width; x++)
					for (int y = 0; y < Height; y++)
					{
						BattlefieldTile Tile = CurrentMap.FieldTile[x, y, k];
						for (int t = 0; t < 8; t++)
							Assert.Equal(int.Parse(Lines[Line + t]), Tile.InternalTextureID[t]);
						Assert.Equal(bool.Parse(Lines[Line + 8]), Tile.NinjaSpawn);
						Assert.Equal(Lines[Line + 9], Tile.StepScript);
						Line += 10;
					}
		}

		// An open map in the .SFM layout: plain floor (texture 0) on layer 0, nothing above.
		static string OpenMapText(int Width, int Height)
		{
			StringBuilder Text = new StringBuilder();
			Text.Append("MAP\n" + Width + "\n" + Height + "\nFalse\nFalse\nFalse\n\n");
			for (int k = 0; k < 5; k++)
				for (int x = 0; x < Width; x++)
					for (int y = 0; y < Height; y++)
					{
						Text.Append(k == 0 ? "0\n" : "-1\n");
						for (int t = 1; t < 8; t++)
							Text.Append("-1\n");
						Text.Append("False\n\n");
					}
			return Text.ToString();
		}
	}
}

/*
 * Tests combat in two ways. Whole-World tests load a copy of ACT_1_START's map with a generated
 * start script and drive it with Play frames and mouse clicks. Bare-Map tests build a Map directly
 * and step each unit's ProcessAction, with no heartbeats. Field writes the temporary map and
 * script, loads them and weakens every spawned unit, while Bare unpacks a party and inserts weak
 * pirates itself. Strike, Choices and Said read private state through Play.Get to observe attacks,
 * decisions and floating texts. The constructor resets Play for each test and Dispose deletes the
 * temporary files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SOTSF.Tests
{
	// Combat, the pirates' AI, experience, death, regeneration and stun. Feat ids are NinjaFeat and
	// PirateFeat (GameModes.cs). Ninjas here are level 10 with 30 in each stat and pirates level 1
	// with 0, so every ninja blow hits (10+30+d20+2 > 1+0+5) and every pirate blow misses
	// (1+0+d20+2 < 10+30+5).
	public class CombatTests : IDisposable
	{
		/// <summary>
		/// Temporary files are written per test and removed in Dispose, which relies on File.Delete
		/// ignoring a file that a test never wrote.
		/// </summary>
		const string MapFile = "./Data/Maps/TEST_COMBAT.SFM";
		const string ScriptFile = "./Data/Scripts/TEST_COMBAT.SFS";
		const string DeathFile = "./Data/Scripts/TEST_COMBAT_DEATH.SFS";
		/// <summary>
		/// Static, so one instance serves every test; Run passes its Textures to ProcessAction and
		/// the Act 1 C test hands it to Map.Draw.
		/// </summary>
		static readonly TileDrawManager TileDraw = new TileDrawManager(Play.Device);
		readonly SoundManager Audio = new SoundManager();
		readonly ScriptMaster Script = new ScriptMaster();
		/// <summary>
		/// Collects text events from bare-map runs and is never cleared within a test, so
		/// assertions compare counts taken before and after a step or look at Last().
		/// </summary>
		readonly ArrayList Texts = new ArrayList();

		public CombatTests()
		{
			Play.Init();
			// The cursor is parked at (1000,700) between clicks; every click helper moves it back
			// here so later frames hover nowhere in particular.
			Play.Cursor(1000, 700);
		}

		public void Dispose()
		{
			File.Delete(MapFile);
			File.Delete(ScriptFile);
			File.Delete(DeathFile);
		}

		static Unit Ninja(int Index)
		{
			// Seeding Random with the index gives the same ninja on every run.
			Unit u = World.CreateNewNinja(Index, new Random(Index));
			u.Level = 10;
			u.XP = 5000;
			u.STR = u.AGI = u.MEN = 30;
			u.STA = 10;
			// MaxHealth is recalculated after STA is set; with STA 10 at level 10 it comes to 5*10
			// + 5*10 + 10 = 110, which the boss test's life-drain arithmetic depends on.
			u.RecalculateMaxHealth();
			u.Health = u.MaxHealth;
			return u;
		}

		static Unit Weak(Unit Pirate)
		{
			Pirate.Faction = 0;
			Pirate.Level = 1;
			Pirate.STR = Pirate.AGI = Pirate.MEN = 0;
			// These three feats are what PiratePicksBlowsFeatsShotsOrARushByDistance sees a pirate
			// choose: 0 and 1 in reach, and 2 from afar.
			Pirate.Feats = new ArrayList { 1, 0, 2 };
			// A fixed 60 health lets tests read damage dealt as 60 - Health.
			Pirate.MaxHealth = 60;
			Pirate.Health = 60;
			return Pirate;
		}

		// ACT_1_START's ground under a start script that spawns pirates (faction, x, y) waiting near
		// the party, which stands on the spawn tiles (1,1), (1,2)...; the pirates are made weak.
		World Field(Unit[] Party, params int[] Spawns)
		{
			string[] Lines = File.ReadAllLines("./Data/Maps/ACT_1_START.SFM");
			// The seventh line of the copied map file is replaced with the test script's name, so
			// loading TEST_COMBAT.SFM runs the generated script.
			Lines[6] = "TEST_COMBAT.SFS";
			File.WriteAllLines(MapFile, Lines);
			string Text = "";
			// Spawns is read in triples, so its length must be a multiple of 3. For (0, 2, 0) the
			// block is "SPAWN\n0\n1\n2\n0\n0\n\n\nWAIT\n": faction 0, then 1, x 2, y 0, then the
			// fixed tail. With no triples the script is just "END\n".
			for (int i = 0; i < Spawns.Length; i += 3)
				Text += "SPAWN\n" + Spawns[i] + "\n1\n" + Spawns[i + 1] + "\n" + Spawns[i + 2] + "\n0\n\n\nWAIT\n";
			File.WriteAllText(ScriptFile, Text + "END\n");
			World GameWorld = new World(Play.Device);
			GameWorld.LoadGame("TEST_COMBAT.SFM", new ArrayList(Party));
			// The map's dice are reseeded after loading so that every roll in the test repeats
			// from run to run.
			Field(GameWorld).rand = new Random(3);
			// Two frames give the start script time to spawn the pirates before they are weakened.
			Play.Frames(GameWorld, 2, 1 / 60f);
			// The party occupies the first UnitList slots, so every index from Party.Length onward
			// is a spawned unit; weakening happens after spawning, which replaces the stats the
			// spawn gave them.
			for (int i = Party.Length; i < Field(GameWorld).UnitList.Count; i++)
				Weak((Unit)Field(GameWorld).UnitList[i]);
			return GameWorld;
		}

		// Frames at 60 per second, as the game draws them.
		static void Wait(World GameWorld, float Seconds)
		{
			// Seconds are rounded to whole frames: 1.5 s is 90 frames and 0.1 s is 6 frames.
			Play.Frames(GameWorld, (int)Math.Round(Seconds * 60), 1 / 60f);
		}

		static Map Field(World GameWorld)
		{
			return Play.Get<Map>(GameWorld, "CurrentMap");
		}

		// A data map with the party unpacked and weak pirates put on the given tiles, as the program
		// does, with seeded dice.
		Map Bare(string MapName, int Ninjas, params int[] PirateTiles)
		{
			Map CurrentMap = new Map(MapName, Audio);
			// The map's Random is seeded before any pirate is made, because CreateNewPirate below
			// rolls with it.
			CurrentMap.rand = new Random(5);
			ArrayList Party = new ArrayList();
			for (int i = 0; i < Ninjas; i++)
				Party.Add(Ninja(i));
			CurrentMap.Unpack(Party, Audio, false);
			// PirateTiles is read as (x, y) pairs. Pirates follow the party in UnitList in
			// insertion order, so Bare(name, 1, 2, 0) puts the hero at index 0 and the pirate at
			// index 1.
			for (int i = 0; i < PirateTiles.Length; i += 2)
				CurrentMap.InsertPirate(Weak(World.CreateNewPirate(0, 1, CurrentMap.rand)), PirateTiles[i], PirateTiles[i + 1]);
			return CurrentMap;
		}

		// Frames of every unit's ProcessAction as Map.Draw runs them, without heartbeats (no AI).
		void Run(Map CurrentMap, float Seconds, Func<bool> Until = null)
		{
			// Until is checked before each frame, so a condition that is already true runs
			// nothing; otherwise about Seconds * 60 frames run, each stepping every unit in list
			// order.
			for (float t = 0; t < Seconds && (Until == null || !Until()); t += 1 / 60f)
				foreach (Unit u in CurrentMap.UnitList)
					u.ProcessAction(Play.Sprite, 1 / 60f, Texts, Script, CurrentMap, Audio, TileDraw.Textures);
		}

		void Strike(Map CurrentMap, Unit Attacker, int Target, int Feat)
		{
			Attacker.TargetIndex = Target;
			// A zero cooldown lets the queued attack start on the first frame. Run then steps
			// until the private CurrentAttack is null, meaning the blow has resolved, or until 2 s
			// pass.
			Attacker.AttackRT = 0;
			Attacker.NewAttack(Feat, CurrentMap.UnitList);
			Run(CurrentMap, 2, () => Play.Get<AttackEvent>(Attacker, "CurrentAttack") == null);
		}

		static List<string> Said(ArrayList TextEvents)
		{
			// Texts come back in the order they were raised, so Last() is the newest.
			return TextEvents.Cast<object>().Select(t => Play.Get<string>(t, "_Text")).ToList();
		}

		// The attack types each decision queues (a cooldown keeps them in the buffer).
		static HashSet<int> Choices(Unit Attacker, Map CurrentMap, int Target)
		{
			// One decision may queue nothing or pick at random, so 300 tries are pooled to reveal
			// every attack type reachable from this position; an empty set means no attack was
			// ever queued.
			HashSet<int> Seen = new HashSet<int>();
			for (int i = 0; i < 300; i++)
			{
				Attacker.TargetIndex = Target;
				Attacker.AttackRT = 5;
				// Faction 6 takes the player decision path and any other faction the NPC path.
				if (Attacker.Faction == 6)
					Attacker.DecidePlayerCombatAction(CurrentMap);
				else
					Attacker.DecideNPCCombatAction(CurrentMap);
				foreach (AttackEvent a in Play.Get<ArrayList>(Attacker, "AttackBuffer"))
					Seen.Add(Play.Get<int>(a, "_AttackType"));
			}
			return Seen;
		}

		void RightClickTile(World GameWorld, int X, int Y)
		{
			// Isometric tile-to-screen mapping: tile (2,0) is at x = (2-0)*64 + 64 = 192 and y =
			// (2+0)*19 + 19 = 57. One frame is stepped so the hovered tile registers before
			// RightClick reads it.
			Play.Cursor((X - Y) * 64 + 64, (X + Y) * 19 + 19);
			Play.Frames(GameWorld, 1, 1 / 60f);
			GameWorld.RightClick();
			Play.Cursor(1000, 700);
		}

		[Fact]
		public void RightClickedPirateIsStruckInMeleeAgainAfterEachCooldown()
		{
			Unit Hero = Ninja(0);
			// One faction-0 pirate at tile (2,0), which is index 1, beside the hero on spawn tile
			// (1,1).
			World GameWorld = Field(new[] { Hero }, 0, 2, 0);
			Unit Pirate = (Unit)Field(GameWorld).UnitList[1];

			RightClickTile(GameWorld, 2, 0);
			Assert.Equal(1, Hero.TargetIndex);
			Wait(GameWorld, 1f);
			int FirstBlow = 60 - Pirate.Health;
			// A d6 punch or kick, +3 for STR 30, +1..10 for level 10.
			Assert.InRange(FirstBlow, 5, 19);
			// The damage number is raised as a text, so FirstBlow must appear among the world's
			// texts.
			Assert.Contains(FirstBlow.ToString(), Said(GameWorld.TextEvents));

			// The cooldown of 3 heartbeats runs out and the ninja strikes again.
			Wait(GameWorld, 4f);
			Assert.True(60 - Pirate.Health > FirstBlow);
		}

		[Fact]
		public void PirateFindsTheNinjaRushesInAndStrikes()
		{
			Unit Hero = Ninja(0);
			// The pirate starts at (1,5), four rows from the hero, so within 5 s it must target,
			// walk up and swing.
			World GameWorld = Field(new[] { Hero }, 0, 1, 5);
			Unit Pirate = (Unit)Field(GameWorld).UnitList[1];

			Wait(GameWorld, 5f);
			Assert.Equal(0, Pirate.TargetIndex);
			Assert.True(World.DistanceBetweenTiles(Pirate.Tile, Hero.Tile) <= 1);
			Assert.Contains("Miss!", Said(GameWorld.TextEvents));
			// The hero targets the pirate without any click, turning on its attacker.
			Assert.Equal(1, Hero.TargetIndex);
		}

		[Fact]
		public void KillingAPirateGivesItsAttackerXPAndALevel()
		{
			Unit Hero = Ninja(0);
			Hero.Level = 0;
			Hero.XP = 490;
			World GameWorld = Field(new[] { Hero }, 0, 2, 0);
			Unit Pirate = (Unit)Field(GameWorld).UnitList[1];
			// With 1 health, the first blow that lands kills, well within 2.5 s.
			Pirate.Health = 1;

			RightClickTile(GameWorld, 2, 0);
			Wait(GameWorld, 2.5f);
			Assert.Equal(-1, Pirate.Status);
			// 200 + 15 * (1 - 1) + 0..10: a level 0 party counts as level 1.
			Assert.InRange(Hero.XP, 690, 700);
			Assert.Equal(1, Hero.Level);
			Assert.Equal(1, Hero.StatPoints);
			Assert.Equal(1, Hero.FeatPicks);
			// The new maximum is 5*10 + 5*1 + 10 = 65, and the level-up fills health to it.
			Assert.Equal(5 * 10 + 5 * 1 + 10, Hero.MaxHealth);
			Assert.Equal(Hero.MaxHealth, Hero.Health);
			Assert.Contains("LEVEL UP!", Said(GameWorld.TextEvents));
			Assert.Equal(-1, Hero.TargetIndex);
		}

		[Fact]
		public void DeadPirateBleedsRunsItsDeathScriptAndLeavesItsTile()
		{
			Unit Hero = Ninja(0);
			World GameWorld = Field(new[] { Hero }, 0, 2, 0);
			Map CurrentMap = Field(GameWorld);
			Unit Pirate = (Unit)CurrentMap.UnitList[1];
			// The death script grants 7 XP, so the expected 5007 is 5000 + 7; the hero never
			// struck, so no kill XP is added.
			File.WriteAllText(DeathFile, "GIVE XP\n7\nEND\n");
			Pirate.DeathScript = "TEST_COMBAT_DEATH.SFS";

			Pirate.Health = 0;
			Play.Frames(GameWorld, 1, 1 / 60f);
			Assert.Equal(0, Pirate.Status);
			// One frame after health reaches 0 the pirate is dying (status 0), and its tile's
			// object texture is in the range 348..355.
			Assert.InRange(CurrentMap.FieldTile[2, 0, 0].PrimaryObjectTexture, 348, 355);
			Wait(GameWorld, 1.5f);
			Assert.Equal(-1, Pirate.Status);
			Assert.Equal(5007, Hero.XP);
			// The dead pirate still holds its tile after it is finished (status -1).
			Assert.Equal(1, CurrentMap.FieldTile[2, 0, 0].LocalUnitIndex);

			// The 25 s dead timer.
			Play.Frames(GameWorld, 250, 0.1f);
			Assert.Equal(-1, CurrentMap.FieldTile[2, 0, 0].LocalUnitIndex);
		}

		[Fact]
		public void FallenNinjaLosesXPAndRisesWithOneHealth()
		{
			Unit Fallen = Ninja(0);
			// Losing 300 takes 5400 to 5100, and the level stays at 10.
			Fallen.XP = 5400;
			// The second ninja keeps the party alive, so the fallen one rises instead of the map
			// reloading.
			World GameWorld = Field(new[] { Fallen, Ninja(1) });

			Fallen.Health = 0;
			Wait(GameWorld, 1.5f);
			Assert.Equal(-1, Fallen.Status);
			Assert.Equal(5100, Fallen.XP);
			Assert.Equal(10, Fallen.Level);
			// Up again when the 25 s dead timer runs out.
			for (int i = 0; i < 2000 && Fallen.Status != 1; i++)
				Play.Frames(GameWorld, 1, 1 / 60f);
			Assert.Equal(1, Fallen.Status);
			Assert.Equal(1, Fallen.Health);
			Assert.False(GameWorld.Load);
		}

		[Fact]
		public void WholePartyDownReloadsTheMap()
		{
			Unit Hero = Ninja(0);
			World GameWorld = Field(new[] { Hero });

			Hero.Health = 0;
			Wait(GameWorld, 1.5f);
			// With the only ninja down, the world raises both its Load and Save flags.
			Assert.True(GameWorld.Load);
			Assert.True(GameWorld.Save);
		}

		[Fact]
		public void EnergyAndHealthComeBackEachHeartbeat()
		{
			Unit Hero = Ninja(0);
			Hero.Energy = 50;
			Hero.Health = 10;
			World GameWorld = Field(new[] { Hero });

			// Four 0.25 s frames make one second, and each regains 2 energy and 1 health.
			Play.Frames(GameWorld, 4, 0.25f);
			Assert.Equal(52, Hero.Energy);
			Assert.Equal(11, Hero.Health);
		}

		[Fact]
		public void RegenerationFeatsAddMoreAndHealthWaitsForTheFightToEnd()
		{
			// The pirate is far off at (7,7); the hero is "in a fight" only through the target and
			// cooldown set below.
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 7, 7);
			Unit Hero = (Unit)CurrentMap.UnitList[0];
			Hero.AddFeat(21);
			Hero.AddFeat(22);
			Hero.Energy = 50;
			Hero.Health = 10;

			Hero.Heartbeat(CurrentMap, 1);
			// Feats 21 and 22 each add one more: 50 + 3 = 53 energy and 10 + 2 = 12 health.
			Assert.Equal(53, Hero.Energy);
			Assert.Equal(12, Hero.Health);
			Hero.TargetIndex = 1;
			Hero.AttackRT = 5;
			// With a target and a cooldown running, energy still climbs (53 to 55) but health
			// stays at 12.
			Hero.Heartbeat(CurrentMap, 1);
			Assert.Equal(55, Hero.Energy);
			Assert.Equal(12, Hero.Health);
		}

		[Fact]
		public void StunnedPirateDoesNothingUntilItsStunRunsOut()
		{
			Unit Hero = Ninja(0);
			Hero.Feats = new ArrayList { 5 };
			World GameWorld = Field(new[] { Hero }, 0, 2, 0);
			Unit Pirate = (Unit)Field(GameWorld).UnitList[1];

			RightClickTile(GameWorld, 2, 0);
			Wait(GameWorld, 1.5f);
			string Stun = Said(GameWorld.TextEvents).Single(s => s.StartsWith("Stunned!("));
			// "Stunned!(" is 9 characters and "s)" is 2, so "Stunned!(14s)" (13 characters) gives
			// Substring(9, 2), which is "14".
			int Length = int.Parse(Stun.Substring(9, Stun.Length - 11));
			Assert.InRange(Length, 11, 18);
			Assert.Equal(3, Pirate.Status);
			// Stand down: a left click on an empty tile drops the target.
			bool Exit = false;
			// By RightClickTile's mapping, screen point (256,152) is tile (5,2): X-Y = 3 and X+Y =
			// 7.
			Play.Cursor(256, 152);
			Play.Frames(GameWorld, 1, 1 / 60f);
			GameWorld.LeftClick(ref Exit);
			Play.Cursor(1000, 700);
			Assert.Equal(-1, Hero.TargetIndex);
			int Misses = Said(GameWorld.TextEvents).Count(s => s == "Miss!");

			// Waiting two seconds short of the stun keeps inside it, with no new misses from the
			// stunned pirate.
			Wait(GameWorld, Length - 2);
			Assert.Equal(3, Pirate.Status);
			Assert.Equal(Misses, Said(GameWorld.TextEvents).Count(s => s == "Miss!"));
			// Awake, it turns on the ninja at its next heartbeat.
			for (int i = 0; i < 300 && Said(GameWorld.TextEvents).Count(s => s == "Miss!") == Misses; i++)
				Play.Frames(GameWorld, 1, 1 / 60f);
			Assert.True(Said(GameWorld.TextEvents).Count(s => s == "Miss!") > Misses);
			Assert.Equal(1, Pirate.Status);
			Assert.Equal(0, Pirate.TargetIndex);
		}

		[Fact]
		public void BlowHitsOrMissesOnFixedRollsWithHitOrDodgeAnimation()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 2, 0);
			Unit Hero = (Unit)CurrentMap.UnitList[0], Pirate = (Unit)CurrentMap.UnitList[1];
			Pirate.TargetIndex = 0;
			// A cooldown of 10 keeps the pirate from swinging back during the run.
			Pirate.AttackRT = 10;

			Hero.TargetIndex = 1;
			Hero.NewAttack(1, CurrentMap.UnitList);
			Run(CurrentMap, 2, () => Pirate.Health < 60);
			Assert.InRange(60 - Pirate.Health, 5, 19);
			Assert.Equal((60 - Pirate.Health).ToString(), Said(Texts).Last());
			// _DrawCell 149..163 is the pirate's hit animation, and 223..242 further down is its
			// dodge.
			Assert.InRange(Play.Get<int>(Pirate, "_DrawCell"), 149, 163);
			// This lets the first blow's animation and cooldown finish before the second attack is
			// set up.
			Run(CurrentMap, 2);

			Hero.Level = Hero.STR = 0;
			// The attacker's side is now at most 0+0+20+2 = 22, below the pirate's 1+30+5 = 36, so
			// no roll can hit.
			Pirate.AGI = 30;
			int Health = Pirate.Health;
			Hero.AttackRT = 0;
			Hero.NewAttack(1, CurrentMap.UnitList);
			Run(CurrentMap, 2, () => Said(Texts).Contains("Miss!"));
			Assert.Equal(Health, Pirate.Health);
			Assert.InRange(Play.Get<int>(Pirate, "_DrawCell"), 223, 242);
		}

		[Fact]
		public void BlowsAndStunsCostEnergyAndFailWhenItIsShort()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 2, 0);
			Unit Hero = (Unit)CurrentMap.UnitList[0], Pirate = (Unit)CurrentMap.UnitList[1];
			Hero.Energy = 50;
			Strike(CurrentMap, Hero, 1, 1);
			// Feat 1 costs 3 energy: 50 becomes 47.
			Assert.Equal(47, Hero.Energy);

			int Health = Pirate.Health;
			Hero.Energy = 2;
			Strike(CurrentMap, Hero, 1, 1);
			// With 2 energy the blow is refused: no energy is spent and no damage is done.
			Assert.Equal(2, Hero.Energy);
			Assert.Equal(Health, Pirate.Health);
			int Short = Said(Texts).Count(s => s == "Not Enough Energy");
			Assert.True(Short > 0);

			// Three Point Paralysis Strike costs 5.
			Hero.Energy = 4;
			Strike(CurrentMap, Hero, 1, 5);
			Assert.Equal(4, Hero.Energy);
			Assert.Equal(1, Pirate.Status);
			Assert.True(Said(Texts).Count(s => s == "Not Enough Energy") > Short);
			Hero.Energy = 50;
			Strike(CurrentMap, Hero, 1, 5);
			Assert.Equal(45, Hero.Energy);
			Assert.Equal(3, Pirate.Status);
		}

		[Fact]
		public void DrainingArtsSapThePirateAndFeedTheNinja()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 2, 0);
			Unit Hero = (Unit)CurrentMap.UnitList[0], Pirate = (Unit)CurrentMap.UnitList[1];
			Hero.Health = 50;
			Pirate.TargetIndex = 0;
			Pirate.AttackRT = 10;

			Strike(CurrentMap, Hero, 1, 12);
			// Each art takes 25 from the pirate's energy, so it ends at 75 after the first and 50
			// after the second.
			Assert.Equal(75, Pirate.Energy);
			// The siphon also restores the hero, raising health from 50 into the range 61..80.
			Assert.InRange(Hero.Health, 61, 80);
			Assert.Contains("Energy Siphon!(25)", Said(Texts));
			Strike(CurrentMap, Hero, 1, 13);
			Assert.Equal(50, Pirate.Energy);
			Assert.Contains("Energy Drain!(25)", Said(Texts));
		}

		[Fact]
		public void BattleMindNinjaAndStunImmunePirateShrugOffStuns()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 2, 2, 0);
			Unit Calm = (Unit)CurrentMap.UnitList[0], Plain = (Unit)CurrentMap.UnitList[1], Pirate = (Unit)CurrentMap.UnitList[2];
			Calm.AddFeat(19);
			// Feat 4 gives the pirate a stun blow, and feat 19 makes Calm immune to it.
			Pirate.AddFeat(4);

			Strike(CurrentMap, Pirate, 0, 4);
			Assert.Equal(1, Calm.Status);
			Assert.Equal("Immune!", Said(Texts).Last());
			Strike(CurrentMap, Pirate, 1, 4);
			Assert.Equal(3, Plain.Status);
			Assert.Matches(@"^Stunned!\([1-8]s\)$", Said(Texts).Last());

			// Feat 3 then makes the pirate immune to Calm's feat-5 stun.
			Pirate.AddFeat(3);
			Strike(CurrentMap, Calm, 2, 5);
			Assert.Equal(1, Pirate.Status);
			Assert.Equal("Immune!", Said(Texts).Last());
		}

		[Fact]
		public void KillXPIsSharedByLivingAttackersAndLevelsThemUp()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 4, 3, 0);
			Unit Rising = (Unit)CurrentMap.UnitList[0], Senior = (Unit)CurrentMap.UnitList[1];
			Unit Idle = (Unit)CurrentMap.UnitList[2], Dead = (Unit)CurrentMap.UnitList[3], Pirate = (Unit)CurrentMap.UnitList[4];
			Rising.Level = 24;
			Rising.XP = 12490;
			Senior.Level = 26;
			Senior.XP = 13000;
			Pirate.Level = 25;
			Dead.Status = -1;
			// Only the living units that target the pirate share the kill: Dead is skipped by
			// status and Idle has no target.
			Rising.TargetIndex = Senior.TargetIndex = Dead.TargetIndex = 4;
			// The cooldown marks these two as fighting.
			Rising.AttackRT = Senior.AttackRT = 5;

			Pirate.Health = 0;
			Run(CurrentMap, 1.5f);
			// (200 + 15 * (25 - 25) + 0..10) / 2 for each of the two living attackers.
			Assert.InRange(Rising.XP - 12490, 100, 105);
			Assert.Equal(Rising.XP - 12490, Senior.XP - 13000);
			Assert.Equal(5000, Idle.XP);
			Assert.Equal(5000, Dead.XP);
			// 12490 plus 100..105 lifts Rising to level 25, which also lowers its MaxAttackRT to 2
			// and refills health to 5*10 + 5*25 + 10 = 185.
			Assert.Equal(25, Rising.Level);
			Assert.Equal(2, Rising.MaxAttackRT);
			Assert.Equal(5 * 10 + 5 * 25 + 10, Rising.Health);
			Assert.Equal(26, Senior.Level);
			// Senior gains the same XP but stays at 26, so it gets no stat point.
			Assert.Equal(0, Senior.StatPoints);
		}

		[Fact]
		public void NinjaDeathXPLossKeepsTheLevelAndSparesAct1Maps()
		{
			foreach (string MapName in new[] { "ACT_2_A.SFM", "ACT_1_START.SFM" })
			{
				Map CurrentMap = Bare(MapName, 1);
				Unit Hero = (Unit)CurrentMap.UnitList[0];
				Hero.XP = 5100;
				Hero.Health = 0;
				Run(CurrentMap, 1.5f);
				Assert.Equal(-1, Hero.Status);
				// On ACT_2_A, 5100 drops to 5000 with the level kept at 10; on ACT_1_START the XP
				// is untouched.
				Assert.Equal(MapName == "ACT_2_A.SFM" ? 5000 : 5100, Hero.XP);
				Assert.Equal(10, Hero.Level);
			}
		}

		[Fact]
		public void WipeOnAct1CEndsTheActOnlyWhileSharkbeardIsThere()
		{
			World GameWorld = new World(Play.Device);
			Unit Hero = Ninja(0);
			GameWorld.LoadGame("ACT_1_C.SFM", new ArrayList { Hero });
			// Sharkbeard spawns and speaks; the Continue button closes the dialogue.
			Wait(GameWorld, 2f);
			bool Exit = false;
			// (10,745) is where the Continue button sits; afterward unit 1 must be faction 4.
			Play.Cursor(10, 745);
			GameWorld.LeftClick(ref Exit);
			Play.Cursor(1000, 700);
			Wait(GameWorld, 0.1f);
			Assert.Equal(4, ((Unit)Field(GameWorld).UnitList[1]).Faction);

			Hero.Health = 0;
			Wait(GameWorld, 1.5f);
			// With the faction-4 unit present, the wipe does not reload the map; the NavBar moves
			// to state 3 instead.
			Assert.False(GameWorld.Load);
			Assert.Equal(3, Play.Get<NavBar>(GameWorld, "GameInterface").State);

			// Without a faction-4 unit the same map reloads.
			Map Empty = Bare("ACT_1_C.SFM", 1);
			((Unit)Empty.UnitList[0]).Health = 0;
			Run(Empty, 1.5f);
			bool Load = false, Save = false;
			int Mouse = 0;
			// A bare map reports a wipe only through Draw's Load reference, so one Draw call
			// follows the deaths.
			Empty.Draw(Play.Sprite, TileDraw, 1 / 60f, Texts, Script, Audio, ref Mouse, ref Load, ref Save);
			Assert.True(Load);
		}

		[Fact]
		public void CloakedNinjaIsSeenOnlyUpCloseAndNeverUnderShroud()
		{
			// Near stands at (3,1) and Far at (4,1), two and three columns from the hero at (1,1).
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 3, 1, 4, 1);
			Unit Hero = (Unit)CurrentMap.UnitList[0], Near = (Unit)CurrentMap.UnitList[1], Far = (Unit)CurrentMap.UnitList[2];
			// Status 2 cloaks the hero.
			Hero.Status = 2;

			Near.Heartbeat(CurrentMap, 1);
			Far.Heartbeat(CurrentMap, 1);
			Assert.Equal(0, Near.TargetIndex);
			Assert.Equal(-1, Far.TargetIndex);
			// Far, unable to see the hero, gets a movement path instead of a target.
			Assert.NotEmpty(Play.Get<ArrayList>(Far, "arMovePathfind"));

			Near.TargetIndex = -1;
			// With feat 18 added, even Near no longer spots the hero.
			Hero.AddFeat(18);
			Near.Heartbeat(CurrentMap, 1);
			Assert.Equal(-1, Near.TargetIndex);

			Hero.Status = 1;
			Far.Heartbeat(CurrentMap, 1);
			Assert.Equal(0, Far.TargetIndex);
		}

		[Fact]
		public void StarsBulletsAndDaggersFlyByShooter()
		{
			// Five pirates get factions 0 to 4 below, and each fires attack type 2 at the hero
			// while the hero throws attack 0 at pirate 1.
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 4, 0, 5, 0, 6, 0, 5, 1, 6, 1);
			for (int i = 1; i <= 5; i++)
			{
				Unit Pirate = (Unit)CurrentMap.UnitList[i];
				Pirate.Faction = i - 1;
				Pirate.TargetIndex = 0;
				Pirate.NewAttack(2, CurrentMap.UnitList);
			}
			Unit Hero = (Unit)CurrentMap.UnitList[0];
			Hero.TargetIndex = 1;
			Hero.NewAttack(0, CurrentMap.UnitList);

			int[] Seen = { -1, -1, -1, -1, -1, -1 };
			Run(CurrentMap, 1.5f, () =>
			{
				for (int i = 0; i < 6; i++)
				{
					ArrayList Flying = Play.Get<ArrayList>(CurrentMap.UnitList[i], "arProjectile");
					// The first projectile class each unit launches is recorded; the predicate
					// returns false so the full 1.5 s runs.
					if (Seen[i] == -1 && Flying.Count > 0)
						Seen[i] = Play.Get<int>(Flying[0], "_ProjectileClass");
				}
				return false;
			});
			// The hero's star is class 2, and pirates of factions 0 to 4 fire classes 0, 1, 1, 0
			// and 0.
			Assert.Equal(new[] { 2, 0, 1, 1, 0, 0 }, Seen);
		}

		[Fact]
		public void NinjaPicksMeleeFeatsInReachAndStarsAtRange()
		{
			// Pirate 1 is adjacent at (2,0), and pirate 2 is at range at (6,1).
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 2, 0, 6, 1);
			Unit Hero = (Unit)CurrentMap.UnitList[0];
			Hero.Feats = new ArrayList { 0, 1, 2, 4, 12 };

			Assert.Equal(new HashSet<int> { 1, 2, 4, 12 }, Choices(Hero, CurrentMap, 1));
			Assert.Equal(new HashSet<int> { 0 }, Choices(Hero, CurrentMap, 2));
			Hero.AddFeat(16);
			Hero.AddFeat(15);
			// With feats 16 and 15, only those are chosen at range; the star is no longer picked.
			Assert.Equal(new HashSet<int> { 16, 15 }, Choices(Hero, CurrentMap, 2));
			Hero.Feats = new ArrayList { 0 };                    // a star alone: nothing to throw in reach
			Assert.Empty(Choices(Hero, CurrentMap, 1));
		}

		[Fact]
		public void PiratePicksBlowsFeatsShotsOrARushByDistance()
		{
			// Pirates are at (2,0), (4,2) and (7,7): close, middle and far from the hero at (1,1).
			Map CurrentMap = Bare("ACT_1_START.SFM", 1, 2, 0, 4, 2, 7, 7);
			Unit Close = (Unit)CurrentMap.UnitList[1], Mid = (Unit)CurrentMap.UnitList[2], Far = (Unit)CurrentMap.UnitList[3];
			Close.AddFeat(4);

			Assert.Equal(new HashSet<int> { 0, 1, 4 }, Choices(Close, CurrentMap, 0));
			Assert.Empty(Choices(Mid, CurrentMap, 0));
			// At middle distance the pirate queues no attack and plans a path to rush in.
			Assert.NotEmpty(Play.Get<ArrayList>(Mid, "arMovePathfind"));
			Assert.Equal(new HashSet<int> { 2 }, Choices(Far, CurrentMap, 0));
		}

		[Fact]
		public void BossPowersStunDrainAndStrikeTheWholeParty()
		{
			Map CurrentMap = Bare("ACT_1_START.SFM", 2);
			Unit Hero = (Unit)CurrentMap.UnitList[0], Calm = (Unit)CurrentMap.UnitList[1];
			Calm.AddFeat(19);
			Unit Boss = World.CreateEndBossTwo(10);
			CurrentMap.InsertPirate(Boss, 3, 1);
			Boss.Energy = 100;
			// Leaving 200 short of maximum gives the life drain room to heal the boss.
			Boss.Health = Boss.MaxHealth - 200;
			int BossHealth = Boss.Health;

			Strike(CurrentMap, Boss, 0, 6);
			// The party-wide stun takes the hero but not Calm, who holds feat 19.
			Assert.Equal(3, Hero.Status);
			Assert.Equal(1, Calm.Status);
			Strike(CurrentMap, Boss, 0, 8);
			Assert.Equal(0, Hero.Energy);
			Assert.Contains("Energy Drain!(100)", Said(Texts));
			Strike(CurrentMap, Boss, 0, 9);
			int Drained = 110 - Hero.Health;                   // the d8+4 roll leaves the target and feeds the boss
			Assert.InRange(Drained, 5, 12);
			Assert.Equal(BossHealth + Drained, Boss.Health);
			Assert.Contains("Life Drain!(" + Drained + ")", Said(Texts));
			// Calm targets the boss with a long cooldown so it does not strike back during the
			// boss's blow.
			Calm.TargetIndex = 2;
			Calm.AttackRT = 10;
			int Count = Texts.Count;
			Strike(CurrentMap, Boss, 0, 7);
			// The party-wide strike adds exactly two texts, one for each of the two ninjas.
			Assert.Equal(Count + 2, Texts.Count);
			Assert.Equal(100, Boss.Energy);
		}
	}
}

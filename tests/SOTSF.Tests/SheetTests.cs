/*
 * Drives the character sheet and the main menu's audio toggles the way the running game does. Each
 * click is preceded by a drawn frame with the cursor already placed. Field builds a one-ninja map
 * with stats 11/10/12/13 and the given level, points, picks and known feats, then leaves the nav
 * bar in state 1. The Jobs tests open the sheet through NavBar. The Rules tests build a
 * CharacterSheet directly from the nav bar's textures and use the static Click and Closed helpers.
 * Private state is read by field name through Play.Get, so renaming any of those fields breaks
 * these tests.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX.AudioVideoPlayback;
using Xunit;

namespace SOTSF.Tests
{
	// The character sheet and the main menu's Music and Sound toggles, driven as World joins them:
	// NavBar.Draw with the cursor in place, then NavBar.LeftClick. The sheet's lines (500 x 20 from
	// x = 287): plus buttons at y 54, 74, 94, 114 (Str, Sta, Men, Agi), feats from y 154 every 20 px
	// in ResetView's order, then Apply 574, Cancel 594, Reset 614.
	public class SheetTests
	{
		/// <summary>
		/// Tops of the 20-px lines; ClickLine adds 10 so every click lands mid-line.
		/// </summary>
		const int StrLine = 54, StaLine = 74, MenLine = 94, AgiLine = 114;
		const int ApplyLine = 574, CancelLine = 594, ResetLine = 614;
		/// <summary>
		/// Positions in the feat list. The tests pair BattleMind with feat 19 and IronGutsBrag with
		/// feat 17.
		/// </summary>
		const int BattleMind = 0, IronGutsBrag = 1, ImprovedBurst = 6, ThreePointStun = 8;

		/// <summary>
		/// For example, ImprovedBurst (6) gives 154 + 120 = 274 and ThreePointStun (8) gives 314.
		/// </summary>
		static int FeatLine(int Index)
		{
			return 154 + 20 * Index;
		}

		// A field with one ninja (index 0, the first tab) on ACT_1_START, the nav bar in play.
		class Field
		{
			public NavBar Nav = new NavBar(Play.Device);
			public SoundManager Audio = new SoundManager();
			public Map Map;
			public Unit Ninja;

			/// <summary>
			/// Play.Init runs per Field, so a test can build two fields in a row. The seeded Random
			/// makes CreateNewNinja repeatable before the stats are overwritten. Feats are added
			/// before RecalculateMaxHealth so that known feats count toward max health.
			/// </summary>
			public Field(int Level, int StatPoints, int FeatPicks, params int[] Feats)
			{
				Play.Init();
				Map = new Map("ACT_1_START.SFM", Audio);
				Ninja = World.CreateNewNinja(0, new Random(7));
				Ninja.Name = "Kenji";
				Ninja.Level = Level;
				Ninja.STR = 11;
				Ninja.STA = 10;
				Ninja.MEN = 12;
				Ninja.AGI = 13;
				Ninja.StatPoints = StatPoints;
				Ninja.FeatPicks = FeatPicks;
				foreach (int Feat in Feats)
					Ninja.AddFeat(Feat);
				Ninja.RecalculateMaxHealth();
				Ninja.Health = Ninja.MaxHealth;
				Map.Unpack(new ArrayList { Ninja }, Audio, false);
				// State 1 is the field view; the close tests expect the bar to return to it.
				Nav.State = 1;
			}

			public void Draw()
			{
				Play.Sprite.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend);
				Nav.Draw(Play.Sprite, 0.05f, Map, Play.Font, Audio);
				Play.Sprite.End();
			}

			// The program's order: a frame drawn with the cursor there, then the click.
			public bool Click(int X, int Y)
			{
				Play.Cursor(X, Y);
				Draw();
				// These flags are ref outputs the sheet tests never read.
				bool Save = false, Load = false, New = false, Exit = false;
				return Nav.LeftClick(Map, ref Save, ref Load, ref New, ref Exit, Audio);
			}

			public void ClickLine(int LineY)
			{
				// 537 is 287 + 250, the horizontal middle of the 500-px sheet line.
				Click(537, LineY + 10);
			}

			// The tab is made on the first field frame and placed at (3, 5) on the next; its
			// 64 x 64 icon sits at (6, 8).
			public CharacterSheet OpenSheet()
			{
				// The cursor is parked away from every control so the two setup frames hover
				// nothing. The click at (30, 30) then falls inside the icon, which spans (6, 8) to
				// (70, 72).
				Play.Cursor(1000, 740);
				Draw();
				Draw();
				Assert.True(Click(30, 30));
				return Sheet;
			}

			public CharacterSheet Sheet
			{
				// This is NavBar's private sheet reference; it becomes null one frame after the
				// sheet closes.
				get { return Play.Get<CharacterSheet>(Nav, "CurrentSheet"); }
			}
		}

		/// <summary>
		/// Indexes 3 to 6 are the ones the tests treat as the four plus buttons.
		/// </summary>
		static TextButton[] Buttons(CharacterSheet Sheet)
		{
			return Play.Get<TextButton[]>(Sheet, "ButtonList");
		}

		static FeatCheckBox[] Feats(CharacterSheet Sheet)
		{
			return Play.Get<FeatCheckBox[]>(Sheet, "FeatList");
		}

		static Color TextColor(TextButton Button)
		{
			return Play.Get<Color>(Button, "TextColor");
		}

		/// <summary>
		/// The inner TextButton is what carries a feat line's Disable flag and text color.
		/// </summary>
		static TextButton FeatButton(FeatCheckBox Feat)
		{
			return Play.Get<TextButton>(Feat, "_FeatCheckBox");
		}

		// The sheet drawn alone, as NavBar does in state 4.
		static void Click(CharacterSheet Sheet, Hashtable Textures, int LineY)
		{
			Play.Cursor(537, LineY + 10);
			Play.Sprite.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend);
			// Draw must report the sheet still open before the click is delivered.
			Assert.True(Sheet.Draw(Play.Sprite, Textures, Play.Font));
			Play.Sprite.End();
			Sheet.LeftClick();
		}

		static bool Closed(CharacterSheet Sheet, Hashtable Textures)
		{
			Play.Sprite.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend);
			bool Open = Sheet.Draw(Play.Sprite, Textures, Play.Font);
			Play.Sprite.End();
			return !Open;
		}

		// --- The jobs, through NavBar ---

		[Fact]
		public void TabIconOpensThePausedSheetOnTheNinjaAndCancelClosesBackToTheField()
		{
			Field F = new Field(3, 2, 1);
			CharacterSheet Sheet = F.OpenSheet();

			// State 4 is the sheet view, and the map pauses while it shows. The sheet's pick
			// counts are copied from the ninja (2 and 1).
			Assert.Equal(4, F.Nav.State);
			Assert.True(F.Map.Pause);
			Assert.NotNull(Sheet);
			Assert.Same(F.Ninja, Play.Get<Unit>(Sheet, "_FocusUnit"));
			GraphicsSprite Background = Play.Get<GraphicsSprite>(Sheet, "gsBackground");
			Assert.Equal(new RectangleF(287, 34, 500, 700), new RectangleF(Background.X, Background.Y, Background.Width, Background.Height));
			Assert.Equal(2, Play.Get<int>(Sheet, "_AbilityPicks"));
			Assert.Equal(1, Play.Get<int>(Sheet, "_FeatPicks"));

			// A frame with the cursor on Cancel, the click, then the closing frame and the field.
			F.ClickLine(CancelLine);
			// Cancel alone does not leave state 4. The next frame drops the sheet, and the frame
			// after it returns to state 1 and unpauses the map.
			Assert.Equal(4, F.Nav.State);
			F.Draw();
			Assert.Null(F.Sheet);
			F.Draw();
			Assert.Equal(1, F.Nav.State);
			Assert.False(F.Map.Pause);
		}

		[Fact]
		public void PlusLinesAddOneWhilePointsRemainAndAreGreyedAtNone()
		{
			Field F = new Field(3, 2, 0);
			CharacterSheet Sheet = F.OpenSheet();

			F.ClickLine(StrLine);
			// With one point still left after Str, the plus button at index 3 stays white.
			Assert.Equal(Color.White, TextColor(Buttons(Sheet)[3]));
			F.ClickLine(AgiLine);
			Assert.Equal(1, Play.Get<int>(Sheet, "_PlusStr"));
			Assert.Equal(1, Play.Get<int>(Sheet, "_PlusAgi"));
			Assert.Equal(0, Play.Get<int>(Sheet, "_AbilityPicks"));

			// No points remain, so this Men click is refused and all four plus buttons are
			// disabled and drawn dark grey.
			F.ClickLine(MenLine);
			Assert.Equal(0, Play.Get<int>(Sheet, "_PlusMen"));
			for (int i = 3; i <= 6; i++)
			{
				Assert.True(Buttons(Sheet)[i].Disable);
				Assert.Equal(Color.DarkGray, TextColor(Buttons(Sheet)[i]));
			}

			F.ClickLine(ApplyLine);
			// Apply writes 11 + 1 to STR and 13 + 1 to AGI, leaves STA and MEN as built, and
			// clears StatPoints.
			Assert.Equal(12, F.Ninja.STR);
			Assert.Equal(10, F.Ninja.STA);
			Assert.Equal(12, F.Ninja.MEN);
			Assert.Equal(14, F.Ninja.AGI);
			Assert.Equal(0, F.Ninja.StatPoints);
		}

		[Fact]
		public void FeatLinesBuyTheFeatsUnitsRulesReadAndApplyClosesTheSheet()
		{
			Field F = new Field(4, 0, 3);
			CharacterSheet Sheet = F.OpenSheet();

			// Three picks are spent by three feat lines, going 3 → 0. The ninja gains nothing
			// until Apply.
			F.ClickLine(FeatLine(BattleMind));
			F.ClickLine(FeatLine(ImprovedBurst));
			F.ClickLine(FeatLine(IronGutsBrag));
			Assert.True(Feats(Sheet)[BattleMind].Checked);
			Assert.Equal(0, Play.Get<int>(Sheet, "_FeatPicks"));
			Assert.False(F.Ninja.HasFeat(19));

			F.ClickLine(ApplyLine);
			Assert.True(F.Ninja.HasFeat(19));
			Assert.True(F.Ninja.HasFeat(20));
			Assert.True(F.Ninja.HasFeat(17));
			Assert.Equal(0, F.Ninja.FeatPicks);
			// Worked value: STA 10 and level 4 with Iron Guts Brag give 50 + 32 + 10 = 92.
			Assert.Equal(5 * 10 + 8 * 4 + 10, F.Ninja.MaxHealth);

			// Apply closes the sheet on the same two-frame path as Cancel.
			F.Draw();
			F.Draw();
			Assert.Null(F.Sheet);
			Assert.Equal(1, F.Nav.State);
			Assert.False(F.Map.Pause);
		}

		[Fact]
		public void ResetStartsTheChoicesOver()
		{
			Field F = new Field(2, 1, 1);
			CharacterSheet Sheet = F.OpenSheet();

			F.ClickLine(StaLine);
			F.ClickLine(FeatLine(BattleMind));
			Assert.Equal(0, Play.Get<int>(Sheet, "_AbilityPicks"));
			Assert.Equal(0, Play.Get<int>(Sheet, "_FeatPicks"));

			// Reset returns both spent points and unchecks the feat without closing the sheet.
			F.ClickLine(ResetLine);
			Assert.Equal(0, Play.Get<int>(Sheet, "_PlusSta"));
			Assert.Equal(1, Play.Get<int>(Sheet, "_AbilityPicks"));
			Assert.Equal(1, Play.Get<int>(Sheet, "_FeatPicks"));
			Assert.False(Feats(Sheet)[BattleMind].Checked);

			// The sheet is still open and usable after Reset.
			F.ClickLine(MenLine);
			F.ClickLine(ApplyLine);
			// STA keeps its built 10 because the Sta choice was reset. The unspent feat pick goes
			// back to the ninja.
			Assert.Equal(10, F.Ninja.STA);
			Assert.Equal(13, F.Ninja.MEN);
			Assert.False(F.Ninja.HasFeat(19));
			Assert.Equal(1, F.Ninja.FeatPicks);
		}

		// --- Music and Sound toggles on the main menu ---

		static readonly Point MusicButton = new Point(176, 99);
		static readonly Point SoundButton = new Point(176, 124);

		static bool MenuClick(NavBar Nav, SoundManager Audio, Point At)
		{
			Play.Cursor(At.X, At.Y);
			MenuDraw(Nav, Audio);
			bool Save = false, Load = false, New = false, Exit = false;
			// The main menu has no field, so the map is null. The assert below checks that the
			// toggle sets none of the other menu outputs.
			bool Handled = Nav.LeftClick(null, ref Save, ref Load, ref New, ref Exit, Audio);
			Assert.False(Save || Load || New || Exit);
			return Handled;
		}

		static void MenuDraw(NavBar Nav, SoundManager Audio)
		{
			Play.Sprite.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend);
			Nav.Draw(Play.Sprite, 0.05f, null, Play.Font, Audio);
			Play.Sprite.End();
		}

		// The placeholder tracks last half a second of wall time; Process rewinds a looping
		// track that is playing, so a check right after it sees whether the track runs.
		static bool Playing(AudioTrack Track)
		{
			// A null inner audio counts as not playing.
			Audio Sound = Play.Get<Audio>(Track, "audio");
			return Sound != null && Sound.Playing;
		}

		[Fact]
		public void MusicTogglePausesAndResumesTheTrackAndGreysTheButton()
		{
			Play.Init();
			NavBar Nav = new NavBar(Play.Device);
			SoundManager Audio = new SoundManager();
			// State 0 is the main menu. One Process call is needed before the track reports
			// playing.
			Audio.SetMusicSong(0);
			Nav.State = 0;
			Audio.Process(0.05f);
			AudioTrack Music = Play.Get<AudioTrack>(Audio, "Music");
			Assert.True(Playing(Music));

			Assert.True(MenuClick(Nav, Audio, MusicButton));
			// Muting music leaves the sound flag alone, and the next Process stops the track.
			Assert.True(Audio.MusicPaused);
			Assert.False(Audio.SoundPaused);
			Audio.Process(0.05f);
			Assert.False(Playing(Music));
			MenuDraw(Nav, Audio);
			// After a menu frame, the shared button sprite's color shows grey 125 while music is
			// paused and white once it resumes.
			Assert.Equal(Color.FromArgb(125, 125, 125).ToArgb(), Play.Get<GraphicsSprite>(Nav, "gsButton").DrawColor.ToArgb());

			Assert.True(MenuClick(Nav, Audio, MusicButton));
			Assert.False(Audio.MusicPaused);
			Audio.Process(0.05f);
			Assert.True(Playing(Music));
			MenuDraw(Nav, Audio);
			Assert.Equal(Color.White.ToArgb(), Play.Get<GraphicsSprite>(Nav, "gsButton").DrawColor.ToArgb());
		}

		[Fact]
		public void SoundTogglePausesEverySoundStartsNoNewOneAndResumes()
		{
			Play.Init();
			NavBar Nav = new NavBar(Play.Device);
			SoundManager Audio = new SoundManager();
			// Day and Wind each add one track to SoundArray, for two in all.
			Audio.Day();
			Audio.Wind();
			Nav.State = 0;
			ArrayList Sounds = Play.Get<ArrayList>(Audio, "SoundArray");
			Assert.Equal(2, Sounds.Count);
			Audio.Process(0.05f);
			foreach (AudioTrack Track in Sounds)
				Assert.True(Playing(Track));

			Assert.True(MenuClick(Nav, Audio, SoundButton));
			Assert.True(Audio.SoundPaused);
			Assert.False(Audio.MusicPaused);
			Audio.Process(0.05f);
			foreach (AudioTrack Track in Sounds)
				Assert.False(Playing(Track));
			// While sounds are paused, PlaySound starts nothing and adds no track; the count stays
			// at 2.
			Audio.PlaySound("ATTACK_HAND_1.SF", false);
			Audio.PlaySound("ATTACK_HAND_2.SF", false, 0.1f);
			Assert.False(Audio.SoundIsPlaying("ATTACK_HAND_1.SF"));
			Assert.False(Audio.SoundIsPlaying("ATTACK_HAND_2.SF"));
			Assert.Equal(2, Sounds.Count);

			Assert.True(MenuClick(Nav, Audio, SoundButton));
			Assert.False(Audio.SoundPaused);
			Audio.Process(0.05f);
			foreach (AudioTrack Track in Sounds)
				Assert.True(Playing(Track));
			// Once resumed, the same call plays the sound again.
			Audio.PlaySound("ATTACK_HAND_1.SF", false);
			Assert.True(Audio.SoundIsPlaying("ATTACK_HAND_1.SF"));
		}

		// --- The rules, on the sheet NavBar makes ---

		[Fact]
		public void NoStatIsBoughtWithoutAbilityPoints()
		{
			// With zero StatPoints every plus click is refused, and Apply writes the built stats
			// back unchanged.
			Field F = new Field(3, 0, 0);
			CharacterSheet Sheet = new CharacterSheet(F.Nav.Textures, F.Ninja);
			foreach (int Line in new[] { StrLine, StaLine, MenLine, AgiLine })
				Click(Sheet, F.Nav.Textures, Line);
			Assert.Equal(0, Play.Get<int>(Sheet, "_PlusStr") + Play.Get<int>(Sheet, "_PlusSta") + Play.Get<int>(Sheet, "_PlusMen") + Play.Get<int>(Sheet, "_PlusAgi"));
			Assert.Equal(0, Play.Get<int>(Sheet, "_AbilityPicks"));

			Click(Sheet, F.Nav.Textures, ApplyLine);
			Assert.Equal(new[] { 11, 10, 12, 13 }, new[] { F.Ninja.STR, F.Ninja.STA, F.Ninja.MEN, F.Ninja.AGI });
			Assert.Equal(0, F.Ninja.StatPoints);
		}

		[Fact]
		public void AFeatIsRefusedAndGreyedWhenItsCostIsNotCovered()
		{
			Field F = new Field(3, 0, 1);
			CharacterSheet Sheet = new CharacterSheet(F.Nav.Textures, F.Ninja);

			// One pick does not cover this feat. It stays unchecked, its line is greyed, and the
			// pick is kept through Apply.
			Click(Sheet, F.Nav.Textures, FeatLine(ThreePointStun));
			Assert.True(FeatButton(Feats(Sheet)[ThreePointStun]).Disable);
			Assert.Equal(Color.DarkGray, TextColor(FeatButton(Feats(Sheet)[ThreePointStun])));
			Assert.False(Feats(Sheet)[ThreePointStun].Checked);
			Assert.Equal(1, Play.Get<int>(Sheet, "_FeatPicks"));
			// A cost-1 feat is still offered.
			Assert.False(FeatButton(Feats(Sheet)[BattleMind]).Disable);

			Click(Sheet, F.Nav.Textures, ApplyLine);
			Assert.False(F.Ninja.HasFeat(5));
			Assert.Equal(1, F.Ninja.FeatPicks);
		}

		[Fact]
		public void AKnownFeatStartsCheckedAndIsNotBoughtAgain()
		{
			// Feat 19 is already known, so BattleMind starts checked. Clicking it neither refunds
			// nor spends a pick, and Apply does not add it a second time.
			Field F = new Field(3, 0, 2, 19);
			CharacterSheet Sheet = new CharacterSheet(F.Nav.Textures, F.Ninja);
			Assert.True(Feats(Sheet)[BattleMind].Checked);
			Assert.False(Feats(Sheet)[IronGutsBrag].Checked);

			Click(Sheet, F.Nav.Textures, FeatLine(BattleMind));
			Assert.Equal(2, Play.Get<int>(Sheet, "_FeatPicks"));
			Assert.True(Feats(Sheet)[BattleMind].Checked);
			Assert.False(FeatButton(Feats(Sheet)[BattleMind]).Disable);

			Click(Sheet, F.Nav.Textures, ApplyLine);
			Assert.Equal(2, F.Ninja.FeatPicks);
			Assert.Equal(1, F.Ninja.Feats.Cast<int>().Count(Feat => Feat == 19));
		}

		[Fact]
		public void ApplyWritesTheChoicesAndCancelLeavesTheNinjaUntouched()
		{
			// Cancel discards every choice. Max health stays at 5*10 + 5*4 + 10 = 80.
			Field Cancelled = new Field(4, 2, 1);
			CharacterSheet Sheet = new CharacterSheet(Cancelled.Nav.Textures, Cancelled.Ninja);
			Click(Sheet, Cancelled.Nav.Textures, StaLine);
			Click(Sheet, Cancelled.Nav.Textures, StrLine);
			Click(Sheet, Cancelled.Nav.Textures, FeatLine(IronGutsBrag));
			Click(Sheet, Cancelled.Nav.Textures, CancelLine);
			Assert.True(Closed(Sheet, Cancelled.Nav.Textures));
			Assert.Equal(new[] { 11, 10, 12, 13 }, new[] { Cancelled.Ninja.STR, Cancelled.Ninja.STA, Cancelled.Ninja.MEN, Cancelled.Ninja.AGI });
			Assert.Equal(2, Cancelled.Ninja.StatPoints);
			Assert.Equal(1, Cancelled.Ninja.FeatPicks);
			Assert.False(Cancelled.Ninja.HasFeat(17));
			Assert.Equal(80, Cancelled.Ninja.MaxHealth);

			Field Applied = new Field(4, 2, 1);
			Sheet = new CharacterSheet(Applied.Nav.Textures, Applied.Ninja);
			Click(Sheet, Applied.Nav.Textures, StaLine);
			Click(Sheet, Applied.Nav.Textures, StrLine);
			Click(Sheet, Applied.Nav.Textures, FeatLine(IronGutsBrag));
			Click(Sheet, Applied.Nav.Textures, ApplyLine);
			Assert.True(Closed(Sheet, Applied.Nav.Textures));
			Assert.Equal(new[] { 12, 11, 12, 13 }, new[] { Applied.Ninja.STR, Applied.Ninja.STA, Applied.Ninja.MEN, Applied.Ninja.AGI });
			Assert.Equal(0, Applied.Ninja.StatPoints);
			Assert.Equal(0, Applied.Ninja.FeatPicks);
			Assert.True(Applied.Ninja.HasFeat(17));
			// Worked value: STA 11 and level 4 with the feat give 55 + 32 + 10 = 97.
			Assert.Equal(5 * 11 + 8 * 4 + 10, Applied.Ninja.MaxHealth);

			// A sheet opened again starts from what was applied.
			Sheet = new CharacterSheet(Applied.Nav.Textures, Applied.Ninja);
			// The new sheet reads the points and feats that Apply wrote to the ninja.
			Assert.Equal(0, Play.Get<int>(Sheet, "_AbilityPicks"));
			Assert.True(Feats(Sheet)[IronGutsBrag].Checked);
		}

		[Fact]
		public void IronGutsBragGivesEightHealthALevelOnApply()
		{
			Field F = new Field(4, 0, 1);
			int After = 5 * 10 + 8 * 4 + 10;
			// Without the feat, level 4 and STA 10 give 80. With it they give 92.
			Assert.Equal(5 * 10 + 5 * 4 + 10, F.Ninja.MaxHealth);

			CharacterSheet Sheet = new CharacterSheet(F.Nav.Textures, F.Ninja);
			Click(Sheet, F.Nav.Textures, FeatLine(IronGutsBrag));
			Click(Sheet, F.Nav.Textures, ApplyLine);
			Assert.Equal(After, F.Ninja.MaxHealth);

			// And Unit's own rule keeps it at each later level.
			F.Ninja.LevelUp(new ArrayList());
			// Level 5 with the feat gives 50 + 40 + 10 = 100, which is 92 + 8.
			Assert.Equal(After + 8, F.Ninja.MaxHealth);
		}
	}
}

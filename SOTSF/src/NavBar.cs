/*
 * Runs the game's overlay screens as a state machine: the main menu, the field with unit tabs and
 * rain, dialogue, the scrolling story text and a character sheet. Draw renders whatever the
 * current state shows and switches state itself when a dialogue or sheet closes. LeftClick,
 * RightClick and EscapeKey route input by the same state. Menu choices go back to the caller
 * through ref flags. Every screen draws from the one texture table loaded in the constructor, and
 * the screens pause or resume the map as they open and close.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	public class NavBar
	{
		/// <summary>
		/// The bar starts on the main menu.
		/// </summary>
		private int _State = (int)GameState.Option_Screen;

		private GraphicsSprite gsButton;
		private GraphicsSprite gsBackgroundSquare;
		private GraphicsSprite gsStoryScroll;
		private GraphicsSprite gsRain;

		private ArrayList DialogueLine;
		private Hashtable htInterfaceTexture;
		private float _StoryScrollY = 0.0f;
		private string _StoryText;
		private bool _ScrollCentered;

		/// <summary>
		/// The menu buttons form a column at x 112, with each button 25 pixels below the one
		/// before.
		/// </summary>
		private Vector2 NewGameButtonLoc = new Vector2(112.0f, 12.0f);
		private Vector2 LoadButtonLoc = new Vector2(112.0f, 37.0f);
		private Vector2 SaveButtonLoc = new Vector2(112.0f, 62.0f);
		private Vector2 MusicButtonLoc = new Vector2(112.0f, 87.0f);
		private Vector2 SoundButtonLoc = new Vector2(112.0f, 112.0f);
		private Vector2 CreditButtonLoc = new Vector2(112.0f, 137.0f);
		private Vector2 QuitButtonLoc = new Vector2(112.0f, 162.0f);

		private Vector2 ContinueButtonLoc = new Vector2(0.0f, 738.0f);

		/// <summary>
		/// Set by EscapeKey when the save file exists. Nothing in this class clears it again.
		/// </summary>
		private bool CanLoad = false;
		/// <summary>
		/// Holds the current rain frame, 1 to 4, for each screen cell. Zero until the first frame
		/// change.
		/// </summary>
		private int[,] iRain;
		private float TotalTime = 0.0f;

		private UnitDialog CurrentDialog;
		private CharacterSheet CurrentSheet;

		/// <summary>
		/// The interface textures are the GUI and Misc sets. gsButton stays on the continue
		/// button's texture; the menu draws the other buttons through it by name.
		/// </summary>
		public NavBar(Device device)
		{
			htInterfaceTexture = new Hashtable();
			ResourceManager.TextureMaster.LoadGUI(device, htInterfaceTexture, "t3F1 15 pr0p3r1Y");
			ResourceManager.TextureMaster.LoadMisc(device, htInterfaceTexture, "t3F1 15 pr0p3r1Y");

			gsButton = new GraphicsSprite();
			gsButton.SetTexture(htInterfaceTexture, "BUTTON_CONTINUE");

			// A dark panel behind the menu's column of buttons.
			gsBackgroundSquare = new GraphicsSprite();
			gsBackgroundSquare.SetTexture(htInterfaceTexture, "WHITE_SQUARE");
			gsBackgroundSquare.SetSize(168, 200);
			gsBackgroundSquare.MoveTo(92, 0);
			gsBackgroundSquare.DrawColor = Color.FromArgb(150, Color.Black);

			gsStoryScroll = new GraphicsSprite();
			gsStoryScroll.SetTexture(htInterfaceTexture, "STORY_SCREEN_A");
			gsRain = new GraphicsSprite();
			gsRain.SetTexture(htInterfaceTexture, "RAIN_A_1");
			iRain = new int[4, 3];

			CurrentDialog = new UnitDialog(htInterfaceTexture);
		}

		public void Draw(Sprite sprite, float ElapsedTime, Map CurrentMap, Microsoft.DirectX.Direct3D.Font ClientFont, SoundManager Audio)
		{
			switch (_State)
			{
				case (int)GameState.Option_Screen: //Main Menu
					
					// Each button draws its mouse-over highlight first and its label on top of it.
					// Load appears only once CanLoad is set, and Save only while a map exists.
					gsBackgroundSquare.Draw(sprite, htInterfaceTexture);

					gsButton.DrawColor = Color.White;
					gsButton.MoveTo(CreditButtonLoc);
					if (gsButton.PickSprite())
					{						
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_CREDITS");

					if (CanLoad)
					{						
						gsButton.MoveTo(LoadButtonLoc);
						if (gsButton.PickSprite())
						{
							gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
						}
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_LOAD");
					}

					gsButton.MoveTo(QuitButtonLoc);
					if (gsButton.PickSprite())
					{
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_QUIT");

					gsButton.MoveTo(NewGameButtonLoc);
					if (gsButton.PickSprite())
					{
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_NEWGAME");

					if (CurrentMap != null)
					{ 
						gsButton.MoveTo(SaveButtonLoc);
						if (gsButton.PickSprite())
						{	
							gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
						}
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_SAVE");
					}

					// Sound and music buttons are drawn grey while their audio is paused.
					if (Audio.SoundPaused)
					{
						gsButton.DrawColor = Color.FromArgb(125, 125, 125);
					}
					else
					{
						gsButton.DrawColor = Color.White;
					}

					gsButton.MoveTo(SoundButtonLoc);
					if (gsButton.PickSprite())
					{
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_SOUND");

					if (Audio.MusicPaused)
					{
						gsButton.DrawColor = Color.FromArgb(125, 125, 125);
					}
					else
					{
						gsButton.DrawColor = Color.White;
					}

					gsButton.MoveTo(MusicButtonLoc);
					if (gsButton.PickSprite())
					{
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MUSIC");
					
					break;
				case (int)GameState.Normal_Play: //Field
					Rain(sprite, ElapsedTime, CurrentMap);

					// Tabs are stacked 100 pixels apart. The loop stops at the first unit of
					// another faction, so only ninjas at the front of UnitList get tabs.
					for (int i = 0; i < CurrentMap.UnitList.Count; i++)
					{
						if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Ninja)
						{
							((Unit)CurrentMap.UnitList[i]).DrawTab(3, 5 + (i * 100), sprite, htInterfaceTexture, CurrentMap);
						}
						else
						{
							break;
						}
					}
					break;
				case (int)GameState.Dialogue: //Message
					Rain(sprite, ElapsedTime, CurrentMap);

					// A finished dialogue returns to the field and unpauses it. An open one keeps
					// the map paused on every frame.
					if (CurrentDialog.EndDialog)
					{
						_State = (int)GameState.Normal_Play;
						CurrentMap.Pause = false;						
					}
					else
					{
						if (!CurrentMap.Pause)
						{
							CurrentMap.Pause = true;
						}

						CurrentDialog.Draw(sprite, ElapsedTime, htInterfaceTexture, ClientFont);

						if (CurrentDialog.CanContinue)
						{
							//Draw Continue Button
							gsButton.MoveTo(ContinueButtonLoc);
							gsButton.DrawColor = Color.White;
							if (gsButton.PickSprite())
							{								
								gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
							}
							// With no texture name, gsButton draws the continue texture it was
							// given in the constructor.
							gsButton.Draw(sprite, htInterfaceTexture);
						}
					}
					break;
				case (int)GameState.StoryScroll: //Story Scroll
					// The text is drawn between the two scroll layers, so the second layer
					// overlays it.
					gsStoryScroll.Draw(sprite, htInterfaceTexture);
					DrawStoryScrollText(sprite, ElapsedTime, ClientFont);
					gsStoryScroll.Draw(sprite, htInterfaceTexture, "STORY_SCREEN_B");

					gsButton.MoveTo(ContinueButtonLoc);
					if (gsButton.PickSprite())
					{
						
						gsButton.Draw(sprite, htInterfaceTexture, "BUTTON_MOUSEOVER");
					}
					gsButton.Draw(sprite, htInterfaceTexture);
					break;

				case (int)GameState.UnitSheet: //Character Sheet
					if (CurrentSheet == null)
					{
						CurrentMap.Pause = false;
						_State = (int)GameState.Normal_Play;
					}
					else
					{
						// When the sheet's Draw returns false, the sheet is dropped, and the next
						// frame returns to the field and unpauses it.
						if (!CurrentSheet.Draw(sprite, htInterfaceTexture, ClientFont))
						{
							CurrentSheet = null;
						}
					}
					break;
			}
		}

		private void Rain(Sprite sprite, float ElapsedTime, Map CurrentMap)
		{
			if ((CurrentMap.Rain == true) || (CurrentMap.Storm == true))
			{
				string sRain = "RAIN_A_";

				// Storm alone uses the A frames. Rain, with or without a storm, uses the B frames.
				if (CurrentMap.Rain == true)
				{
					sRain = "RAIN_B_";
				}

				TotalTime += ElapsedTime;
				int step = 256;

				int iOld, thisX, thisY;
				// The 256-pixel tiles give a 4 x 3 grid over the screen, with iRain indexed
				// [column, row].
				for (int x = 0; x < Base.ScreenWidth; x += step)
				{
					for (int y = 0; y < Base.ScreenHeight; y += step)
					{
						thisX = x / step;
						thisY = y / step;
						// Every 0.09 s each cell gets a new random frame from 1 to 4. The loop
						// repeats until the frame differs from the old one. The timer is reset
						// only after the whole grid is done, so all cells change on the same
						// frame.
						if (TotalTime >= 0.09f)
						{
							iOld = iRain[thisX, thisY];
							while (iOld == iRain[thisX, thisY])
							{
								iRain[thisX, thisY] = CurrentMap.rand.Next(4) + 1;
							}
						}
						
						gsRain.MoveTo(x, y);
						gsRain.Draw(sprite, htInterfaceTexture, sRain + iRain[thisX, thisY].ToString());
					}
				}

				if (TotalTime >= 0.09f)
				{
					TotalTime = 0.0f;
				}
			}
		}

		public void ShowStoryScroll(string FileName, Map CurrentMap, bool CenterText)
		{
			// The path is relative to the working directory. A missing file shows a message as the
			// scroll text instead.
			if (!File.Exists("./Data/" + FileName))
			{
				_StoryText = FileName + " story file not found!";
			}
			else
			{
				System.IO.StreamReader sr = new System.IO.StreamReader("./Data/" + FileName);
				try
				{
					_StoryText = sr.ReadToEnd();
				}
				catch
				{
					_StoryText = "Error In Story Scroll";
				}
				sr.Close();
			}
			
			if (CurrentMap != null)
			{
				CurrentMap.Pause = true;
			}

			_ScrollCentered = CenterText;
			// The text starts at the bottom edge of the screen and scrolls upward.
			_StoryScrollY = Base.ScreenHeight;			
			_State = (int)GameState.StoryScroll;
			gsButton.MoveTo(1014.0f - gsButton.Width, 758.0f - gsButton.Height);			
		}

		private void DrawStoryScrollText(Sprite sprite, float ElapsedTime, Microsoft.DirectX.Direct3D.Font ClientFont)
		{
			// The text rises 8 pixels per second.
			_StoryScrollY -= (8.0f * ElapsedTime);

			// The font draws outside the sprite batch, so the batch is ended here and begun again.
			// The caller must already have begun the sprite.
			sprite.End();

			if (!_ScrollCentered)
			{
				// The text column is 460 pixels wide and starts at x 287, with 3000 pixels of
				// height for word-wrapped lines.
				ClientFont.DrawText(null, _StoryText, new Rectangle(287, (int)_StoryScrollY, 460, 3000),
					DrawTextFormat.WordBreak | DrawTextFormat.ExpandTabs, Color.FromArgb(252,255,216));
			}
			else
			{
				ClientFont.DrawText(null, _StoryText, new Rectangle(287, (int)_StoryScrollY, 460, 3000),
					DrawTextFormat.Center | DrawTextFormat.WordBreak, Color.FromArgb(252, 255, 216));
			}

			sprite.Begin(SpriteFlags.AlphaBlend);
		}

		public void AddDialogue(string Text, int AvatarID)
		{
			// Draw pauses the map on the next frame while the dialogue is open.
			_State = (int)GameState.Dialogue;
			CurrentDialog.NewDialog(htInterfaceTexture, Text, AvatarID);
		}

		//Events
		public bool RightClick(Map CurrentMap)
		{
			if (_State == (int)GameState.Normal_Play) //Field
			{
				// Only the leading ninjas' tabs are tested, as in Draw. Returns true when a tab
				// handles the click.
				for (int i = 0; i < CurrentMap.UnitList.Count; i++)
				{
					if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Ninja)
					{
						if (((Unit)CurrentMap.UnitList[i]).RightClickTab(CurrentMap))
						{
							return true;
						}
					}
					else
					{
						break;
					}
				}
			}

			return false;
		}

		public bool LeftClick(Map CurrentMap, ref bool SaveGame, ref bool LoadGame, ref bool NewGame, ref bool ExitGame, SoundManager Audio)
		{
			if (_State == (int)GameState.Normal_Play) //Field
			{
				for (int i = 0; i < CurrentMap.UnitList.Count; i++)
				{
					if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Ninja)
					{
						if (((Unit)CurrentMap.UnitList[i]).LeftClickTab(CurrentMap))
						{
							// Clicking a tab opens that unit's character sheet and pauses the map.
							CurrentSheet = new CharacterSheet(htInterfaceTexture, (Unit)CurrentMap.UnitList[i]);
							_State = (int)GameState.UnitSheet;
							CurrentMap.Pause = true;
							return true;
						}
					}
					else
					{
						break;
					}
				}
			}
			else if (_State == (int)GameState.UnitSheet) //Character Sheet
			{
				if (CurrentSheet != null)
				{
					CurrentSheet.LeftClick();
				}
			}
			else if (_State == (int)GameState.Dialogue) //Dialogue
			{
				if (CurrentDialog.CanContinue)
				{
					// Uses the continue button position that Draw set on the last frame.
					if (gsButton.PickSprite())
					{
						CurrentDialog.EndDialog = true;
					}
				}
			}
			else if (_State == (int)GameState.StoryScroll) //Story Scroll
			{
				if (gsButton.PickSprite())
				{
					// Without a map, the scroll was opened from the menu, so closing it goes back
					// there.
					if (CurrentMap != null)
					{
						_State = (int)GameState.Normal_Play;
						Audio.SoundPaused = false;
						CurrentMap.Pause = false;						
					}
					else
					{
						_State = (int)GameState.Option_Screen;
					}
					return true;
				}
			}
			else if (_State == (int)GameState.Option_Screen) //Main Menu
			{
				// A separate sprite with the continue texture is used only for hit tests, moved to
				// each button location in turn. The first button hit consumes the click.
				GraphicsSprite button = new GraphicsSprite();
				button.SetTexture(htInterfaceTexture, "BUTTON_CONTINUE");

				button.MoveTo(CreditButtonLoc);
				if (button.PickSprite())
				{
					ShowStoryScroll("CREDITS.TXT", CurrentMap, true);
					Audio.SetMusicSong(4);
					return true;
				}

				button.MoveTo(LoadButtonLoc);
				if (CanLoad && button.PickSprite())
				{
					LoadGame = true;					
					return true;
				}

				button.MoveTo(SaveButtonLoc);
				// Saving also closes the menu and resumes play.
				if (CurrentMap != null && button.PickSprite())
				{
					SaveGame = true;
					_State = (int)GameState.Normal_Play;
					CurrentMap.Pause = false;
					return true;
				}

				button.MoveTo(QuitButtonLoc);
				if (button.PickSprite())
				{
					ExitGame = true;
					// Both music and sound are halted before the caller exits.
					Audio.HaltMusic();
					Audio.HaltSound();
					return true;
				}

				button.MoveTo(NewGameButtonLoc);
				if (button.PickSprite())
				{
					NewGame = true;
					_State = (int)GameState.Normal_Play;					
					return true;
				}

				button.MoveTo(MusicButtonLoc);
				if (button.PickSprite())
				{
					Audio.MusicPaused = !Audio.MusicPaused;
					return true;
				}
				
				button.MoveTo(SoundButtonLoc);
				if (button.PickSprite())
				{
					Audio.SoundPaused = !Audio.SoundPaused;
					return true;
				}
			}
			return false;
		}

		public void EscapeKey(Map CurrentMap)
		{
			// With a map loaded, Escape closes the dialogue, menu or scroll and resumes play.
			// Without a map, or from any other state, it opens the menu.
			if (_State == (int)GameState.Dialogue || _State == (int)GameState.Option_Screen || _State == (int)GameState.StoryScroll)
			{
				if (CurrentMap != null)
				{
					_State = (int)GameState.Normal_Play;
					CurrentMap.Pause = false;
					return;
				}
			}

			_State = (int)GameState.Option_Screen;

			if (CurrentMap != null)
			{
				CurrentMap.Pause = true;
			}

			if (File.Exists("./SaveGame01.TXT"))
			{
				CanLoad = true;
			}
		}
		
		/// <summary>
		/// Lets the caller set the screen directly, with no pausing or other side effects.
		/// </summary>
		public int State
		{
			set
			{
				_State = value;
			}
			get
			{
				return _State;
			}
		}

		/// <summary>
		/// The same table every screen draws from, shared with the caller.
		/// </summary>
		public Hashtable Textures
		{
			get
			{
				return htInterfaceTexture;
			}
		}
	}
}

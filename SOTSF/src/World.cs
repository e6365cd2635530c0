/*
 * Owns the current Map and routes each frame's drawing and each mouse or key event between it, the
 * navigation bar, the script runner and audio. Draw processes audio and runs the script. It then
 * draws the map, unit bars, navigation bar and finally the cursor icon, all in one sprite batch.
 * Clicks go to the navigation bar first and reach the map only when the bar leaves them unhandled
 * and the map is not paused. CurrentMap stays null until LoadGame or NewGame, and Draw and the
 * click handlers check for that. Static helpers build units and compute dice, distances, angles
 * and facings.
 */
namespace SOTSF {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    // Links all major components together
    public class World {

        // Handles main rendering
        private Map CurrentMap;
        /// <summary>
        /// Passed to the script runner every frame; NewGame clears it and LoadGame replaces it with
        /// an empty list.
        /// </summary>
        private ArrayList MapStore = new ArrayList();
        private TileDrawManager TileDraw;
        /// <summary>
        /// A shared list of floating text events, handed to both the script runner and the map each
        /// frame and exposed through TextEvents.
        /// </summary>
        private ArrayList _TextEvents = new ArrayList();
        /// <summary>
        /// LoadGame replaces this runner, while NewGame keeps it and only executes the new map's
        /// start script.
        /// </summary>
        private ScriptMaster Script = new ScriptMaster();
        private NavBar GameInterface;
        private SoundManager Audio;
        private UnitControl UnitInterface;

        // Export Controls
        public bool Save = false;
        /// <summary>
        /// Save and Load are passed by reference into the script runner, the map and the navigation
        /// bar, and any of them may set these flags.
        /// </summary>
        public bool Load = false;

        // Mouse Change
        private int _MouseState = (int)MouseState.Normal;
        /// <summary>
        /// Cursor sprite that is moved to the system cursor position and drawn with one of three
        /// icons each frame.
        /// </summary>
        private GraphicsSprite gsMouse = new GraphicsSprite();
        /// <summary>
        /// After the constructor runs, this table holds only the three cursor icons.
        /// </summary>
        private Hashtable htTexture = new Hashtable();

        // Constructor
        public World(Device device) {
            // Loads the GUI textures into htTexture.
            ResourceManager.TextureMaster.LoadGUI(device, htTexture, "t3F1 15 pr0p3r1Y");
            // Copies just the three cursor icons into a new table and replaces htTexture with it,
            // so the other GUI textures are not kept here.
            Hashtable newTexture = new Hashtable();
            newTexture.Add("ICON_CAST", htTexture["ICON_CAST"]);
            newTexture.Add("ICON_FIST", htTexture["ICON_FIST"]);
            newTexture.Add("ICON_POINT", htTexture["ICON_POINT"]);
            htTexture = newTexture;

            gsMouse.SetTexture(htTexture, "ICON_POINT");

            // Create Map Draw Manager and Player or Start
            TileDraw = new TileDrawManager(device);

            // Create a new Navigation Bar
            GameInterface = new NavBar(device);

            // Created before any Map, since the Map constructor and Unpack both take it.
            Audio = new SoundManager();

            // Create unit GUI
            UnitInterface = new UnitControl();
            // The unit bars take their white texture from the navigation bar's table, because this
            // class's own table now holds only cursor icons.
            UnitInterface.Set(GameInterface.Textures);

            Audio.SetMusicSong((int)AudioIDReference.Ninja_Theme_1);
        }

        /// <summary>
        /// ElapsedTime drives audio, the map draw and the navigation bar alike. This method opens
        /// and closes its own sprite batch.
        /// </summary>
        public void Draw(Sprite sprite, float ElapsedTime, Microsoft.DirectX.Direct3D.Font ClientFont) {
            // Update Audio First
            Audio.Process(ElapsedTime);

            // Draw all sprites
            sprite.Begin(SpriteFlags.AlphaBlend);
            // The script runs before the map draws and may replace CurrentMap through the ref, so
            // its changes show in the same frame. The map draw can set _MouseState by ref, which
            // is how Cast mode arrives.
            if (CurrentMap != null) {
                Script.ProcessScript(ref CurrentMap, MapStore, GameInterface, _TextEvents, ref Save, Audio, TileDraw);

                // Stop drawing Map, if player in Story Scren
                if (GameInterface.State != (int)GameState.StoryScroll) {
                    // Draw Map Stuff
                    CurrentMap.Draw(sprite, TileDraw, ElapsedTime, _TextEvents, Script, Audio, ref _MouseState, ref Load, ref Save);
                }
            }

            // Unit bars are drawn only in normal play, after the map so they sit over it.
            if (GameInterface.State == (int)GameState.Normal_Play && CurrentMap != null) {                
                // Draw Unit Packet
                CurrentMap.DrawUnitInterface(sprite, UnitInterface, GameInterface.Textures);
            }

            // Draw Navigation Bar
            GameInterface.Draw(sprite, ElapsedTime, CurrentMap, ClientFont, Audio);

            // Not Map Draws, mouse will change back
            if (_MouseState != (int)MouseState.Cast) {
                // See what unit player is gonna attack
                if (CurrentMap != null && GameInterface.State == (int)GameState.Normal_Play) {
                    
                    // Outside Cast mode the cursor is recomputed every frame from the unit on the
                    // picked tile: a living non-ninja gives Attack and anything else gives Normal.
                    Unit u = CurrentMap.GetLocalUnit(CurrentMap.PickedTile);
                    if (u != null) {
                        if (u.IsAlive() && u.Faction != (int)UnitFaction.Ninja) {
                            _MouseState = (int)MouseState.Attack;
                        } else {
                            _MouseState = (int)MouseState.Normal;
                        }
                    } else {
                        _MouseState = (int)MouseState.Normal;
                    }
                } else {
                    // Any other screen state, or no map, resets the cursor to Normal.
                    _MouseState = (int)MouseState.Normal;
                }
            }

            // Draw Special Cursor
            gsMouse.MoveTo(Cursor.Position);
            // Drawn last so the cursor sits above the map and the interface; a state other than
            // these three draws no icon.
            switch (_MouseState) {
                case (int)MouseState.Normal:
                    gsMouse.Draw(sprite, htTexture, "ICON_POINT");
                    break;

                case (int)MouseState.Cast:
                    gsMouse.Draw(sprite, htTexture, "ICON_CAST");
                    break;

                case (int)MouseState.Attack:
                    gsMouse.Draw(sprite, htTexture, "ICON_FIST");
                    break;
            }

            // Ends the batch opened at the top of Draw, flushing every queued sprite.
            sprite.End();
        }

        /// <summary>
        /// ExitGame is handed to the navigation bar, which may set it to ask the caller to quit.
        /// </summary>
        public void LeftClick(ref bool ExitGame) {
            bool refNewMap = false;

            // See if GameInterface handeled it
            // LeftClick returns true, if inter actions happen where the map shouldn't receive notice
            if (!GameInterface.LeftClick(CurrentMap, ref Save, ref Load, ref refNewMap, ref ExitGame, Audio)) {
                // No Interface Interactions
                if (CurrentMap != null && !CurrentMap.Pause) {
                    // The map only hears the click when the interface did not handle it and the
                    // map is not paused.
                    CurrentMap.LeftClick();
                }
            } else {
                // A new game could have been requested
                if (refNewMap) {
                    // A new game starts only on a handled click whose handler set refNewMap.
                    NewGame();
                }
            }
        }

        /// <summary>
        /// Routed like LeftClick, but here the navigation bar cannot request a new game or an exit.
        /// </summary>
        public void RightClick() {
            // Right items are complete seperate entities, so the map doesn't care about them
            if (!GameInterface.RightClick(CurrentMap)) {
                if (CurrentMap != null && !CurrentMap.Pause) {
                    CurrentMap.RightClick();
                }
            }
        }

        /// <summary>
        /// Double right clicks skip the navigation bar and go straight to an unpaused map.
        /// </summary>
        public void DoubleRightClick() {
            // Right items are complete seperate entities, so the map doesn't care about them
            if (CurrentMap != null && !CurrentMap.Pause) {
                CurrentMap.DoubleRightClick();
            }
        }

        /// <summary>
        /// Passes the map even when it is null; handling that case is left to the navigation bar.
        /// </summary>
        public void EscapeKey() {
            GameInterface.EscapeKey(CurrentMap);
        }

        // Load/New
        public void LoadGame(string MapName, ArrayList Ninja) {
            // Gives the loaded map fresh state: a new map store, text event list and script
            // runner, with music and sound stopped first.
            MapStore = new ArrayList();
            _TextEvents = new ArrayList();
            Script = new ScriptMaster();
            Audio.HaltMusic();
            Audio.HaltSound();
            CurrentMap = null;
            CurrentMap = new Map(MapName, Audio);
            // Places the given ninja list into the new map.
            CurrentMap.Unpack(Ninja, Audio, false);
            // Switches to normal play so that Draw shows the map and the unit bars.
            GameInterface.State = (int)GameState.Normal_Play;

            // Run map's main script
            Script.Execute(CurrentMap.StartScript);
        }

        /// <summary>
        /// Unlike LoadGame, keeps the existing script runner and text event list, and leaves the
        /// navigation bar state as it is.
        /// </summary>
        public void NewGame() {
            // Stop music/sound
            Audio.HaltMusic();
            Audio.HaltSound();

            // Clear current temporary map storage
            MapStore.Clear();
            ArrayList u = new ArrayList();

            // Must exist before the ninja is made, since its random generator feeds the stat
            // rolls.
            CurrentMap = new Map("ACT_1_START.SFM", Audio);

            // Get New Ninja
            u.Add(CreateNewNinja(0, CurrentMap.rand));
            
            // The party is a single new ninja in slot 0.
            CurrentMap.Unpack(u, Audio, false);

            // Run map's main script
            Script.Execute(CurrentMap.StartScript);
        }

        /// <summary>
        /// Rolls a level 0 ninja with each of four stats at 3d6 and full energy, and gives it the
        /// three basic attacks.
        /// </summary>
        public static Unit CreateNewNinja(int IDNum, Random rand) {
            Unit u = new Unit();
            u.UnitIndex = IDNum;
            u.Faction = (int)UnitFaction.Ninja;
            u.Name = RandomNinjaName(rand);
            u.Level = 0;
            // Three D6 rolls give 3 to 18, most often 10 or 11.
            u.AGI = D6(rand) + D6(rand) + D6(rand);
            u.STR = D6(rand) + D6(rand) + D6(rand);
            u.MEN = D6(rand) + D6(rand) + D6(rand);
            u.STA = D6(rand) + D6(rand) + D6(rand);
            u.Energy = 100;
            // For example, STA 10 gives MaxHealth 60; the full range is 25 to 100, and Health
            // starts full.
            u.MaxHealth = 5 * u.STA + 10;
            u.Health =  u.MaxHealth;

            // Start with Punch, Kick and Star
            u.AddFeat((int)NinjaFeat.Basic_Kick);
            u.AddFeat((int)NinjaFeat.Basic_Punch);
            u.AddFeat((int)NinjaFeat.Basic_Star);

            return u;
        }

        /// <summary>
        /// Builds a pirate of the given faction and level with one of four randomly chosen stat
        /// archetypes, each with a matching random title appended to the name.
        /// </summary>
        public static Unit CreateNewPirate(int PirateType, int Level, Random rand) {
            Unit u = new Unit();
            // A level of 0 or less becomes 1.
            if (Level <= 0) Level = 1;
            u.Level = Level;
            u.Energy = 100;
            u.MaxAttackRT = 3;
            // From level 25, MaxAttackRT drops from 3 to 2.
            if (Level >= 25) u.MaxAttackRT = 2;

            switch (PirateType) {
                case (int)UnitFaction.Pirate_A:
                    u.Faction = (int)UnitFaction.Pirate_A;
                    u.Name = "Red Death";
                    break;

                case (int)UnitFaction.Pirate_B:
                    u.Faction = (int)UnitFaction.Pirate_B;
                    u.Name = "Pirate";
                    break;

                case (int)UnitFaction.Pirate_C:
                    u.Faction = (int)UnitFaction.Pirate_C;
                    u.Name = "Rogue";
                    break;

                case (int)UnitFaction.Pirate_E:
                    u.Faction = (int)UnitFaction.Pirate_E;
                    u.Name = "Bandit";
                    break;

                // Any other type draws faction 0 to 3, one of the four pirate factions, but sets
                // no name before a title is appended.
                default:
                    // Random faction
                    u.Faction = rand.Next(4);
                    break;
            }

            // Add basic pirate feats
            u.AddFeat((int)PirateFeat.Melee_Strong);
            // Every pirate gets both melee feats and Ranged, whatever archetype follows.
            u.AddFeat((int)PirateFeat.Melee_Weak);
            u.AddFeat((int)PirateFeat.Ranged);

            // Archetype roll: 0 favours STR, 1 favours AGI, 2 has even stats plus Stun, and 3 has
            // high MEN plus Drain and Stun.
            int RandomPirate = rand.Next(4);
            switch (RandomPirate) {
                case 0:
                    // Trait changes becuase of level
                    u.AGI = 8 + (int)(Level*0.2f);
                    // Stats grow with level and are truncated. At level 10 this archetype gets AGI
                    // 10, STR 19, MEN 5 and STA 16, since 0.5 and 3.5 lose their fractions.
                    u.STR = 15 + (int)(Level * 0.4f);
                    u.MEN = 5 + (int)(Level * 0.05f);
                    u.STA = 13 + (int)(Level * 0.35f);

                    // A second roll of 0 to 7 picks one of eight titles, and every value has a
                    // case.
                    RandomPirate = rand.Next(8);
                    switch (RandomPirate) {

                        case 0:
                            u.Name += " Fighter";
                            break;

                        case 1:
                            u.Name += " Mauler";
                            break;

                        case 2:
                            u.Name += " Ravager";
                            break;

                        case 3:
                            u.Name += " Pillager";
                            break;

                        case 4:
                            u.Name += " Slaver";
                            break;

                        case 5:
                            u.Name += " Taskmaster";
                            break;

                        case 6:
                            u.Name += " Raider";
                            break;

                        case 7:
                            u.Name += " Looter";
                            break;
                    }

                    break;

                case 1:
                    // Trait changes becuase of level
                    u.AGI = 15 + (int)(Level * 0.5f);
                    u.STR = 8 + (int)(Level * 0.2f);
                    u.MEN = 5 + (int)(Level * 0.05f);
                    u.STA = 13 + (int)(Level * 0.25f);

                    RandomPirate = rand.Next(8);
                    switch (RandomPirate) {
                        case 0:
                            u.Name += " Privateer";
                            break;

                        case 1:
                            u.Name += " Gunner";
                            break;

                        case 2:
                            u.Name += " Ranger";
                            break;

                        case 3:
                            u.Name += " Marksman";
                            break;

                        case 4:
                            u.Name += " Rifleman";
                            break;

                        case 5:
                            u.Name += " Commando";
                            break;

                        case 6:
                            u.Name += " Musketeer";
                            break;

                        case 7:
                            u.Name += " Crack Shot";
                            break;
                    }

                    break;

                case 2:
                    // Archetype 2 also gains Stun, and all four of its stats grow at the same
                    // rate.
                    u.AddFeat((int)PirateFeat.Stun);

                    // Trait changes becuase of level
                    u.AGI = 9 + (int)(Level * 0.25f);
                    u.STR = 9 + (int)(Level * 0.25f);
                    u.MEN = 9 + (int)(Level * 0.25f);
                    u.STA = 9 + (int)(Level * 0.25f);

                    RandomPirate = rand.Next(8);
                    switch (RandomPirate) {
                        case 0:
                            u.Name += " Smuggler";
                            break;

                        case 1:
                            u.Name += " Mercenary";
                            break;

                        case 2:
                            u.Name += " Rum runner";
                            break;

                        case 3:
                            u.Name += " Scoundrel";
                            break;

                        case 4:
                            u.Name += " Ruffian";
                            break;

                        case 5:
                            u.Name += " Brigand";
                            break;

                        case 6:
                            u.Name += " Scrapper";
                            break;

                        case 7:
                            u.Name += " Scout";
                            break;
                    }

                    break;

                case 3:
                    // Archetype 3 adds Drain and Stun to a build with high MEN and low STA.
                    u.AddFeat((int)PirateFeat.Drain);
                    u.AddFeat((int)PirateFeat.Stun);

                    // Trait changes becuase of level
                    u.AGI = 13 + (int)(Level * 0.3f);
                    u.STR = 8 + (int)(Level * 0.1f);
                    u.MEN = 15 + (int)(Level * 0.5f);
                    u.STA = 5 + (int)(Level * 0.1f);

                    RandomPirate = rand.Next(8);
                    switch (RandomPirate) {
                        case 0:
                            u.Name += " Weaver";
                            break;

                        case 1:
                            u.Name += " Hex-Maker";
                            break;

                        case 2:
                            u.Name += " Magicker";
                            break;

                        case 3:
                            u.Name += " Nightmage";
                            break;

                        case 4:
                            u.Name += " Sorcerer";
                            break;

                        case 5:
                            u.Name += " Trickster";
                            break;

                        case 6:
                            u.Name += " Rascal";
                            break;

                        case 7:
                            u.Name += " Conniver";
                            break;
                    }

                    break;
            }

            // For example, the level 10 archetype 0 pirate above has STA 16, so MaxHealth is 4*16
            // + 40 = 104.
            u.MaxHealth = 4 * u.STA + 4 * Level;
            u.Health = u.MaxHealth;

            return u;
        }

        /// <summary>
        /// First boss: all four stats are Level + 5, and it is immune to stun. It has the basic
        /// pirate attacks plus boss powers 3 and 4. No name or energy is set here.
        /// </summary>
        public static Unit CreateEndBossOne(int Level) {
            Unit u = new Unit();
            u.Faction = (int)UnitFaction.Sharkbeard;
            u.AGI = Level + 5;
            u.STA = Level + 5;
            u.STR = Level + 5;
            u.MEN = Level + 5;
            u.Level = Level;
            // For example, level 10 gives stats of 15 and MaxHealth 10*15 + 100 = 250.
            u.MaxHealth = Level * u.STA + Level * 10;
            u.Health = u.MaxHealth;

            u.AddFeat((int)PirateFeat.StunImmune);
            u.AddFeat((int)PirateFeat.Melee_Strong);
            u.AddFeat((int)PirateFeat.Melee_Weak);
            u.AddFeat((int)PirateFeat.Ranged);
            u.AddFeat((int)PirateFeat.Boss_Power_3);
            u.AddFeat((int)PirateFeat.Boss_Power_4);
            return u;
        }

        /// <summary>
        /// Second boss: stats are Level + 7, with stun immunity, both melee feats and all four boss
        /// powers, but not Ranged.
        /// </summary>
        public static Unit CreateEndBossTwo(int Level) {
            Unit u = new Unit();
            u.Faction = (int)UnitFaction.Takaliu;
            u.AGI = Level + 7;
            u.STA = Level + 7;
            u.STR = Level + 7;
            u.MEN = Level + 7;
            u.Level = Level;
            // For example, level 10 gives stats of 17 and MaxHealth 170 + 130 = 300.
            u.MaxHealth = Level * u.STA + Level * 13;
            u.Health = u.MaxHealth;

            u.AddFeat((int)PirateFeat.StunImmune);
            u.AddFeat((int)PirateFeat.Melee_Strong);
            u.AddFeat((int)PirateFeat.Melee_Weak);
            u.AddFeat((int)PirateFeat.Boss_Power_1);
            u.AddFeat((int)PirateFeat.Boss_Power_2);
            u.AddFeat((int)PirateFeat.Boss_Power_3);
            u.AddFeat((int)PirateFeat.Boss_Power_4);
            return u;
        }

        /// <summary>
        /// Picks a random line of the name file as the ninja's name. It falls back to a fixed name
        /// when the file is missing or reading fails.
        /// </summary>
        public static string RandomNinjaName(Random r) {
           // If no name file exists
            if (!System.IO.File.Exists("./Data/NinjaName.TXT")) return "Nameless Of The Stolen Name File";

            System.IO.StreamReader sr = new System.IO.StreamReader("./Data/NinjaName.TXT");

            try {
                ArrayList Names = new ArrayList();

                // Reads every line, blank ones included, until ReadLine returns null at the end of
                // the file.
                while (true) {
                    string Line = sr.ReadLine();
                    if (Line == null) break;

                    Names.Add(Line);
                }

                sr.Close();
                // An empty file makes Next(0) return 0, so the index throws; the catch then leads
                // to the fallback name.
                return (string)Names[r.Next(Names.Count)];
            } catch {
                // File IO is screwed
            }

            // Reached only after an exception, so the reader is closed here instead.
            sr.Close();
            return "Nameless Of The Stolen Name File";
        }

        // Distance Calculators
        public static int QuickDistance(int OriginX, int TargetX, int OriginY, int TargetY) {
            // Returns the squared distance, with arguments ordered X, X, Y, Y. From (1, 2) to (4,
            // 6) it returns 9 + 16 = 25, so callers compare it against squared ranges without a
            // square root.
            return (OriginX - TargetX) * (OriginX - TargetX) + (OriginY - TargetY) * (OriginY - TargetY);
        }

        /// <summary>
        /// Same argument order as QuickDistance; the example above gives 5.
        /// </summary>
        public static float GetDistance(float OriginX, float TargetX, float OriginY, float TargetY) {
            return (float)(Math.Sqrt((OriginX - TargetX) * (OriginX - TargetX) + (OriginY - TargetY) * (OriginY - TargetY)));
        }

        public static float GetDistance(Vector2 Origin, Vector2 Target) {
            return (float)(Math.Sqrt((Origin.X - Target.X) * (Origin.X - Target.X) + (Origin.Y - Target.Y) * (Origin.Y - Target.Y)));
        }

        /// <summary>
        /// Ignores Z and truncates toward zero: tiles (0, 0) and (2, 3) are sqrt 13, about 3.6,
        /// apart, giving 3.
        /// </summary>
        public static int DistanceBetweenTiles(Vector3I Origin, Vector3I Target) {
            return (int)(Math.Sqrt((Origin.X - Target.X) * (Origin.X - Target.X) + (Origin.Y - Target.Y) * (Origin.Y - Target.Y)));
        }

        public static int DistanceBetweenTiles(Vector2 Origin, Vector2 Target) {
            return (int)(Math.Sqrt((Origin.X - Target.X) * (Origin.X - Target.X) + (Origin.Y - Target.Y) * (Origin.Y - Target.Y)));
        }

        public static Vector2 GetMidpoint(float X, float Y, float TargetX, float TargetY) {
            return new Vector2((X + TargetX) / 2, (Y + TargetY) / 2);
        }

        /// <summary>
        /// Angle in radians, measured from the direction of decreasing Y and turning toward
        /// increasing X. From (0, 0), a target at (1, -1) gives atan(1) = pi/4, and a target at (0,
        /// 1) gives pi.
        /// </summary>
        public static float GetAngle(float OriginX, float TargetX, float OriginY, float TargetY) {
            float xDif = TargetX - OriginX;
            float yDif = OriginY - TargetY;

            if (yDif > 0) return (float)Math.Atan(xDif / yDif);
            else if (yDif < 0) return (float)Math.Atan(xDif / yDif) + (float)(Math.PI);
            // When the Y values match, the result is 0, whichever side the target is on.
            return 0;
        }

        /// <summary>
        /// Takes Target first, and the differences are Origin minus Target. When both differences
        /// have the same sign, a ratio test picks a diagonal facing or its neighbour. When the
        /// signs are opposite, the result is North or South.
        /// </summary>
        public static int GetFacingBetweenTiles(Vector3I Target, Vector3I Origin) {
            float xDif = Origin.X - Target.X;
            float yDif = Origin.Y - Target.Y;

            if (xDif > 0 && yDif > 0) {
                // With Target at (0, 0): Origin (2, 2) gives East, (3, 1) gives South_East and (1,
                // 2) gives North_East.
                if (xDif / yDif <= 2 && yDif / xDif <= 1) return (int)DirectionFacing.East;
                else if (xDif > yDif) return (int)DirectionFacing.South_East;
                else return (int)DirectionFacing.North_East;
            } else if (xDif < 0 && yDif < 0) {
                // With Origin at (0, 0): Target (2, 2) gives West, (3, 1) gives South_West and (1,
                // 3) gives North_West.
                if (xDif / yDif <= 2 && yDif / xDif <= 1) return (int)DirectionFacing.West;
                else if (xDif > yDif) return (int)DirectionFacing.North_West;
                else return (int)DirectionFacing.South_West;
            } else if (xDif == 0 && yDif > 0) {
                // A difference on one axis only maps to one of the four in-between facings.
                return (int)DirectionFacing.North_East;
            } else if (xDif == 0 && yDif < 0) {
                return (int)DirectionFacing.North_West;
            } else if (xDif > 0 && yDif == 0) {
                return (int)DirectionFacing.South_East;
            } else if (xDif < 0 && yDif == 0) {
                return (int)DirectionFacing.South_West;
            } else if (xDif < 0 && yDif > 0) {
                // Opposite signs on the two axes give North or South.
                return (int)DirectionFacing.North;
            } else if (xDif > 0 && yDif < 0) {
                return (int)DirectionFacing.South;
            }

            // Reached only when Origin equals Target.
            return (int)DirectionFacing.East;
        }

        /// <summary>
        /// Each Dn helper returns 1 to n inclusive, since Next(n) yields 0 to n - 1.
        /// </summary>
        public static int D2(Random r) {
            return r.Next(2) + 1;
        }

        public static int D3(Random r) {
            return r.Next(3) + 1;
        }

        public static int D4(Random r) {
            return r.Next(4) + 1;
        }

        public static int D6(Random r) {
            return r.Next(6) + 1;
        }

        public static int D8(Random r) {
            return r.Next(8) + 1;
        }

        public static int D12(Random r) {
            return r.Next(12) + 1;
        }

        public static int D20(Random r) {
            return r.Next(20) + 1;
        }

        // World data
        public ArrayList UnitPool {
            // Without a map this returns a new empty list, so changes to it affect nothing.
            get {
                if (CurrentMap != null) {
                    return CurrentMap.UnitList;
                } else {
                    return new ArrayList();
                }
            }
        }

        public ArrayList TextEvents {
            get {
                return _TextEvents;
            }
        }

        /// <summary>
        /// ViewOffset and MapName read CurrentMap directly, so they need a map from LoadGame or
        /// NewGame first.
        /// </summary>
        public Vector2 ViewOffset {
            get {
                return CurrentMap.ViewOffset;
            }
        }

        public string MapName {
            get {
                return CurrentMap.Name;
            }
        }
    }
}

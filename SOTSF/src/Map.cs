using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	/// <summary>
	/// Battlefield map. Holds the tile grid, the unit list and the view offset, and drives
	/// per-frame update, drawing, mouse input and pathfinding.
	/// </summary>
	public class Map
	{
		public const float XOff = 64;
		public const float YOff = 19;
		public const float ZOff = 121;

		private ArrayList _UnitList;
		private bool _Rain;
		private bool _Storm;
		private bool _Night;
		private int _GridWidth;
		private int _GridHeight;
		private BattlefieldTile[,,] _FieldTile;
		private Vector2 _ViewOffset;
		private ArrayList arEvent;
		private int _SelectedUnitIndex;
		private bool _Pause;
		private float HeartbeatTime;
		private string _StartScript;
		/// <summary>
		/// i, x and y are class fields because SetVisible walks its diagonals with them. Other
		/// methods declare locals of the same names, so these fields are touched only there.
		/// </summary>
		private int i, y, x, YBottom, XRight, XLeft, YTop;
		private string _MapName;
		private ArrayList DrawList;
		private ArrayList UnitStore;
		private Vector3I _PickedTile;
		private bool _Reload;

		public Random rand;

		public Map(string MapName, SoundManager Audio)
		{
			_UnitList = new ArrayList();
			DrawList = new ArrayList();
			UnitStore = new ArrayList();
			rand = new Random();
			_SelectedUnitIndex = -1;
			LoadMap(MapName);
			SetVisible();
		}

		/// <summary>
		/// The one rule from a grid cell to its pixel location: (0,0) is the top corner, +X runs
		/// right-down and +Y left-down, and each layer stands ZOff higher.
		/// </summary>
		public static Vector2 TileToHardLoc(Vector3I Tile)
		{
			return new Vector2((Tile.X - Tile.Y) * XOff, (Tile.X + Tile.Y) * YOff - Tile.Z * ZOff);
		}

		/// <summary>
		/// Main draw function for the map.  
		/// </summary>
		/// <param name="sprite"></param>
		/// <param name="TileDraw"></param>
		/// <param name="ElapsedTime"></param>
		/// <param name="TextEvents"></param>
		/// <param name="Script"></param>
		/// <param name="Audio"></param>
		/// <param name="MouseIcon"></param>
		/// <param name="Load"></param>
		/// <param name="Save"></param>
		public void Draw(Sprite sprite, TileDrawManager TileDraw, float ElapsedTime, ArrayList TextEvents, ScriptMaster Script, SoundManager Audio, ref int MouseIcon, ref bool Load, ref bool Save)
		{
			try
			{
				// A pending reload raises both Load and Save for the caller every frame while
				// _Reload stays set. Nothing here clears it.
				if (_Reload)
				{
					Load = true;
					Save = true;
				}
				// An empty unit list means no level is in play, so nothing is updated or drawn.
				if (_UnitList.Count==0) return;
				if (!_Pause)
				{
					bool PickAllowed = true;
					ViewAdjust(ElapsedTime);
					// HeartbeatTime accumulates frame time. Once it reaches 1 second, every unit
					// receives Heartbeat in that same frame, and the timer resets only after the
					// loop so no unit is skipped.
					HeartbeatTime +=ElapsedTime;
					for (int i=0; i<_UnitList.Count; i++)
					{
						((Unit)_UnitList[i]).ProcessAction(sprite, ElapsedTime, TextEvents, Script, this, Audio, TileDraw.Textures);
						if (HeartbeatTime>=1) ((Unit)_UnitList[i]).Heartbeat(this, ElapsedTime);
						if (((Unit)_UnitList[i]).Faction==(int)UnitFaction.Ninja)
						{
							// A party unit (faction 6) whose PickTabs returns true has the cursor
							// over its own control. Tile picking is then suppressed for this frame
							// so the click does not also pick a tile.
							if (((Unit)_UnitList[i]).PickTabs(this)) PickAllowed = false;
						}
					}
					if (HeartbeatTime>=1) HeartbeatTime = 0;
					if (PickAllowed) PickTiles();
				}           

				//First Draw ground tiles quickly before doubling back to draw the sprites
				Vector3I GTile;
				// The ground pass draws every layer-0 tile first. Sprites and walls in the second
				// pass then always sit on top of the floor, whatever order the diagonals put them
				// in.
				for (int q=0; q<DrawList.Count; q++)
				{
					GTile = (Vector3I)DrawList[q];
					if (GTile.Z==0)	TileDraw.DrawGround(sprite, _FieldTile[GTile.X, GTile.Y, GTile.Z]);
				}
				Vector3I Tile;
				for (int q=0; q<DrawList.Count; q++)
				{
					Tile = (Vector3I)DrawList[q];
					TileDraw.Draw(sprite, ElapsedTime, _FieldTile[Tile.X, Tile.Y, Tile.Z], _ViewOffset, !_Night, _SelectedUnitIndex, _UnitList, Audio);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Draw the unit/ninja HUD
		/// </summary>
		/// <param name="sprite"></param>
		/// <param name="UnitInterface"></param>
		/// <param name="htTexture"></param>
		public void DrawUnitInterface(Sprite sprite, UnitControl UnitInterface, Hashtable htTexture)
		{
			try
			{
				if (_UnitList.Count==0) return;
				UnitInterface.Draw(sprite, htTexture, _UnitList, _ViewOffset, _FieldTile);
			}
			catch 
			{
			}
		}

		private void PickTiles()
		{
			try
			{
				Vector3 PickPoint = new Vector3(Cursor.Position.X,Cursor.Position.Y, 0);
				Vector3I Tile;
				// Every visible tile is tested, and the last hit in DrawList wins. Tiles later in
				// draw order sit in front, so the front-most tile under the cursor is picked.
				for (int k=0; k<DrawList.Count; k++)
				{
					Tile = (Vector3I)DrawList[k];
					if (_FieldTile[Tile.X, Tile.Y, Tile.Z].PickTile(PickPoint)) _PickedTile = _FieldTile[Tile.X, Tile.Y, Tile.Z].TileLoc;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handle left-click mouse input
		/// </summary>
		public void LeftClick()
		{
			try
			{
				if (_UnitList.Count==0) return;
				// Units are looked up on layer 0 only. A LocalUnitIndex of -1 means the tile is
				// empty.
				int TargetUnit =  _FieldTile[_PickedTile.X, _PickedTile.Y, 0].LocalUnitIndex; 
				// Clicking the already selected unit does nothing. This also covers -1 == -1 when
				// nothing is selected and the tile is empty.
				if (TargetUnit == _SelectedUnitIndex) return;
				if (TargetUnit>-1)
				{		
					if (((Unit)_UnitList[TargetUnit]).IsAlive())
					{
						//Player clicked on a friendly party member, switch to that one as the selected one
						if (((Unit)_UnitList[TargetUnit]).Faction == (int)UnitFaction.Ninja)
						{
							_SelectedUnitIndex = _FieldTile[_PickedTile.X, _PickedTile.Y,0].LocalUnitIndex;
						}
						else if (_SelectedUnitIndex>=0)
						{
							((Unit)_UnitList[_SelectedUnitIndex]).TargetIndex = TargetUnit; 
						}
					}
				}
				else if (_SelectedUnitIndex>=0)
				{
					((Unit)_UnitList[_SelectedUnitIndex]).TargetIndex =-1;
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Handles right-click input
		/// </summary>
		public void RightClick()
		{
			try
			{
				if (_UnitList.Count==0 || _SelectedUnitIndex==-1) return;
				int TargetUnit =  _FieldTile[_PickedTile.X, _PickedTile.Y,0].LocalUnitIndex; 
				// Right-clicking an empty tile orders a walk, but only when the unit can take an
				// action now. Right-clicking a living non-party unit targets it and lets the unit
				// choose a combat action. Party members are ignored.
				if (TargetUnit==-1)
				{
					if (((Unit)_UnitList[_SelectedUnitIndex]).CanGiveAction())
					((Unit)_UnitList[_SelectedUnitIndex]).SetMovePath(Pathfind(((Unit)_UnitList[_SelectedUnitIndex]).Tile, _PickedTile),false);
				}
				else if (((Unit)_UnitList[TargetUnit]).IsAlive() && ((Unit)_UnitList[TargetUnit]).Faction!=(int)UnitFaction.Ninja)
				{
					((Unit)_UnitList[_SelectedUnitIndex]).TargetIndex = TargetUnit;
					((Unit)_UnitList[_SelectedUnitIndex]).DecidePlayerCombatAction(this);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handle double right-click input
		/// </summary>
		public void DoubleRightClick()
		{
			try
			{
				if (_UnitList.Count==0 || _SelectedUnitIndex==-1) return;
				if (!((Unit)_UnitList[_SelectedUnitIndex]).CanGiveAction()) return;				
				int TargetUnit =  _FieldTile[_PickedTile.X, _PickedTile.Y,0].LocalUnitIndex; 
				// A double right-click passes true to SetMovePath where a single right-click
				// passes false. On a unit tile, RushToTarget still runs when the clicked unit is
				// dead or friendly, so in that case the unit rushes toward whatever target it
				// already had.
				if (TargetUnit==-1) 
				{
					((Unit)_UnitList[_SelectedUnitIndex]).SetMovePath(Pathfind(((Unit)_UnitList[_SelectedUnitIndex]).Tile, _PickedTile),true);
				}
				else
				{
					if (((Unit)_UnitList[TargetUnit]).IsAlive() && ((Unit)_UnitList[TargetUnit]).Faction!=(int)UnitFaction.Ninja) 
						((Unit)_UnitList[_SelectedUnitIndex]).TargetIndex = TargetUnit;
					((Unit)_UnitList[_SelectedUnitIndex]).RushToTarget(this);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Focus the view on the tile containing the specified unit index
		/// </summary>
		/// <param name="UnitIndex"></param>
		public void FocusOnUnit(int UnitIndex)
		{
			try
			{
				if (UnitIndex>=0 && UnitIndex<_UnitList.Count)
				{
					Vector2 TargVec = ((Unit)_UnitList[UnitIndex]).HardLoc;
					FocusOn((int)TargVec.X, (int)TargVec.Y);		
					// Focusing only changes the selection for a living party member. Other units
					// are centred and highlighted but never selected.
					if (((Unit)_UnitList[UnitIndex]).Faction == (int)UnitFaction.Ninja && ((Unit)_UnitList[UnitIndex]).IsAlive())
						_SelectedUnitIndex = UnitIndex;
					HighlightUnit(UnitIndex);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Highlight the tile with the specified unit on it
		/// </summary>
		/// <param name="UnitIndex"></param>
		public void HighlightUnit(int UnitIndex)
		{
			try
			{
				// Every layer-0 highlight is cleared first, so at most one tile is marked
				// afterwards.
				for (int w=0; w<_GridWidth; w++)
					for (int z=0; z<_GridHeight; z++)
						_FieldTile[w,z,0].Picked = false;			
				_PickedTile = ((Unit)_UnitList[UnitIndex]).Tile;
				_FieldTile[_PickedTile.X, _PickedTile.Y, _PickedTile.Z].Picked = true;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Focus on a particular location
		/// </summary>
		/// <param name="HardLoc"></param>
		public void FocusOn(Vector2 HardLoc)
		{
			FocusOn((int)HardLoc.X, (int)HardLoc.Y);
		}

		/// <summary>
		/// Focus on a particular location by ints
		/// </summary>
		/// <param name="HardX"></param>
		/// <param name="HardY"></param>
		public void FocusOn(int HardX, int HardY)
		{
			// This centres the location on a 1024x768 screen, using half-widths 512 and 384.
			// Example: HardX 200 gives an X offset of 512 - 200 - 64 = 248.
			_ViewOffset.X = 512 - HardX - Map.XOff;
			_ViewOffset.Y = 384 - HardY - Map.XOff;
			SetVisible();
		}

		private void ViewAdjust(float ElapsedTime)
		{
			try
			{
				bool MoveOffset = false;
				// Edge scrolling runs at 800 pixels per second. Example: at 60 fps, ElapsedTime
				// 0.0167 gives a step of 13 px; the cast truncates.
				int Change = (int)(ElapsedTime*800); 
				// Scrolling starts only when the cursor touches a screen edge. Each direction
				// stops once the map's far corner tile has come far enough onto the screen, so the
				// view cannot run off the map.
				if (Cursor.Position.X==0)
				{
					if (_FieldTile[0, _GridHeight-1, 0].ScreenLoc.X<Base.ScreenWidth-128)
					{
						_ViewOffset.X +=Change;		
						MoveOffset = true;
					}
				}
				else if (Cursor.Position.X>=Base.ScreenWidth-1)
				{
					if (_FieldTile[(_GridWidth-1), 0, 0].ScreenLoc.X>0)
					{
						_ViewOffset.X -=Change;
						MoveOffset = true;
					}
				}
				if (Cursor.Position.Y==0)
				{
					if (_FieldTile[0, 0, 0].ScreenLoc.Y<Base.ScreenHeight-39)
					{
						_ViewOffset.Y +=Change;
						MoveOffset = true;
					}
				}
				else if (Cursor.Position.Y>=Base.ScreenHeight-1)
				{
					if (_FieldTile[(_GridWidth-1), (_GridHeight-1), 0].ScreenLoc.Y>0)
					{
						_ViewOffset.Y -=Change;					
						MoveOffset = true;
					}
				}	
				// The visible list is rebuilt only when the view actually moved, because
				// SetVisible walks the whole grid.
				if (MoveOffset) SetVisible();
			}
			catch
			{
			}
		}

		/// <summary>
		/// This function cannot be changed as it handles a tile draw order optimization
		/// based on being views from a specific 45 degree isometric angle.
		/// 
		/// A good explanation for why this works can be found on the Wargus website at
		/// http://wargus.sourceforge.net/docs/dataformat/basic.html
		/// </summary>
		public void SetVisible()
		{
			try
			{
				DrawList.Clear();
				// The first pass walks each anti-diagonal that starts on the left column (x = 0, y
				// = i) and steps up-right until it leaves the grid. This covers every diagonal
				// that begins on that column.
				for (i=YTop; i<=YBottom; i++)
				{
					y = i;
					x = 0;
					while (y>=0 && x<=XRight)
					{
						// The five layers are added from 0 to 4, so within a cell the lower layers
						// are drawn before the higher ones.
						for (int k=0; k<=4; k++)
							if (_FieldTile[x,y,k].CheckVisible(_ViewOffset)) DrawList.Add(_FieldTile[x,y,k].TileLoc);					
						x++;
						y--;
					}
				}
				
				// The second pass starts on the bottom row (y = YBottom) from x = 1 and steps
				// up-right. Together with the first pass, every cell is visited once in
				// back-to-front isometric order.
				for (i=XLeft+1; i<=XRight; i++)
				{
					x = i;
					y = YBottom;
					while (x<=XRight && y>=0)
					{	
						for (int k=0; k<=4; k++)
							if (_FieldTile[x,y,k].CheckVisible(_ViewOffset)) DrawList.Add(_FieldTile[x,y,k].TileLoc);
						x++;
						y--;
					}
				}
			}
			catch
			{
			}		
		}

		/// <summary>
		/// Retrieve a unit, based on the tile it's standing on
		/// </summary>
		/// <param name="Tile"></param>
		/// <returns></returns>
		public Unit GetLocalUnit(Vector3I Tile)
		{
			try
			{
				// Returns null for an empty tile. It also returns null for an out-of-range tile,
				// because the exception is caught.
				if (_FieldTile[Tile.X, Tile.Y, Tile.Z].LocalUnitIndex>-1)
					return((Unit)_UnitList[_FieldTile[Tile.X, Tile.Y, Tile.Z].LocalUnitIndex]);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Insert a pirate into the map
		/// </summary>
		/// <param name="NewPirate"></param>
		/// <param name="XLoc"></param>
		/// <param name="YLoc"></param>
		public void InsertPirate(Unit NewPirate, int XLoc, int YLoc)
		{
			// The index is set to the current count before the add, so it equals the unit's
			// position in the list. If the tile refuses the unit, the unit is not added and its
			// index points past the end.
			NewPirate.UnitIndex = _UnitList.Count;
			NewPirate.Tile = new Vector3I(XLoc, YLoc, 0);
			if (_FieldTile[XLoc, YLoc, 0].PirateEnter(NewPirate.UnitIndex))
				_UnitList.Add(NewPirate);
		}
		
		/// <summary>
		/// Add blood splatter to surrounding walls
		/// </summary>
		/// <param name="Tile"></param>
		public void BloodSplatter(Vector3I Tile)
		{
			try
			{
				bool HRight = false, HDown = false;
				if (Tile.X-1>=0)
					if (_FieldTile[Tile.X-1, Tile.Y, Tile.Z].EastTexture>-1)
					HRight = true;
					if (Tile.Y-1>=0)
						if (_FieldTile[Tile.X, Tile.Y-1, Tile.Z].SouthTexture>-1)
						HDown = true;
				// The two base splatters are always possible. A wall on the west neighbour's east
				// side, or on the north neighbour's south side, adds textures for that wall, and
				// having both walls adds two more. Example: both walls present gives 8 choices.
				ArrayList ar = new ArrayList();
				ar.Add(355);
				ar.Add(351);
				if (HRight)
				{
					ar.Add(349);
					ar.Add(352);
				}
				if (HDown)
				{
					ar.Add(348);
					ar.Add(354);
				}
				if (HRight)
					if (HDown)
				{
					ar.Add(350);
					ar.Add(353);
				}
				_FieldTile[Tile.X, Tile.Y, Tile.Z].PrimaryObjectTexture = (int)ar[rand.Next(ar.Count)];
			}
			catch
			{
			}
		}

		/// <summary>
		/// Return the number of ninjas in the party regardless  of if they're alive or dead
		/// </summary>
		/// <returns></returns>
		public int NinjaCount()
		{
			// Counting stops at the first non-party unit. This relies on party members being at
			// the front of the list, which Unpack arranges.
			int NC=0;
			for (int k=0; k<_UnitList.Count; k++) 
			{
				if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Ninja)
					NC++;
				else return NC;
			}
			return NC;
		}

		/// <summary>
		/// Remove all references to the specified script from all map tiles
		/// </summary>
		/// <param name="ScriptName"></param>
		public void RemoveScript(string ScriptName)
		{
			for (int w=0; w<_GridWidth; w++)
				for (int h=0; h<_GridHeight; h++)	
					if (_FieldTile[w, h, 0].StepScript == ScriptName) 
						_FieldTile[w, h, 0].StepScript = "";					
		}

		/// <summary>
		/// Return the level of the lowest level ninja in the party
		/// </summary>
		/// <returns></returns>
		public int PartyLowLevel()
		{
			// Returns 50 when there are no party members.
			int Low = 50;
			for (int k=0; k<_UnitList.Count; k++)
			{
				if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Ninja)
					if (((Unit)_UnitList[k]).Level<Low) Low = ((Unit)_UnitList[k]).Level;
			}
			return Low;
		}

		/// <summary>
		/// Return the level of the highest level ninja in the party
		/// </summary>
		/// <returns></returns>
		public int PartyHighLevel()
		{
			// Returns 0 when there are no party members.
			int High = 0;
			for (int k=0; k<_UnitList.Count; k++)
			{
				if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Ninja)
					if (((Unit)_UnitList[k]).Level>High) High = ((Unit)_UnitList[k]).Level;
			}
			return High;
		}

		/// <summary>
		/// Return the average level of ninjas in the party
		/// </summary>
		/// <returns></returns>
		public int PartyAvgLevel()
		{
			try
			{
				int Cnt=0, LevelSum=0;
				for (int k=0; k<_UnitList.Count; k++)
				{
					if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Ninja) 
					{
						Cnt++;
						LevelSum += ((Unit)_UnitList[k]).Level;
					}
				}
				// Integer division truncates. Example: levels 3, 4 and 4 give 11 / 3 = 3. With no
				// party members the result is 0.
				if (Cnt>0) return LevelSum/Cnt;
			}
			catch
			{
			}
			return 0;
		}

		/// <summary>
		/// Check whether every ninja in the party is dead, and if so either run the
		/// end-of-act script or flag the map to be reloaded.
		/// </summary>
		/// <param name="Script"></param>
		public void CheckDeadNinja(ScriptMaster Script)
		{
			try
			{
				// NCount counts only the leading party members, while DCount counts dead faction-6
				// units anywhere. With no party at all, 0 >= 0 also triggers a reload.
				int NCount = NinjaCount();
				int DCount = 0;
				for (int k=0; k<_UnitList.Count; k++)
					if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Ninja) 
						if (!((Unit)_UnitList[k]).IsAlive()) DCount++;
				if (DCount>=NCount)
				{
					// On this map, the party falling while any faction-4 unit is present ends the
					// act by script instead of reloading.
					if (_MapName == "ACT_1_C.SFM")
					{
						for (int k=0; k<_UnitList.Count; k++)
							if (((Unit)_UnitList[k]).Faction == (int)UnitFaction.Sharkbeard) 
							{
								Script.Execute("END_ACT_1.SFS");
								return;
							}
					}
					_Reload = true;
				}
			}
			catch
			{
			}
		}

		#region Load

		private void LoadMap(string MapName)
		{
			// A missing file leaves the map unchanged, including its previous name and grid.
			if (!File.Exists("./Data/Maps/" + MapName)) return;
			_MapName = MapName;
			StreamReader sr = new StreamReader("./Data/Maps/" + MapName);
			try
			{
				// The header is one skipped line, width, height, rain, storm, night, and the
				// start-script name, one value per line.
				sr.ReadLine();
				_GridWidth = Convert.ToInt32(sr.ReadLine());
				_GridHeight = Convert.ToInt32(sr.ReadLine());
				YBottom = _GridHeight-1;
				XRight = _GridWidth-1;
				XLeft = 0;
				YTop = 0;
				// These go through the properties, so a file with both rain and storm true ends
				// with storm only.
				Rain = Convert.ToBoolean(sr.ReadLine());
				Storm = Convert.ToBoolean(sr.ReadLine());
				Night = Convert.ToBoolean(sr.ReadLine());
				_StartScript = sr.ReadLine();

				// The grid always has five layers. The index k everywhere in this class runs from
				// 0 to 4.
				_FieldTile = new BattlefieldTile[_GridWidth, _GridHeight, 5];
				int iCount = 0;
				// All tiles are built before any are loaded, with k outermost and d innermost.
				// iCount gives each tile a sequential number in that order. The load loop reads
				// the file in the same order, so the two loop orders must match.
				for (int k=0; k<5; k++)
					for (int c=0; c<_GridWidth; c++)
						for (int d=0; d<_GridHeight; d++)
						{
							_FieldTile[c, d, k] = new BattlefieldTile(c,d, k, iCount);	
							iCount++;	
						}				
				for (int k=0; k<5; k++)
					for (int c=0; c<_GridWidth; c++)
						for (int d=0; d<_GridHeight; d++)
							_FieldTile[c,d,k].Load(sr);
				SetColorAdjusts();
			}
			catch
			{
			}
			sr.Close();
		}

		/// <summary>
		/// Sets the shading color for each tile
		/// </summary>
		public void SetColorAdjusts()
		{		
			int Factor = -40;
			for (int k=0; k<5; k++)
			{
				for (int c=0; c<_GridWidth; c++)
				{
					for (int d=0; d<_GridHeight; d++)
					{
						// Night takes priority over rain, and rain over storm. Only one tint
						// applies.
						if (_Night)
						{
							_FieldTile[c,d,k].DownColor = Color.FromArgb(95,95,95);
							_FieldTile[c,d,k].WallColor = Color.FromArgb(95,95,95);		
						}
						else if (_Rain)
						{
							_FieldTile[c,d,k].DownColor = Color.FromArgb(155,155,155);
							_FieldTile[c,d,k].WallColor = Color.FromArgb(155,155,155);
						}
						else if (_Storm)
						{
							_FieldTile[c,d,k].DownColor = Color.FromArgb(135,135,135);
							_FieldTile[c,d,k].WallColor = Color.FromArgb(135,135,135);
						}
					}
				}
			}
			// In clear weather, tiles with an east wall get their ground colour darkened by 40 per
			// channel instead.
			if (!_Night && !_Rain && !_Storm)
				for (int k=0; k<5; k++)
					for (int c=0; c<_GridWidth; c++)
						for (int d=0; d<_GridHeight; d++)
							if (_FieldTile[c, d, k].EastTexture > -1)	
								_FieldTile[c,d,k].AdjustDownColor(Factor, Factor, Factor);
		}

		#endregion

		#region Pathing Functions

		/// <summary>
		/// Store the party in a storage array so it can be refreshed later
		/// </summary>
		/// <returns></returns>
		public ArrayList Pack()
		{
			ArrayList NinjaList = new ArrayList();
			while(_UnitList.Count>0)
			{
				((Unit)_UnitList[0]).HaltAction();
				if (((Unit)_UnitList[0]).Faction == (int)UnitFaction.Ninja)
					NinjaList.Add(_UnitList[0]);
				else 
					UnitStore.Add(_UnitList[0]);
				_UnitList.RemoveAt(0);
			}
			_UnitList = new ArrayList();
			return NinjaList;
		}

		/// <summary>
		/// Reloads the party from a previous load
		/// </summary>
		/// <param name="NinjaList"></param>
		/// <param name="Audio"></param>
		/// <param name="FromStorage"></param>
		public void Unpack(ArrayList NinjaList, SoundManager Audio, bool FromStorage)
		{
			// Party members are added first so they take indices 0 to n-1. NinjaCount and the
			// spawn placement depend on this.
			while(NinjaList.Count>0)
			{
				_UnitList.Add(NinjaList[0]);
				NinjaList.RemoveAt(0);
			}
			if (FromStorage)
			{
				// From storage, each party member is found by the tile that still records its
				// index. Setting x and y to their bounds ends both inner loops after the first
				// match.
				for (int i=0; i<_UnitList.Count; i++)
				{
					for (int x=0; x<_GridWidth; x++)
						for (int y=0; y<_GridHeight; y++)				
							if (_FieldTile[x,y,0].LocalUnitIndex == i)
							{
								((Unit)_UnitList[i]).Tile = new Vector3I(x, y, 0);				
								x = _GridWidth;
								y = _GridHeight;
							}
				}
			}
			else
			{
				for (int i=0; i<_UnitList.Count; i++)
				{
					for (int x=0; x<_GridWidth; x++)
						for (int y=0; y<_GridHeight; y++)				
							if (_FieldTile[x,y,0].NinjaSpawn && _FieldTile[x,y,0].LocalUnitIndex==-1)
							{
								((Unit)_UnitList[i]).Tile = new Vector3I(x, y, 0);
								_FieldTile[x,y,0].PirateEnter(i);				
								x = _GridWidth;
								y = _GridHeight;
							}
				}
			}
			// Stored non-party units follow the party in the list.
			while (UnitStore.Count>0)
			{
				_UnitList.Add(UnitStore[0]);
				UnitStore.RemoveAt(0);
			}
			// The first party member starts selected.
			_SelectedUnitIndex = 0;		
			if (Rain)
				Audio.Rain();
			else if (Storm)
				Audio.Storm();
			else if (!Night)
				Audio.Day();
			else Audio.Night();
		}

		/// <summary>
		/// Creates a path between tiles.  The search gives up after a fixed number of
		/// iterations, so it may fail over longer distances and return null.
		/// </summary>
		/// <param name="OriginLoc"></param>
		/// <param name="TargetLoc"></param>
		/// <returns></returns>
		public ArrayList Pathfind(Vector3I OriginLoc, Vector3I TargetLoc)
		{
			// Only X and Y are range-checked. Z is used as given.
			if (OriginLoc.X<0 || OriginLoc.X>=_GridWidth ||
				OriginLoc.Y<0 || OriginLoc.Y>=_GridHeight ||
				TargetLoc.X<0 || TargetLoc.X>=_GridWidth ||
				TargetLoc.Y<0 || TargetLoc.Y>=_GridHeight) return null;
			// A blocked target, or an out-of-range target, returns null without searching.
			if (_FieldTile[TargetLoc.X, TargetLoc.Y, TargetLoc.Z].Blocked) return null;
			ArrayList OpenList = new ArrayList();
			ArrayList ClosedList = new ArrayList();
			int CurrentG = 0;
			PathNode NewNode = new PathNode(ref OriginLoc, ref OriginLoc, ref TargetLoc, ref CurrentG);
			NodeCheck(ref OriginLoc, ref TargetLoc, ref OpenList, ref ClosedList, ref NewNode.G);
			ClosedList.Add(NewNode);
			// The origin's neighbours are checked before the main loop, so an adjacent target
			// returns at once.
			for (int i=0; i<OpenList.Count; i++) 
			{
				if (((PathNode)OpenList[i]).NodeLoc.Equals(TargetLoc))				
					return TrackParentNodes(ref OriginLoc, OpenList[i] as PathNode, ref ClosedList);				
			}
			try
			{
				// At most 150 expansions are made. Past that, or when the open list empties, the
				// result is null.
				for (int i=0; OpenList.Count>0 && i<150; i++)
				{
					int BestNode = 999999999;
					int j;
					for (j=0; j<OpenList.Count; j++)
						if (((PathNode)OpenList[j]).F < BestNode) BestNode = j;
					PathNode ClosedRef = new PathNode();
					ClosedRef.F = ((PathNode)OpenList[BestNode]).F;
					ClosedRef.G = ((PathNode)OpenList[BestNode]).G;
					ClosedRef.H = ((PathNode)OpenList[BestNode]).H;
					ClosedRef.NodeParent = ((PathNode)OpenList[BestNode]).NodeParent;
					ClosedRef.NodeLoc = ((PathNode)OpenList[BestNode]).NodeLoc;
					ClosedList.Add(ClosedRef);	
					OpenList.RemoveAt(BestNode);
					NodeCheck(ref ClosedRef.NodeLoc, ref TargetLoc, ref OpenList, ref ClosedList, ref ClosedRef.G);
					for (j=0; j<OpenList.Count; j++) 
						if (((PathNode)OpenList[j]).NodeLoc.Equals(TargetLoc))
							return TrackParentNodes(ref OriginLoc, OpenList[j] as PathNode, ref ClosedList);				
				}
			}
			catch
			{
			}
			return null;
		}

		private void NodeCheck(ref Vector3I CurrentLoc, ref Vector3I TargetLoc, ref ArrayList OpenList, ref ArrayList ClosedList, ref int CurrentG)
		{
			// Walls are stored only as east and south edges on each tile. A step east or south
			// checks the current tile, and a step west or north checks the neighbour's wall.
			Vector3I NewLoc = new Vector3I(CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z);
			NewLoc.X++;
			if (NewLoc.X<_GridWidth && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_East && !_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
					AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.Y++;
			if (NewLoc.Y<_GridHeight && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_South && !_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
					AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.X--;
			if (NewLoc.X>=0 && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked_East && !_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
					AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.Y--;
			if (NewLoc.Y>=0 && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked_South && !_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
					AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			// Diagonal steps also require the walls along both orthogonal edges around the corner
			// to be open. A unit therefore cannot slip between two walls meeting at a corner.
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.X++;
			NewLoc.Y--;
			if (NewLoc.X<_GridWidth && NewLoc.Y>=0 && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked_South &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked && 
					!_FieldTile[CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_East &&
					!_FieldTile[CurrentLoc.X, NewLoc.Y, CurrentLoc.Z].Blocked_Southeast)
						AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.X--;
			NewLoc.Y--;
			if (NewLoc.Y>=0 && NewLoc.X>=0 && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[CurrentLoc.X, NewLoc.Y, CurrentLoc.Z].Blocked_South &&
					!_FieldTile[NewLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_East &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked_Southeast &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
						AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.Y++;
			NewLoc.X++;
			if (NewLoc.Y<_GridHeight && NewLoc.X<_GridWidth && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_Southeast &&
					!_FieldTile[NewLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_South &&
					!_FieldTile[CurrentLoc.X, NewLoc.Y, CurrentLoc.Z].Blocked_East &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
						AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
			NewLoc.X = CurrentLoc.X;
			NewLoc.Y = CurrentLoc.Y;
			NewLoc.Z = CurrentLoc.Z;
			NewLoc.X--;
			NewLoc.Y++;
			if (NewLoc.X>=0 && NewLoc.Y<_GridHeight && !TestClosed(ref NewLoc, ref ClosedList))
				if (!_FieldTile[CurrentLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_South &&
					!_FieldTile[NewLoc.X, CurrentLoc.Y, CurrentLoc.Z].Blocked_Southeast &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked_East &&
					!_FieldTile[NewLoc.X, NewLoc.Y, NewLoc.Z].Blocked)
						AddToOpenList(ref NewLoc, ref CurrentLoc, ref TargetLoc, ref CurrentG, ref OpenList);
		}

		private bool TestClosed(ref Vector3I TestVec, ref ArrayList ClosedList)
		{
			// This is a linear scan, so search cost grows with the size of the closed list.
			for (int i=0; i<ClosedList.Count; i++)
				if (((PathNode)ClosedList[i]).NodeLoc.Equals(TestVec)) return true;			
			return false;
		}

		private void AddToOpenList(ref Vector3I Loc, ref Vector3I Parent, ref Vector3I Target, ref int CurrentG, ref ArrayList OpenList)
		{
			int i, add;			
			for (i=0; i<OpenList.Count; i++)
			{
				if (((PathNode)OpenList[i]).NodeLoc.Equals(Loc))
				{
					add = 10;
					// A straight step costs 10 and a diagonal step costs 14, roughly 10 times the
					// square root of 2. An open node is replaced only when the new route is
					// cheaper.
					if (Loc.X!=Parent.X && Loc.Y!=Parent.Y) add = 14;			
					if (((PathNode)OpenList[i]).G > add+CurrentG)			
						OpenList.RemoveAt(i);
					else return;
				}                
			}
			PathNode NewNode = new PathNode(ref Loc, ref Parent, ref Target, ref CurrentG);
			// The open list is kept sorted by ascending F. A new node goes in before the first
			// node whose F is equal or higher.
			for (int j=0; j<OpenList.Count; j++)
			{
				if (((PathNode)OpenList[j]).F >= NewNode.F)
				{
					OpenList.Insert(j,NewNode);
					return;
				}
			}
			OpenList.Add(NewNode);
		}

		/// <summary>
		/// The path is rebuilt by following parent links through the closed list back to the
		/// origin. The list is then reversed, so it runs from the origin to the target, both
		/// included.
		/// </summary>
		private ArrayList TrackParentNodes(ref Vector3I Origin, PathNode EndNode, ref ArrayList ClosedList)
		{
			Vector3I TracVec = EndNode.NodeParent;
			ArrayList ParPath = new ArrayList();
			ParPath.Add(EndNode.NodeLoc);
			while(!TracVec.Equals(Origin))
			{
				for (int i=0; i<ClosedList.Count; i++)
				{
					if (((PathNode)ClosedList[i]).NodeLoc.Equals(TracVec))				
					{
						ParPath.Add(((PathNode)ClosedList[i]).NodeLoc);
						TracVec = ((PathNode)ClosedList[i]).NodeParent;					
					}
				}
			}
			ParPath.Add(Origin);
			ParPath.Reverse();
			return ParPath;
		}		
	
		#endregion

		#region Get/Set

		public bool Pause
		{
			get { return _Pause; }
			set { _Pause = value; }
		}

		/// <summary>
		/// View offset determines where the camera is
		/// </summary>
		public Vector2 ViewOffset
		{
			get{return _ViewOffset;}		
		}

		/// <summary>
		/// All the tiles in the map
		/// </summary>
		public BattlefieldTile[,,] FieldTile
		{
			get{return _FieldTile;}
		}

		/// <summary>
		/// The list of all units in the current map
		/// </summary>
		public ArrayList UnitList
		{
			get{return _UnitList;}		
		}

		/// <summary>
		/// Sets the map to rain
		/// </summary>
		public bool Rain
		{
			get{return _Rain;}	
			// Rain and Storm are mutually exclusive. Setting either one to true clears the other,
			// and setting false clears only that flag.
			set{	
				  _Rain = value;
				  if (_Rain) _Storm = false;
			}
		}

		/// <summary>
		/// Set the map to Storm - Storm and Rain are mutually exclusive, setting one
		/// naturally resets the other.
		/// </summary>
		public bool Storm
		{
			get{return _Storm;}	
			set{_Storm = value;				
				if (_Storm) _Rain = false;}
		}

		/// <summary>
		/// Sets the map to night.
		/// </summary>
		public bool Night
		{
			get{return _Night;}	
			set{_Night = value;}
		}

		/// <summary>
		/// Sets the starting script for the map
		/// </summary>
		public string StartScript
		{
			get{return _StartScript;}		
			set{_StartScript = value;}
		}

		/// <summary>
		/// Holds the filename for the current map
		/// </summary>
		public string Name
		{
			get{return _MapName;}	
			set{_MapName = value;}
		}

		public int GridWidth
		{
			get{return _GridWidth;}
		}

		public int GridHeight
		{
			get{return _GridHeight;}
		}

		public Vector3I PickedTile
		{
			get{return _PickedTile;}
			set{_PickedTile = value;}
		}

		public int SelectedUnit
		{
			get{return _SelectedUnitIndex;}	
			set{
				// Any index outside the unit list stores -1, meaning no selection.
				if (value >= _UnitList.Count || value<0)
					_SelectedUnitIndex = -1;
				else _SelectedUnitIndex = value;
			}
		}
		#endregion
	}
}

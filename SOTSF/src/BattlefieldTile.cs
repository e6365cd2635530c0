/*
 * A tile of the battlefield map that holds eight texture slots, its screen geometry, which unit
 * stands on it and an optional step script. CheckVisible places the tile on screen from a view
 * offset and, for ground-level tiles, rebuilds the four diamond corners that PickTile tests the
 * mouse point against. NinjaEnter or PirateEnter set the occupying unit and UnitExit clears it.
 * Blocked combines that occupancy with the texture slots. Load fills the slots, spawn flag and
 * script from a text stream.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Direct3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace SOTSF
{
	public class BattlefieldTile
	{
		Vector3[] PointList;
		/// <summary>
		/// Eight texture slots where -1 means empty; the properties below map index 0 to the
		/// ground, 1 to south, 2 to east, 3 to the primary object and 4 to 7 to corner overlays.
		/// </summary>
		int[] TextureID;
		Vector2 _ScreenLoc;
		Vector2 _HardLoc;
		Vector3I _TileLoc;
		int _TileID;
		bool _Visible;
		/// <summary>
		/// Index of the unit standing here, or -1 when the tile is free.
		/// </summary>
		int _LocalUnitIndex;
		bool _NinjaSpawn;
		string _StepScript;
		Color _DownColor;
		Color _WallColor;
		int _TempColorAdjust;
		bool _Picked;

		public BattlefieldTile(int X, int Y, int Z, int TileID)
		{
			// Every slot starts empty, so until Load runs DrawTest is false and Blocked is true,
			// because DownTexture is -1.
			TextureID = new int[] {-1, -1, -1, -1, -1, -1, -1, -1};
			PointList = new Vector3[4];
			_TileLoc = new Vector3I(X, Y, Z);
			// Fixed at construction; CheckVisible adds the view offset to it every time it is
			// called.
			_HardLoc = Map.TileToHardLoc(_TileLoc);
			_TileID = TileID;
			_LocalUnitIndex = -1;
			_StepScript = "";
			_DownColor = Color.White;
			_WallColor = Color.White;
		}

		public bool CheckVisible(Vector2 ViewOffset)
		{
			_ScreenLoc.X = ViewOffset.X + _HardLoc.X;
			_ScreenLoc.Y = ViewOffset.Y + _HardLoc.Y;

			// If all eight slots are -1 the tile is hidden at once, and PointList keeps its old
			// corners, which PickTile then ignores.
			for(int i = 0; i < 8; i++)
			{
				if (TextureID[i] > -1)
				{
					break;
				}
				if (i == 7)
				{
					_Visible = false;
					return _Visible; //a tile with nothing on it doesn't need to be checked
				}
			}
			// The view box is padded by one tile width on the left and one tile height at the top,
			// so a ScreenLoc.X of -100 passes and -130 fails.
			if (_ScreenLoc.X > -128 && _ScreenLoc.Y > -39 && _ScreenLoc.X < 1024 && _ScreenLoc.Y < 928)
			{
				_Visible = true;
				// Only ground-level tiles get pick corners, which matches PickTile rejecting any
				// tile with Z above 0.
				if (_TileLoc.Z == 0)
					BuildTilePoints();
			}
			else 
			{
				// Outside the box, visibility depends only on the primary object: IDs 256 to 287
				// get a wider box and IDs 288 to 291 stay visible anywhere.
				if (PrimaryObjectTexture == -1)
					_Visible = false;
				else if (PrimaryObjectTexture >= 256 && PrimaryObjectTexture <= 287) //Check Hamlet Buildings
				{
					if(_ScreenLoc.X > -384 && _ScreenLoc.Y > -39 && _ScreenLoc.X < 1408 && _ScreenLoc.Y < 1280)
					{
						_Visible = true;
						if (_TileLoc.Z == 0)
							BuildTilePoints();
					}
					else
						_Visible = false;
				}
				else if (PrimaryObjectTexture >= 288 && PrimaryObjectTexture <= 291) //Check Trees
				{
					_Visible = true;
					if (_TileLoc.Z == 0)
						BuildTilePoints();
				}
				else
					_Visible = false;
			}
			return _Visible;
		} // End CheckVisible

		//assists in quick picking of tiles
		public void BuildTilePoints() 
		{
			// Corners run top, left, bottom, right of a 128 by 39 diamond; ScreenLoc (100,50)
			// gives (164,50), (100,69.5), (164,89) and (228,69.5).
			PointList[0].X = _ScreenLoc.X + 64; //Desired width / 2
			PointList[0].Y = _ScreenLoc.Y; //top
			PointList[1].X = _ScreenLoc.X; //left
			PointList[1].Y = _ScreenLoc.Y + 19.5F; //Desired height / 2
			PointList[2].X = PointList[0].X; //center _X
			PointList[2].Y = _ScreenLoc.Y + 39; //bottom
			PointList[3].X = _ScreenLoc.X + 128; //right
			PointList[3].Y = PointList[1].Y; //_Y center
		}

		/// <summary>
		/// The diamond is split along its vertical diagonal into triangles 0-1-2 and 0-2-3, and a
		/// point is inside a triangle when it lies on the same side of each edge as the opposite
		/// corner.
		/// </summary>
		public bool PickTile(Vector3 MousePoint)
		{
			if (_TileLoc.Z > 0 || !_Visible || DownTexture == -1)
				_Picked = false;
			else if (SameSide(MousePoint,PointList[0],PointList[1],PointList[2]) && SameSide(MousePoint,PointList[1],PointList[0],PointList[2]) && 
				SameSide(MousePoint,PointList[2],PointList[0],PointList[1]))
				_Picked = true;
			else if (SameSide(MousePoint,PointList[0],PointList[2],PointList[3]) && SameSide(MousePoint,PointList[2],PointList[0],PointList[3]) && 
				SameSide(MousePoint,PointList[3],PointList[0],PointList[2]))
				_Picked = true;
			else
				_Picked = false;
			return _Picked;
		} //End PickTile

		/// <summary>
		/// With all Z values at 0, both cross products point along Z, so a non-negative dot product
		/// means P1 and P2 are on the same side of line AB; a point exactly on an edge also counts.
		/// </summary>
		bool SameSide(Vector3 P1, Vector3 P2, Vector3 A, Vector3 B)
		{
			Vector3 cp1;
			Vector3 cp2;
			//Watch Out!!! args on Vector.Cross are in reverse order from my state space paris
			cp1 = Vector3.Cross(B - A, P1 - A);
			cp2 = Vector3.Cross(B - A, P2 - A);
			if (Vector3.Dot(cp1, cp2) >= 0) //if > then both vectors are in the same direction
				return true;
			return false;
		} //End function SameSide

		/// <summary>
		/// The tile is claimed only if it is free; when it is taken, false is returned and no
		/// script runs.
		/// </summary>
		public bool NinjaEnter(int UnitIndex, ScriptMaster Script)
		{
			if (_LocalUnitIndex == -1)
			{
				_LocalUnitIndex = UnitIndex;
			}
			else
				return false;

			if (_StepScript.Length > 0)
			{
				if (_StepScript.StartsWith("TRANS"))
				{
					// Scripts named with the TRANS prefix are passed to Transition together with
					// this tile's location; all others are run by Execute.
					Script.Transition(_StepScript + ".SFS", _TileLoc);
				}
				else
				{
					Script.Execute(_StepScript + ".SFS");
				}
			}
			return true;
		}

		public bool PirateEnter(int UnitIndex)
		{
			if (_LocalUnitIndex == -1)
			{
				_LocalUnitIndex = UnitIndex;
				return true;
			}
			else
				return false;
		}

		public void UnitExit()
		{
			_LocalUnitIndex = -1;
		}

		public string StepScript
		{ get { return _StepScript; }
			set { _StepScript = value;}}

		public int LocalUnitIndex
		{ get { return _LocalUnitIndex; }}

		public Vector2 ScreenLoc
		{ get { return _ScreenLoc; }}

		public Vector2 HardLoc
		{ get { return _HardLoc; }}

		public Vector3I TileLoc
		{ get { return _TileLoc; }}

		public int TileID
		{ get { return _TileID; }
			set { _TileID = value; }}
		
		public bool Blocked_South
		{ get {return (SouthTexture > -1); }}

		public bool Blocked_East
		{ get { return (EastTexture > -1); }}

		/// <summary>
		/// True when the tile itself is blocked or it has a south or east wall.
		/// </summary>
		public bool Blocked_Southeast
		{ get { return (Blocked || Blocked_East || Blocked_South); }}

		public bool Blocked
		{ get { 
				  // Occupancy, primary object IDs 0 to 347, a missing ground texture or the listed
				  // ground IDs all block movement.
				  if (_LocalUnitIndex > -1)
					  return true; //unit is on world tile
          if (PrimaryObjectTexture > -1 && PrimaryObjectTexture < 348)
            return true;  // Tile has large object on it
				  if (DownTexture == -1 || DownTexture == 3 || DownTexture == 26 || (DownTexture >= 4 && DownTexture <= 15))
					  return true;  // Basically, we can't walk there.
				  return false;
			  }
		}

	  public bool DrawTest()
	  {
		for (int i = 0; i < TextureID.Length; i++)
		{
			if(TextureID[i] > -1)
				return true;
		}
		return false;
	  }

		public int DownTexture
		{ get { return TextureID[0]; }
			set { TextureID[0] = value; }}

		public int SouthTexture
		{ get { return TextureID[1]; }
			set { TextureID[1] = value; }}

		public int EastTexture
		{ get { return TextureID[2]; }
			set { TextureID[2] = value; }}

		public int PrimaryObjectTexture
		{ get { return TextureID[3]; }
			set { TextureID[3] = value; }}

		public int NEOverlay
		{ get { return TextureID[4]; }
			set { TextureID[4] = value; }}

		public int SEOverlay
		{ get { return TextureID[5]; }
			set { TextureID[5] = value; }}

		public int SWOverlay
		{ get { return TextureID[6]; }
			set { TextureID[6] = value; }}

		public int NWOverlay
		{ get { return TextureID[7]; }
			set { TextureID[7] = value; }}

		/// <summary>
		/// This returns the live array, so writes through it change the tile's textures directly.
		/// </summary>
		public int [] InternalTextureID
		{ get { return TextureID; }}

		public bool Visible
		{ get {return _Visible; }
			set { _Visible = value; }}

		public bool NinjaSpawn
		{ get { return _NinjaSpawn; }
			set { _NinjaSpawn = value; }}

		public Color DownColor
		{ get { return _DownColor; }
			set { _DownColor = value; }}

		public Color WallColor
		{ get { return _WallColor; }
			set { _WallColor = value; }}

		public int TempColorAdjust
		{ get { return _TempColorAdjust; }
			set { _TempColorAdjust = value; }}

		public bool Picked
		{ get { return _Picked; }
			set {_Picked = value; }}

		/// <summary>
		/// Each channel is offset, then clamped to 0 to 255, so an R of 250 plus 10 becomes 255;
		/// the rebuilt colour is fully opaque.
		/// </summary>
		public void AdjustDownColor(int RAdjust, int GAdjust, int BAdjust)
		{
			int R, G, B;
			R = _DownColor.R + RAdjust; G = _DownColor.G + GAdjust; B = _DownColor.B + BAdjust;

			if (R > 255)
				R = 255;
			else if (R < 0)
				R = 0;
			if (G > 255)
				G = 255;
			else if (G < 0)
				G = 0;
			if (B > 255)
				B = 255;
			else if (B < 0)
				B = 0;
			_DownColor = Color.FromArgb(R, G, B);
		} //End function AdjustDownColor

		public void AdjustWallColor(int RAdjust, int GAdjust, int BAdjust)
		{
			int R, G, B;
			R = _WallColor.R + RAdjust; G = _WallColor.G + GAdjust; B = _WallColor.B + BAdjust;

			if (R > 255)
				R = 255;
			else if (R < 0)
				R = 0;
			if (G > 255)
				G = 255;
			else if (G < 0)
				G = 0;
			if (B > 255)
				B = 255;
			else if (B < 0)
				B = 0;
			_WallColor = Color.FromArgb(R, G, B);
		} //End function AdjustWallColor

		/// <summary>
		/// Reads ten lines in a fixed order: eight texture IDs, the spawn flag, then the script
		/// name.
		/// </summary>
		public void Load(StreamReader srFile)
		{
			for (int c = 0; c < 8; c++)
			{
				TextureID[c] = Convert.ToInt32(srFile.ReadLine());
			}
			_NinjaSpawn = Convert.ToBoolean(srFile.ReadLine());
			_StepScript = srFile.ReadLine();
		} //End function Load
	
	} //End class BattlefieldTile
}

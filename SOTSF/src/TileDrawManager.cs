/*
 * Draws battlefield tiles in layers from texture sheets kept in one name-keyed hashtable. The
 * constructor loads the textures first, then cuts each sheet into frame rectangles and builds one
 * TileSprite per sheet, some of them set to draw mirrored. DrawGround paints only the ground
 * layer. Draw paints, in order: ground on raised tiles, objects that sit behind the unit, the unit
 * with its shadow and selection marker, objects in front, then two wall faces. Slots in a tile's
 * InternalTextureID pick the frames: 0 is ground, 1 and 2 are walls, 3 is one object, and 4 to 7
 * are ground overlays, with -1 meaning empty.
 */
namespace SOTSF 
{
	#region usings
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using System.Collections;
	#endregion

	public class TileDrawManager
	{
		#region fields
		/// <summary>
		/// Textures keyed by name, filled by LoadTiles and read on every draw; the same table is
		/// handed to AnimationMaster and to each unit's Draw.
		/// </summary>
		Hashtable htTexture;

		//Tile Frame Regions
		//Ground Frame
		Rectangle[] GroundRect;
		//Wall Frame
		Rectangle[] WallRect;
		//Object Frame
		Rectangle[] SmallObjectRect;
		Rectangle[] LargeObjectRect;

		//Drawing Values
		TileSprite tsGround;
		TileSprite tsWall;
		TileSprite tsObject1;
		TileSprite tsObject2;
		TileSprite tsObject3;
		TileSprite tsLargeObject1;
		TileSprite tsLargeObject2;
		TileSprite tsBoat1;
		TileSprite tsBoat2;
		TileSprite tsBoat3;
		TileSprite tsBoat4;

		GraphicsSprite gsSelect;
		AnimationMaster Animation;
		GraphicsSprite gsUnitShadow;
		#endregion

		#region methods
		/// <summary>
		/// Loads the tile, object and projectile textures and cuts the sheets into frames: ground
		/// 128 x 39, walls 64 x 140 on a 1024-wide sheet drawn mirrored, objects 128 x 160 and
		/// large objects 512 x 512.
		/// </summary>
		public TileDrawManager(Device device)
		{
			htTexture = new Hashtable();
			// Textures must be loaded before the sprites below are built, because SetTexture reads
			// each texture's size from this table.
			LoadTiles(device);
			GroundRect = Frames(172, 128, 39, 16);
			WallRect = Frames(16, 64, 140, 16);
			SmallObjectRect = Frames(192, 128, 160, 16);
			LargeObjectRect = Frames(16, 512, 512, 4);

			tsGround = NewTileSprite("GROUND", 1);
			tsWall = NewTileSprite("WALL", -1);
			tsObject1 = NewTileSprite("OBJECTS_1", 1);
			tsObject2 = NewTileSprite("OBJECTS_2", 1);
			tsObject3 = NewTileSprite("OBJECTS_3", 1);
			tsLargeObject1 = NewTileSprite("LARGE_OBJECTS_1", 1);
			tsLargeObject2 = NewTileSprite("LARGE_OBJECTS_2", 1);
			tsBoat1 = NewTileSprite("BOAT_1", 1);
			tsBoat2 = NewTileSprite("BOAT_2", 1);
			tsBoat3 = NewTileSprite("BOAT_3", -1);
			tsBoat4 = NewTileSprite("BOAT_4", -1);

			gsSelect = new GraphicsSprite();
			gsSelect.SetTexture(htTexture, "SELECT");
			gsUnitShadow = new GraphicsSprite();
			gsUnitShadow.SetTexture(htTexture, "UNIT_SHADOW");
			Animation = new AnimationMaster(device, htTexture);
		}

		/// <summary>
		/// An XScale of -1 mirrors the sprite only when it is drawn with DrawScale; DrawNoScale
		/// ignores the scale, but the negative width still shifts placement.
		/// </summary>
		TileSprite NewTileSprite(string TextureName, float XScale)
		{
			TileSprite ts = new TileSprite();
			ts.SetTexture(htTexture, TextureName);
			ts.ScaleBy(XScale, 1);
			return ts;
		}

		/// <summary>
		/// Cuts a sheet into Count equal frames read row by row, so index i sits at column i %
		/// PerRow and row i / PerRow. For the ground sheet, index 20 gives column 4, row 1, which
		/// is the rectangle (512, 39, 128, 39).
		/// </summary>
		static Rectangle[] Frames(int Count, int Width, int Height, int PerRow)
		{
			Rectangle[] r = new Rectangle[Count];
			for(int i = 0; i < Count; i++)
				r[i] = new Rectangle((i % PerRow) * Width, (i / PerRow) * Height, Width, Height);
			return r;
		}

		public void DrawGround(Sprite sprite, BattlefieldTile CurrentTile)
		{
			int[] TextureID = CurrentTile.InternalTextureID;
			Vector2 ScreenLoc = CurrentTile.ScreenLoc;
			Color DownColor = CurrentTile.DownColor;
			
			int TempColorAdjust = CurrentTile.TempColorAdjust;
			// Each channel is raised by TempColorAdjust; Color.FromArgb throws if any sum leaves 0
			// to 255, so the adjustment must keep every channel in range.
			Color DrawColor = Color.FromArgb(DownColor.R + TempColorAdjust,DownColor.G + TempColorAdjust,DownColor.B + TempColorAdjust);
			tsGround.DrawColor = DrawColor;
			tsGround.MoveTo(ScreenLoc);
			// Slot 0 is the base ground frame and must be below 172, the size of GroundRect.
			if(TextureID[0] != -1)
			{
				tsGround.TextureRectangle = GroundRect[TextureID[0]];
				tsGround.DrawNoScale(sprite,htTexture);
			}
			// Overlays in slots 4 to 7 are drawn in four passes by ID group: 12-15, then 4-7, then
			// 8-11, then 168-171. Layering therefore follows the group, not the slot: if slot 4
			// holds 5 and slot 5 holds 13, 13 is drawn first and 5 goes on top. IDs outside these
			// sixteen values are never drawn.
			for(int i = 0; i < 4; i++)
			{
				for(int j = 4;j < 8; j++)
				{
					if(TextureID[j] != -1)
					{
						if((i == 0)&&((TextureID[j] == 15)||(TextureID[j] == 14)||(TextureID[j] == 13)||(TextureID[j] == 12))
							||(i == 1)&&((TextureID[j] == 7)||(TextureID[j] == 6)||(TextureID[j] == 5)||(TextureID[j] == 4))
							||(i == 2)&&((TextureID[j] == 11)||(TextureID[j] == 10)||(TextureID[j] == 9)||(TextureID[j] == 8))
							||(i == 3)&&((TextureID[j] == 171)||(TextureID[j] == 170)||(TextureID[j] == 169)||(TextureID[j] == 168)))
						{
							tsGround.TextureRectangle = GroundRect[TextureID[j]];
							tsGround.DrawNoScale(sprite,htTexture);
						}
					}
				}
			}
		}

		public void Draw(
			Sprite sprite,
			float ElapsedTime,
			BattlefieldTile CurrentTile,
			Vector2 ViewOffset,
            bool Daytime,
			int SelectedUnitIndex,
			ArrayList UnitList,
			SoundManager Audio)
		{
			// The order of the steps below sets the layering, since later draws cover earlier
			// ones.
			int[] TextureID = CurrentTile.InternalTextureID;

			Vector2 ScreenLoc = CurrentTile.ScreenLoc;

			Unit un = null;
			// A LocalUnitIndex above -1 is an index into UnitList.
			if(CurrentTile.LocalUnitIndex > -1)
			{
				un = (Unit)UnitList[CurrentTile.LocalUnitIndex];
			}
			Color DownColor = CurrentTile.DownColor,WallColor = CurrentTile.WallColor;

			int TempColorAdjust = CurrentTile.TempColorAdjust;
			Color DrawColor = Color.FromArgb(DownColor.R + TempColorAdjust,DownColor.G + TempColorAdjust,DownColor.B + TempColorAdjust);
			// Ground is drawn here only for tiles with Z above 0, using DownColor without
			// TempColorAdjust; ground for other tiles comes from DrawGround.
			if(CurrentTile.TileLoc.Z > 0)
			{
				tsGround.DrawColor = DownColor;
				tsGround.MoveTo(ScreenLoc);
				if(TextureID[0] != -1)
				{
					tsGround.TextureRectangle = GroundRect[TextureID[0]];
					tsGround.DrawNoScale(sprite,htTexture);
				}
				for(int i = 0; i < 4; i++)
				{
					for(int j = 4;j < 8; j++)
					{
						if(TextureID[j] != -1)
						{
							if((i == 0)&&((TextureID[j] == 15)||(TextureID[j] == 14)||(TextureID[j] == 13)||(TextureID[j] == 12))
								||(i == 1)&&((TextureID[j] == 7)||(TextureID[j] == 6)||(TextureID[j] == 5)||(TextureID[j] == 4))
								||(i == 2)&&((TextureID[j] == 11)||(TextureID[j] == 10)||(TextureID[j] == 9)||(TextureID[j] == 8))
								||(i == 3)&&((TextureID[j] == 171)||(TextureID[j] == 170)||(TextureID[j] == 169)||(TextureID[j] == 168)))
							{
								tsGround.TextureRectangle = GroundRect[TextureID[j]];
								tsGround.DrawNoScale(sprite,htTexture);
							}
						}
					}
				}
			}
			// Object IDs from 348 up use the third object sheet at frame ID - 292, and are drawn
			// before the unit so the unit covers them. All other objects are drawn after the unit.
			// With 192 frames, such an ID must stay below 484.
			if(TextureID[3] >= 348)
			{
				tsObject3.DrawColor = DrawColor;
				tsObject3.TextureRectangle = SmallObjectRect[TextureID[3] - 292];
				// The 160-tall frame starts 121 above the tile, so its bottom at ScreenLoc.Y + 39
				// matches the bottom of the 39-tall ground frame.
				tsObject3.MoveTo(ScreenLoc.X,ScreenLoc.Y - 121);
				tsObject3.DrawNoScale(sprite,htTexture);
			}
			
			if(un != null)
			{
				if(un.IsAlive())
				{
					if(Daytime)
					{
						gsUnitShadow.MoveTo(un.ScreenLoc(ViewOffset));
						gsUnitShadow.Draw(sprite,htTexture);
					}
					
					// The marker is white for the selected unit; otherwise, on a picked tile, it
					// keeps its default color for a Ninja unit and turns red for any other
					// faction.
					if(un.UnitIndex == SelectedUnitIndex)
					{
						gsSelect.MoveTo(un.ScreenLoc(ViewOffset));
						gsSelect.Draw(sprite,htTexture,Color.White);
					}
					else if(CurrentTile.Picked)
					{
						gsSelect.MoveTo(un.ScreenLoc(ViewOffset));
						if(un.Faction == (int)UnitFaction.Ninja)
						{
							gsSelect.Draw(sprite,htTexture);
						}
						else
						{
							gsSelect.Draw(sprite,htTexture,Color.Red);
						}
					}
				}

				// The unit is drawn whether alive or not; only the shadow and the marker need it
				// alive.
				un.Draw(sprite,ElapsedTime,htTexture,Animation,DownColor,ViewOffset,UnitList,Audio);
			}
			
			if(TextureID[3] != -1)
			{
				// Object ID ranges choose sheet and frame: below 192 gives sheet 1, frame ID;
				// 192-255 gives sheet 2, frame ID - 192; 256-271 and 272-287 give the large
				// sheets, frames 0-15; 288-291 give one boat each; 292-347 gives sheet 3, frame ID
				// - 292. For example, 300 draws frame 8 of sheet 3, the rectangle (1024, 0, 128,
				// 160).
				if(TextureID[3] < 192)
				{
					tsObject1.DrawColor = DrawColor;
					tsObject1.TextureRectangle = SmallObjectRect[TextureID[3]];
					tsObject1.MoveTo(ScreenLoc.X,ScreenLoc.Y - 121);
					tsObject1.DrawNoScale(sprite,htTexture);
				}
				else if(TextureID[3] >= 192 && TextureID[3] <= 255)
				{
					tsObject2.DrawColor = DrawColor;
					tsObject2.TextureRectangle = SmallObjectRect[TextureID[3] - 192];
					tsObject2.MoveTo(ScreenLoc.X,ScreenLoc.Y - 121);
					tsObject2.DrawNoScale(sprite,htTexture);
				}
				else if(TextureID[3] >= 256 && TextureID[3] <= 271)
				{
					tsLargeObject1.DrawColor = DrawColor;
					tsLargeObject1.TextureRectangle = LargeObjectRect[TextureID[3] - 256];
					// The 512 x 512 frames shift 192 left and 473 up; 512 - 473 = 39, so their
					// bottom also lines up with the ground frame's bottom.
					tsLargeObject1.MoveTo(ScreenLoc.X - 192,ScreenLoc.Y - 473);
					tsLargeObject1.DrawNoScale(sprite,htTexture);
				}
				else if(TextureID[3] >= 272 && TextureID[3] <= 287)
				{
					tsLargeObject2.DrawColor = DrawColor;
					tsLargeObject2.TextureRectangle = LargeObjectRect[TextureID[3] - 272];
					tsLargeObject2.MoveTo(ScreenLoc.X - 192,ScreenLoc.Y - 473);
					tsLargeObject2.DrawNoScale(sprite,htTexture);
				}
				else if(TextureID[3] == 288)
				{
					tsBoat1.DrawColor = DrawColor;
					// Boats never set a TextureRectangle, so each draws the whole texture sized by
					// SetTexture.
					tsBoat1.MoveTo(ScreenLoc.X - 512,ScreenLoc.Y - 1500);
					tsBoat1.DrawScale(sprite,htTexture);
				}
				else if(TextureID[3] == 289)
				{
					tsBoat2.DrawColor = DrawColor;
					tsBoat2.MoveTo(ScreenLoc.X - 512,ScreenLoc.Y - 1500);
					tsBoat2.DrawScale(sprite,htTexture);
				}
				else if(TextureID[3] == 290)
				{
					tsBoat3.DrawColor = DrawColor;
					// Boats 3 and 4 are mirrored, and a mirrored DrawScale puts the right edge at
					// the given X. Their right edge therefore lands at ScreenLoc.X + 512, matching
					// the left edge of boats 1 and 2 at ScreenLoc.X - 512.
					tsBoat3.MoveTo(ScreenLoc.X + 512,ScreenLoc.Y - 1500);
					tsBoat3.DrawScale(sprite,htTexture);
				}
				else if(TextureID[3] == 291)
				{
					tsBoat4.DrawColor = DrawColor;
					tsBoat4.MoveTo(ScreenLoc.X + 512,ScreenLoc.Y - 1500);
					tsBoat4.DrawScale(sprite,htTexture);
				}
				else if(TextureID[3] >= 292 && TextureID[3] <= 347)
				{
					tsObject3.DrawColor = DrawColor;
					tsObject3.TextureRectangle = SmallObjectRect[TextureID[3] - 292];
					tsObject3.MoveTo(ScreenLoc.X,ScreenLoc.Y - 121);
					tsObject3.DrawNoScale(sprite,htTexture);
				}
			}

			if(TextureID[1] != -1)
			{
				tsWall.DrawColor = WallColor;
				tsWall.TextureRectangle = WallRect[TextureID[1]];
				// tsWall has a negative width, so this unscaled draw puts the frame's left edge
				// one full sheet width left of the given X; with the 1024-wide sheet, that is
				// ScreenLoc.X.
				tsWall.MoveTo(ScreenLoc.X + 1024,ScreenLoc.Y - 101);
				tsWall.DrawNoScale(sprite,htTexture);
			}
			if(TextureID[2] != -1)
			{
				tsWall.DrawColor = WallColor;
				tsWall.TextureRectangle = WallRect[TextureID[2]];
				tsWall.MoveTo(ScreenLoc.X + 128,ScreenLoc.Y - 101);
				// This draw is mirrored, so DrawScale puts the right edge at the given X and the
				// 64-wide face spans ScreenLoc.X + 64 to ScreenLoc.X + 128.
				tsWall.DrawScale(sprite,htTexture);
			}
		}

		/// <summary>
		/// Fills htTexture with the object and tile sheets; every name the constructor asks for
		/// must be among those loaded.
		/// </summary>
		void LoadTiles(Device device)
		{	
			//Object Sprite Sheet
			ResourceManager.TextureMaster.LoadObjects(device,htTexture,"t3F1 15 pr0p3r1Y");
			ResourceManager.TextureMaster.LoadTileTextures(device,htTexture,"t3F1 15 pr0p3r1Y");
		}
		#endregion

		#region accessors
		/// <summary>
		/// Returns the shared table itself, so changes made through it reach every sprite here.
		/// </summary>
		public Hashtable Textures
		{
			get
			{
				return htTexture;
			}
		}
		#endregion
	}
}

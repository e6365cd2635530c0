/*
 * Moves one unit by a single tile over one second, or half a second when bursting, one frame at a
 * time through ProcessMove. The first call puts the unit on its start tile. Each call then
 * advances the walk animation and slides the unit's screen position along a fixed per-second
 * vector. At the halfway point the end tile is asked to accept the unit. If it does, the unit
 * leaves the start tile and its tile location switches; if not, the unit snaps back and the event
 * ends on the next call.
 */
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	public partial class MoveEvent : TimeEvent
	{
		private int _UnitIndex;
		private Vector3I _StartTile;
		private Vector3I _EndTile;
		private Vector2 _StartTileCenter;
		private Vector2 _EndTileCenter;
		
		private bool PastMidpoint;
		private Vector2 _ChangePerSecond;
		
		private bool _HoldMove = false;
		private bool _Burst = false;
		private bool _Improved_Burst = false;

		public MoveEvent(Vector3I Start, Vector3I End, int UnitIndex, bool Burst, bool ImprovedBurst)
		{
			_StartTile = Start;
			_EndTile = End;
			_UnitIndex = UnitIndex;
			_Burst = Burst;
			_Improved_Burst = ImprovedBurst;
			_StartTileCenter = Map.TileToHardLoc(Start);
			_EndTileCenter = Map.TileToHardLoc(End);
			SetTileSpeed();
		}

		/// <summary>
		/// A step takes one second, half a second when bursting, to cover the tile centres.
		/// </summary>
		private void SetTileSpeed()
		{
			_SecondsLong = _Burst ? 0.5f : 1.0f;
			_ChangePerSecond.X = (_EndTileCenter.X - _StartTileCenter.X) / _SecondsLong;
			_ChangePerSecond.Y = (_EndTileCenter.Y - _StartTileCenter.Y) / _SecondsLong;
		}

		/// <summary>
		/// Returns the walk animation's next cell, or -1 once the event is over. The ref arguments
		/// are the unit's own state and are updated in place.
		/// </summary>
		public int ProcessMove(float ElapsedTime, ref Vector3I TileLoc, ref Vector2 HardLoc, ref int EntityFacing, Map CurrentMap,
			int Faction, ScriptMaster Script, AnimationEvent Walk, ref int Energy)
		{
			if (_SecondsPast > _SecondsLong)
			{
				return -1; //Finish Event
			}
			else if (_SecondsPast == 0.0f)
			{
				SetupEntity(ref HardLoc, ref TileLoc, ref EntityFacing, CurrentMap.FieldTile);

				if (_Burst)
				{
					Walk.SecondsLong = 0.5f;

					if (Faction == (int)UnitFaction.Ninja && !_Improved_Burst)
					{
						// A ninja without the improved burst needs 5 energy to burst. With less,
						// the step falls back to normal speed, and the per-second change is
						// recomputed for the longer step.
						if (Energy < 5)
						{
							_Burst = false;
							Walk.SecondsLong = 1.0f;

							SetTileSpeed();
						}
					}
				}
				else
				{
					Walk.SecondsLong = 1.0f;
				}
			}

			int i = Walk.GetNextCell(ElapsedTime);
			if (i == -1)
			{
				i = Walk.Restart();
			}

			_SecondsPast += ElapsedTime;

			_HoldMove = false;

			// PastMidpoint makes the tile handover happen once per step. For example, a normal
			// step run in 0.3 s frames reaches the check at 0.6 s.
			if (!PastMidpoint && _SecondsPast >= (_SecondsLong / 2))
			{
				//Perform Midpoint Move Calculations
				if (Faction == (int)UnitFaction.Ninja) //Ninja
				{
					_HoldMove = !CurrentMap.FieldTile[_EndTile.X, _EndTile.Y, _EndTile.Z].NinjaEnter(_UnitIndex, Script);
				}
				else //Pirate
				{
					_HoldMove = !CurrentMap.FieldTile[_EndTile.X, _EndTile.Y, _EndTile.Z].PirateEnter(_UnitIndex);
				}

				if (!_HoldMove)
				{
					CurrentMap.FieldTile[_StartTile.X, _StartTile.Y, _StartTile.Z].UnitExit();
					if (CurrentMap.Night)
					{
						SetUnitNightLight(CurrentMap);
					}

					TileLoc = _EndTile;
					PastMidpoint = true;

				}
				else
				{
					// Pushing the elapsed time past the length makes the next call return -1.
					_SecondsPast = _SecondsLong + 1.0f;
				}

				if (Faction == (int)UnitFaction.Ninja)
				{
					if (_Burst)
					{
						if (!_Improved_Burst)
						{
							Energy -= 5;
						}
					}
				}
			}

			if (!_HoldMove)
			{
				if (_SecondsPast <= _SecondsLong)
				{
					// Example: tile centres 64 apart in X, over a 1 s step, give 64 per second, so
					// a 0.25 s frame moves the unit 16.
					HardLoc.X = HardLoc.X + (_ChangePerSecond.X * ElapsedTime);
					HardLoc.Y = HardLoc.Y + (_ChangePerSecond.Y * ElapsedTime);
				}
				else
				{
					// The last frame overshoots, so the position is pinned to the end centre.
					HardLoc = _EndTileCenter;
				}
			}
			else
			{
				HardLoc = _StartTileCenter;
			}

			return i;
		}

		public void SetupEntity(ref Vector2 HardLoc, ref Vector3I TileLoc, ref int EntityFacing, BattlefieldTile[,,] FieldTile)
		{
			// If the start tile holds no unit, it is claimed for this unit before the move begins.
			if (FieldTile[_StartTile.X, _StartTile.Y, _StartTile.Z].LocalUnitIndex == -1)
			{
				FieldTile[_StartTile.X, _StartTile.Y, _StartTile.Z].PirateEnter(_UnitIndex);
			}
			
			HardLoc = _StartTileCenter;
			TileLoc = _StartTile;
			EntityFacing = World.GetFacingBetweenTiles(_StartTile, _EndTile);
		}

		/// <summary>
		/// At night a moving unit carries its light: ground tiles within two steps of the end tile
		/// are brightened by up to 40, kept within 255, and those left behind go dark again.
		/// </summary>
		private void SetUnitNightLight(Map CurrentMap)
		{
			for (int x = 0; x < CurrentMap.GridWidth; x++)
				for (int y = 0; y < CurrentMap.GridHeight; y++)
				{
					BattlefieldTile Tile = CurrentMap.FieldTile[x, y, 0];
					// Only ground-layer tiles are scanned. A tile near both ends keeps its light,
					// because the start test sits in the else branch. Example: a brightest channel
					// of 230 gives min(40, 25) = 25.
					if (World.DistanceBetweenTiles(_EndTile, Tile.TileLoc) <= 2)
						Tile.TempColorAdjust = System.Math.Min(40, 255 - System.Math.Max(Tile.DownColor.R, System.Math.Max(Tile.DownColor.G, Tile.DownColor.B)));
					else if (World.DistanceBetweenTiles(_StartTile, Tile.TileLoc) <= 2)
						Tile.TempColorAdjust = 0;
				}
		}

		public bool HoldMove
		{
			set
			{
				_HoldMove = value;
			}
			get
			{
				return _HoldMove;
			}
		}
	}
}

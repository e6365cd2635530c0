using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	/// <summary>
	/// One fighter on the map. Per frame, ProcessAction picks one animation cell and Draw renders
	/// it; per tick, Heartbeat runs regeneration and combat choices. Faction 6 is the player side;
	/// every other faction is NPC.
	/// </summary>
	public class Unit
	{
		//defines
		public const int XPBase = 500; //How much it takes for each level up.  Thus base length of quest chain for one character.
		
		//Unit Stats
		private string _Name;
		private int _UnitIndex;
		private int _Faction;
		private int _Level;
		private int _XP;
		private int _Energy;
		private int _Health;
		private int _MaxHealth;
		private int _Strength;
		private int _Stamina; //each point gives 5 health, 5 health per level
		private int _Mental;
		private int _Agility;
		/// <summary>
		/// Several rules depend on these codes: IsAlive is false only for -1 and 0; 3 blocks
		/// actions and reactions; 2 draws translucent.
		/// </summary>
		private int _Status; //-1:Dead, 0:Dying, 1:Active, 2:Cloaked, 3:Stunned
		private int _AIState; //different by Faction
		private int _Facing;
		private Vector3I _Tile;
		/// <summary>
		/// Pixel position on the field, while _Tile is the grid cell. Targeting distance uses this;
		/// attack and chase range use tiles.
		/// </summary>
		private Vector2 _HardLoc; //only touched by move cycles
		
		//Combat Data
		private AttackEvent CurrentAttack;
		private AnimationEvent Stance;
		private AnimationEvent Walk;
		private AnimationEvent Hit;
		private AnimationEvent Dodge;
		private AnimationEvent Stunned;
		private AnimationEvent UnitLevelUp;
		private AnimationEvent Die;
		/// <summary>
		/// Tiles still to walk. Each is turned into a MoveEvent only once the moves already in
		/// arMoveEvent have finished.
		/// </summary>
		private ArrayList arMovePathfind;
		private ArrayList arMoveEvent;
		private ArrayList KnownFeat;
		/// <summary>
		/// Attacks waiting for CurrentAttack to finish and _AttackRT to reach zero. Heartbeat takes
		/// them off the front.
		/// </summary>
		private ArrayList AttackBuffer;
		//general
		private int _DrawCell;
		private GraphicsSprite gsHealthBar;
		private GraphicsSprite gsEnergyBar;
		private GraphicsSprite gsAttackRTBar;
		private ArrayList arProjectile;
		private string _DeathScript;
		private string _InteractScript;
		
		//Data
		private bool _TryHit;
		private bool _TryStealth;
		private bool _TryDodge;
		private bool _TryLevelUp;
		private float _StunLength;
		private int _StatPoints, _FeatPicks;
		private int _AttackRT, _MaxAttackRT;
		private int _TargetIndex;
		private bool _BurstMove;
		
		//misc Timers
		private float _LastPatrol;
		/// <summary>
		/// Time left before a dead unit disappears. At 25 or below zero, Draw and most of
		/// ProcessAction stop; Refresh sets it to 25.
		/// </summary>
		private float _DeadTimer;
		
		//Player Stuff
		private UnitTab CharacterTab;
		
		/// <summary>
		/// Stance and Walk use cells 0-59, below every faction's Hit range. The other animations
		/// get defaults here, since the Faction setter leaves some of them unset for 4 and 5.
		/// </summary>
		public Unit()
		{
			arMovePathfind = new ArrayList();
			arMoveEvent = new ArrayList();
			KnownFeat = new ArrayList();
			AttackBuffer = new ArrayList();
			arProjectile = new ArrayList();
			Stance = new AnimationEvent(0, 29, 1f);
			Walk = new AnimationEvent(30, 59, 1f);
			Hit = new AnimationEvent(0, 29, 0.36f);
			Dodge = new AnimationEvent(0, 29, 0.66f);
			Stunned = new AnimationEvent(0, 29, 1f);
			UnitLevelUp = new AnimationEvent(1000, 1060, 2f);
			Die = new AnimationEvent(0, 29, 1f);
			_DeathScript = "";
			_Status = (int)UnitStatus.Normal;
			_TargetIndex = -1;
			_DeadTimer = 25;
			_MaxAttackRT = 3;
		}
		
		//methods
		public void Draw(Sprite sprite, float ElapsedTime, Hashtable htTexture, AnimationMaster Animation, Color DrawColor, Vector2 ViewOffset, ArrayList UnitList, SoundManager Audio)
		{
			// A unit whose dead timer has run out is not drawn at all, and neither are its
			// projectiles.
			if(_DeadTimer <= 0)
				return;
			
			//draw projectiles
			for(int a = 0; a < arProjectile.Count; a++)
				((ProjectileEvent)arProjectile[a]).Draw(sprite, htTexture);
			
			
			if(_DrawCell != -1) //Draw On Screen
			{
				// Cloaked units draw with alpha 150 of 255, so they stay partly visible.
				if(_Status != (int)UnitStatus.Stealth) //normal drawing
					Animation.Draw(sprite, DrawColor, _DrawCell, _Facing, _Faction, _HardLoc, ViewOffset);
				else	//Cloaked drawing
					Animation.Draw (sprite, Color.FromArgb(150, DrawColor), _DrawCell, _Facing, _Faction, _HardLoc, ViewOffset);
			}
		}
		
		public void DrawTab(int X, int Y, Sprite sprite, Hashtable htGUITexture, Map CurrentMap)
		{
			// Only player units get a tab. It is created on the first draw and drawn from the next
			// one, so it is missing for one frame.
			if(_Faction == (int)UnitFaction.Ninja) //Draw Player Characters Tab Stuff
			{
				if(CharacterTab != null)
					CharacterTab.Draw(X, Y, sprite, htGUITexture, CurrentMap);
				else
					CharacterTab = new UnitTab(_UnitIndex, htGUITexture);
			}
		}
		
		public bool PickTabs(Map CurrentMap)
		{
			if(CharacterTab != null) //Simulate Tab
				return CharacterTab.PickTab(CurrentMap);
			
			return false;
		}
		
		public bool LeftClickTab(Map CurrentMap)
		{
			if(CharacterTab != null) //Simulate Tab within Unit.Draw()
				return CharacterTab.LeftClick(CurrentMap);
			
			return false;
		}
		
		public bool RightClickTab(Map CurrentMap)
		{
			if(CharacterTab != null) //Simulate Tab within Unit.Draw()
				return CharacterTab.RightClick(CurrentMap);
			
			return false;
		}
		
		/// <summary>
		/// Runs once per frame. Projectiles move first, then the unit's state picks _DrawCell. The
		/// priority is death, dying, stun, moves, pathfinding, attack, hit, dodge, level-up, and
		/// finally stance. Each stage returns as soon as it yields a cell, so lower stages wait.
		/// </summary>
		public void ProcessAction(Sprite sprite, float ElapsedTime, ArrayList TextEvents, ScriptMaster Script, Map CurrentMap, SoundManager Audio, Hashtable htTexture)
		{
			//process projectiles regardless of DeadTimer status
			for(int a = 0; a < arProjectile.Count; a++)
			{
				//if projectile has stopped, remove it
				if(!((ProjectileEvent)arProjectile[a]).Process(sprite, ElapsedTime, CurrentMap.ViewOffset, CurrentMap.UnitList, htTexture, Audio))
				{
					// Step the index back so the entry that slid into slot a is not skipped.
					arProjectile.RemoveAt(a);
					a--;
				}
			}
			
			//if not visible, don't process anything else
			if(_DeadTimer <= 0)
				return;
			
			
			//See if Unit should die
			if(_Status != (int)UnitStatus.Dead && _Health <= 0 && _Status != (int)UnitStatus.Dying)
				KillUnit(CurrentMap);
			
			//continue
			_DrawCell = -1;
			
			//Get HardLoc if in limbo
			if(_HardLoc.Equals(null) || _Tile.Equals(null))
			{
				if(arMoveEvent.Count > 0)
					((MoveEvent)arMoveEvent[0]).SetupEntity(ref _HardLoc, ref _Tile, ref _Facing, CurrentMap.FieldTile);
				else return;
			}
			
			//If Dead
			if(_Status == (int)UnitStatus.Dead)
			{
				if(_DeadTimer > 0)
				{
					_DeadTimer -= ElapsedTime;
					if(_DeadTimer <= 0)
					{
						if(_Faction != (int)UnitFaction.Ninja)
							CurrentMap.FieldTile[_Tile.X, _Tile.Y, _Tile.Z].UnitExit();
						else
						{
							Refresh ();
							Energy = 1;
							Health = 1;
						}
					}
				}
				
				// Dead units keep showing the last frame of the death animation.
				_DrawCell = Die.EndCell;
				return;
			}
			
			//Dying...not dead yet
			if(_Status == (int)UnitStatus.Dying)
			{
				_DrawCell = Die.GetNextCell(ElapsedTime);
				
				// The death animation has ended. XP, target release and the death script run here
				// exactly once, and _Status becomes -1 so this branch is not entered again.
				if(_DrawCell == -1)
				{
					DeathCheck(CurrentMap, TextEvents, Script);
					_Status = (int)UnitStatus.Dead;
					_DrawCell = Die.EndCell;
					
					//Check special script
					Script.Execute(_DeathScript);
				}
				
				return;
			}
			
			//if stunned, tick till its over, thenm switch state to active
			if(_Status == (int)UnitStatus.Stunned)
			{
				// When stun time has run out, control falls through to normal processing in the
				// same frame.
				if(_StunLength <= 0)
					_Status = (int)UnitStatus.Normal;
				else
				{
					_DrawCell = Stunned.GetNextCell(ElapsedTime);
					_StunLength -= ElapsedTime;
					
					// The stun animation loops for as long as the stun lasts.
					if(_DrawCell == -1)
						_DrawCell = Stunned.Restart();
					
					return;
				}
			}
			
			//If Alive	
			//Process current MoveEvent
			if(_DrawCell == -1)
			{
				// A finished MoveEvent returns -1 and is dropped, so several short moves can
				// finish in one frame without an idle frame between them.
				while(arMoveEvent.Count > 0 && _DrawCell == -1)
				{
					_DrawCell = ((MoveEvent)arMoveEvent[0]).ProcessMove(ElapsedTime, ref _Tile, ref _HardLoc, ref _Facing, CurrentMap, _Faction, Script, Walk, ref _Energy);
					if(_DrawCell == -1)
						arMoveEvent.RemoveAt(0);
				} //end while loop
			}
			else return;
			
			//Process Pathfind if MoveEvents are all gone
			if(_DrawCell == -1)
			{
				//Pathfind
				while(arMovePathfind.Count > 0 && _DrawCell == -1)
				{
					// Each queued tile becomes one MoveEvent starting from the current tile. Only
					// one is started per loop pass, and it is taken off the pathfind list right
					// away.
					arMoveEvent.Add(new MoveEvent(_Tile, (Vector3I)arMovePathfind[0], _UnitIndex, _BurstMove, HasFeat((int)NinjaFeat.Improved_Burst)));
					_DrawCell = ((MoveEvent)arMoveEvent[0]).ProcessMove(ElapsedTime, ref _Tile, ref _HardLoc, ref _Facing, CurrentMap, _Faction, Script, Walk, ref _Energy);
					arMovePathfind.RemoveAt(0);
				} //end while loop
			}
			else return;
			
			if(_DrawCell == -1)
			{
				if(CurrentAttack != null)
				{
					_DrawCell = CurrentAttack.ProcessAttack(ElapsedTime, CurrentMap.UnitList, TextEvents, Audio, CurrentMap);
					if(_DrawCell == -1)
						CurrentAttack = null;
					else return;
				}
			}
			else return;


			//Process Hit Animation
			if(_TryHit)
			{
				_DrawCell = Hit.GetNextCell(ElapsedTime);
				if(_DrawCell == -1)
					_TryHit = false;
				else return;
			}
			
			//Process Dodge Animation
			if(_TryDodge)
			{
				_DrawCell = Dodge.GetNextCell(ElapsedTime);
				if(_DrawCell == -1)
					_TryDodge = false;
				else return;
			}
			
			//Process LevelUp Animation
			if(_TryLevelUp)
			{
				_DrawCell = UnitLevelUp.GetNextCell(ElapsedTime);
				if(_DrawCell == -1)
					_TryLevelUp = false;
				else return;
			}
			
			//Only have to deal with the stealth logic here
			if(_TryStealth)
			{
				// A stealth request is used up whether or not there is enough energy for it.
				_TryStealth = false; //only run this command once per instance
				
				// Cloaking costs 15 energy and needs at least that much; with less, the request is
				// dropped.
				if(_Energy >= 15) //see if enough energy left
				{
					_Status = (int)UnitStatus.Stealth;
					Energy -= 15;
				}
			}
			
			//Process Stance
			if(_DrawCell == -1)
			{
				// The idle stance loops and is the fallback, so every frame of a living unit gets
				// a cell.
				_DrawCell = Stance.GetNextCell(ElapsedTime);
				if(_DrawCell == -1)
					_DrawCell = Stance.Restart();
			}
		}
		
		public bool IsVisible(BattlefieldTile[,,] Field)
		{
			return Field[_Tile.X, _Tile.Y, _Tile.Z].Visible;
		}
		
		/// <summary>
		/// Called once when the death animation ends. It stops this unit's actions, then hands out
		/// or removes XP, then frees everyone who was targeting it.
		/// </summary>
		public void DeathCheck(Map CurrentMap, ArrayList TextEvents, ScriptMaster Script)
		{
			HaltAction();
			
			//Ninjas
			if(_Faction == (int)UnitFaction.Ninja)
			{
				CurrentMap.CheckDeadNinja(Script);
				// Player deaths cost 300 XP, except on maps whose names start with ACT_1.
				if(!CurrentMap.Name.StartsWith("ACT_1"))
					AwardExperience(-300, TextEvents);
			} //Award Experience to Player Units
			else
			{
				//Count num valid
				int NumAlive = 0;
				int TotalNinjaLevel = 0;
				
				for(int a = 0; a < CurrentMap.UnitList.Count; a++)
				{
					// UnitList must hold all faction-6 units first; the loop stops at the first
					// unit of another faction.
					if(((Unit)CurrentMap.UnitList[a]).Faction != (int)UnitFaction.Ninja)
						break;
					
					//Only award to those still alive, and targeted on this unit
					if(((Unit)CurrentMap.UnitList[a]).IsAlive() && ((Unit)CurrentMap.UnitList[a]).TargetIndex == _UnitIndex)
					{
						NumAlive++;
						TotalNinjaLevel += ((Unit)CurrentMap.UnitList[a]).Level;
					}
				}
				
				//if any ninjas are eligible
				if(NumAlive > 0)
				{
					// Integer average of the eligible killers' levels, at least 1.
					int AvgNinjaLV = TotalNinjaLevel / NumAlive;
					if(AvgNinjaLV <= 0)
						AvgNinjaLV = 1;
					
					//base XP award of 200, +15 per level higher they are, +15 per level lower they are
					int XPAward = 200 + ((_Level - AvgNinjaLV) * 15) + CurrentMap.rand.Next(11);

					//Lower per Ninja
					XPAward /= NumAlive;
					
					//award
					for(int a = 0; a < CurrentMap.UnitList.Count; a++)
					{
						if(((Unit)CurrentMap.UnitList[a]).Faction != (int)UnitFaction.Ninja)
							break;
						
						//Only award to those still alive, and targeted on this unit
						if(((Unit)CurrentMap.UnitList[a]).IsAlive() && ((Unit)CurrentMap.UnitList[a]).TargetIndex == _UnitIndex)
							((Unit)CurrentMap.UnitList[a]).AwardExperience(XPAward, TextEvents);
					}
				}
			}
			
			//Reset TargetIndex of all Units attacking this unit
			for(int a = 0; a < CurrentMap.UnitList.Count; a++)
			{
				// Each attacker clears its target and looks for a new one right away.
				if(((Unit)CurrentMap.UnitList[a]).TargetIndex == _UnitIndex)
				{
					((Unit)CurrentMap.UnitList[a]).TargetDied(CurrentMap);
				}
			}
		}
		
		public void TargetDied(Map CurrentMap)
		{
			TargetIndex = -1;
			FindCombatTarget(CurrentMap);
		}
		
		/// <summary>
		/// One game tick. Energy and health regenerate, the attack cooldown counts down, and an
		/// idle unit picks its next combat step.
		/// </summary>
		public void Heartbeat(Map CurrentMap, float ElapsedTime) //This pushes the time forward
		{
			//see if can give action, if not award empty heartbeat
			if(!IsAlive() && _Status != (int)UnitStatus.Stunned)
				return;
			
			//Energy Restore
			if(_Energy < 100)
			{
				Energy += 1;
				if(HasFeat((int)NinjaFeat.Improved_Energy_Regeneration)) //+1 if has feat
					Energy += 1;
				if(_TargetIndex == -1) //+1 if not in combat
					Energy += 1;
			}
			
			//Health Restore
			if(_Health < _MaxHealth && _TargetIndex == -1)
			{
				Health += 1;
				if(HasFeat((int)NinjaFeat.Improved_Health_Regeneration))
					Health += 1;
			}
			
			//check for Neg Energy
			if(_Energy < 0)
				Energy = 0;
			
			//dec attack RateTime
			if(_AttackRT > 0)
				_AttackRT--;
			
			//Npc AI Routine, (Player Not Using AI)
			//if not busy
			if(CanGiveAction() && CurrentAttack == null)
			{
				//if Targeted, Attack
				if(_TargetIndex > -1)
				{
					// Buffered attacks go first. The decide methods only run when the buffer is
					// empty, and only when the cooldown is over.
					if(_AttackRT == 0)
					{
						if(AttackBuffer.Count > 0)
						{
							CurrentAttack = (AttackEvent)AttackBuffer[0];
							AttackBuffer.RemoveAt(0);
							_AttackRT = _MaxAttackRT;
							// Face the target each time a buffered attack starts, since the target
							// may have moved while it waited.
							_Facing = World.GetFacingBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile);
						}
						else if(_Faction == (int)UnitFaction.Ninja)
							DecidePlayerCombatAction(CurrentMap);
						else
							DecideNPCCombatAction(CurrentMap);
					}
				} //If not targeted Look for Enemies
				else if(_Faction != (int)UnitFaction.Ninja)
				{
					// Player units never search for targets here; they only pick one up through a
					// hit, a dodge or a target's death.
					if(FindCombatTarget(CurrentMap) == -1)
					{
						//Do metronome cycle, Patrol or Wander
						if(_AIState == (int)UnitAIState.Patrol)
							Patrol(CurrentMap, ElapsedTime);
						else
							Wander(CurrentMap, ElapsedTime);
						
						return; //No target found
					}
					else //Found target, so decide attack
						DecideNPCCombatAction(CurrentMap);
				}
			}
		}
		
		/// <summary>
		/// Used for respawn: full health, 100 energy, a new dead timer and cleared queues and
		/// animations.
		/// </summary>
		public void Refresh()
		{
			_Status = (int)UnitStatus.Normal;
			Health = _MaxHealth;
			Energy = 100;
			_DeadTimer = 25;
			// HaltAction also sets TargetIndex to -1, so a refreshed unit is out of combat.
			HaltAction();
		}
		
		public void HaltAction()
		{
			_BurstMove = false;
			_TryHit = false;
			_TryStealth = false;
			_TryDodge = false;
			_TryLevelUp = false;
			
			//Targeting
			TargetIndex = -1;
			
			//Halt MoveEvents
			arProjectile.Clear();
			AttackBuffer.Clear();
			CurrentAttack = null;
			arMoveEvent.Clear();
			arMovePathfind.Clear();
			AttackBuffer.Clear();
			
			//Restart All Animations
			Stance.Restart();
			Hit.Restart();
			Dodge.Restart();
			Stunned.Restart();
			UnitLevelUp.Restart();
			Die.Restart();
		}
		
		/// <summary>
		/// Timer is 5..14 divided by 60. The target is 5..24 tiles off on each axis, clamped to the
		/// grid. Paths are set without burst movement.
		/// </summary>
		private void Patrol(Map CurrentMap, float ElapsedTime)
		{
			//tick timer
			_LastPatrol -= ElapsedTime;
			
			//return if not ready
			if(_LastPatrol >= 0)
				return;
			
			//Reset Timer
			_LastPatrol = CurrentMap.rand.Next(10) + 5;
			// Ticks are counted in the same unit as ElapsedTime.
			_LastPatrol /= 60f;
			
			//find random tile near pathfind, path to that tile if able with burstmove
			Vector3I tile = _Tile;
			if(CurrentMap.rand.Next(2) == 0)
				tile.X -= (CurrentMap.rand.Next(20) + 5);
			else tile.X += (CurrentMap.rand.Next(20) + 5);
			
			if(CurrentMap.rand.Next(2) == 0)
				tile.Y -= (CurrentMap.rand.Next(20) + 5);
			else tile.Y += (CurrentMap.rand.Next(20) + 5);
			
			if(tile.X < 0)
				tile.X = 0;
			else if(tile.X >= CurrentMap.GridWidth)
				tile.X = CurrentMap.GridWidth - 1;

			if(tile.Y < 0)
				tile.Y = 0;
			else if(tile.Y >= CurrentMap.GridHeight)
				tile.Y = CurrentMap.GridHeight - 1;
			
			// Pathfind may return null; SetMovePath then leaves the unit standing.
			SetMovePath(CurrentMap.Pathfind(_Tile, tile), false);
		}
		
		/// <summary>
		/// Like Patrol, with a longer timer (15..34 over 60) and smaller steps of 0..9 tiles, so a
		/// step can be zero.
		/// </summary>
		private void Wander(Map CurrentMap, float ElapsedTime)
		{
			//tick timer
			_LastPatrol -= ElapsedTime;
			
			//return if not ready
			if(_LastPatrol >= 0)
				return;
			
			//Reset Timer
			_LastPatrol = CurrentMap.rand.Next(20) + 15;
			_LastPatrol /= 60f;
			
			//find random tile near pathfind, path to that tile if able with burstmove
			Vector3I tile = _Tile;
			if(CurrentMap.rand.Next(2) == 0)
				tile.X -= CurrentMap.rand.Next(10);
			else tile.X += CurrentMap.rand.Next(10);
			
			if(CurrentMap.rand.Next(2) == 0)
				tile.Y -= CurrentMap.rand.Next(10);
			else tile.Y += CurrentMap.rand.Next(10);
			
			if(tile.X < 0)
				tile.X = 0;
			else if(tile.X >= CurrentMap.GridWidth)
				tile.X = CurrentMap.GridWidth - 1;

			if(tile.Y < 0)
				tile.Y = 0;
			else if(tile.Y >= CurrentMap.GridHeight)
				tile.Y = CurrentMap.GridHeight - 1;
			
			SetMovePath(CurrentMap.Pathfind(_Tile, tile), false);
		}
		
		public bool IsPicked(Map CurrentMap)
		{
			return CurrentMap.FieldTile[_Tile.X, _Tile.Y, _Tile.Z].Picked;
		}
		
		/// <summary>
		/// Clears queued attacks, then either queues an attack or starts a chase based on tile
		/// distance.
		/// </summary>
		public void DecideNPCCombatAction(Map CurrentMap)
		{
			//invalid target
			if(_Status == (int)UnitStatus.Stunned || _TargetIndex == -1)
				return;
			
			//Target is dead, start over
			if(!((Unit)CurrentMap.UnitList[_TargetIndex]).IsAlive())
			{
				// A dead target is replaced. FindCombatTarget calls back into this method when it
				// finds one, so this pass stops if none turns up.
				TargetIndex = -1;
				FindCombatTarget(CurrentMap);
				if(_TargetIndex == -1)
					return;
			}
			
			AttackBuffer.Clear();
			int Distance = World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile);
			
			//Combat Routine
			//if within close striking distance (8 tiles away) maybe use ranged attack
			if(Distance < 8)
			{
				// Under 8 tiles, one time in 6, a known feat with ID 4..9 is used instead of the
				// rules below.
				if(CurrentMap.rand.Next(6) == 0) //1/6 chance
				{
					ArrayList arChoices = new ArrayList();
					for(int a = 0; a < KnownFeat.Count; a++)
					{
						//see if its ranged attackID
						if((int)KnownFeat[a] >= 4 && (int)KnownFeat[a] <= 9)
							arChoices.Add((int)KnownFeat[a]);
					}
					
					if(arChoices.Count > 0)
					{
						NewAttack((int)arChoices[CurrentMap.rand.Next(arChoices.Count)], CurrentMap.UnitList);
						return;
					}
				}
			}
						
			//if within melee, melee
			if(Distance <= 1)
			{
				if(CurrentMap.rand.Next(2) == 0) //50/50 chance
					NewAttack((int)PirateFeat.Melee_Strong, CurrentMap.UnitList); //Forward Slice
				else NewAttack((int)PirateFeat.Melee_Weak, CurrentMap.UnitList); //Quick Slash
			} //if within aggressive range, charge (5 tiles away)
			else if(Distance <= 5)
				RushToTarget(CurrentMap);
			else if(Distance <= 10)
			{
				//chase target, unless quick shot is known (2/3 chance to use it then)
				if(!HasFeat((int)PirateFeat.Ranged) || CurrentMap.rand.Next(3) == 0)
					RushToTarget(CurrentMap);
				else NewAttack((int)PirateFeat.Ranged, CurrentMap.UnitList);
			}
			else //Else Move TOwards
				RushToTarget(CurrentMap);
			
		}
		
		/// <summary>
		/// Player units in melee pick a known feat with ID 1..11. Within 10 tiles
		/// they use Star_Storm if known, otherwise Basic_Star. Farther than that, they do nothing.
		/// </summary>
		public void DecidePlayerCombatAction(Map CurrentMap)
		{
			//invalid target
			if(_Status == (int)UnitStatus.Stunned || _TargetIndex == -1)
				return;
						
			AttackBuffer.Clear();
			int Distance = World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile);

			//if within melee
			if(Distance <= 1)
			{
				//choose 1 melee skill randomly
				ArrayList arChoices = new ArrayList();
				for(int a = 0; a < KnownFeat.Count; a++)
				{
					//see if its melee attack ID
					if((int)KnownFeat[a] >= 1 && (int)KnownFeat[a] <= 11)
						arChoices.Add((int)KnownFeat[a]);
				}
				if(arChoices.Count > 0)
					NewAttack((int)arChoices[CurrentMap.rand.Next(arChoices.Count)], CurrentMap.UnitList);
				
				//maybe use special melee, 1 in 25 chance
				if(CurrentMap.rand.Next(25) == 0)
				{
					arChoices.Clear();
					for(int a = 0; a < KnownFeat.Count; a++)
					{
						//see if its melee attack ID
						if((int)KnownFeat[a] >= 12 && (int)KnownFeat[a] <= 14)
							arChoices.Add((int)KnownFeat[a]);
					}
					
					//if can do, then redo it all, and reset attackRT
					if(arChoices.Count > 0)
					{
						NewAttack((int)arChoices[CurrentMap.rand.Next(arChoices.Count)], CurrentMap.UnitList);
						// The extra special attack is queued behind the first one, and the
						// cooldown is cleared so the queue moves on the next tick.
						_AttackRT = 0;
					}
				}
			}//else if in last ranged attack distance
			else if(Distance <= 10)
			{
				//look for quick off-balance strike
				if(HasFeat((int)NinjaFeat.Star_Storm))
					NewAttack((int)NinjaFeat.Star_Storm, CurrentMap.UnitList);
				else //normal ranged attack
					NewAttack((int)NinjaFeat.Basic_Star, CurrentMap.UnitList);
				
				//maybe use special ranged, 1 in 25 chance
				if(CurrentMap.rand.Next(25) == 0 && HasFeat((int)NinjaFeat.Brilliant_Star))
				{
					NewAttack((int)NinjaFeat.Brilliant_Star, CurrentMap.UnitList);
					_AttackRT = 0;
				}
			}
			
			//else do nothing
			
		}
		
		/// <summary>
		/// Starts the attack right away only when nothing is running, queued or cooling down.
		/// Otherwise it joins the end of the buffer, which keeps attacks in order.
		/// </summary>
		public void NewAttack(int AttackID, ArrayList UnitList)
		{
			if(_TargetIndex == -1)
				return;
			
			if(CurrentAttack != null || _AttackRT > 0 || AttackBuffer.Count > 0)
				AttackBuffer.Add(new AttackEvent(_TargetIndex, _UnitIndex, _Faction, AttackID));
			else //else start Attack
			{
				CurrentAttack = new AttackEvent(_TargetIndex, _UnitIndex, _Faction, AttackID);
				_Facing = World.GetFacingBetweenTiles(_Tile, ((Unit)UnitList[_TargetIndex]).Tile);
				_AttackRT = _MaxAttackRT;
			}
		}
		
		/// <summary>
		/// Picks the closest living enemy by pixel distance within 500, sets TargetIndex,
		/// and decides an action. It returns the new index, or -1 if none.
		/// </summary>
		public int FindCombatTarget(Map CurrentMap)
		{
			int VisibleRange = 500;
			int ClosestTarget = -1;
			float ClosestDistance = 999;
			
			//Find New Target
			if(_Faction != (int)UnitFaction.Ninja) //Check all Ninjas
			{
				for(int a = 0; a < CurrentMap.UnitList.Count; a++)
				{
					//exiit if not found a ninja
					if(((Unit)CurrentMap.UnitList[a]).Faction != (int)UnitFaction.Ninja)
						break;
					
					//Find range and targets in order
					if(((Unit)CurrentMap.UnitList[a]).IsAlive())
					{
						//set unit to return to full visible range, even if cloaked (and has feat)
						if(((Unit)CurrentMap.UnitList[a]).Status == (int)UnitStatus.Stealth)
						{
							// Once any cloaked player is seen, VisibleRange stays lowered for
							// every unit checked after it in this search: 0 with Shroud_Of_Undeath,
							// otherwise 150.
							if(((Unit)CurrentMap.UnitList[a]).HasFeat((int)NinjaFeat.Shroud_Of_Undeath))
								VisibleRange = 0;
							else
								VisibleRange = 150;
						}
						
						//check found unit
						float Distance = World.GetDistance(((Unit)CurrentMap.UnitList[a]).HardLoc, _HardLoc);
						if(Distance <= VisibleRange)
						{
							//Only Reset if Closer than first Target
							if(Distance < ClosestDistance)
							{
								ClosestTarget = a;
								ClosestDistance = Distance;
							}
						}
					}
				}
				
				//is something near
				TargetIndex = ClosestTarget;
				
				//Get Ready to Fight
				if(_TargetIndex != -1)
					DecideNPCCombatAction(CurrentMap);
				
				//return
				return _TargetIndex;
			}
			else //Faction UnitList[0]
			{
				//Check all Non-Neutral Targets
				for(int a = CurrentMap.NinjaCount(); a < CurrentMap.UnitList.Count; a++)
				{
					if(((Unit)CurrentMap.UnitList[a]).Faction != (int)UnitFaction.Ninja && ((Unit)CurrentMap.UnitList[a]).IsAlive())
					{
						//Find range and targets in order
						float Distance = World.GetDistance(((Unit)CurrentMap.UnitList[a]).HardLoc, _HardLoc);
						if(Distance <= VisibleRange)
						{
							//Only Reset if Closer than first Target
							if(Distance < ClosestDistance)
							{
								ClosestTarget = a;
								ClosestDistance = Distance;
							}
						}
					}
				}
				
				//is something near
				TargetIndex = ClosestTarget;
				
				//Get Ready to Fight
				if(_TargetIndex != -1)
					DecidePlayerCombatAction(CurrentMap);
				
				//return
				return _TargetIndex;
			}
		}
		
		/// <summary>
		/// Paths to each of the 8 tiles around the target and keeps the shortest one. If none can
		/// be reached, the unit drops its target.
		/// </summary>
		public void RushToTarget(Map CurrentMap)
		{
			//Find path and MoveTo
			if(_TargetIndex == -1)
				return;
			
			Vector3I tile = ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile;
			if(World.DistanceBetweenTiles(_Tile, tile) > 1)
			{
				//try for the tiles around target, the shortest path wins
				ArrayList arShortest = new ArrayList();
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X + 1, tile.Y, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X + 1, tile.Y - 1, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X + 1, tile.Y + 1, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X - 1, tile.Y, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X - 1, tile.Y - 1, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X - 1, tile.Y + 1, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X, tile.Y + 1, 0)));
				arShortest.Add(CurrentMap.Pathfind(_Tile, new Vector3I(tile.X, tile.Y - 1, 0)));
				
				//Pick Shortest Path
				int ShortestLength = 1000;
				int ShortestIndex = -1;
				for(int a = 0 ; a < arShortest.Count; a++)
				{
					if(arShortest[a] != null && ((ArrayList)arShortest[a]).Count < ShortestLength)
					{
						ShortestIndex = a;
						ShortestLength = ((ArrayList)arShortest[a]).Count;
					}
				}
				
				//if nothing is close, give up
				if(ShortestIndex == -1)
				{
					TargetIndex = -1;
					return;
				}
				
				//Assign it to Unit
				SetMovePath((ArrayList)arShortest[ShortestIndex], true);
			} //Else Already at Tile
		}
		
		public void AddProjectile(ProjectileEvent NewProjectile)
		{
			arProjectile.Add(NewProjectile);
		}
		
		//Reactions
		public void HitUnit(int HitterIndex, Map CurrentMap)
		{
			//if not normal visible state (stunned or wasn't visible), don't do anything
			if(_Status == (int)UnitStatus.Stunned || !IsAlive())
				return;
			
			//Switch back to normal state
			_Status = (int)UnitStatus.Normal;
			
			//if no target, attack hitter
			if(_TargetIndex == -1)
			{
				TargetIndex = HitterIndex;
				if(_Faction == (int)UnitFaction.Ninja)
					DecidePlayerCombatAction(CurrentMap);
				else DecideNPCCombatAction(CurrentMap);
			}//if hitter closer or at same range than current target, target switches to hitter
			else if(World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile) > World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[HitterIndex]).Tile))
			{
				TargetIndex = HitterIndex;
				if(_Faction == (int)UnitFaction.Ninja)
					DecidePlayerCombatAction(CurrentMap);
				else DecideNPCCombatAction(CurrentMap);
			}
			else if(HitterIndex != _TargetIndex && _Faction != (int)UnitFaction.Ninja && CurrentMap.rand.Next(5) == 0) //else 20% change to switch to target if not already, and these are Npc's
				TargetIndex = HitterIndex;
				
			//Play Hit Animation if not doing something
			if(!_TryHit && CurrentAttack == null)
			{
				_TryHit = true;
				_TryDodge = false;
				_TryStealth = false;
				Hit.Restart();
				Dodge.Restart();
			}
		}
		
		/// <summary>
		/// Same targeting rules as HitUnit, but it plays the dodge animation instead.
		/// </summary>
		public void DodgeUnit(int HitterIndex, Map CurrentMap)
		{
			//if not normal visible state (stunned or wasn't visible), don't do anything
			if(_Status == (int)UnitStatus.Stunned || !IsAlive())
				return;
			
			//Switch back to normal state
			_Status = (int)UnitStatus.Normal;
			
			//if no target, attack hitter
			if(_TargetIndex == -1)
			{
				TargetIndex = HitterIndex;	
				if(_Faction == (int)UnitFaction.Ninja)
					DecidePlayerCombatAction(CurrentMap);
				else DecideNPCCombatAction(CurrentMap);
			}//if hitter closer or at same range than current target, target switches to hitter
			else if(World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[_TargetIndex]).Tile) > World.DistanceBetweenTiles(_Tile, ((Unit)CurrentMap.UnitList[HitterIndex]).Tile))
			{
				TargetIndex = HitterIndex;
				if(_Faction == (int)UnitFaction.Ninja)
					DecidePlayerCombatAction(CurrentMap);
				else DecideNPCCombatAction(CurrentMap);
			}
			else if(HitterIndex != _TargetIndex && _Faction != (int)UnitFaction.Ninja && CurrentMap.rand.Next(5) == 0) //else 20% change to switch to target if not already, and these are Npc's
				TargetIndex = HitterIndex;
				
			//Play Dodge Animation if not doing something
			if(!_TryDodge && CurrentAttack == null)
			{
				_TryHit = false;
				_TryDodge = true;
				_TryStealth = false;
				Hit.Restart();
				Dodge.Restart();
			}
		}
		
		/// <summary>
		/// Toggles cloaking. Entering it is only requested here and paid for in ProcessAction;
		/// leaving it is immediate.
		/// </summary>
		public void StealthUnit()
		{
			//if not normal visible state (stunned or invisible), don't do anything
			if(!IsAlive() || _Status == (int)UnitStatus.Stunned)
				return;
			
			if(_Status == (int)UnitStatus.Normal)
				_TryStealth = true;
			else if(_Status == (int)UnitStatus.Stealth)
				_Status = (int)UnitStatus.Normal;
		}
		
		/// <summary>
		/// Stuns add up. The cooldown is set to the whole stun length cut to an int, so attacks
		/// also wait out the stun. Feat 18 blocks nothing here; feat 19 gives immunity.
		/// </summary>
		public void StunUnit(float LengthOfStun)
		{
			if(IsAlive() && !HasFeat((int)NinjaFeat.Battle_Mind))
			{
				_StunLength += LengthOfStun;
				_AttackRT = (int)_StunLength;
				_Status = (int)UnitStatus.Stunned;
				arMoveEvent.Clear();
				arMovePathfind.Clear();
				CurrentAttack = null;
				AttackBuffer.Clear();
				_TryHit = false;
				_TryDodge = false;
				_TryStealth = false;
			}
		}
		
		public void KillUnit(Map CurrentMap)
		{
			if(IsAlive())
			{
				// Status 0 starts the death animation; ProcessAction finishes the death once it
				// ends.
				_Status = (int)UnitStatus.Dying;
				CurrentMap.BloodSplatter(_Tile);
				Die.Restart();
			}
		}
		
		/// <summary>
		/// Positive awards stop at level 50. Level-ups happen when XP / 500 goes above the level,
		/// at most one per award.
		/// </summary>
		public void AwardExperience(int XPAward, ArrayList TextEvents)
		{
			if(XPAward >= 0)
			{
				if(_Level >= 50)
					return;
				
				_XP += XPAward;
				if(_XP / XPBase > _Level)
					LevelUp(TextEvents);
				TextEvents.Add(new TextEvent("+XP: " + XPAward.ToString(), 3f, _HardLoc.X + 64, _HardLoc.Y, _HardLoc.X + 64, _HardLoc.Y - 10, Color.Blue, Color.White, (int)TextEventType.Combat));
			}
			else //If XPAward is negative, this is to record the loss of points (on player death)
			{
				TextEvents.Add(new TextEvent("-XP: " + XPAward.ToString(), 3f, _HardLoc.X + 64, _HardLoc.Y, _HardLoc.X + 64, _HardLoc.Y - 10, Color.Red, Color.White, (int)TextEventType.Combat));
				_XP += XPAward;
				// A loss never takes the unit below its current level; XP is held at level * 500.
				if(_XP < _Level * XPBase) //if level drops, set to capped XP, and keep at current level
					_XP = (_Level * XPBase);
			}
		}
		
		public void LevelUp(ArrayList TextEvents)
		{
			TextEvents.Add(new TextEvent("LEVEL UP!", 3f, _HardLoc.X + 64, _HardLoc.Y - 10, _HardLoc.X + 64, _HardLoc.Y - 35, Color.Lime, Color.White, (int)TextEventType.Combat));
			_StatPoints++;
			_Level++;
			_FeatPicks++;
			_TryLevelUp = true;
			RecalculateMaxHealth();
			Health = MaxHealth;
			UnitLevelUp.Restart();
			// Cooldown is 3 ticks, or 2 from level 25.
			_MaxAttackRT = 3;
			if(_Level >= 25) //faster AttackRT at Level 25
				_MaxAttackRT = 2;
		}
		
		public void RecalculateMaxHealth()
		{
			// Example: 10 stamina at level 4 gives 50 + 20 + 10 = 80 health, or 92 with feat 17.
			if(HasFeat((int)NinjaFeat.Iron_Guts_Brag))
				MaxHealth = (5 * _Stamina) + (8 * _Level) + 10;
			else MaxHealth = (5 * _Stamina) + (5 * _Level) + 10;
		}
		
		//for the Character Tab Display
		public bool HasFeat(int FeatID)
		{
			for(int a = 0; a < KnownFeat.Count; a++)
			{
				if((int)KnownFeat[a] == FeatID)
					return true;
			}
			
			return false;
		}
		
		public void AddFeat(int FeatID)
		{
			//if Feat is not already there, add
			if(!KnownFeat.Contains(FeatID))
				KnownFeat.Add(FeatID);
		}
		
		public void SetAsFocus(ref Vector2 ViewOffset)
		{
			// Centres the unit's 128x128 cell on the 1024x768 screen, as Map.FocusOn does.
			ViewOffset.X = 512 - _HardLoc.X - 64;
			ViewOffset.Y = 384 - _HardLoc.Y - 64;
		}
		
		public bool CanGiveAction()
		{
			//dead, no energy, null spots or stunned, then no action for you
			if(_HardLoc.Equals(null) || _Tile.Equals(null) || !IsAlive() || _Status == (int)UnitStatus.Stunned || _Energy <= 0 || _Health <= 0)
				return false;
			else return true;
		}
		
		/// <summary>
		/// Replaces the queued path and drops all attacks. A path is only accepted if it has at
		/// least 2 tiles and starts on the current tile; that start tile is then removed.
		/// </summary>
		public void SetMovePath(ArrayList newTileMoves, bool BurstMove)
		{
			_BurstMove = BurstMove;
			
			arMovePathfind.Clear();
			AttackBuffer.Clear();
			CurrentAttack = null;
			
			//Clear any moves not started
			if(arMoveEvent.Count > 0 && ((MoveEvent)arMoveEvent[0]).HoldMove)
				arMoveEvent.Clear();
			
			//Check everything Null
			if(newTileMoves == null)
				return;
			
			//Check if new path valid... if not, then ignore it
			if(newTileMoves.Count > 1)
			{
				if(((Vector3I)newTileMoves[0]).Equals(_Tile))
				{
					newTileMoves.RemoveAt(0); //Trim Starting Point
					// The list passed in is kept as is, not copied.
					arMovePathfind = newTileMoves;
				}
			}
		}
		
		public bool IsAlive()
		{
			if(_Status == (int)UnitStatus.Dead || _Status == (int)UnitStatus.Dying)
				return false;
			
			return true;
		}
		
		
		//properties
		public string Name
		{
			get { return _Name; }
			set 
			{ 
				if(value.Length <= 0)
					_Name = "Unknown";
				else
					_Name = value;
			}
		}
		
		public int Faction
		{
			get { return _Faction; }
			set
			{
				_Faction = value;
				
				//Set appropriate values
				switch(_Faction)
				{
					case (int)UnitFaction.Ninja: 
						Hit = new AnimationEvent(60, 73, 0.36f);
						Dodge = new AnimationEvent(74, 93, 0.66f);
						Stunned = new AnimationEvent(94, 112, 1f);
						UnitLevelUp = new AnimationEvent(1000, 1060, 2f);
						Die = new AnimationEvent(458, 487, 1f);
						break;
					case (int)UnitFaction.Pirate_A: 
						Hit = new AnimationEvent(149, 163, 0.36f);
						Dodge = new AnimationEvent(223, 242, 0.66f);
						Stunned = new AnimationEvent(130, 148, 1f);
						Die = new AnimationEvent(164, 192, 1f);
						break;
					case (int)UnitFaction.Pirate_B: 
						Hit = new AnimationEvent(168, 181, 0.36f);
						Dodge = new AnimationEvent(129, 148, 0.66f);
						Stunned = new AnimationEvent(149, 167, 1f);
						Die = new AnimationEvent(182, 211, 1f);
						break;
					case (int)UnitFaction.Pirate_C: 
						Hit = new AnimationEvent(159, 172, 0.36f);
						Dodge = new AnimationEvent(173, 193, 0.66f);
						Stunned = new AnimationEvent(140, 158, 1f);
						Die = new AnimationEvent(194, 222, 1f);
						break;
					case (int)UnitFaction.Pirate_E: 
						Hit = new AnimationEvent(159, 172, 0.36f);
						Dodge = new AnimationEvent(233, 252, 0.66f);
						Stunned = new AnimationEvent(140, 158, 1f);
						Die = new AnimationEvent(173, 202, 1f);
						break;
					case (int)UnitFaction.Sharkbeard: 
						Hit = new AnimationEvent(149, 162, 0.36f);
						Dodge = new AnimationEvent(223, 242, 0.66f);
						Die = new AnimationEvent(163, 192, 1f);
						break;
					case (int)UnitFaction.Takaliu: 
						Hit = new AnimationEvent(209, 222, 0.36f);
						Dodge = new AnimationEvent(223, 243, 0.66f);
						break;
				}
				_DrawCell = Stance.StartCell;
			}
		}
		
		public Vector2 HardLoc
		{
			get { return _HardLoc; }
			set { _HardLoc = value; }
		}
		
		public Vector3I Tile
		{
			get { return _Tile; }
			set
			{
				_Tile = value;
				_HardLoc = Map.TileToHardLoc(value);
			}
		}
		
		public int Facing
		{
			get { return _Facing; }
			set 
			{ 
				// Facing is one of 8 directions, 0..7; values outside that are clamped.
				if(value > 7)
					_Facing = 7;
				else if (value < 0)
					_Facing = 0;
				else _Facing = value;
			}
		}
		
		public int UnitIndex
		{
			get{ return _UnitIndex; }
			set { _UnitIndex = value; }
		}
		
		public int Energy
		{
			get { return _Energy; }
			set
			{ 
				_Energy = value;
				if(_Energy < 0)
					_Energy = 0;
				
				if(_Energy > 100)
					_Energy = 100;
			}
		}
		
		public int Health
		{
			get { return _Health; }
			set { 
				_Health = value; 
				if(_Health > _MaxHealth)
					_Health = _MaxHealth;
				
				if(_Health < 0)
					_Health = 0;
			} 
		}
		
		public int MaxHealth
		{
			get { return _MaxHealth; }
			set { 
				_MaxHealth = value; 
			} 
		}
		
		public int STR
		{
			get { return _Strength; }
			set { _Strength = value; }
		}
		
		public int STA
		{
			get { return _Stamina; }
			set { _Stamina = value;  }
		}
		
		public int MEN
		{
			get { return _Mental; }
			set { _Mental = value; }
		}
		
		public int AGI
		{
			get { return _Agility; }
			set { _Agility = value; }
		}
		
		public int Level
		{
			get { return _Level; }
			set { _Level = value; }
		}
		
		public int XP
		{
			get { return _XP; }
			set { _XP = value; }
		}
		
		public string DeathScript
		{
			get { return _DeathScript; }
			set { _DeathScript = value; }
		}
		
		public string InteractScript
		{
			get { return _InteractScript; }
			set { _InteractScript = value; }
		}
		
		public int AIState
		{
			get { return _AIState; }
			set { _AIState = value; }
		}
		
		public int Status
		{
			get { return _Status; }
			set { _Status = value; }
		}
		
		public int TargetIndex
		{
			get { return _TargetIndex; }
			set {
				// A real change of target drops the current and queued attacks, which were aimed
				// at the old one.
				if(_TargetIndex != value)
				{
					CurrentAttack = null;
					AttackBuffer.Clear();
				}
				_TargetIndex = value; 
			}
		}
		
		public ArrayList Feats
		{
			get { return KnownFeat; }
			set { KnownFeat = value; }
		}
		
		public int FeatPicks
		{
			get { return _FeatPicks; }
			set { _FeatPicks = value; }
		}
		
		public int StatPoints
		{
			get { return _StatPoints; }
			set { _StatPoints = value; }
		}
		
		public int AttackRT
		{
			get { return _AttackRT; }
			set { _AttackRT = value; }
		}
		
		public Vector2 ScreenLoc(Vector2 ViewOffset)
		{
			return new Vector2(_HardLoc.X + ViewOffset.X, _HardLoc.Y + ViewOffset.Y);
		}
		
		public int MaxAttackRT
		{
			get { return _MaxAttackRT; }
			set { _MaxAttackRT = value; }
		}
	}//end unit class
}

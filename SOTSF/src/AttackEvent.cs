/*
 * Runs one unit's attack against another, one frame at a time. ProcessAttack is called repeatedly
 * with the elapsed time and hands off to the ninja or pirate handler by the initiator's faction.
 * Each handler advances the feat's AnimationEvent and applies its effect once, at the middle cell
 * or when the animation ends, through BaseAttack or StunAttack. Those helpers spend the
 * initiator's energy, roll hit and damage, change health, stun or energy, and queue floating
 * combat text in TextEvents. EffectTriggered and SecondEffect carry across calls, and the returned
 * frame of -1 is how the handlers recognise a finished animation.
 */
using System;
using System.Collections;

namespace SOTSF
{
	public class AttackEvent : TimeEvent
	{
		/// <summary>
		/// Indexes into the UnitList passed on every call; the list must still hold the same units
		/// at these positions for the life of the event, since every access re-reads by index.
		/// </summary>
		private int _TargetIndex, _InitiatorIndex, _AttackType;
		/// <summary>
		/// EffectTriggered makes the middle-cell effect fire once even if later calls still report
		/// the middle cell; BaseAttack and StunAttack set it. SecondEffect guards the hit applied
		/// after a projectile animation ends.
		/// </summary>
		private bool EffectTriggered = false, SecondEffect = false;

		/// <summary>
		/// Energy spent by the pirate feats, passed as EnergyCost to BaseAttack or StunAttack.
		/// Ninja feats pass literal costs instead.
		/// </summary>
		public const int Cost_Pirate_Stun = 5;
		public const int Cost_Pirate_Drain = 3;
		public const int Cost_Pirate_Range = 3;
		public const int Cost_Pirate_Melee_Weak = 3;
		public const int Cost_Pirate_Melee_Strong = 3;

		/// <summary>
		/// Each event owns its own AnimationEvent instances, so playback state is per attack.
		/// ThrowStar is shared by Basic_Star and Star_Storm, and Basic_Punch by Basic_Punch and
		/// Double_Viper_Strike.
		/// </summary>
		AnimationEvent ThrowStar = new AnimationEvent(113,142,1);
		AnimationEvent Fist_Of_The_Monkey = new AnimationEvent(143,167,1);
		AnimationEvent Basic_Punch = new AnimationEvent(168,197,1);
		AnimationEvent Three_Point_Paralysis_Strike = new AnimationEvent(198,237,1.5F);
		AnimationEvent Rain_Of_Blows = new AnimationEvent(238,297,2);
		AnimationEvent Basic_Kick = new AnimationEvent(327,346,1);
		AnimationEvent Spinning_Heel = new AnimationEvent(347,366,1);
		AnimationEvent Screaming_Kick_Of_Fury = new AnimationEvent(367,396,1);
		AnimationEvent Spitting_Cobra = new AnimationEvent(397,422,1);
		AnimationEvent Flying_Lotus_Strike = new AnimationEvent(423,457,1.5F);
		AnimationEvent Dance_Of_Fifty_Kicks =  new AnimationEvent(488,530,1.5F);
		/// <summary>
		/// These four are placeholders that SetAnimationEvents replaces for the listed pirate
		/// factions; other factions keep these values.
		/// </summary>
		AnimationEvent PirateMelee_Weak = new AnimationEvent(0,0,1);
		AnimationEvent PirateMelee_Strong = new AnimationEvent(0,0,1);
		AnimationEvent PirateShoot = new AnimationEvent(0,0,1);
		AnimationEvent PirateCast = new AnimationEvent(0,0,1);

		/// <summary>
		/// RepeatTimes counts Star_Storm throws made so far; RepeatMax is recomputed from the
		/// initiator's level on each call.
		/// </summary>
		int RepeatTimes = 0, RepeatMax = 0;
		System.Random rand;


		/// <summary>
		/// Field initializers run before this body, so SetAnimationEvents overwrites the pirate
		/// animations chosen by faction. InitiatorFaction is passed separately from the unit, so it
		/// should match the initiator's Faction that ProcessAttack checks.
		/// </summary>
		public AttackEvent(int TargetUnitIndex, int InitiatorUnitIndex, int InitiatorFaction, int UnitAttackType)
		{
			_InitiatorIndex = InitiatorUnitIndex;
			_TargetIndex = TargetUnitIndex;
			_AttackType = UnitAttackType;
			SetAnimationEvents(InitiatorFaction);
			rand = new Random();
		}
		/// <summary>
		/// Returns the animation frame to draw, or -1 when the attack has no animation or it has
		/// finished. Any faction other than Ninja, bosses included, goes to PirateAttack.
		/// </summary>
		public int ProcessAttack(float ElapsedTime, ArrayList UnitList, ArrayList TextEvents, SoundManager Audio, Map CurrentMap)
		{
			//Get Attack Faction
			if (((Unit)UnitList[_InitiatorIndex]).Faction == (int)UnitFaction.Ninja)
				return NinjaAttack(ElapsedTime, UnitList, TextEvents, Audio, CurrentMap);
			else return PirateAttack(ElapsedTime, UnitList, TextEvents, Audio, CurrentMap);
		}
		private int NinjaAttack(float ElapsedTime, ArrayList UnitList, ArrayList TextEvents, SoundManager Audio, Map CurrentMap)
		{
			// Stays -1 for feats that never touch an animation, so instant feats report completion
			// on the same call.
			int AnimationFrame = -1;
			switch(_AttackType)
			{
				case ((int)NinjaFeat.Basic_Punch):
				{
					AnimationFrame = Basic_Punch.GetNextCell(ElapsedTime);
					if (Basic_Punch.IsMiddleCell() && !EffectTriggered) 
					{
						// Costs 3 energy, which is taken even on a miss. The second sound is
						// delayed 0.2 so the two hand sounds don't overlap.
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D6(rand), _TargetIndex,3, CurrentMap);
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.2F);
					}
					break;
				}
				case ((int)NinjaFeat.Basic_Kick):
				{
					AnimationFrame = Basic_Kick.GetNextCell(ElapsedTime);
					if (Basic_Kick.IsMiddleCell() && !EffectTriggered) 
					{
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D6(rand), _TargetIndex, 3, CurrentMap);
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Basic_Star):
				{
					// The projectile launches at the middle cell, but damage is rolled only once
					// the animation returns -1. So the energy cost is paid at the end, and an
					// initiator without energy still throws the star.
					AnimationFrame = ThrowStar.GetNextCell(ElapsedTime);
					if (ThrowStar.IsMiddleCell() && !EffectTriggered) 
					{
						EffectTriggered = true;
						((Unit)UnitList[_InitiatorIndex]).AddProjectile(new ProjectileEvent(_InitiatorIndex, _TargetIndex, ((int)ProjectileType.ThrowingStar)));
					}
					if (AnimationFrame == -1 && !SecondEffect)
					{
						SecondEffect = true;
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).AGI, World.D4(rand), _TargetIndex, 3, CurrentMap);//This is done to allow time for the text created in the first attack to disappear.
					}
					break;
				}
				case ((int)NinjaFeat.Fist_Of_The_Monkey):
				{
					AnimationFrame = Fist_Of_The_Monkey.GetNextCell(ElapsedTime);
					if (Fist_Of_The_Monkey.IsMiddleCell() && !EffectTriggered) 
					{
						// Uses a D20 damage die at cost 5, against the D6 at cost 3 of the basic
						// punch.
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D20(rand), _TargetIndex,5, CurrentMap);
						WeaponAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Rain_Of_Blows):
				{
					AnimationFrame = Rain_Of_Blows.GetNextCell(ElapsedTime);
					if (Rain_Of_Blows.IsMiddleCell() && !EffectTriggered) 
					{
						// Four separate rolls, each paying 3 energy, so 12 in total. If energy
						// runs out partway, the remaining rolls only add "Not Enough Energy" text.
						for (int i = 0; i < 4; i++)
						{
							BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D6(rand), _TargetIndex,3, CurrentMap);
						}
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.2F);
						HandAttackSound(Audio, 0.4F);
						HandAttackSound(Audio, 0.7F);
					}
					break;
				}
				case ((int)NinjaFeat.Spinning_Heel):
				{
					AnimationFrame = Spinning_Heel.GetNextCell(ElapsedTime);
					if (Spinning_Heel.IsMiddleCell() && !EffectTriggered) 
					{
						// D12 + 1 gives 2 to 13 damage before BaseAttack adds its bonus.
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D12(rand) + 1, _TargetIndex, 4, CurrentMap);
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Screaming_Kick_of_Fury):
				{
					AnimationFrame = Screaming_Kick_Of_Fury.GetNextCell(ElapsedTime);
					if (Screaming_Kick_Of_Fury.IsMiddleCell() && !EffectTriggered) 
					{
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D8(rand), _TargetIndex, 4, CurrentMap);
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Spitting_Cobra):
				{
					AnimationFrame = Spitting_Cobra.GetNextCell(ElapsedTime);
					if (Spitting_Cobra.IsMiddleCell() && !EffectTriggered) 
					{
						// Two independent rolls at cost 7 each, so a full strike needs 14 energy,
						// and each roll can hit or miss on its own.
						for (int i = 0; i < 2; i++)
							BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D20(rand), _TargetIndex, 7, CurrentMap);
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.4F);
					}
					break;
				}
				case ((int)NinjaFeat.Three_Point_Paralysis_Strike):
				{
					AnimationFrame = Three_Point_Paralysis_Strike.GetNextCell(ElapsedTime);
					if (Three_Point_Paralysis_Strike.IsMiddleCell() && !EffectTriggered) 
					{
						// Stun length is D8 + 10 seconds, for example a roll of 3 gives 13, and it
						// costs 5 energy. StunAttack sets EffectTriggered even when energy is
						// short, so a failed attempt is not retried on later calls.
						StunAttack(UnitList, TextEvents, _TargetIndex, World.D8(rand) + 10, 5, CurrentMap);
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Black_Decay):
				{
					// Has no animation and pays no energy: a mind-versus-mind roll, and only on a
					// hit does the target lose 25 energy and the text and sound appear.
					if(BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).MEN, ((Unit)UnitList[_InitiatorIndex]).MEN,World.D6(rand), _TargetIndex, 0, CurrentMap))
					{
						((Unit)UnitList[_TargetIndex]).Energy -= 25;
						Microsoft.DirectX.Vector2 Target = ((Unit)UnitList[_TargetIndex]).HardLoc;
						TextEvents.Add(new TextEvent("Energy Drain!(25)",3,Target.X,Target.Y + 10,Target.X, Target.Y + 15,System.Drawing.Color.White,System.Drawing.Color.Purple, (int)TextEventType.Combat));
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Withering_Drain):
				{
					// Like Black_Decay, except a hit also heals the initiator by a fresh D20 + 10,
					// that is 11 to 30, a separate roll from the attack's damage die.
					if(BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).MEN, ((Unit)UnitList[_InitiatorIndex]).MEN,World.D20(rand), _TargetIndex, 0, CurrentMap))
					{
						Microsoft.DirectX.Vector2 Target = ((Unit)UnitList[_TargetIndex]).HardLoc;
						TextEvents.Add(new TextEvent("Energy Siphon!(25)",3,Target.X,Target.Y,Target.X, Target.Y - 25,System.Drawing.Color.White,System.Drawing.Color.Purple, (int)TextEventType.Combat));
						((Unit)UnitList[_TargetIndex]).Energy -= 25;
						((Unit)UnitList[_InitiatorIndex]).Health += World.D20(rand) + 10;
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)NinjaFeat.Brilliant_Star):
				{
					SecondEffect = true;
					// The stun follows only a hit. Its length is Level / 3 + 1 with integer
					// division, so a level 7 initiator stuns for 3 and levels 0 to 2 stun for 1.
					// Both calls cost 0 energy.
					if(BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).AGI,World.D4(rand), _TargetIndex, 0, CurrentMap))
					{
						StunAttack(UnitList, TextEvents, _TargetIndex, (((Unit)UnitList[_InitiatorIndex]).Level/3) + 1, 0, CurrentMap);
					}
					HandAttackSound(Audio, 0.4F);
					break;
				}
				case ((int)NinjaFeat.Star_Storm):
				{
					// The number of throws grows with level: for example level 10 gives 2 + 10 / 5
					// = 4 throws, and level 4 gives 2.
					RepeatMax = (2 + (((Unit)UnitList[_InitiatorIndex]).Level / 5));
					AnimationFrame = ThrowStar.GetNextCell(ElapsedTime);
					if (ThrowStar.IsMiddleCell() && !EffectTriggered) 
					{
						// Each throw costs 2 energy and rolls damage immediately at the middle
						// cell, unlike Basic_Star, which rolls when its animation ends.
						RepeatTimes ++;
                        BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).AGI, World.D6(rand), _TargetIndex, 2, CurrentMap);
						((Unit)UnitList[_InitiatorIndex]).AddProjectile(new ProjectileEvent(_InitiatorIndex, _TargetIndex, ((int)ProjectileType.ThrowingStar)));
						// To loop, the code clears EffectTriggered and restarts the animation so
						// the next middle cell fires again. The chain stops at RepeatMax or when
						// fewer than 2 energy remain, and the last throw plays out normally.
						if (RepeatTimes < RepeatMax && ((Unit)UnitList[_InitiatorIndex]).Energy >= 2)
						{
							EffectTriggered = false;
							AnimationFrame = ThrowStar.Restart();
							((Unit)UnitList[_InitiatorIndex]).AttackRT = 2;
						}
					}
					break;
				}
				case ((int)NinjaFeat.Double_Viper_Strike):
				{
					AnimationFrame = Basic_Punch.GetNextCell(ElapsedTime);
					if (Basic_Punch.IsMiddleCell() && !EffectTriggered) 
					{
						// Reuses the punch animation with two D4 rolls at 3 energy each.
						for (int i = 0; i < 2; i++)
							BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D4(rand), _TargetIndex, 3, CurrentMap);
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.2F);
					}
					break;
				}
				case ((int)NinjaFeat.Dance_Of_Fifty_Kicks):
				{
					AnimationFrame = Dance_Of_Fifty_Kicks.GetNextCell(ElapsedTime);
					if (Dance_Of_Fifty_Kicks.IsMiddleCell() && !EffectTriggered) 
					{
						for (int i = 0; i < 4; i++)
						{
							// Four D8 rolls at 8 energy each, 32 for the full dance. Energy is
							// checked roll by roll, as in Rain_Of_Blows.
							BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D8(rand), _TargetIndex, 8, CurrentMap);
						}
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.2F);
						HandAttackSound(Audio, 0.4F);
						HandAttackSound(Audio, 0.7F);
					}
					break;
				}
				case ((int)NinjaFeat.Lightning_Strike):
				{
					// Instant and free: a single mind-versus-mind roll with a D20 damage die, and
					// the sound plays whether or not it hits.
					BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).MEN, ((Unit)UnitList[_InitiatorIndex]).MEN,World.D20(rand), _TargetIndex, 0, CurrentMap);
					HandAttackSound(Audio, 0);
					break;
				}
				case ((int)NinjaFeat.Flying_Lotus_Strike):
				{
					AnimationFrame = Flying_Lotus_Strike.GetNextCell(ElapsedTime);
					if (Flying_Lotus_Strike.IsMiddleCell() && !EffectTriggered) 
					{
						// Agility defends against the initiator's mind, and only a hit leads to a
						// D4-second stun. The stun pays a second energy cost of 5 on top of the 8
						// for the strike.
						if(BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).MEN,World.D20(rand), _TargetIndex, 8, CurrentMap))
						{
							StunAttack(UnitList, TextEvents, _TargetIndex, World.D4(rand), 5, CurrentMap);
						}
						HandAttackSound(Audio, 0);
						HandAttackSound(Audio, 0.3F);
					}
					break;
				}
			}
			return AnimationFrame;
		}
		private int PirateAttack(float ElapsedTime, ArrayList UnitList, ArrayList TextEvents, SoundManager Audio, Map CurrentMap)
		{
			int AnimationFrame = -1;
			switch(_AttackType)
			{
				case ((int)PirateFeat.Melee_Weak):
				{
					AnimationFrame = PirateMelee_Weak.GetNextCell(ElapsedTime);
					if (PirateMelee_Weak.IsMiddleCell() && !EffectTriggered) 
					{
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D6(rand), _TargetIndex, Cost_Pirate_Melee_Weak, CurrentMap);
						WeaponAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)PirateFeat.Melee_Strong):
				{
					AnimationFrame = PirateMelee_Strong.GetNextCell(ElapsedTime);
					if (PirateMelee_Strong.IsMiddleCell() && !EffectTriggered) 
					{
						// Two separate rolls, each costing Cost_Pirate_Melee_Strong. The third
						// weapon sound plays only when the target's faction is Pirate_A.
						for (int i = 0; i < 2; i ++)
                            BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).STR, World.D6(rand), _TargetIndex, Cost_Pirate_Melee_Strong, CurrentMap);
						WeaponAttackSound(Audio, 0);
						WeaponAttackSound(Audio, 0.3F);
						if (((Unit)UnitList[_TargetIndex]).Faction == (int)UnitFaction.Pirate_A)  WeaponAttackSound(Audio, 0.6F);
					}
					break;
				}
				case ((int)PirateFeat.Ranged):
				{
					AnimationFrame = PirateShoot.GetNextCell(ElapsedTime);
					if (PirateShoot.IsMiddleCell() && !EffectTriggered) 
					{
						// Set here rather than by BaseAttack because no roll happens at the middle
						// cell; this only stops the projectile from launching twice.
						EffectTriggered = true;
						// Factions 0, 3 and 4 fire bullets, and all others throw daggers.
						if ((((Unit)UnitList[_InitiatorIndex]).Faction == (int)UnitFaction.Pirate_A)
							|| (((Unit)UnitList[_InitiatorIndex]).Faction == (int)UnitFaction.Pirate_E)
							|| (((Unit)UnitList[_InitiatorIndex]).Faction == (int)UnitFaction.Sharkbeard))
							((Unit)UnitList[_InitiatorIndex]).AddProjectile(new ProjectileEvent(_InitiatorIndex, _TargetIndex, ((int)ProjectileType.Bullet)));
						else ((Unit)UnitList[_InitiatorIndex]).AddProjectile(new ProjectileEvent(_InitiatorIndex, _TargetIndex, ((int)ProjectileType.Dagger)));
					}
					// Damage lands when the shoot animation returns -1, after the projectile has
					// travelled, in the same way as the ninja's Basic_Star.
					if (AnimationFrame == -1 && !SecondEffect)
					{
						SecondEffect = true;
						BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).AGI, ((Unit)UnitList[_InitiatorIndex]).AGI, World.D8(rand), _TargetIndex, Cost_Pirate_Range, CurrentMap);//This is done to allow time for the text created in the first attack to disappear.
					}
					break;
				}
				case ((int)PirateFeat.Stun):
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						// Stun length is a plain D8, 1 to 8 seconds, for 5 energy.
						StunAttack(UnitList, TextEvents, _TargetIndex, World.D8(rand), Cost_Pirate_Stun, CurrentMap);	
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)PirateFeat.Drain):
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						// Pays the drain cost before rolling; only a hit removes 25 of the
						// target's energy.
						if(BaseAttack(UnitList, TextEvents, ((Unit)UnitList[_TargetIndex]).MEN, ((Unit)UnitList[_InitiatorIndex]).MEN,World.D6(rand), _TargetIndex, Cost_Pirate_Drain, CurrentMap))
						{
							((Unit)UnitList[_TargetIndex]).Energy -= 25;
							Microsoft.DirectX.Vector2 Target = ((Unit)UnitList[_TargetIndex]).HardLoc;
							TextEvents.Add(new TextEvent("Energy Drain!(25)",3,Target.X,Target.Y + 10,Target.X, Target.Y - 25,System.Drawing.Color.White,System.Drawing.Color.Purple, (int)TextEventType.Combat));
							HandAttackSound(Audio, 0);
						}
					}
					break;
				}
				case ((int)PirateFeat.Boss_Power_1): 
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						EffectTriggered = true;
						// Stuns every Ninja in the list for 12 with no energy cost. It calls
						// StunUnit directly, so StunAttack's Battle_Mind immunity check does not
						// apply.
						for(int i = 0; i < UnitList.Count; i++)
						{
							if (((Unit)UnitList[i]).Faction == (int)UnitFaction.Ninja) 
								((Unit)UnitList[i]).StunUnit(12);
						}
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)PirateFeat.Boss_Power_2): 
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						// Rolls a separate free attack against every Ninja in the list. The first
						// BaseAttack call sets EffectTriggered, so the sweep runs once.
						for(int i = 0; i < UnitList.Count; i++)
						{
							if (((Unit)UnitList[i]).Faction == (int)UnitFaction.Ninja)
								BaseAttack(UnitList, TextEvents,  ((Unit)UnitList[i]).AGI, ((Unit)UnitList[_InitiatorIndex]).AGI,World.D20(rand), i, 0, CurrentMap);
						}
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)PirateFeat.Boss_Power_3): 
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						EffectTriggered = true;
						((Unit)UnitList[_TargetIndex]).Energy = 0;
						Microsoft.DirectX.Vector2 HardLoc = ((Unit)UnitList[_TargetIndex]).HardLoc;
						TextEvents.Add(new TextEvent("Energy Drain!(100)",3,HardLoc.X,HardLoc.Y,HardLoc.X, HardLoc.Y - 25,System.Drawing.Color.White,System.Drawing.Color.Blue, (int)TextEventType.Combat));
						HandAttackSound(Audio, 0);
					}
					break;
				}
				case ((int)PirateFeat.Boss_Power_4): 
				{
					AnimationFrame = PirateCast.GetNextCell(ElapsedTime);
					if (PirateCast.IsMiddleCell() && !EffectTriggered) 
					{
						EffectTriggered = true;
						int OrigionalHealth = ((Unit)UnitList[_TargetIndex]).Health;
						// Damage is D8 + 4, so 5 to 12, capped at the target's remaining health.
						// For example, a target at 7 health with a roll of 10 drops to -1, the
						// text shows 7 and the initiator gains 7. A roll equal to the health also
						// sets -1, not 0.
						int DamageRoll = World.D8(rand) + 4;
						int ActualDamage = DamageRoll;
						if (OrigionalHealth <= DamageRoll)
						{
							((Unit)UnitList[_TargetIndex]).Health = -1;
							ActualDamage = OrigionalHealth;
						}
						else ((Unit)UnitList[_TargetIndex]).Health -= DamageRoll;
						Microsoft.DirectX.Vector2 HardLoc = ((Unit)UnitList[_TargetIndex]).HardLoc;
						TextEvents.Add(new TextEvent("Life Drain!(" + ActualDamage.ToString() + ")",3,HardLoc.X,HardLoc.Y,HardLoc.X, HardLoc.Y - 25,System.Drawing.Color.White,System.Drawing.Color.Blue, (int)TextEventType.Combat));
						((Unit)UnitList[_InitiatorIndex]).Health += ActualDamage;
						HandAttackSound(Audio, 0);
					}
					break;
				}
			}
			return AnimationFrame;
		}
		/// <summary>
		/// Shared stun helper. Energy is spent before the immunity check, so an immune target still
		/// costs the initiator the full EnergyCost.
		/// </summary>
		private void StunAttack(ArrayList UnitList, ArrayList TextEvents, int TargetIndex, int StunLength, int EnergyCost, Map CurrentMap)
		{
			// Set first so that the early return for missing energy also counts as the effect
			// having fired.
			EffectTriggered = true;
			if (((Unit)UnitList[_InitiatorIndex]).Energy < EnergyCost)
			{
				Microsoft.DirectX.Vector2 HardLoc = ((Unit)UnitList[_InitiatorIndex]).HardLoc;
				// The text is drawn over the initiator, offset 64 to the right, not over the
				// target.
				TextEvents.Add(new TextEvent("Not Enough Energy",3,HardLoc.X+64,HardLoc.Y,HardLoc.X+64, HardLoc.Y - 35,System.Drawing.Color.White,System.Drawing.Color.Turquoise, (int)TextEventType.Combat));
				return;
			}
			((Unit)UnitList[_InitiatorIndex]).Energy -= EnergyCost;
			Microsoft.DirectX.Vector2 TargetHardLoc = ((Unit)UnitList[TargetIndex]).HardLoc;
			// Ninja targets are blocked only by Battle_Mind, and other factions only by
			// StunImmune. Either one blocks the stun completely.
			if (((((Unit)UnitList[TargetIndex]).Faction == (int)UnitFaction.Ninja) && (((Unit)UnitList[TargetIndex]).HasFeat((int)NinjaFeat.Battle_Mind))) 
				|| ((((Unit)UnitList[TargetIndex]).Faction != (int)UnitFaction.Ninja) && (((Unit)UnitList[TargetIndex]).HasFeat((int)PirateFeat.StunImmune))))
			{
				TextEvents.Add(new TextEvent("Immune!",3,TargetHardLoc.X+64,TargetHardLoc.Y,TargetHardLoc.X+64, TargetHardLoc.Y - 35,System.Drawing.Color.White,System.Drawing.Color.White, (int)TextEventType.Combat));
			}
			else
			{
				((Unit)UnitList[TargetIndex]).StunUnit(StunLength);
				TextEvents.Add(new TextEvent("Stunned!(" + StunLength.ToString() + "s)",3,TargetHardLoc.X+64,TargetHardLoc.Y,TargetHardLoc.X+64, TargetHardLoc.Y - 35,System.Drawing.Color.White,System.Drawing.Color.Blue, (int)TextEventType.Combat));
			}
		}
		/// <summary>
		/// Returns true only on a hit. Callers use that for follow-up effects such as stuns and
		/// drains, and a false return covers both a miss and a lack of energy.
		/// </summary>
		private bool BaseAttack(ArrayList UnitList, ArrayList TextEvents, int DefenseStat, int AttackStat, int DamageRoll, int TargetIndex, int EnergyCost, Map CurrentMap)
		{
			// Energy is taken before the roll, so a miss still costs the full amount.
			// EffectTriggered is set only on this branch, so a shortfall leaves it false.
			if (((Unit)UnitList[_InitiatorIndex]).Energy >= EnergyCost)
			{
				((Unit)UnitList[_InitiatorIndex]).Energy -= EnergyCost;
				EffectTriggered = true;
				// Defence is target level + defending stat + 5. The Shroud_Of_Undeath check draws
				// from CurrentMap.rand, not this event's generator.
				int DefenseRoll = ((Unit)UnitList[TargetIndex]).Level + DefenseStat + 5;
				if (((Unit)UnitList[TargetIndex]).Faction == (int)UnitFaction.Ninja)
				{
                    // For a ninja target with Shroud_Of_Undeath, there is a 1 in 20 chance the defense
                    // becomes 999, which no attack roll here can beat.
                    if (((Unit)UnitList[TargetIndex]).HasFeat((int)NinjaFeat.Shroud_Of_Undeath))
                        if (CurrentMap.rand.Next(20) == 0)
                            DefenseRoll = 999;
				}

				// Attack is initiator level + attacking stat + D20 + 2, and it must be strictly
				// greater than the defence. Example: level 3 with STR 12 and a D20 roll of 8 gives
				// 25, against level 2 with AGI 10, which gives 17, so it hits.
				int AttackRoll = ((Unit)UnitList[_InitiatorIndex]).Level + AttackStat + World.D20(rand) + 2;
				if(AttackRoll > DefenseRoll)
				{
					// The bonus is AttackStat / 10 + rand.Next(Level) + 1. Continuing the example,
					// a D6 roll of 4 plus 1 plus 0 to 2 plus 1 deals 6 to 8. Random.Next(0)
					// returns 0, so a level 0 initiator adds nothing random.
					DamageRoll += (AttackStat / 10) + (rand.Next(((Unit)UnitList[_InitiatorIndex]).Level)) + 1;
					((Unit)UnitList[TargetIndex]).Health -= DamageRoll;
					((Unit)UnitList[TargetIndex]).HitUnit(_InitiatorIndex, CurrentMap);
					AttackText(DamageRoll, TextEvents, System.Drawing.Color.Red, ((Unit)UnitList[TargetIndex]).HardLoc);
					return true;
				}
				else
				{
					// A miss shows as 0 damage, which AttackText turns into "Miss!", and the
					// target gets DodgeUnit instead of HitUnit.
					AttackText(0, TextEvents, System.Drawing.Color.White, ((Unit)UnitList[TargetIndex]).HardLoc);
					((Unit)UnitList[TargetIndex]).DodgeUnit(_InitiatorIndex, CurrentMap);
					return false;
				}
			}
			else
			{
				Microsoft.DirectX.Vector2 HardLoc = ((Unit)UnitList[_InitiatorIndex]).HardLoc;
				TextEvents.Add(new TextEvent("Not Enough Energy",3,HardLoc.X+64,HardLoc.Y,HardLoc.X+64, HardLoc.Y - 35,System.Drawing.Color.White,System.Drawing.Color.Turquoise, (int)TextEventType.Combat));
				return false;
			}
		}
		private void AttackText(int Damage, ArrayList TextEvents, System.Drawing.Color EndTextColor, Microsoft.DirectX.Vector2 TargetHardLoc)
		{
			// Scatters the text so several hits on one target don't stack: X is shifted 32 to 95
			// and Y −5 to +4 from the target's location.
			float TextStartX = TargetHardLoc.X + rand.Next(64) + 32;
			float TextStartY = TargetHardLoc.Y - 5 + rand.Next(10);
			// Damage 0 is the miss signal. "Miss!" floats 55 upward and stays white, while damage
			// numbers float 35 and fade to EndTextColor.
			if (Damage == 0)	TextEvents.Add(new TextEvent("Miss!",3,TextStartX,TextStartY,TextStartX, TextStartY - 55,System.Drawing.Color.White,System.Drawing.Color.White, (int)TextEventType.Combat));
			else				TextEvents.Add(new TextEvent(Damage.ToString(),3,TextStartX,TextStartY,TextStartX, TextStartY - 35,System.Drawing.Color.White,EndTextColor, (int)TextEventType.Combat));
		}
		/// <summary>
		/// Replaces only the four pirate animation fields, and only for the factions listed; any
		/// other faction keeps the values it already has. Each call creates new AnimationEvent
		/// objects, so any playback progress is lost.
		/// </summary>
		public void SetAnimationEvents(int Faction)
		{
			switch(Faction)
			{
				case (int)UnitFaction.Pirate_A: 
				{
					PirateMelee_Weak = new AnimationEvent(60,89,1);
					PirateMelee_Strong = new AnimationEvent(90,129,1.3F);
					PirateShoot = new AnimationEvent(193,222,1);
					PirateCast = new AnimationEvent(223,242,.66F);
					break;
				}
				case (int)UnitFaction.Pirate_B: 
				{
					PirateMelee_Weak = new AnimationEvent(60,89,1);
					PirateMelee_Strong = new AnimationEvent(90,129,1.3F);
					PirateShoot = new AnimationEvent(212,241,1);
					PirateCast = new AnimationEvent(168,181,.36F);
					break;
				}
				case (int)UnitFaction.Pirate_C: 
				{
					PirateMelee_Weak = new AnimationEvent(60,89,1);
					PirateMelee_Strong = new AnimationEvent(90,139,1.6F);
					PirateShoot = new AnimationEvent(223,246,.66F);
					PirateCast = new AnimationEvent(173,193,.66F);
					break;
				}
				case (int)UnitFaction.Pirate_E: 
				{
					PirateMelee_Weak = new AnimationEvent(60,89,1);
					PirateMelee_Strong = new AnimationEvent(90,139,1.3F);
					PirateShoot = new AnimationEvent(203,232,1);
					PirateCast = new AnimationEvent(233,252,1);
					break;
				}
				case (int)UnitFaction.Sharkbeard: 
				{
					PirateMelee_Weak = new AnimationEvent(60,80,1);
					PirateMelee_Strong = new AnimationEvent(90,129,1);
					PirateShoot = new AnimationEvent(193,222,1);
					PirateCast = new AnimationEvent(223,242,1);
					break;
				}
				case (int)UnitFaction.Takaliu: 
				{
					PirateMelee_Weak = new AnimationEvent(0,0,1);
					PirateMelee_Strong = new AnimationEvent(0,0,1);
					PirateShoot = new AnimationEvent(0,0,1);
					PirateCast = new AnimationEvent(0,0,1);
					break;
				}
			}
		}
		public void HandAttackSound(SoundManager Audio, float Delay)
		{
			// Picks one of four hand sounds, numbered 1 to 4 from rand.Next(4) + 1. Delay is
			// passed straight to PlaySound, so callers stagger multi-hit sounds with it.
			Audio.PlaySound("ATTACK_HAND_" + (rand.Next(4) + 1).ToString() + ".SF", false, Delay);
		}
		public void WeaponAttackSound(SoundManager Audio, float Delay)
		{
			// Same as HandAttackSound, but chooses from six weapon sounds numbered 1 to 6.
			Audio.PlaySound("ATTACK_WEAPON_" + (rand.Next(6) + 1).ToString() + ".SF", false, Delay);
		}
	}
}

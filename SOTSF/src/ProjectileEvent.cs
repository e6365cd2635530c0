/*
 * Animates one projectile from a shooter to a target, one frame per call of Process, which returns
 * true while the projectile is still in flight. The first call picks the texture and sound for the
 * projectile class and fixes the flight vector from the two units' current positions. At half of
 * the 0.5 s length, the event hands itself to the target unit through AddProjectile and ends.
 */
using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	public partial class ProjectileEvent : TimeEvent
	{
		private int _TargetIndex;
		private int _ShooterIndex;
		private int _ProjectileClass;
		private bool PastMidpoint;
		private Vector2 _ChangePerSecond;

		private GraphicsSprite gsProjectile;
		private Vector2 HardLoc;		

		public ProjectileEvent(int Shooter, int Target, int ProjectileClass)
		{
			_ShooterIndex = Shooter;
			_TargetIndex = Target;
			_ProjectileClass = ProjectileClass;
			_SecondsLong = 0.5f;
			gsProjectile = new GraphicsSprite();
		}

		/// <summary>
		/// The flight runs from the shooter's spot to the target's over the event's length.
		/// </summary>
		private void SetChange(ArrayList UnitList)
		{
			Vector2 Target = ((Unit)UnitList[_TargetIndex]).HardLoc;
			// Example: a shooter at (0, 0) and a target at (100, 50) give 200 and 100 per second.
			_ChangePerSecond.X = (Target.X - HardLoc.X) / _SecondsLong;
			_ChangePerSecond.Y = (Target.Y - HardLoc.Y) / _SecondsLong;
		}

		public void Draw(Sprite sprite, Hashtable htTexture)
		{			
			gsProjectile.Draw(sprite, htTexture);
		}

		public bool Process(Sprite sprite, float ElapsedTime, Vector2 ViewOffset, ArrayList UnitList, 
			Hashtable htTexture, SoundManager Audio)
		{
			// The event ends when its time is up, or when either unit index is -1 or beyond the
			// end of the list.
			if (_SecondsPast > _SecondsLong || UnitList.Count - 1 < _TargetIndex ||
				UnitList.Count - 1 < _ShooterIndex || _TargetIndex == -1 ||
				_ShooterIndex == -1)
			{
				return false; //Finish Event
			}
			else if (_SecondsPast == 0.0f)
			{
				switch (_ProjectileClass)
				{
					case (int)ProjectileType.Bullet: //Gun
						gsProjectile.SetTexture(htTexture, "PROJECTILE_BULLET");
						// Each shot uses a new Random and plays GUNSHOT_1 or GUNSHOT_2.
						Audio.PlaySound("GUNSHOT_" + (new Random().Next(2) + 1) + ".SF", false);
						break;
					case (int)ProjectileType.Dagger: //Dagger
						gsProjectile.SetTexture(htTexture, "PROJECTILE_DAGGER");
						Audio.PlaySound("PROJECTILE_DAGGER.SF", false);
						break;
					case (int)ProjectileType.ThrowingStar: //Shuriken/Star
						gsProjectile.SetTexture(htTexture, "PROJECTILE_STAR");
						Audio.PlaySound("PROJECTILE_STAR.SF", false);
						break;
				}

				HardLoc = ((Unit)UnitList[_ShooterIndex]).HardLoc;
				SetChange(UnitList);
			}

			_SecondsPast += ElapsedTime;

			if (_ProjectileClass != (int)ProjectileType.Bullet)
			{
				// Only daggers and stars spin, turning 15 units per second.
				gsProjectile.Rotate += 15.0f * ElapsedTime;
			}

			if (_SecondsPast <= _SecondsLong)
			{
				HardLoc.X = HardLoc.X + (_ChangePerSecond.X * ElapsedTime);				
				HardLoc.Y = HardLoc.Y + (_ChangePerSecond.Y * ElapsedTime);

				// The 64 and 45 offsets, plus the view offset, turn map position into screen
				// position.
				gsProjectile.MoveTo(HardLoc.X + ViewOffset.X + 64.0f, HardLoc.Y + ViewOffset.Y + 45.0f);
			}

			// The handover returns false, so the flight ends after about 0.25 s, halfway along its
			// path.
			if (!PastMidpoint && (_SecondsPast >= (_SecondsLong / 2)))
			{
				PastMidpoint = true;
				((Unit)UnitList[_TargetIndex]).AddProjectile(this);
				return false;
			}

			return true;
		}
	}
}

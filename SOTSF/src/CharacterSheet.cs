/*
 * Shows an overlay where the player spends a Unit's ability and feat points. Choices are kept as
 * pending values and written to the Unit only when Apply is pressed. The constructor lays out
 * three translucent panels. ResetView then builds the buttons and feat checkboxes and copies the
 * point budgets from the unit; Reset calls it again to throw away pending choices. Draw returns
 * false once the sheet is closed, so the caller knows to drop it. LeftClick acts on the first feat
 * or button that reports the click.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	/// <summary>
	/// The character sheet for training new skills and attributes
	/// </summary>
	public class CharacterSheet
	{
		// Button ID's.
		private const int AcceptButton = 0;
		/// <summary>
		/// Each button ID is also its index in ButtonList. IDs from StrPlusButton up are the
		/// ability buttons, and Draw depends on that order.
		/// </summary>
		private const int CancelButton = 1;
		private const int RestartButton = 2;
		private const int StrPlusButton = 3;
		private const int StaPlusButton = 4;
		private const int MenPlusButton = 5;
		private const int AgiPlusButton = 6;

		private TextButton[] ButtonList;
		private FeatCheckBox[] FeatList;
		
		private GraphicsSprite gsBackground = new GraphicsSprite();
		private GraphicsSprite gsStatBack = new GraphicsSprite();
		private GraphicsSprite gsDescriptBack = new GraphicsSprite();

		/// <summary>
		/// Pending increases shown as "(+n)". They reach the unit only in ApplyChange.
		/// </summary>
		private int _PlusStr = 0;
		private int _PlusSta = 0;
		private int _PlusMen = 0;
		private int _PlusAgi = 0;
		private Unit _FocusUnit;

		/// <summary>
		/// Set by Cancel or Apply. From then on Draw returns false.
		/// </summary>
		private bool _Close = false;
		/// <summary>
		/// Working copies of the unit's StatPoints and FeatPicks, spent as choices are made.
		/// </summary>
		private int _AbilityPicks = 0;
		private int _FeatPicks = 0;
		
		public CharacterSheet(Hashtable htTexture, Unit FocusUnit)
		{
			gsBackground.SetTexture(htTexture,"WHITE_SQUARE");
			gsBackground.SetSize(500,700);
			// Centers a 500x700 panel near x=537: X = 537-250 = 287, Y = 384-350 = 34. The stat
			// panel then sits at X = 287-275-5 = 7, Y = 34, and the description panel at Y =
			// 34+300+5 = 339.
			gsBackground.MoveTo(537 - gsBackground.Width/2, Base.ScreenHeight/2 - gsBackground.Height/2);
			gsBackground.DrawColor = Color.FromArgb( 150, Color.Black );

			gsStatBack.SetTexture(htTexture,"WHITE_SQUARE");
			gsStatBack.SetSize(275,300);
			gsStatBack.DrawColor = Color.FromArgb( 150, Color.Black );
			gsStatBack.MoveTo(gsBackground.X - gsStatBack.Width -5,gsBackground.Y);

			gsDescriptBack.SetTexture(htTexture,"WHITE_SQUARE");
			gsDescriptBack.SetSize(275,395);
			gsDescriptBack.DrawColor = Color.FromArgb( 150, Color.Black );
			gsDescriptBack.MoveTo(gsStatBack.X,gsStatBack.Y + gsStatBack.Height + 5);

			_FocusUnit = FocusUnit;
			// Must come last, because ResetView reads gsBackground's position and _FocusUnit.
			ResetView();
		}
		/// <summary>
		/// Draw the character sheet to the sprite.
		/// </summary>
		public bool Draw(Microsoft.DirectX.Direct3D.Sprite sprite,Hashtable htTexture, Microsoft.DirectX.Direct3D.Font ClientFont)
		{
			gsBackground.Draw(sprite,htTexture);
			gsStatBack.Draw(sprite,htTexture);
			gsDescriptBack.Draw(sprite,htTexture);
			// Once closed, the backgrounds still draw for this call but the text does not. The
			// early return skips sprite.End, so the caller's sprite batch is left as it was.
			if(_Close)
				return false;
			// Ends the caller's sprite batch so the font text draws over the panels, then restarts
			// it with AlphaBlend before returning. The caller must have begun the sprite.
			sprite.End();
			for(int i = 0; i < ButtonList.Length; i++)
			{
				// Ability buttons are greyed out while no ability points remain. Apply, Cancel and
				// Reset are never disabled.
				if(i >= StrPlusButton)
				{
					if(_AbilityPicks <= 0)
						ButtonList[i].Disable = true;
					else
						ButtonList[i].Disable = false;
				}
				ButtonList[i].DrawText(ClientFont);
			}
			// The default help text. The last feat in list order whose Picked is true replaces it.
			string Descript = "Mouse over feat names for a description.  Spend points to buy new feats and increase abilities, and then Apply to the character.";
			for(int i = 0; i < FeatList.Length; i++)
			{
				FeatList[i].DrawText(ClientFont,_FeatPicks);
				if(FeatList[i].Picked)
					Descript = FeatList[i].FeatDescription;
			}
			// Shows the unit's current stats with the pending amount in brackets. For example, STR
			// 5 with two pending buys shows "Strength: 5 (+2)".
			ClientFont.DrawText(null,_FocusUnit.Name + "\nLevel " + _FocusUnit.Level + " Ninja\n" + _FocusUnit.MaxHealth + " Maximum Health\n\nFree Ability Points: " + _AbilityPicks + "\nFree Feat Points: " + _FeatPicks + "\n\nStrength: " + _FocusUnit.STR + " (+" + _PlusStr + ")\nStamina: " + _FocusUnit.STA + " (+" + _PlusSta + ")\nAgility: " + _FocusUnit.AGI + " (+" + _PlusAgi + ")\nMental: " + _FocusUnit.MEN + " (+" + _PlusMen + ")",new Rectangle((int)gsStatBack.X, (int)gsStatBack.Y,(int)gsStatBack.Width,(int)gsStatBack.Height),DrawTextFormat.NoClip,Color.FromArgb(252,255,216));
			ClientFont.DrawText(null,Descript,new Rectangle((int)gsDescriptBack.X, (int)gsDescriptBack.Y,(int)gsDescriptBack.Width,(int)gsDescriptBack.Height),DrawTextFormat.WordBreak,Color.FromArgb(252,255,216));
			sprite.Begin(SpriteFlags.AlphaBlend);
			return true;
		}
		/// <summary>
		/// Check for any clicks and action required.
		/// </summary>
		public void LeftClick()
		{
			// Feats are checked first. The first feat that accepts the click, is affordable and is
			// not yet checked is bought, and the click ends there. A feat that is already checked
			// or too costly lets the search go on. A checked feat can only be cleared by Reset.
			for(int i = 0; i < FeatList.Length; i++)
			{
				if(FeatList[i].TakeFeat())
				{
					if(_FeatPicks >= FeatList[i].FeatCost && !FeatList[i].Checked)
					{
						_FeatPicks -= FeatList[i].FeatCost;
						FeatList[i].Checked = true;
						return;
					}
				}
			}
			// Only the first button with Picked set acts.
			for(int i = 0; i < ButtonList.Length; i++)
			{
				if(ButtonList[i].Picked)
				{
					switch(ButtonList[i].ButtonID)
					{
						case AcceptButton:
							ApplyChange();
							return;
						case CancelButton:
							_Close = true;
							return;
						case RestartButton:
							ResetView();
							return;
						case StrPlusButton:
							// Repeats the disable check from Draw, so points can't go below zero
							// even if a disabled button still reports Picked.
							if(_AbilityPicks < 1)
								return;
							_PlusStr++;
							_AbilityPicks--;
							return;
						case StaPlusButton:
							if(_AbilityPicks < 1)
								return;
							_PlusSta++;
							_AbilityPicks--;
							return;
						case MenPlusButton:
							if(_AbilityPicks < 1)
								return;
							_PlusMen++;
							_AbilityPicks--;
							return;
						case AgiPlusButton:
							if(_AbilityPicks < 1)
								return;
							_PlusAgi++;
							_AbilityPicks--;
							return;
					}
				}
			}
		}
		/// <summary>
		/// Rebuilds every control and drops pending choices. Rows are 20 px apart: with a top of
		/// 34, the ability buttons sit at 54 to 114, feat i at 154+20i (up to 534), and Apply,
		/// Cancel and Reset at 574, 594 and 614.
		/// </summary>
		private void ResetView()
		{
			// Position and list the menu choices.
			ButtonList = new TextButton[7];
			int PosX = (int)gsBackground.X;
			int PosY = (int)gsBackground.Y;
			int LineSpace = 20;
			PosY += LineSpace;

			ButtonList[3] = new TextButton(StrPlusButton,"+ Increase Strength +",PosX,PosY);
			PosY += LineSpace;
			ButtonList[4] = new TextButton(StaPlusButton,"+ Increase Stamina +",PosX,PosY);
			PosY += LineSpace;
			ButtonList[5] = new TextButton(MenPlusButton,"+ Increase Mental +",PosX,PosY);
			PosY += LineSpace;
			ButtonList[6] = new TextButton(AgiPlusButton,"+ Increase Agility +",PosX,PosY);
			PosY += LineSpace + LineSpace;

			// Feat costs rise in tiers from 1 to 4 points, in groups of four to eight feats.
			FeatList = new FeatCheckBox[20];
			FeatList[0] = new FeatCheckBox(PosX, PosY,"Battle Mind",1,(int)NinjaFeat.Battle_Mind,_FocusUnit,"Passive immunity to all stun attacks");
			PosY += LineSpace;
			FeatList[1] = new FeatCheckBox(PosX, PosY,"Iron Gut's Brag",1,(int)NinjaFeat.Iron_Guts_Brag,_FocusUnit,"Passive increase in health equal to three additional points per level (Recalculates every level)");
			PosY += LineSpace;
			FeatList[2] = new FeatCheckBox(PosX, PosY,"Brilliant Star",1,(int)NinjaFeat.Brilliant_Star,_FocusUnit,"(Agility) Adds a chance of stunning target for a short period of time with each throwing star attack");
			PosY += LineSpace;
			FeatList[3] = new FeatCheckBox(PosX, PosY,"Double Viper Strike",1,(int)NinjaFeat.Double_Viper_Strike,_FocusUnit,"(Strength) An additional short range, low cost dual-strike attack dealing base 2-8 damage");
			PosY += LineSpace;
			FeatList[4] = new FeatCheckBox(PosX, PosY,"Improved Energy Regen",1,(int)NinjaFeat.Improved_Energy_Regeneration,_FocusUnit,"Passive increase in energy regeneration rate");
			PosY += LineSpace;
			FeatList[5] = new FeatCheckBox(PosX, PosY,"Improved Health Regen",1,(int)NinjaFeat.Improved_Health_Regeneration,_FocusUnit,"Passive increase in health regeneration rate");
			PosY += LineSpace;
			FeatList[6] = new FeatCheckBox(PosX, PosY,"Improved Burst Run",1,(int)NinjaFeat.Improved_Burst,_FocusUnit,"Passive reduction of burst run cost to zero");
			PosY += LineSpace;
			FeatList[7] = new FeatCheckBox(PosX, PosY,"Screaming Kick Of Fury",1,(int)NinjaFeat.Screaming_Kick_of_Fury,_FocusUnit,"(Strength) An additional short range, low cost strike dealing base 1-8 damage");
			PosY += LineSpace;
			FeatList[8] = new FeatCheckBox(PosX, PosY,"Three-Point Stun Strike",2,(int)NinjaFeat.Three_Point_Paralysis_Strike,_FocusUnit,"(Strength) A short range, high cost stun lasting 10-18 seconds");
			PosY += LineSpace;
			FeatList[9] = new FeatCheckBox(PosX, PosY,"Spinning Heel",2,(int)NinjaFeat.Spinning_Heel,_FocusUnit,"(Strength) An additional short range, medium cost strike dealing base 1-12 damage");
			PosY += LineSpace;
			FeatList[10] = new FeatCheckBox(PosX, PosY,"Fist Of The Monkey",2,(int)NinjaFeat.Fist_Of_The_Monkey,_FocusUnit,"(Strength) An additional short range, high cost strike dealing base 1-20 damage");
			PosY += LineSpace;
			FeatList[11] = new FeatCheckBox(PosX, PosY,"Black Decay",2,(int)NinjaFeat.Black_Decay,_FocusUnit,"(Mental) Adds a chance of dealing base 1-6 damage, plus draining 25 energy from a target to any short range attack");
			PosY += LineSpace;
			FeatList[12] = new FeatCheckBox(PosX, PosY,"Rain Of Blows",3,(int)NinjaFeat.Rain_Of_Blows,_FocusUnit,"(Strength) An additional short range, high cost quad-strike dealing base 1-6 damage per strike");
			PosY += LineSpace;
			FeatList[13] = new FeatCheckBox(PosX, PosY,"Flying Lotus Strike",3,(int)NinjaFeat.Flying_Lotus_Strike,_FocusUnit,"(Mental/Agility) An additional short range, high cost strike dealing base 1-20 damage, and stunning the target for 1-4 seconds");
			PosY += LineSpace;
			FeatList[14] = new FeatCheckBox(PosX, PosY,"Dance Of Fifty Kicks",3,(int)NinjaFeat.Dance_Of_Fifty_Kicks,_FocusUnit,"(Strength) An additional short range, very high cost multi-strike dealing base 4-32 damage");
			PosY += LineSpace;
			FeatList[15] = new FeatCheckBox(PosX, PosY,"Lightning Strike",3,(int)NinjaFeat.Lightning_Strike,_FocusUnit,"(Mental) Adds a chance of dealing base 1-20 lightning damage on short range attacks");
			PosY += LineSpace;
			FeatList[16] = new FeatCheckBox(PosX, PosY,"Shroud Of Undeath",4,(int)NinjaFeat.Shroud_Of_Undeath,_FocusUnit,"Passive 5% chance to dodge any attack.  Total invisibility while in stealth mode");
			PosY += LineSpace;
			FeatList[17] = new FeatCheckBox(PosX, PosY,"Withering Drain",4,(int)NinjaFeat.Withering_Drain,_FocusUnit,"(Mental) Adds a chance of a powerful drain to any short range attack.  Will deal base 1-20 damage, siphon 25 energy, and heal the attacker for 10-30 life");
			PosY += LineSpace;
			FeatList[18] = new FeatCheckBox(PosX, PosY,"Star Storm",4,(int)NinjaFeat.Star_Storm,_FocusUnit,"(Agility) Replaces the basic throwing star feat with a powerful low cost multi-star attack. Stacks with Brilliant Star");
			PosY += LineSpace;
			FeatList[19] = new FeatCheckBox(PosX, PosY,"Spitting Cobra",4,(int)NinjaFeat.Spitting_Cobra,_FocusUnit,"(Strength) An additional short range, high cost double-strike dealing base 2-40 damage");
			PosY += LineSpace + LineSpace;

			ButtonList[0] = new TextButton(AcceptButton,"Apply",PosX,PosY);
			PosY += LineSpace;
			ButtonList[1] = new TextButton(CancelButton,"Cancel",PosX,PosY);
			PosY += LineSpace;
			ButtonList[2] = new TextButton(RestartButton,"Reset",PosX,PosY);

			_PlusStr = 0;
			_PlusSta = 0;
			_PlusMen = 0;
			_PlusAgi = 0;
			// Budgets are reloaded from the unit, so Reset gives back every point spent on this
			// sheet.
			_AbilityPicks = _FocusUnit.StatPoints;
			_FeatPicks = _FocusUnit.FeatPicks;
			// Feats the unit already owns start checked, which stops LeftClick from charging for
			// them again.
			for(int i = 0; i < FeatList.Length; i++)
			{
				if(_FocusUnit.HasFeat(FeatList[i].FeatID))
					FeatList[i].Checked = true;
				else
					FeatList[i].Checked = false;
			}
		}

		/// <summary>
		/// Adds the pending stats and writes back the remaining budgets. Only feats checked here
		/// and not already owned are added. RecalculateMaxHealth runs after the stat and feat
		/// changes so it sees them, and then the sheet closes.
		/// </summary>
		private void ApplyChange()
		{
			_FocusUnit.STR += _PlusStr;
			_FocusUnit.STA += _PlusSta;
			_FocusUnit.MEN += _PlusMen;
			_FocusUnit.AGI += _PlusAgi;
			_FocusUnit.FeatPicks = _FeatPicks;
			_FocusUnit.StatPoints = _AbilityPicks;

			for(int i = 0; i < FeatList.Length; i++)
			{
				if(!_FocusUnit.HasFeat(FeatList[i].FeatID) && FeatList[i].Checked)
					_FocusUnit.AddFeat(FeatList[i].FeatID);
			}
			_FocusUnit.RecalculateMaxHealth();
			_Close = true;
		}
	}
}

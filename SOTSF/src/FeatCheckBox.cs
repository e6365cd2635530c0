using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	/// <summary>
	/// Represents a feat that can be chosen by the player (or not).
	/// </summary>
	public class FeatCheckBox
	{
		private TextButton _FeatCheckBox;
		private int _FeatID;
		private int _FeatCost;
		private string _Description="";
		private bool _HasFeat=false;

		public FeatCheckBox(int X,int Y,string FeatName,int Cost,
			int BoxFeatID,Unit UnitFocus,string FeatDescribe)
		{
			_FeatID=BoxFeatID;
			_FeatCost=Cost;

			_FeatCheckBox=new TextButton(-1,FeatName+" (Cost: "+
				Cost.ToString()+" Points)",X,Y);

			// Ownership is taken from the unit once, at construction.
			if (UnitFocus.HasFeat(BoxFeatID)==true)
			{
				_FeatCheckBox.Checked=true;
				_HasFeat=true;
			}

			_Description=FeatDescribe;
		}

		public void DrawText(Microsoft.DirectX.Direct3D.Font ClientFont,
			int FeatPicks)
		{
			// Owned feats are never disabled. An unowned feat is disabled when picks fall below
			// its cost, for example cost 2 with 1 pick.
			if (_HasFeat==false && FeatPicks<_FeatCost)
			{
				_FeatCheckBox.Disable=true;
			} // See If Player Has Access To Feats
			else {_FeatCheckBox.Disable=false;}

			_FeatCheckBox.DrawText(ClientFont);
		} // DrawText Function

		public string FeatDescription
		{
			get {return _Description;}
			set {_Description=value;}
		}

		public int FeatID
		{
			get {return _FeatID;}
		}
		public int FeatCost
		{
			get {return _FeatCost;}
		}
		public bool Checked
		{
			get {return _FeatCheckBox.Checked;}
			set
			{
				_FeatCheckBox.Checked=value;
				// Unchecking never clears _HasFeat.
				if (value==true)
				{
					_HasFeat=true; // Unit Is Getting Chosen Feat
				}
			}
		} // Feat Box Check

		public bool TakeFeat()
		{
			// Uses the Disable state from the last DrawText, so DrawText must run first with the
			// current pick count.
			if (_HasFeat==false && _FeatCheckBox.Picked==true &&
				_FeatCheckBox.Disable==false)
			{
				return true; // Should Take Feat
			}
			
			return false;
		}

		public bool Picked
		{
			get {return _FeatCheckBox.Picked;}
		}

		public bool HasFeat
		{
			get {return _HasFeat;}
		} // private bool _HasFeat
	} // Class FeatCheckBox
} // Namespace SOTSF

using System;
using System.Drawing;

namespace SOTSF
{
	public class ColorFader
	{
		public ColorFader(System.Drawing.Color TargetColor,
			float SecondsOfFade,bool DeleteWhenDone)
		{
			_AutoDelete=DeleteWhenDone;
			_TargetColor=TargetColor;

			_Seconds=SecondsOfFade;
			_StartingSeconds=SecondsOfFade;
		} // ColorFader Constructor

		/// <summary>
		/// Calculates New Color To Be Drawn 
		/// </summary>
		/// <param name="DrawColor">Current Item Color</param>
		public bool FadeColor(ref System.Drawing.Color DrawColor,
			float ElapsedTime)
		{
			// A duration of zero or less reports done immediately, leaves the colour unchanged and
			// never reaches the division by _StartingSeconds.
			if (_Seconds<=0)
			{return false;} // There's No Fade To Do

			_Seconds-=ElapsedTime; // Decrement Remaining Time

			if (_FirstDraw==true)
			{
				_FirstDraw=false; // Only Do Once
				// Rates are taken from the colour seen on the first call, not at construction.
				CalculateChange(DrawColor);
			} // Perform First Time Operations

			_Timer+=ElapsedTime; // Increment Local Timer
			// The colour steps at most every tenth of a second by rate times accumulated time,
			// truncated per channel. For example, -127.5 per second over 0.1 s gives -12.
			if (_Timer>=.1f)
			{
				DrawColor=System.Drawing.Color.FromArgb(
					DrawColor.A+(int)(_APerSecond*_Timer),
					DrawColor.R+(int)(_RPerSecond*_Timer),
					DrawColor.G+(int)(_GPerSecond*_Timer),
					DrawColor.B+(int)(_BPerSecond*_Timer));
				_Timer=0;
			} // Color Should Be Adjusted Every Tenth Of A Second

			// The final step snaps to the target, so no truncation error is left behind.
			if (_Seconds<=0)
			{
				DrawColor=_TargetColor; // Make Sure All Is Fine
				if (this.AutoDelete==false)
				{
					// A fader that does not auto-delete gets its full time back, ready for when it
					// comes round again.
					_Seconds=_StartingSeconds; // Restart Fade
					_Timer=0;
				} // Keep Fader Going
				return false;
			} // Target Color Reached

			return true; // Color Fading Is Taking Place
		} // FadeColor Function

		/// <summary>
		/// Calculates How Much Each Color Variable Needs To
		/// Change Each Second In Order To Achieve Target.
		/// </summary>
		/// <param name="DrawColor">Current Draw Color.</param>
		private void CalculateChange(System.Drawing.Color DrawColor)
		{
			// Integer difference divided by float seconds, for example (0-255)/2 = -127.5 per
			// second.
			_APerSecond=(_TargetColor.A-DrawColor.A)/_StartingSeconds;
			_RPerSecond=(_TargetColor.R-DrawColor.R)/_StartingSeconds;
			_GPerSecond=(_TargetColor.G-DrawColor.G)/_StartingSeconds;
			_BPerSecond=(_TargetColor.B-DrawColor.B)/_StartingSeconds;
		} // CalculateChange Func

		public bool AutoDelete
		{
			get {return _AutoDelete;}
			set {_AutoDelete=value;}
		}

		private bool _AutoDelete;
		private float _Seconds;
		private float _StartingSeconds;
		private float _APerSecond,_RPerSecond,_GPerSecond,_BPerSecond;
		private System.Drawing.Color _TargetColor;
		private bool _FirstDraw=true;
		private float _Timer=0;
	} // Class ColorFader
} // Namespace SOTSF

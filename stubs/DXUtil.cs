// Stand-in for DXUtil.Timer of the DirectX sample framework, which is not available here.
// Only the command the game sends, GetElapsedTime, is answered: the seconds since the previous call.
public class DXUtil
{
	private static System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
	private static double LastTime = 0;

	public static float Timer(DirectXTimer Command)
	{
		if (Command != DirectXTimer.GetElapsedTime)
			return 0;
		double Now = Clock.Elapsed.TotalSeconds;
		float Elapsed = (float)(Now - LastTime);
		LastTime = Now;
		return Elapsed;
	}
}

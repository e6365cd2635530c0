/// <summary>
/// Names seven timer operations, from Reset and Start through three time queries.
/// </summary>
public enum DirectXTimer {
  Reset,
  Start,
  Stop,
  Advance,
  GetAbsoluteTime,
  GetApplicationTime,
  GetElapsedTime
}

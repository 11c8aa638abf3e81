/// <summary>
/// Lists four states whose underlying values run from 0 to 3 in declaration order.
/// </summary>
public enum CState
{
  START,
  COUNTDOWN,
  ROUND,
  FINISHED
};

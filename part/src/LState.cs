/// <summary>
/// Lists five states valued 0 to 4 in declaration order, ending with FINISHED.
/// </summary>
public enum LState
{
  START,
  COUNTDOWN,
  FIGHT,
  VOITING,
  FINISHED
};

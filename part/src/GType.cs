/// <summary>
/// Names four kinds whose values run from 0 to 3 in declaration order, so LAST is the default.
/// </summary>
public enum GType
{
  LAST,
  BEST,
  MY,
  PRIVATE
};

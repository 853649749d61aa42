/// <summary>
/// Two ways to shorten overlong text: Truncate or Elipses.
/// </summary>
public enum Truncation
{
    Truncate,
    Elipses,
}

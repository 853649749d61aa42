/// <summary>
/// Declares a single champ name, Alice, whose underlying value is 0.
/// </summary>
public enum ChampName
{
    Alice,
}

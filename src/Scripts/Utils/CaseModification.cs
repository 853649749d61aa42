/// <summary>
/// Two choices: force text to upper case or to lower case.
/// </summary>
public enum CaseModification
{
    ForceUpperCase,
    ForceLowerCase,
}

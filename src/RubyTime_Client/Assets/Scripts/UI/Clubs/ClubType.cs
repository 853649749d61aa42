/// <summary>
/// Declares two club types: Open has value 0 and InviteOnly has value 1.
/// </summary>
public enum ClubType
{
    Open,
    InviteOnly,
}

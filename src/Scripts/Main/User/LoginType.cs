/// <summary>
/// The kinds of login a user can have: Anon, Email or Facebook.
/// </summary>
public enum LoginType
{
    Anon,
    Email,
    Facebook,
}

/// <summary>
/// Possible results of checking a sign-in email and password.
/// </summary>
public enum AccountStatus
{
    Unknown,
    EmptyEmail,
    MalformedEmail,
    AccountDoesNotExist,
    AccountDoesExist,
    IncorrectPassword,
    ValidCredentials,
}

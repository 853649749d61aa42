/// <summary>
/// How a sign-in ended: in an existing email account or a new one.
/// </summary>
public enum BLSignInCompleteState
{
    ExistingEmailAccount,
    NewEmailAccount,
}

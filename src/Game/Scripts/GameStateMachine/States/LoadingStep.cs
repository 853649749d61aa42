public enum LoadingStep
{
    EnterLoginState,
    ErrorSigningIn,
    NewAnonymousAccountCreated,
    LoginSuccess,
    WordsUserLoaded,
    ConfigListLoaded,
    ConfigLoaded,
    ConfigApplied,
    BeforeStartDeltaDNA,
    AfterStartDeltaDNA,
    StartedCreateGamesList,
}

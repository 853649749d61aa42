public enum FirebaseInstanceEnum
{
    Prod,
    ReleaseIxsaFen,
    StagingBlDev,
}

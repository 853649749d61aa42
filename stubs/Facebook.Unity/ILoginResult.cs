// Stand-in for the Facebook SDK for Unity: the answer to a login (see FB).
namespace Facebook.Unity
{
    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }
}

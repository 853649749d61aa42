// Stand-in for the Facebook SDK for Unity: the answer to a Graph API request, its JSON text (see FB).
namespace Facebook.Unity
{
    public interface IGraphResult
    {
        string Error { get; }
        string RawResult { get; }
    }
}

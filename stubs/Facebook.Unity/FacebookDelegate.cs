// Stand-in for the Facebook SDK for Unity: the callback of a login or a Graph API request.
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);
}

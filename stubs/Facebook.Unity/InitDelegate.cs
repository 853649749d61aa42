// Stand-in for the Facebook SDK for Unity: the callback of FB.Init.
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}

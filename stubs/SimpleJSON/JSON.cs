// Stand-in for the SimpleJSON library: the static entry point, JSON.Parse(text).
namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}

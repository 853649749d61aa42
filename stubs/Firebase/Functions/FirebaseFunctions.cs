// Stand-in for Firebase's Firebase.Functions.FirebaseFunctions: the game server's callable functions, answered on
// this machine by the server stand-in (GameServer).
namespace Firebase.Functions
{
    public sealed class FirebaseFunctions
    {
        public static FirebaseFunctions DefaultInstance { get; } = new FirebaseFunctions();

        FirebaseFunctions()
        {
        }

        public HttpsCallableReference GetHttpsCallable(string name)
        {
            return new HttpsCallableReference(name);
        }
    }
}

// Stand-in for Firebase's Firebase.Functions.HttpsCallableReference: one function of the game server; a call is
// answered at once by the server stand-in (GameServer) with an already completed (or faulted) task.
using System.Threading.Tasks;

namespace Firebase.Functions
{
    public sealed class HttpsCallableReference
    {
        readonly string name;

        internal HttpsCallableReference(string name)
        {
            this.name = name;
        }

        public Task<HttpsCallableResult> CallAsync(object data)
        {
            return GameServer.Call(name, data);
        }
    }
}

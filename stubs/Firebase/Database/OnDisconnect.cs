// Stand-in for Firebase's Firebase.Database.OnDisconnect: a write the server makes when this client goes away (see
// FirebaseDatabase: at GoOffline or at the end of the run).
using System.Threading.Tasks;

namespace Firebase.Database
{
    public sealed class OnDisconnect
    {
        readonly FirebaseDatabase database;
        readonly string[] path;

        internal OnDisconnect(FirebaseDatabase database, string[] path)
        {
            this.database = database;
            this.path = path;
        }

        public Task SetValue(object value)
        {
            database.SetOnDisconnect(path, value);
            // Completes at once; Firebase's waits for the server.
            return Task.CompletedTask;
        }
    }
}

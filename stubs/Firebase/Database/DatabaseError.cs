// Stand-in for Firebase's Firebase.Database.DatabaseError: a listener's error. The stand-in database reports none.
namespace Firebase.Database
{
    public sealed class DatabaseError
    {
        DatabaseError()
        {
        }

        public string Message { get; private set; }
    }
}

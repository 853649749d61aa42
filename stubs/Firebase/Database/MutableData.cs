// Stand-in for Firebase's Firebase.Database.MutableData: the data a transaction runs on.
namespace Firebase.Database
{
    public sealed class MutableData
    {
        internal MutableData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}

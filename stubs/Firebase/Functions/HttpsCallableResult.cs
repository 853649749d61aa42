// Stand-in for Firebase's Firebase.Functions.HttpsCallableResult: a function's answer, in the boxed types the
// client casts to (Dictionary<object, object>, List<object>, string, long).
namespace Firebase.Functions
{
    public sealed class HttpsCallableResult
    {
        internal HttpsCallableResult(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }
}

// Stand-in for Firebase's Firebase.Database.TransactionResult: a transaction's answer (callers only abort).
namespace Firebase.Database
{
    public sealed class TransactionResult
    {
        TransactionResult()
        {
        }

        public static TransactionResult Abort()
        {
            return new TransactionResult();
        }
    }
}

// Stand-in for Firebase's Firebase.Unity.Editor.FirebaseEditorExtensions: the editor's database address and service
// account. The stand-in's database is local (stubs/Firebase/database.json, then a file under
// Application.persistentDataPath), so these settings change nothing.
namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(FirebaseApp app, string url)
        {
        }

        public static void SetEditorP12FileName(FirebaseApp app, string fileName)
        {
        }

        public static void SetEditorServiceAccountEmail(FirebaseApp app, string email)
        {
        }

        public static void SetEditorP12Password(FirebaseApp app, string password)
        {
        }
    }
}

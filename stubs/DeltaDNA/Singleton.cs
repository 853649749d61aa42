// Stand-in for DeltaDNA's Singleton<T>: the one instance of an SDK class (Singleton<DDNA>.Instance).
namespace DeltaDNA
{
    public static class Singleton<T> where T : new()
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = new T();
                return instance;
            }
        }
    }
}

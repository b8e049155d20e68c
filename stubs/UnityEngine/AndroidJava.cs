// Stand-in for UnityEngine's Android bridge (AndroidJavaClass/AndroidJavaObject): there is no Android
// here, so every call answers the type's default and every object is an empty one. Not Unity's code.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string method, params object[] args) { return New<T>(); }
        public T Get<T>(string field) { return New<T>(); }
        public T GetStatic<T>(string field) { return New<T>(); }

        static T New<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}

/*
 * Keeps one shared instance of T per type argument, made with T's parameterless constructor by the
 * static initializer and returned by Get.
 */
namespace PrivaVia.Utility
{
    public static class Singleton<T> where T: new()
    {
        private static T instance = new T();

        public static T Get()
        {
            return instance;
        }
    }
}

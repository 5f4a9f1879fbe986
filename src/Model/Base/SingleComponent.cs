/*
 * Holds one settable instance per type T, created with new T() when that T is first used.
 */
namespace ETModel
{
    /// <summary>
    /// 进程内唯一的组件
    /// </summary>
    public static class SingleComponent<T> where T : class, new()
    {
        public static T Instance { get; set; } = new T();
    }
}

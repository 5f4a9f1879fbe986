/*
 * Creates the shared connection to Address on first COMMON access, so Address must be set before
 * then. The helpers call the database synchronously and return completed ETTasks.
 */
using System.Linq;
using StackExchange.Redis;

namespace ETModel
{
    /// <summary>
    /// Redis封装，地址由启动参数 --redis 设置
    /// </summary>
    public class Redis
    {
        public static string Address = "127.0.0.1:6379";

        private static Redis common;

        public static Redis COMMON => common ??= new Redis(Address);

        public readonly IDatabase Database;

        public Redis(string address)
        {
            Database = ConnectionMultiplexer.Connect(address).GetDatabase();
        }

        public ETTask RemoveKeyAsync(string key)
        {
            Database.KeyDelete(key);
            return ETTask.CompletedTask;
        }

        public ETTask<DData> LoadDDataAsync(string key)
        {
            var data = new DData();
            // Each hash field becomes a string entry in a new DData; a key that does not exist
            // gives an empty one.
            foreach (var entry in Database.HashGetAll(key))
                data[entry.Name] = entry.Value.ToString();
            return ETTask<DData>.FromResult(data);
        }
    }
}

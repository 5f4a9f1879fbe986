/*
 * Provides config tables that load on demand, one per type. The first read of Instance parses each
 * non-blank line of Config/{TConfig name}.txt as JSON into TConfig, indexes the rows by Id, lets
 * the subclass derive data in AfterLoad, and then publishes the table. Later lookups read the
 * shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ETModel
{
    public class Config
    {
        public int Id;
    }

    /// <summary>
    /// 配置表: Config/{配置名}.txt，每行一个json
    /// </summary>
    public class ConfigCategory<TCategory, TConfig> where TCategory : ConfigCategory<TCategory, TConfig>, new() where TConfig : Config
    {
        private static TCategory instance;

        public static TCategory Instance
        {
            get
            {
                if (instance == null)
                {
                    var category = new TCategory();
                    foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Config", typeof(TConfig).Name + ".txt")))
                    {
                        if (string.IsNullOrWhiteSpace(line))
                            continue;
                        var config = MongoHelper.FromJson<TConfig>(line);
                        // Assigning through the indexer means a later row with a repeated Id
                        // replaces the earlier one.
                        category.dict[config.Id] = config;
                    }
                    // AfterLoad runs before instance is set, so derived data is ready when
                    // Instance returns. If loading throws, instance stays null and the next access
                    // loads again.
                    category.AfterLoad();
                    instance = category;
                }
                return instance;
            }
        }

        protected readonly Dictionary<int, TConfig> dict = new Dictionary<int, TConfig>();

        protected virtual void AfterLoad()
        {
        }

        /// <summary>
        /// Unknown ids give null rather than an exception.
        /// </summary>
        public TConfig Get(int id) => dict.TryGetValue(id, out var config) ? config : null;

        public TConfig[] GetAll() => dict.Values.ToArray();

        public IEnumerable<int> Keys => dict.Keys;

        public IEnumerable<TConfig> Values => dict.Values;

        /// <summary>
        /// Gives 0 for an empty table; ids {3, 7} give 7.
        /// </summary>
        public int MaxId => dict.Count > 0 ? dict.Keys.Max() : 0;
    }
}

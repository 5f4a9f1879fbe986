/*
 * Fills the static fields on first use of the class. Each non-blank line of
 * Config/CommonConfig.txt is a JSON object: Id names a public static field, and Value is
 * deserialized into that field's type. An Id with no matching field is skipped by the
 * null-conditional call.
 */
using System;
using System.IO;
using System.Text.Json;

namespace ETModel
{
    /// <summary>
    /// 常量表: Config/CommonConfig.txt，每行 {"Id":字段名,"Value":值}
    /// </summary>
    public static partial class CommonConfig
    {
        public static int[] HeroSpiritChapterCond;
        public static int[] HeroSpiritBoxItem;

        static CommonConfig()
        {
            foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Config", "CommonConfig.txt")))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                var root = JsonDocument.Parse(line).RootElement;
                var field = typeof(CommonConfig).GetField(root.GetProperty("Id").GetString());
                field?.SetValue(null, root.GetProperty("Value").Deserialize(field.FieldType));
            }
        }
    }
}

/*
 * Runs the game, zone and cross-zone logic in one process driven by standard input. Startup parses
 * options, loads every config category and the ladder from Redis, and then either loads the player
 * from a JSON file or creates a new one. Each non-blank input line goes to CommandHelper.Handle,
 * and the program blocks until its async result is ready. After every command the player is saved
 * back to the file and the reply is printed as one JSON line. An exception inside a command
 * becomes a common error reply and does not end the loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using ETHotfix;
using ETModel;

namespace App
{
    /// <summary>
    /// 单进程启动(游戏、区服、跨服一体): 读取玩家文件，逐行执行命令并输出json
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var playerFile = "player.json";
            // Options are read as name/value pairs, so the loop stops before the last argument. An
            // option name given last with no value is ignored, and any other token is skipped one
            // position at a time.
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--player")
                    playerFile = args[++i];
                else if (args[i] == "--redis")
                    Redis.Address = args[++i];
            }

            LoadConfigs();
            // Reads Redis.COMMON once, after --redis has set the address and before the ladder is
            // loaded from Redis.
            _ = Redis.COMMON;
            LadderComponent.Instance.Init().GetResult();
            Player player;
            if (File.Exists(playerFile))
            {
                player = MongoHelper.FromJson<Player>(File.ReadAllText(playerFile));
                // A deserialized player has to be Awake-d to relink its parts; PlayerSystem.Create
                // already does this for a new player.
                player.Awake();
            }
            else
                player = PlayerSystem.Create(IdGenerater.GenerateId());
            // Saving right away means a newly created player keeps its generated id on the next
            // run.
            File.WriteAllText(playerFile, MongoHelper.ToJson(player));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                DData reply;
                try
                {
                    reply = Wait(CommandHelper.Handle(player, line));
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                    // GetBaseException gives the innermost exception, so the reply carries the
                    // root message and not a wrapper's message.
                    reply = ResponseUtil.CommonError(e.GetBaseException().Message);
                }
                // The save also runs after a failed command, so changes made before the exception
                // are kept.
                File.WriteAllText(playerFile, MongoHelper.ToJson(player));
                Console.WriteLine(JsonSerializer.Serialize(reply));
            }
        }

        /// <summary>
        /// Forces CommonConfig's static constructor to run, then reads the static Instance property
        /// of every ConfigCategory&lt;,&gt; subclass in the Config assembly, so each category's
        /// getter runs once at startup.
        /// </summary>
        private static void LoadConfigs()
        {
            RuntimeHelpers.RunClassConstructor(typeof(CommonConfig).TypeHandle);
            foreach (var type in typeof(Config).Assembly.GetTypes().Where(type => type.BaseType is { IsGenericType: true } baseType && baseType.GetGenericTypeDefinition() == typeof(ConfigCategory<,>)))
                type.BaseType.GetProperty("Instance").GetValue(null);
        }

        /// <summary>
        /// Blocks the calling thread on a ManualResetEventSlim that the task's completion callback
        /// sets, then reads the result through GetResult.
        /// </summary>
        private static T Wait<T>(ETTask<T> task)
        {
            var done = new ManualResetEventSlim();
            task.OnCompleted(done.Set);
            done.Wait();
            return task.GetResult();
        }
    }
}

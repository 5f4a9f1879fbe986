/*
 * Dispatches text commands of the form "NAME {json}". "battle" goes straight to the simulator
 * without a player, and "gm NAME {json}" goes to the debug runner. Every other name is matched to
 * a public static CMD_ method found by reflection. Queued extra messages and pending rewards of
 * the player are then attached to the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ETModel;
using MongoDB.Bson;

namespace ETHotfix
{
    /// <summary>
    /// 命令分发: "NAME {json}" 调用 CMD_NAME
    /// </summary>
    public static class CommandHelper
    {
        /// <summary>
        /// Built once when the type initializes. It takes static classes (abstract and sealed) in
        /// ETHotfix and keys each CMD_ method by its name without the prefix, so "CMD_Buy" answers
        /// "Buy". Two methods with the same name make ToDictionary throw during initialization.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> handlers = typeof(CommandHelper).Assembly.GetTypes()
            .Where(type => type.Namespace == "ETHotfix" && type.IsAbstract && type.IsSealed)
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(method => method.Name.StartsWith("CMD_"))
            .ToDictionary(method => method.Name.Substring(4));

        /// <summary>
        /// Empty or whitespace input gives empty arguments; anything else is parsed by the BSON
        /// parser, so malformed JSON throws.
        /// </summary>
        public static DData ParseArgs(string json) => string.IsNullOrWhiteSpace(json) ? new DData() : new DData(BsonDocument.Parse(json).ToDictionary());

        public static async ETTask<DData> Handle(Player player, string line)
        {
            // The split limit of 2 keeps spaces inside the JSON intact; "gm addItem {...}" is
            // split once more below into "addItem" and its JSON.
            var parts = line.Trim().Split(' ', 2);
            if (parts[0] == "battle")
                return BattleHelper.Battle(ParseArgs(parts.Length > 1 ? parts[1] : null));
            // A bare "gm" with nothing after it is not a debug call and is dispatched as a command
            // named "gm".
            var gm = parts[0] == "gm" && parts.Length > 1;
            if (gm)
                parts = parts[1].Split(' ', 2);
            var args = ParseArgs(parts.Length > 1 ? parts[1] : null);
            var reply = await (gm ? DebugComponentSystem.Run(player, parts[0], args) : Call(player, parts[0], args));
            if (player.ExtraMessages.Count > 0)
            {
                // The reply is copied so the handler's object is not modified, and ToList takes
                // the messages before the queue is cleared.
                reply = new DData(reply) { ["messages"] = player.ExtraMessages.ToList() };
                player.ExtraMessages.Clear();
            }
            if (player.Role.Rewards.Count > 0)
                reply = new DData(reply) { ["rewards"] = player.Role.ExportBonus() };
            return reply;
        }

        public static ETTask<DData> Call(Player player, string name, DData args)
        {
            if (!handlers.TryGetValue(name, out var method))
                return ETTask<DData>.FromResult(ResponseUtil.CommonError("Unknown_Command"));
            // A handler takes (component, Role or Player, DData) and must return ETTask<DData>, or
            // the cast below fails.
            var parameters = method.GetParameters();
            var selfType = parameters[0].ParameterType;
            // The component is the first public Player field of exactly that type; if there is
            // none, the SingleComponent<T>.Instance singleton of that type is used.
            var self = typeof(Player).GetFields().FirstOrDefault(field => field.FieldType == selfType)?.GetValue(player)
                ?? typeof(SingleComponent<>).MakeGenericType(selfType).GetProperty("Instance").GetValue(null);
            object owner = parameters[1].ParameterType == typeof(Role) ? player.Role : player;
            return (ETTask<DData>)method.Invoke(null, new[] { self, owner, args });
        }
    }
}

/*
 * GM commands are the subclasses of IGMCommand found by reflection, keyed by simple class name,
 * and a fresh instance is created for each call. A command overrides the handler for each side it
 * supports (game, dist, zone or area). Any side that is not overridden answers with an error
 * naming the class and that side. Zone and area commands run directly in this process through the
 * DebugComponent extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// GM命令基类，类名即命令名
    /// </summary>
    public abstract class IGMCommand
    {
        private ETTask<DData> NotSupport(string server) => ETTask<DData>.FromResult(ResponseUtil.CommonError($"未支持{GetType().Name}@{server}"));

        public virtual ETTask<DData> Handle(Player player, DData args) => NotSupport("Game");

        public virtual ETTask<DData> ProcessDist(DData args) => NotSupport("Dist");

        public virtual ETTask<DData> ProcessZone(DData args) => NotSupport("Zone");

        public virtual ETTask<DData> ProcessArea(PlayServiceConfig service, DData args) => NotSupport("Area");
    }

    /// <summary>
    /// 单进程: 区服与跨服的GM命令在本进程执行
    /// </summary>
    public static class DebugComponentSystem
    {
        /// <summary>
        /// Keys are simple type names, so two subclasses with the same name in different namespaces
        /// make ToDictionary throw while the class initializes.
        /// </summary>
        private static readonly Dictionary<string, Type> commands = typeof(IGMCommand).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(IGMCommand))).ToDictionary(type => type.Name);

        private static IGMCommand Get(string name) => commands.TryGetValue(name, out var type) ? (IGMCommand)Activator.CreateInstance(type) : null;

        /// <summary>
        /// 启动程序的 "gm NAME {json}"
        /// </summary>
        public static ETTask<DData> Run(Player player, string name, DData args) => Get(name)?.Handle(player, args) ?? ETTask<DData>.FromResult(ResponseUtil.CommonError("Unknown_Command"));

        /// <summary>
        /// The DebugComponent argument is not used; the command's zone handler runs locally.
        /// </summary>
        public static ETTask<DData> SendZone(this DebugComponent self, string name, DData args) => Get(name).ProcessZone(args);

        public static ETTask<DData> SendArea(this DebugComponent self, int serviceId, string name, DData args) => Get(name).ProcessArea(PlayServiceConfigCategory.Instance.Get(serviceId), args);
    }
}

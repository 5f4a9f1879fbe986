/*
 * Holds helpers shared by the tests: a fresh player seeded with items, a blocking wait on an
 * ETTask, a runner for one command line and a reader for the error of a reply.
 */
using System.Threading;
using ETHotfix;
using ETModel;

namespace Server.Tests
{
    public static class TestHelper
    {
        /// <summary>
        /// Each pair sets that item's count under its id string, so a repeated id keeps its last
        /// count.
        /// </summary>
        public static Player NewPlayer(params (int item, int num)[] items)
        {
            var player = PlayerSystem.Create(IdGenerater.GenerateId());
            foreach (var (item, num) in items)
                player.Items[item.ToString()] = num;
            return player;
        }

        /// <summary>
        /// Blocks the calling thread until the task signals completion, then returns its result.
        /// </summary>
        public static T Wait<T>(this ETTask<T> task)
        {
            var done = new ManualResetEventSlim();
            task.OnCompleted(done.Set);
            done.Wait();
            return task.GetResult();
        }

        /// <summary>
        /// 与启动程序相同的命令行
        /// </summary>
        public static DData Run(this Player player, string line) => CommandHelper.Handle(player, line).Wait();

        /// <summary>
        /// Successful replies carry no error, and the tests expect null here.
        /// </summary>
        public static string Error(this DData reply) => reply.QueryString("error");
    }
}

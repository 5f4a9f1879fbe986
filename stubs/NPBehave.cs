// 替代 NPBehave 行为树库: 只有技能节点返回的 Action.Result (服务器的技能树按顺序逐帧执行节点的 Func2, 见 BattleFieldSystem)
namespace NPBehave
{
    public class Action
    {
        public enum Result
        {
            Success,
            Failed,
            Progress,
        }
    }
}

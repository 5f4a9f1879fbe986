/*
 * Supplies game time in Unix seconds. Now is the current UTC time, and the day start is local
 * midnight converted through the machine's time-zone offset.
 */
using System;

namespace ETModel
{
    /// <summary>
    /// 游戏时间，单位秒
    /// </summary>
    public class DateMgr
    {
        public static DateMgr Game { get; } = new DateMgr();

        public long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public long GetDayStartTime() => new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds();
    }
}

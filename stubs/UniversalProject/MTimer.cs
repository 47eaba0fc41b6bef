// 替身：代替作者通用库 UniversalProject 中的 MTimer（原库无法获得）。
// 只实现本程序调用的成员：以 Stopwatch 计时，Reset 后重新计时。
using System.Diagnostics;

namespace UniversalProject
{
    /// <summary>
    /// 计时器（创建即开始计时）
    /// </summary>
    public class MTimer
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        #region 方法
        /// <summary>
        /// 清零并重新计时
        /// </summary>
        public void Reset()
        {
            watch.Restart();
        }
        /// <summary>
        /// 自上次 Reset 以来的时间，单位秒
        /// </summary>
        public double GetTime()
        {
            return watch.Elapsed.TotalSeconds;
        }
        /// <summary>
        /// 自上次 Reset 以来的时间，单位 TimeSpan 刻度（100ns）
        /// </summary>
        public long GetTimeTicks()
        {
            return watch.Elapsed.Ticks;
        }
        #endregion
    }
}

/*
 * Runs one southern-grid concurrent round with meter 000000000002 silent and checks that the log
 * shows each step in order and that receives, confirmations and timeouts have the expected counts.
 */
using System.Linq;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        #region 16标准_南网并发
        /// <summary>
        /// 南网并发：首轮复位（03H F2 上报）、清档案、清任务、设主节点、加表、入网检查（国网 10H F21）、
        /// 添加任务经确认后启动任务（02H F8）、任务上报，每个上报都回确认；替身令 000000000002 不应答，该表任务超时
        /// </summary>
        [Fact]
        public void SouthConcurrentReadingRunsOneRoundAndWritesReport()
        {
            CableRun _run = CableRun.Start(2, "第一轮复位=True\n单任务超时时间=3\n", "--silent 000000000002");

            int _at = 0;
            foreach (string _step in new[] { "Pause", "Reset", "AFN03H_F2", "Clear Archives", "Clear Task", "Add CCO Address", "Add 3 address",
                "sta had associated: 3", "T1 Start", "Start Task", "T1 recv", "T1 Confirm", "转换完成" })
            {
                // Each search starts where the previous step was found, so the steps must appear
                // in this order; a miss returns -1 and the message names that step.
                _at = _run.Log.IndexOf(_step, _at);
                Assert.True(_at >= 0, _step);
            }
            string[] _lines = _run.Log.Split('\n');
            // Each received report gets a confirmation, hence two counts of 4.
            Assert.Equal(4, _lines.Count(l => l.Contains(" recv ")));
            Assert.Equal(4, _lines.Count(l => l.Contains(" Confirm ")));
            Assert.Equal(2, _lines.Count(l => l.Contains(" timeout ")));
            _run.AssertAllMetersRead("000000000002");
        }
        #endregion
    }
}

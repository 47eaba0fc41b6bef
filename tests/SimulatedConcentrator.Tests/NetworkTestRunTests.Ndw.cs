using System.Linq;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        #region 16标准_南网并发
        /// <summary>
        /// 南网并发：首轮复位（03H F2 上报）、清档案、清任务、设主节点、加表、入网检查（国网 10H F21）、任务及其上报，每个上报都回确认
        /// </summary>
        [Fact]
        public void SouthConcurrentReadingRunsOneRoundAndWritesReport()
        {
            CableRun _run = CableRun.Start(2, "第一轮复位=True\n");

            int _at = 0;
            foreach (string _step in new[] { "Pause", "Reset", "AFN03H_F2", "Clear Archives", "Clear Task", "Add CCO Address", "Add 3 address",
                "sta had associated: 3", "T1 Start", "T1 recv", "T1 Confirm", "转换完成" })
            {
                _at = _run.Log.IndexOf(_step, _at);
                Assert.True(_at >= 0, _step);
            }
            string[] _lines = _run.Log.Split('\n');
            Assert.Equal(6, _lines.Count(l => l.Contains(" recv ")));
            Assert.Equal(6, _lines.Count(l => l.Contains(" Confirm ")));
            _run.AssertAllMetersRead();
        }
        #endregion
    }
}

/*
 * Holds the GDW concurrent-reading tests: one full round whose log steps, Round sheet and saved
 * .ini and _addr.txt files are checked, and one where the module ignores two add-node requests so
 * the same address batch must be sent again.
 */
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 各种集中器类型的组网测试：命令行启动、经虚拟串口对 CCO 模块替身测试一轮、自行结束
    /// </summary>
    public partial class NetworkTestRunTests
    {
        [Fact]
        public void GdwConcurrentReadingRunsOneRoundAndWritesReport()
        {
            CableRun _run = CableRun.Start(1, "第一轮复位=True\n");

            foreach (string _step in new[] { "Pause", "Reset", "Clear Archives", "Send Time", "Add CCO Address", "Add 3 address",
                "sta had associated: 3", "T1 recv", "转换完成" })
            {
                Assert.Contains(_step, _run.Log);
            }
            // Presence alone is checked above; this adds the one required order, reset before
            // clearing archives.
            Assert.True(_run.Log.IndexOf("Reset") < _run.Log.IndexOf("Clear Archives"));
            _run.AssertAllMetersRead();
            IXLWorksheet _round = _run.Workbook.Worksheet("Round");
            Assert.Equal(1.0, _round.Cell(2, 1).GetDouble());
            Assert.Equal("统计", _round.Cell(3, 1).GetString());
            // Exactly two files in the report directory end in .ini or _addr.txt.
            Assert.Equal(2, System.IO.Directory.GetFiles(_run.ReportDirectory).Count(f => f.EndsWith(".ini") || f.EndsWith("_addr.txt")));
        }

        /// <summary>
        /// 模块两次不应答添加从节点（各等 5 s）：同一批地址重发，每表仍只有一行
        /// </summary>
        [Fact]
        public void GdwConcurrentResendsAddressBatchAfterTimeouts()
        {
            CableRun _run = CableRun.Start(1, "", "--drop-add 2");

            // Three sends of the batch: the first plus one after each of the two dropped requests.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(_run.Log, "Add 3 address").Count);
            Assert.Contains("sta had associated: 3", _run.Log);
            _run.AssertAllMetersRead();
        }
    }
}

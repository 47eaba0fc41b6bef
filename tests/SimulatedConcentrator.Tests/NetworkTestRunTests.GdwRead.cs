/*
 * Runs point reading with meter 000000000002 told not to answer, then checks the log for meter 1's
 * 13H F1 downlink and reply, the reply and timeout counts, and the Node sheet of the report.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        #region 13标准_国网点抄

        /// <summary>
        /// 国网点抄：逐表 13H F1 抄读并收到应答；替身令 000000000002 不应答，该表任务超时（单任务超时 3 s），成功率为 0
        /// </summary>
        [Fact]
        public void GdwPointReadingReadsEachMeterAndTimesOutTheSilentOne()
        {
            CableRun _run = CableRun.Start(4, "单任务超时时间=3\n", "--silent 000000000002");

            // 表 1 的 13H F1 下行（协议 02，延时 00，附属节点 00，长度 10，645 读帧）及其应答
            Assert.Contains("13 01 00 02 00 00 10 68 01 00 00 00 00 00 68 11 04", _run.Log);
            Assert.Contains("13 01 00 00 00 02 14 68 01 00 00 00 00 00 68 91 08", _run.Log);
            // Both counts are exact, so an extra retry or a repeated log line fails the test.
            Assert.Equal(4, Regex.Matches(_run.Log, "T1 recv").Count);
            Assert.Equal(2, Regex.Matches(_run.Log, "T1 timeout").Count);
            Assert.Contains("转换完成", _run.Log);

            // Row 3, column 3 of the Node sheet must hold 2.
            Assert.Equal(2.0, _run.Workbook.Worksheet("Node").Cell(3, 3).GetDouble());
            _run.AssertAllMetersRead("000000000002");
        }

        #endregion
    }
}

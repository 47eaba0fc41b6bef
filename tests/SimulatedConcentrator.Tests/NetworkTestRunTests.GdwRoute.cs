/*
 * Runs route mode for three meters and checks the exchange the module drives: a route restart,
 * then for each meter 14H F1 requests and replies, 06H F2 reports with confirmations and a
 * completion reply, followed by the Node and Round sheets. Log lines are matched with regular
 * expressions in which [^\n]* skips the variable middle of a frame without running into the next
 * line.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        #region 13标准_国网路由

        /// <summary>
        /// 路由模式：重启路由(12H F1)后由模块主导，14H F1 请求、应答 645 读帧、06H F2 上报并确认，每表数据项读完后应答“完成”
        /// </summary>
        [Fact]
        public void GdwRouteAnswersTheRouterAndWritesReport()
        {
            CableRun _run = CableRun.Start(0);
            string _log = _run.Log;

            Assert.Contains("sta had associated: 3", _log);
            // Together the two checks require the restart to be logged, not at position 0, and
            // before the first request.
            Assert.True(_log.IndexOf(" ReStart Route") > 0 && _log.IndexOf(" ReStart Route") < _log.IndexOf(" Req "));
            for (int _i = 1; _i <= 3; _i++)
            {
                // Address header of meter _i as it appears in a 645 frame; for _i = 2 it is 68 02
                // 00 00 00 00 00 68.
                string _meter = "68 0" + _i + " 00 00 00 00 00 68 ";
                // 14H F1 请求本表（相位 01，地址，序号）
                Assert.Matches(" Req +68 18 00 C3 [^\\n]* 14 01 00 01 0" + _i + " 00 00 00 00 00 0" + _i + " 00 ", _log);
                // 14H F1 应答：02 读，延时 00，长度 10，645 读帧，附属节点 00；两个数据项各一次
                Assert.Equal(2, Regex.Matches(_log, " Rsp +68 2F 00 43 04 [^\\n]* 14 01 00 02 00 10 " + _meter + "11 04 [^\\n]* 00 [0-9A-F]{2} 16").Count);
                // 06H F2 上报电表应答
                Assert.Equal(2, Regex.Matches(_log, " Rep +68 35 00 C3 [^\\n]* 06 02 00 0" + _i + " 00 02 00 00 14 " + _meter + "91 08 ").Count);
            }
            // Six confirmations, one per 06H F2 report (three meters, two each), and below three
            // completion replies, one per meter.
            Assert.Equal(6, Regex.Matches(_log, "Confirm +68 13 00 43 00 00 00 00 00 [0-9A-F]{2} 00 01 00 FF FF 00 00 ").Count);
            // 完成：01 完成，延时 00，长度 00，附属节点 00
            Assert.Equal(3, Regex.Matches(_log, "Finish +68 13 00 43 00 00 00 00 00 [0-9A-F]{2} 14 01 00 01 00 00 00 ").Count);
            // The last completion must come after the last report.
            Assert.True(_log.LastIndexOf("Finish ") > _log.LastIndexOf(" Rep "));
            Assert.Contains("转换完成", _log);

            _run.AssertAllMetersRead();
            IXLWorksheet _node = _run.Workbook.Worksheet("Node");
            // Rows 2 to 4 hold the three meters.
            for (int _row = 2; _row <= 4; _row++)
            {
                Assert.Equal(2.0, _node.Cell(_row, 3).GetDouble());
                Assert.Equal("1", _node.Cell(_row, 14).GetString());    //06H F2 上报的实测相位
            }
            IXLWorksheet _round = _run.Workbook.Worksheet("Round");
            // Columns 6 and 7 of the Round sheet's first data row must both hold 6.
            Assert.Equal(new[] { 6.0, 6.0 }, new[] { _round.Cell(2, 6).GetDouble(), _round.Cell(2, 7).GetDouble() });
        }

        #endregion
    }
}

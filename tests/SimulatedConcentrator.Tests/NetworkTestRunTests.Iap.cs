/*
 * Checks file upgrade: a 5000-byte temporary .bin is passed to a run, and the log must show two
 * version reads around five 15H-F1 lines and no node among those not upgraded. The report must
 * then hold only a Node sheet with one row per upgraded node. The two cases cover RRC type 1,
 * which upgrades three meters, and type 0, which upgrades the node at address 001234567890. A
 * second test builds NetTest_IAP directly and checks that the file is no longer held open.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        /// <summary>
        /// 16标准_国网升级：约 5 KB 的 .bin 分 5 段以 15H F1 传给 CCO 替身，前后以 10H F112 读版本，测试自行结束；
        /// 子节点模块升级各电表，本地通信模块升级层级为 0 的模块本身（主节点地址）
        /// </summary>
        [Theory]
        [InlineData("1", "01 00 00 00 00 00", new[] { "000000000001", "000000000002", "000000000003" })]
        [InlineData("0", "90 78 56 34 12 00", new[] { "001234567890" })]
        public void GdwUpgradeSendsTheFileAndReadsTheVersionsAgain(string _rrcType, string _firstRecord, string[] _nodes)
        {
            // A GUID in the name keeps concurrent runs from sharing a file.
            string _bin = Path.Combine(Path.GetTempPath(), "sc_iap_" + System.Guid.NewGuid().ToString("N") + ".bin");
            // The byte cast wraps, so the content repeats 00 to FF.
            File.WriteAllBytes(_bin, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());

            CableRun _run = CableRun.Start(3, "RRC类型=" + _rrcType + "\n", "", "", _bin);
            File.Delete(_bin);

            // Three addresses are added only in the three-meter case.
            Assert.Equal(_nodes.Length > 1, _run.Log.Contains("Add 3 address"));
            // 首个节点的记录（地址低字节在前）：升级前版本 0100（低字节在前），5 段各有应答，升级后版本 0101
            string[] _versions = _run.Log.Split('\n').Where(l => l.Contains("check Ver")).ToArray();
            Assert.Equal(2, _versions.Length);
            // Version bytes are low byte first, so 00 01 is version 0100 before the upgrade and 01
            // 01 is 0101 after.
            Assert.Contains(_firstRecord + " 00 01", _versions[0]);
            Assert.Contains(_firstRecord + " 01 01", _versions[1]);
            Assert.Equal(5, _run.Log.Split('\n').Count(l => l.Contains("15H-F1")));
            Assert.Contains("文件升级用时", _run.Log);
            // Substring throws if the heading is missing, so the heading is required; nothing
            // after it may name an upgraded node.
            string _notUpgraded = _run.Log.Substring(_run.Log.IndexOf("未升级成功的节点"));
            Assert.All(_nodes, n => Assert.DoesNotContain(n, _notUpgraded));
            // 工作簿只有 Node 表，每个升级节点一行
            Assert.False(_run.Workbook.Worksheets.Contains("Round"));
            IXLWorksheet _node = _run.Workbook.Worksheet("Node");
            Assert.Equal("升级前版本", _node.Cell(1, 3).GetString());
            // Node rows start at 2 and list the nodes in the order the case gives.
            for (int _row = 2; _row < 2 + _nodes.Length; _row++)
            {
                Assert.Equal(_nodes[_row - 2], _node.Cell(_row, 2).GetString());
            }
        }

        [Fact]
        public void GdwUpgradeReleasesTheFileAfterReadingIt()
        {
            string _bin = Path.Combine(Path.GetTempPath(), "sc_iap_" + System.Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(_bin, new byte[1500]);

            new NetTest_IAP(null, null, _bin, "子节点模块", 1);
            // Opening with FileShare.None throws if a handle from the constructor is still open,
            // so this line is the real check.
            File.Open(_bin, FileMode.Open, FileAccess.Write, FileShare.None).Dispose();
            File.Delete(_bin);
        }
    }
}

/*
 * Drives the main window through FormHost much as a user would: the default start, saving and
 * reloading an ini file, restart with the last file, the meter address list, the serial port
 * dialog, data items, and the 376.2 case tree. Dialog answers come from
 * UniversalProject.DialogFilePath.PresetPath, and modal windows are found through
 * Application.OpenForms. The tests share process-wide state such as Settings.Default, the preset
 * dialog path, NetTest statics, open forms and the current directory. For that reason parallel
 * test runs are turned off for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 主窗体自身的功能：启动、配置文件、表地址、串口设置、数据项、376.2 用例树
    /// </summary>
    public class FormTests
    {
        private static string NewFolder()
        {
            string _dir = Path.Combine(Path.GetTempPath(), "sc_form_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            return _dir;
        }

        /// <summary>
        /// The status label is a private field, so it is reached by reflection while its Text is
        /// read on the UI thread.
        /// </summary>
        private static string Status(FormHost _host)
        {
            return _host.Get(() => _host.Field<ToolStripStatusLabel>("runStatus_toolStripStatusLabel").Text);
        }

        [Fact]
        public void StartsWithDefaultSettings()
        {
            // Clearing the remembered ini path makes the window start from its built-in defaults,
            // not from a file left by another test.
            Properties.Settings.Default.netTestSettingsListPath = "";
            FormHost _host = FormHost.Start();

            Assert.Equal("16标准_南网并发", _host.Get(() => _host.Find<ComboBox>("netTestConcentratorType_comboBox").SelectedItem.ToString()));
            Assert.Equal(10, _host.Get(() => _host.Find<CheckedListBox>("netTestDataUnit_checkedListBox").CheckedItems.Count));
            Assert.Equal("加载默认配置", Status(_host));

            // 升级目标只在 16标准_国网升级 下可选
            ComboBox _type = _host.Find<ComboBox>("netTestConcentratorType_comboBox");
            // Setting SelectedItem in code does not raise the drop-down-closed handler, so it is
            // invoked directly after each choice, as if a user had picked it.
            MethodInfo _closed = typeof(ComboBox).GetMethod("OnDropDownClosed", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string _item in new[] { "16标准_国网升级", "16标准_国网并发" })
            {
                _host.Do(() => { _type.SelectedItem = _item; _closed.Invoke(_type, new object[] { EventArgs.Empty }); });
            }
            // The IAP box is disabled again after switching away from 16标准_国网升级, so its state is
            // re-evaluated on every close.
            Assert.False(_host.Get(() => _host.Find<ComboBox>("netTestIAP_comboBox").Enabled));
        }

        [Fact]
        public void SavesSettingsFileLoadsItBackAndStartsWithIt()
        {
            Properties.Settings.Default.netTestSettingsListPath = "";
            FormHost _host = FormHost.Start();
            string _ini = Path.Combine(NewFolder(), "set.ini");
            _host.Do(() =>
            {
                _host.Find<ComboBox>("netTestConcentratorType_comboBox").SelectedIndex = 1;
                _host.Find<NumericUpDown>("netTestMaxRoundNums_numericUpDown").Value = 3;
                _host.Find<CheckBox>("netTestRoundNumEn_checkBox").Checked = true;
                _host.Find<TextBox>("netTestHostAddress_textBox").Text = "112233445566";
            });
            // The preset path answers the next file dialog; it is set again before each button
            // that opens one.
            UniversalProject.DialogFilePath.PresetPath = _ini;
            _host.Click("netTestSaveSettingsFile_button");

            string _text = File.ReadAllText(_ini);
            foreach (string _section in new[] { "[基本项]", "[抄表数据项]", "[表地址]" })
            {
                Assert.Contains(_section, _text);
            }

            _host.Do(() =>
            {
                // Every saved field is changed, and the data items are cleared, so that the checks
                // below prove the values came back from the file.
                _host.Find<ComboBox>("netTestConcentratorType_comboBox").SelectedIndex = 4;
                _host.Find<NumericUpDown>("netTestMaxRoundNums_numericUpDown").Value = 1;
                _host.Find<TextBox>("netTestHostAddress_textBox").Text = "1";
                _host.Find<CheckedListBox>("netTestDataUnit_checkedListBox").Items.Clear();
            });
            UniversalProject.DialogFilePath.PresetPath = _ini;
            _host.Click("netTestLoadSettingFile_button");

            Assert.Equal(1, _host.Get(() => _host.Find<ComboBox>("netTestConcentratorType_comboBox").SelectedIndex));
            Assert.Equal(3, _host.Get(() => _host.Find<NumericUpDown>("netTestMaxRoundNums_numericUpDown").Value));
            Assert.Equal("112233445566", _host.Get(() => _host.Find<TextBox>("netTestHostAddress_textBox").Text));
            // All 10 default data items return checked, even though the list was emptied before
            // loading.
            Assert.Equal(10, _host.Get(() => _host.Find<CheckedListBox>("netTestDataUnit_checkedListBox").CheckedItems.Count));
            Assert.Equal("加载配置文件：" + _ini, Status(_host));

            // 再次载入：原串口设置对话框被释放
            Form _dialog = _host.Field<UniversalForm.SerialPortSet>("netTestSerialPortSet");
            // A second load of the same file must dispose the serial port dialog created by the
            // first load, checked through the instance captured just before.
            UniversalProject.DialogFilePath.PresetPath = _ini;
            _host.Click("netTestLoadSettingFile_button");
            Assert.True(_host.Get(() => _dialog.IsDisposed));

            // 再次启动时载入最后使用的配置文件（从磁盘重读设置，如同新启动）
            Properties.Settings.Default.Reload();
            // Settings were reloaded from disk first, so the remembered ini path only survives if
            // the window persisted it.
            FormHost _next = FormHost.Start();
            Assert.Equal("加载配置文件：" + _ini, Status(_next));
            Assert.Equal("16标准_国网并发", _next.Get(() => _next.Find<ComboBox>("netTestConcentratorType_comboBox").SelectedItem.ToString()));
        }

        [Fact]
        public void LoadsMeterAddressFile()
        {
            FormHost _host = FormHost.Start();
            string _file = Path.Combine(NewFolder(), "addr.txt");
            // Mixed CRLF and LF endings, a blank line and a space between addresses must all
            // separate entries; all three end up checked and blank lines are dropped.
            File.WriteAllText(_file, "000000000001 000000000002\r\n\r\n000000000003\n");
            UniversalProject.DialogFilePath.PresetPath = _file;
            _host.Click("netTestloadAddress_button");

            CheckedListBox _list = _host.Find<CheckedListBox>("netTestMeterAddress_checkedListBox");
            Assert.Equal(new[] { "000000000001", "000000000002", "000000000003" },
                _host.Get(() => _list.CheckedItems.Cast<object>().Select(o => o.ToString()).ToArray()));
        }

        [Fact]
        public void SerialPortDialogOkEnablesStart()
        {
            FormHost _host = FormHost.Start();
            // Start stays disabled until a serial port has been accepted in the dialog.
            Assert.False(_host.Get(() => _host.Find<Button>("netTestStart_button").Enabled));
            _host.Click("netTestSerialportSet_button", true);

            Form _dialog = null;
            // The search keeps only a visible SerialPortSet, because dialogs from earlier hosts
            // may still be listed in OpenForms.
            Assert.True(FormHost.WaitFor(() => (_dialog = _host.Get(() => Application.OpenForms.OfType<UniversalForm.SerialPortSet>().FirstOrDefault(f => f.Visible))) != null, 10000));
            _host.Do(() =>
            {
                _dialog.Controls.Find("portName_comboBox", true)[0].Text = "COM1";
                _dialog.Controls.Find("baudRate_comboBox", true)[0].Text = "115200";
                ((Button)_dialog.Controls.Find("ok_button", true)[0]).PerformClick();
            });

            Assert.True(FormHost.WaitFor(() => _host.Get(() => _host.Find<Button>("netTestStart_button").Enabled), 5000));
            Assert.Equal("COM1", _host.Get(() => ((UniversalForm.SerialPortSet)_dialog).portSet.port.PortName));
            // 未勾选切换波特率：保留所选波特率
            Assert.Equal(115200, _host.Get(() => ((UniversalForm.SerialPortSet)_dialog).portSet.port.BaudRate));

            // 没有表地址时开始测试：提示后开始按钮仍可用
            _host.Do(() => _host.Find<CheckedListBox>("netTestMeterAddress_checkedListBox").Items.Clear());
            // Async, because the empty address list leads to a modal message box.
            _host.Click("netTestStart_button", true);
            Form _message = null;
            // The message box is matched by its type name, as its type is not referenced by the
            // tests.
            Assert.True(FormHost.WaitFor(() => (_message = _host.Get(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null, 10000));
            _host.Do(_message.Close);
            Assert.True(FormHost.WaitFor(() => _host.Get(() => _host.Find<Button>("netTestStart_button").Enabled), 5000));
        }

        [Fact]
        public void DataUnitsAddDeleteSelectAndCount()
        {
            Properties.Settings.Default.netTestSettingsListPath = "";
            FormHost _host = FormHost.Start();
            CheckedListBox _list = _host.Find<CheckedListBox>("netTestDataUnit_checkedListBox");
            Label _count = _host.Find<Label>("showSelectedNum_label");
            int _all = _host.Get(() => _list.Items.Count);

            // The item is typed in lower case and shows up upper-cased and checked.
            _host.Do(() => _host.Find<TextBox>("tempDataUnit_textBox").Text = "dt645_00000300");
            _host.Click("addDataUnitAddress_button");
            Assert.True(_host.Get(() => _list.CheckedItems.Contains("DT645_00000300")));
            // Eleven is the 10 defaults plus the new item; the label is polled because it may
            // update after the click returns.
            Assert.True(FormHost.WaitFor(() => _host.Get(() => _count.Text) == "已选中数据项：11", 3000));

            // After the delete, the list is back to its original count with the 10 defaults still
            // checked.
            _host.Click("deleteDataUnit_button");
            Assert.Equal(_all, _host.Get(() => _list.Items.Count));
            Assert.Equal(10, _host.Get(() => _list.CheckedItems.Count));

            _host.Click("allSelectDataUnit_button");
            Assert.Equal(_all, _host.Get(() => _list.CheckedItems.Count));
            _host.Click("cancelSelectDataUnit_button");
            Assert.Equal(0, _host.Get(() => _list.CheckedItems.Count));
            Assert.True(FormHost.WaitFor(() => _host.Get(() => _count.Text) == "已选中数据项：0", 3000));

            _host.Do(() => _host.Find<CheckBox>("realTime_checkBox").Checked = false);
            // The checkbox writes straight through to the static NetTest.isRealTimePrint flag.
            Assert.False(NetTest.isRealTimePrint);
            _host.Do(() => _host.Find<CheckBox>("realTime_checkBox").Checked = true);
            Assert.True(NetTest.isRealTimePrint);
        }

        [Fact]
        public void CaseTreeClickAddsAndRemovesCases()
        {
            // The tree reads TestCases.xml from the current directory, so when the file is absent
            // an extra start is made first to produce it.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, "TestCases.xml")))
            {
                FormHost.Start();   // 首次启动写出示例用例文件
            }
            FormHost _host = FormHost.Start();
            TreeView _tree = _host.Find<TreeView>("TreeXCase");
            DataGridView _grid = _host.Find<DataGridView>("DataGridCase");
            Assert.Equal(new[] { "数据链路层(2)", "应用层(3)" }, _host.Get(() => _tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));

            Control _view = _host.Get(() => _tree.FindForm());
            // The click handler is private on the form that owns the tree, so it is invoked by
            // reflection with synthetic left-click arguments.
            MethodInfo _click = _view.GetType().GetMethod("TreeCase_NodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
            Action _clickFirst = () => _host.Do(() =>
            {
                TreeNode _node = _tree.Nodes[0];
                _click.Invoke(_view, new object[] { _tree, new TreeNodeMouseClickEventArgs(_node, MouseButtons.Left, 1, _node.Bounds.X, _node.Bounds.Y) });
            });

            _clickFirst();
            // Clicking the first root adds its two cases, as its "(2)" label says, and changes the
            // node's image; a second click removes them.
            Assert.Equal(2, _host.Get(() => _grid.Rows.Count));
            Assert.Equal(1, _host.Get(() => _tree.Nodes[0].ImageIndex));
            _clickFirst();
            Assert.Equal(0, _host.Get(() => _grid.Rows.Count));

            // 标签无半角冒号（如开始执行时的“正在执行用例：”）时停止不改写标签
            XCaseViewForm _xcase = (XCaseViewForm)_view;
            // The label is left at the text with a full-width colon, and
            // StopOfUpdateTitleInf(false) leaves such a label unchanged.
            _xcase.StartExecutingXCase();
            _xcase.StopOfUpdateTitleInf(false);
            Assert.Equal("正在执行用例：", _host.Get(() => _host.Find<Label>("Label_Statistics").Text));
        }

        [Fact]
        public void CaseFileWithCommentAndEmptyBranchLoads()
        {
            string _dir = NewFolder();
            File.WriteAllText(Path.Combine(_dir, "TestCases.xml"), "<HT_TreeCase><!-- 注释 --><Branch name=\"空\" />"
                + "<Branch name=\"应用层\"><Chapter name=\"一\"><!-- 注释 --><Target name=\"CCO\"><Case name=\"抄表\" Handler=\"h\" /></Target></Chapter></Branch></HT_TreeCase>");
            string _cwd = Environment.CurrentDirectory;
            // The case file is taken from the current directory when File_TreeXCase is
            // constructed, so the directory is switched for the constructor only and restored
            // right after.
            Environment.CurrentDirectory = _dir;
            File_TreeXCase _file = new File_TreeXCase();
            Environment.CurrentDirectory = _cwd;

            XNode[] _nodes = _file.ReadTreeXCase().ToArray();
            // XML comments are skipped, and the empty branch is still listed in document order.
            Assert.Equal(new[] { "空", "应用层" }, _nodes.Select(n => n.name).ToArray());
            Assert.Equal(1u, _nodes[1].childCaseCnt);
        }

        [Fact]
        public void EscapedErrorIsAppendedToErrorLog()
        {
            FormHost _host = FormHost.Start();
            string _log = Application.StartupPath + "\\模拟集中器Error.log";
            // The log length is recorded first, so an append is detected even when the log already
            // exists from earlier runs.
            long _before = File.Exists(_log) ? new FileInfo(_log).Length : 0;
            // MouseClick is used rather than Click, so the exception escapes through the message
            // loop to Application.ThreadException instead of coming back through Invoke.
            _host.MouseClick("netTestfileDirectory_button");   // 此处没有 Explorer.exe：异常逃出按钮处理
            Assert.True(FormHost.WaitFor(() => File.Exists(_log) && new FileInfo(_log).Length > _before, 10000));
            Assert.Contains("UI_Thread", File.ReadAllText(_log, System.Text.Encoding.Default));
        }
    }
}

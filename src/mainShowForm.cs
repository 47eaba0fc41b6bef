/*
 * Hosts a concentrator-simulator test window: the user loads an INI-style settings file, a
 * meter-address list and a set of data items, picks a serial port, then starts one of several
 * NetTest-derived test objects that drives the port and logs to the rich text box. Settings flow
 * in one direction through LoadSettingsFile into the controls, and back out through
 * NetTestSaveSettings, both keyed by the NetTestKeyValue constants. Startup runs in a fixed order:
 * the constructor builds the controls, the Shown event creates the log and timers and then loads
 * settings, and a one-shot timer a second later can start the test automatically when the form was
 * launched with arguments. The start button toggles between starting and stopping the test, and
 * the test object's activeStop event resets the form, or exits the process when launched with
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using LogShowAndSave;

namespace SimulatedConcentrator
{
    /// <summary>
    /// Main window that owns the settings controls, the serial port, the active test object and the
    /// logging sinks used by the tests.
    /// </summary>
    public class mainShowForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released here; a false disposing means finalizer-time
            // cleanup, where other managed objects must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Form releases its own window handle and child controls after the component
            // container is gone.
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainShowForm));
            this.netTestMain_tabControl = new System.Windows.Forms.TabControl();
            this.netTestSet_tabPage = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.netTestMeterAddress_checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.netTestfileDirectory_button = new System.Windows.Forms.Button();
            this.netTestSaveSettingsFile_button = new System.Windows.Forms.Button();
            this.netTestLoadSettingFile_button = new System.Windows.Forms.Button();
            this.netTestloadAddress_button = new System.Windows.Forms.Button();
            this.netTestStart_button = new System.Windows.Forms.Button();
            this.netTestAnalysisLog_button = new System.Windows.Forms.Button();
            this.netTestSerialportSet_button = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.allSelectDataUnit_button = new System.Windows.Forms.Button();
            this.cancelSelectDataUnit_button = new System.Windows.Forms.Button();
            this.deleteDataUnit_button = new System.Windows.Forms.Button();
            this.tempDataUnit_textBox = new System.Windows.Forms.TextBox();
            this.addDataUnitAddress_button = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.showSelectedNum_label = new System.Windows.Forms.Label();
            this.netTestDataUnit_checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.netTestBasicSettings_groupBox = new System.Windows.Forms.GroupBox();
            this.nodeRegisterTime_textBox = new System.Windows.Forms.TextBox();
            this.nodeRegisterEnable_checkBox = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.netTestLimitRoundTimeEn_checkBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.netTestMaxRoundTime_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.netTestMinRoundTime_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.netTestTimeout_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.netTestMaxFailNumByDataUnit_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.netTestDataUnitNumsByTask_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.netTestTaskNums_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.netTestMaxRoundNums_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.netTestStatisticFileEn_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestSwitchBaudRate_comboBox = new System.Windows.Forms.ComboBox();
            this.netTestIAP_comboBox = new System.Windows.Forms.ComboBox();
            this.netTestConcentratorType_comboBox = new System.Windows.Forms.ComboBox();
            this.netTestDataUnitFailNumEn_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestSwitchBaudrateEn_checkBox = new System.Windows.Forms.CheckBox();
            this.realTime_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestFirstRoundRst_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestPrime_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestPrimeNum_textBox = new System.Windows.Forms.TextBox();
            this.netTestHostAddress_textBox = new System.Windows.Forms.TextBox();
            this.netTesthostAddress_checkBox = new System.Windows.Forms.CheckBox();
            this.netAssocRate_textBox = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.netAssocRate_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestRoundNumEn_checkBox = new System.Windows.Forms.CheckBox();
            this.netTestLog_tabPage = new System.Windows.Forms.TabPage();
            this.log_richTextBox = new System.Windows.Forms.RichTextBox();
            this.netTestStatistics_tabPage = new System.Windows.Forms.TabPage();
            this.statistics_tabControl = new System.Windows.Forms.TabControl();
            this.round_tabPage = new System.Windows.Forms.TabPage();
            this.round_dataGridView = new System.Windows.Forms.DataGridView();
            this.node_tabPage = new System.Windows.Forms.TabPage();
            this.node_dataGridView = new System.Windows.Forms.DataGridView();
            this.picture_tabPage = new System.Windows.Forms.TabPage();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.sendNums_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.recvNums_toolStripSplitButton = new System.Windows.Forms.ToolStripStatusLabel();
            this.runStatus_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.timeShow_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.netTest_tabControl = new System.Windows.Forms.TabControl();
            this.netTest_tabPage = new System.Windows.Forms.TabPage();
            this.gdw3762_tabPage = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.tsbStart = new System.Windows.Forms.ToolStripButton();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClearCase = new System.Windows.Forms.ToolStripButton();
            this.tsbCasesSelect = new System.Windows.Forms.ToolStripButton();
            this.tsbCaseEdit = new System.Windows.Forms.ToolStripButton();
            this.tsbRunSetting = new System.Windows.Forms.ToolStripButton();
            this.protocolAnalysis_tabPage = new System.Windows.Forms.TabPage();
            this.netTestMain_tabControl.SuspendLayout();
            this.netTestSet_tabPage.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.netTestBasicSettings_groupBox.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxRoundTime_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMinRoundTime_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestTimeout_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxFailNumByDataUnit_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestDataUnitNumsByTask_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestTaskNums_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxRoundNums_numericUpDown)).BeginInit();
            this.netTestLog_tabPage.SuspendLayout();
            this.netTestStatistics_tabPage.SuspendLayout();
            this.statistics_tabControl.SuspendLayout();
            this.round_tabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.round_dataGridView)).BeginInit();
            this.node_tabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.node_dataGridView)).BeginInit();
            this.picture_tabPage.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.netTest_tabControl.SuspendLayout();
            this.netTest_tabPage.SuspendLayout();
            this.gdw3762_tabPage.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // netTestMain_tabControl
            // 
            this.netTestMain_tabControl.Controls.Add(this.netTestSet_tabPage);
            this.netTestMain_tabControl.Controls.Add(this.netTestLog_tabPage);
            this.netTestMain_tabControl.Controls.Add(this.netTestStatistics_tabPage);
            this.netTestMain_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.netTestMain_tabControl.Location = new System.Drawing.Point(3, 3);
            this.netTestMain_tabControl.Name = "netTestMain_tabControl";
            this.netTestMain_tabControl.SelectedIndex = 0;
            this.netTestMain_tabControl.Size = new System.Drawing.Size(994, 669);
            this.netTestMain_tabControl.TabIndex = 0;
            // 
            // netTestSet_tabPage
            // 
            this.netTestSet_tabPage.Controls.Add(this.groupBox5);
            this.netTestSet_tabPage.Controls.Add(this.groupBox4);
            this.netTestSet_tabPage.Controls.Add(this.groupBox3);
            this.netTestSet_tabPage.Controls.Add(this.netTestBasicSettings_groupBox);
            this.netTestSet_tabPage.Location = new System.Drawing.Point(4, 22);
            this.netTestSet_tabPage.Name = "netTestSet_tabPage";
            this.netTestSet_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.netTestSet_tabPage.Size = new System.Drawing.Size(986, 643);
            this.netTestSet_tabPage.TabIndex = 0;
            this.netTestSet_tabPage.Text = "设置";
            this.netTestSet_tabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.netTestMeterAddress_checkedListBox);
            this.groupBox5.Location = new System.Drawing.Point(236, 6);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(742, 341);
            this.groupBox5.TabIndex = 44;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "智能表地址列表（使用文本格式创建，以空格或者换行符分隔的.txt文件）";
            // 
            // netTestMeterAddress_checkedListBox
            // 
            this.netTestMeterAddress_checkedListBox.ColumnWidth = 135;
            this.netTestMeterAddress_checkedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.netTestMeterAddress_checkedListBox.FormattingEnabled = true;
            this.netTestMeterAddress_checkedListBox.Location = new System.Drawing.Point(3, 17);
            this.netTestMeterAddress_checkedListBox.MultiColumn = true;
            this.netTestMeterAddress_checkedListBox.Name = "netTestMeterAddress_checkedListBox";
            this.netTestMeterAddress_checkedListBox.Size = new System.Drawing.Size(736, 321);
            this.netTestMeterAddress_checkedListBox.TabIndex = 43;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.netTestfileDirectory_button);
            this.groupBox4.Controls.Add(this.netTestSaveSettingsFile_button);
            this.groupBox4.Controls.Add(this.netTestLoadSettingFile_button);
            this.groupBox4.Controls.Add(this.netTestloadAddress_button);
            this.groupBox4.Controls.Add(this.netTestStart_button);
            this.groupBox4.Controls.Add(this.netTestAnalysisLog_button);
            this.groupBox4.Controls.Add(this.netTestSerialportSet_button);
            this.groupBox4.Location = new System.Drawing.Point(860, 353);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(118, 286);
            this.groupBox4.TabIndex = 42;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "控制项";
            // 
            // netTestfileDirectory_button
            // 
            this.netTestfileDirectory_button.Location = new System.Drawing.Point(13, 253);
            this.netTestfileDirectory_button.Name = "netTestfileDirectory_button";
            this.netTestfileDirectory_button.Size = new System.Drawing.Size(93, 23);
            this.netTestfileDirectory_button.TabIndex = 41;
            this.netTestfileDirectory_button.Text = "日志文件目录";
            this.netTestfileDirectory_button.UseVisualStyleBackColor = true;
            this.netTestfileDirectory_button.Click += new System.EventHandler(this.netTestfileDirectory_button_Click);
            // 
            // netTestSaveSettingsFile_button
            // 
            this.netTestSaveSettingsFile_button.Location = new System.Drawing.Point(13, 224);
            this.netTestSaveSettingsFile_button.Name = "netTestSaveSettingsFile_button";
            this.netTestSaveSettingsFile_button.Size = new System.Drawing.Size(93, 23);
            this.netTestSaveSettingsFile_button.TabIndex = 41;
            this.netTestSaveSettingsFile_button.Text = "保存配置文件";
            this.netTestSaveSettingsFile_button.UseVisualStyleBackColor = true;
            this.netTestSaveSettingsFile_button.Click += new System.EventHandler(this.netTestSaveSettingsFile_Click);
            // 
            // netTestLoadSettingFile_button
            // 
            this.netTestLoadSettingFile_button.Location = new System.Drawing.Point(13, 49);
            this.netTestLoadSettingFile_button.Name = "netTestLoadSettingFile_button";
            this.netTestLoadSettingFile_button.Size = new System.Drawing.Size(93, 23);
            this.netTestLoadSettingFile_button.TabIndex = 41;
            this.netTestLoadSettingFile_button.Text = "载入配置文件";
            this.netTestLoadSettingFile_button.UseVisualStyleBackColor = true;
            this.netTestLoadSettingFile_button.Click += new System.EventHandler(this.netTestLoadSettingFile_button_Click);
            // 
            // netTestloadAddress_button
            // 
            this.netTestloadAddress_button.Location = new System.Drawing.Point(13, 78);
            this.netTestloadAddress_button.Name = "netTestloadAddress_button";
            this.netTestloadAddress_button.Size = new System.Drawing.Size(93, 23);
            this.netTestloadAddress_button.TabIndex = 41;
            this.netTestloadAddress_button.Text = "载入表地址";
            this.netTestloadAddress_button.UseVisualStyleBackColor = true;
            this.netTestloadAddress_button.Click += new System.EventHandler(this.netTestloadAddress_button_Click);
            // 
            // netTestStart_button
            // 
            this.netTestStart_button.Enabled = false;
            this.netTestStart_button.Location = new System.Drawing.Point(13, 124);
            this.netTestStart_button.Name = "netTestStart_button";
            this.netTestStart_button.Size = new System.Drawing.Size(93, 23);
            this.netTestStart_button.TabIndex = 41;
            this.netTestStart_button.Text = "开始测试";
            this.netTestStart_button.UseVisualStyleBackColor = true;
            this.netTestStart_button.Click += new System.EventHandler(this.netTestStart_button_Click);
            // 
            // netTestAnalysisLog_button
            // 
            this.netTestAnalysisLog_button.Location = new System.Drawing.Point(13, 174);
            this.netTestAnalysisLog_button.Name = "netTestAnalysisLog_button";
            this.netTestAnalysisLog_button.Size = new System.Drawing.Size(93, 23);
            this.netTestAnalysisLog_button.TabIndex = 41;
            this.netTestAnalysisLog_button.Text = "日志解析";
            this.netTestAnalysisLog_button.UseVisualStyleBackColor = true;
            this.netTestAnalysisLog_button.Click += new System.EventHandler(this.netTestAnalysisLog_button_Click);
            // 
            // netTestSerialportSet_button
            // 
            this.netTestSerialportSet_button.Location = new System.Drawing.Point(13, 20);
            this.netTestSerialportSet_button.Name = "netTestSerialportSet_button";
            this.netTestSerialportSet_button.Size = new System.Drawing.Size(93, 23);
            this.netTestSerialportSet_button.TabIndex = 41;
            this.netTestSerialportSet_button.Text = "串口设置";
            this.netTestSerialportSet_button.UseVisualStyleBackColor = true;
            this.netTestSerialportSet_button.Click += new System.EventHandler(this.netTestSerialportSet_button_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.allSelectDataUnit_button);
            this.groupBox3.Controls.Add(this.cancelSelectDataUnit_button);
            this.groupBox3.Controls.Add(this.deleteDataUnit_button);
            this.groupBox3.Controls.Add(this.tempDataUnit_textBox);
            this.groupBox3.Controls.Add(this.addDataUnitAddress_button);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.showSelectedNum_label);
            this.groupBox3.Controls.Add(this.netTestDataUnit_checkedListBox);
            this.groupBox3.Location = new System.Drawing.Point(236, 353);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(618, 283);
            this.groupBox3.TabIndex = 40;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "数据项";
            // 
            // allSelectDataUnit_button
            // 
            this.allSelectDataUnit_button.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.allSelectDataUnit_button.Location = new System.Drawing.Point(391, 201);
            this.allSelectDataUnit_button.Name = "allSelectDataUnit_button";
            this.allSelectDataUnit_button.Size = new System.Drawing.Size(46, 23);
            this.allSelectDataUnit_button.TabIndex = 45;
            this.allSelectDataUnit_button.Text = "全选";
            this.allSelectDataUnit_button.UseVisualStyleBackColor = true;
            this.allSelectDataUnit_button.Click += new System.EventHandler(this.allSelectDataUnit_button_Click);
            // 
            // cancelSelectDataUnit_button
            // 
            this.cancelSelectDataUnit_button.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cancelSelectDataUnit_button.Location = new System.Drawing.Point(451, 201);
            this.cancelSelectDataUnit_button.Name = "cancelSelectDataUnit_button";
            this.cancelSelectDataUnit_button.Size = new System.Drawing.Size(46, 23);
            this.cancelSelectDataUnit_button.TabIndex = 46;
            this.cancelSelectDataUnit_button.Text = "反选";
            this.cancelSelectDataUnit_button.UseVisualStyleBackColor = true;
            this.cancelSelectDataUnit_button.Click += new System.EventHandler(this.cancelSelectDataUnit_button_Click);
            // 
            // deleteDataUnit_button
            // 
            this.deleteDataUnit_button.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.deleteDataUnit_button.Location = new System.Drawing.Point(509, 201);
            this.deleteDataUnit_button.Name = "deleteDataUnit_button";
            this.deleteDataUnit_button.Size = new System.Drawing.Size(46, 23);
            this.deleteDataUnit_button.TabIndex = 44;
            this.deleteDataUnit_button.Text = "删除";
            this.deleteDataUnit_button.UseVisualStyleBackColor = true;
            this.deleteDataUnit_button.Click += new System.EventHandler(this.deleteDataUnit_button_Click);
            // 
            // tempDataUnit_textBox
            // 
            this.tempDataUnit_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tempDataUnit_textBox.Location = new System.Drawing.Point(391, 174);
            this.tempDataUnit_textBox.MaxLength = 20;
            this.tempDataUnit_textBox.Name = "tempDataUnit_textBox";
            this.tempDataUnit_textBox.Size = new System.Drawing.Size(221, 21);
            this.tempDataUnit_textBox.TabIndex = 42;
            // 
            // addDataUnitAddress_button
            // 
            this.addDataUnitAddress_button.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.addDataUnitAddress_button.Location = new System.Drawing.Point(566, 201);
            this.addDataUnitAddress_button.Name = "addDataUnitAddress_button";
            this.addDataUnitAddress_button.Size = new System.Drawing.Size(46, 23);
            this.addDataUnitAddress_button.TabIndex = 43;
            this.addDataUnitAddress_button.Text = "添加";
            this.addDataUnitAddress_button.UseVisualStyleBackColor = true;
            this.addDataUnitAddress_button.Click += new System.EventHandler(this.addDataUnitAddress_button_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 198);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(363, 43);
            this.label2.TabIndex = 41;
            this.label2.Text = "自定义数据项请按照示例填写。DT645-645协议，第一个\"_\"后面表示645数据项，第二个\"_\"是该数据项" +
    "的说明可以省略。\r\n目前仅识别DT645和JQ97协议。只能删除自定义添加的数据项\r\n";
            // 
            // showSelectedNum_label
            // 
            this.showSelectedNum_label.AutoSize = true;
            this.showSelectedNum_label.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.showSelectedNum_label.Location = new System.Drawing.Point(9, 172);
            this.showSelectedNum_label.Name = "showSelectedNum_label";
            this.showSelectedNum_label.Size = new System.Drawing.Size(116, 19);
            this.showSelectedNum_label.TabIndex = 40;
            this.showSelectedNum_label.Text = "已选中数据项：3";
            // 
            // netTestDataUnit_checkedListBox
            // 
            this.netTestDataUnit_checkedListBox.CheckOnClick = true;
            this.netTestDataUnit_checkedListBox.ColumnWidth = 200;
            this.netTestDataUnit_checkedListBox.FormattingEnabled = true;
            this.netTestDataUnit_checkedListBox.Location = new System.Drawing.Point(6, 20);
            this.netTestDataUnit_checkedListBox.MultiColumn = true;
            this.netTestDataUnit_checkedListBox.Name = "netTestDataUnit_checkedListBox";
            this.netTestDataUnit_checkedListBox.Size = new System.Drawing.Size(606, 148);
            this.netTestDataUnit_checkedListBox.TabIndex = 39;
            this.netTestDataUnit_checkedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.netTestDataUnit_checkedListBox_ItemCheck);
            // 
            // netTestBasicSettings_groupBox
            // 
            this.netTestBasicSettings_groupBox.Controls.Add(this.nodeRegisterTime_textBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.nodeRegisterEnable_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.groupBox6);
            this.netTestBasicSettings_groupBox.Controls.Add(this.label7);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestTimeout_numericUpDown);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestMaxFailNumByDataUnit_numericUpDown);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestDataUnitNumsByTask_numericUpDown);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestTaskNums_numericUpDown);
            this.netTestBasicSettings_groupBox.Controls.Add(this.numericUpDown1);
            this.netTestBasicSettings_groupBox.Controls.Add(this.label8);
            this.netTestBasicSettings_groupBox.Controls.Add(this.label6);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestMaxRoundNums_numericUpDown);
            this.netTestBasicSettings_groupBox.Controls.Add(this.label9);
            this.netTestBasicSettings_groupBox.Controls.Add(this.label5);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestStatisticFileEn_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestSwitchBaudRate_comboBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestIAP_comboBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestConcentratorType_comboBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestDataUnitFailNumEn_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestSwitchBaudrateEn_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.realTime_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestFirstRoundRst_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestPrime_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestPrimeNum_textBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestHostAddress_textBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTesthostAddress_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netAssocRate_textBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.checkBox1);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netAssocRate_checkBox);
            this.netTestBasicSettings_groupBox.Controls.Add(this.netTestRoundNumEn_checkBox);
            this.netTestBasicSettings_groupBox.Location = new System.Drawing.Point(6, 6);
            this.netTestBasicSettings_groupBox.Name = "netTestBasicSettings_groupBox";
            this.netTestBasicSettings_groupBox.Size = new System.Drawing.Size(224, 630);
            this.netTestBasicSettings_groupBox.TabIndex = 21;
            this.netTestBasicSettings_groupBox.TabStop = false;
            this.netTestBasicSettings_groupBox.Text = "基本项";
            // 
            // nodeRegisterTime_textBox
            // 
            this.nodeRegisterTime_textBox.Location = new System.Drawing.Point(122, 284);
            this.nodeRegisterTime_textBox.Name = "nodeRegisterTime_textBox";
            this.nodeRegisterTime_textBox.Size = new System.Drawing.Size(76, 21);
            this.nodeRegisterTime_textBox.TabIndex = 42;
            // 
            // nodeRegisterEnable_checkBox
            // 
            this.nodeRegisterEnable_checkBox.AutoSize = true;
            this.nodeRegisterEnable_checkBox.Location = new System.Drawing.Point(8, 286);
            this.nodeRegisterEnable_checkBox.Name = "nodeRegisterEnable_checkBox";
            this.nodeRegisterEnable_checkBox.Size = new System.Drawing.Size(108, 16);
            this.nodeRegisterEnable_checkBox.TabIndex = 41;
            this.nodeRegisterEnable_checkBox.Text = "从节点主动注册";
            this.nodeRegisterEnable_checkBox.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.netTestLimitRoundTimeEn_checkBox);
            this.groupBox6.Controls.Add(this.label4);
            this.groupBox6.Controls.Add(this.label1);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.netTestMaxRoundTime_numericUpDown);
            this.groupBox6.Controls.Add(this.netTestMinRoundTime_numericUpDown);
            this.groupBox6.Location = new System.Drawing.Point(14, 390);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(199, 119);
            this.groupBox6.TabIndex = 40;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "限制每轮时间";
            // 
            // netTestLimitRoundTimeEn_checkBox
            // 
            this.netTestLimitRoundTimeEn_checkBox.AutoSize = true;
            this.netTestLimitRoundTimeEn_checkBox.Location = new System.Drawing.Point(145, 0);
            this.netTestLimitRoundTimeEn_checkBox.Name = "netTestLimitRoundTimeEn_checkBox";
            this.netTestLimitRoundTimeEn_checkBox.Size = new System.Drawing.Size(48, 16);
            this.netTestLimitRoundTimeEn_checkBox.TabIndex = 25;
            this.netTestLimitRoundTimeEn_checkBox.Text = "开启";
            this.netTestLimitRoundTimeEn_checkBox.UseVisualStyleBackColor = true;
            this.netTestLimitRoundTimeEn_checkBox.CheckedChanged += new System.EventHandler(this.netTestLimitRoundTimeEn_checkBox_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(35, 60);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 39;
            this.label4.Text = "最大值：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(36, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 39;
            this.label1.Text = "最小值：";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(57, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 12);
            this.label3.TabIndex = 39;
            this.label3.Text = "时间单位：分钟";
            // 
            // netTestMaxRoundTime_numericUpDown
            // 
            this.netTestMaxRoundTime_numericUpDown.Location = new System.Drawing.Point(94, 58);
            this.netTestMaxRoundTime_numericUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.netTestMaxRoundTime_numericUpDown.Name = "netTestMaxRoundTime_numericUpDown";
            this.netTestMaxRoundTime_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestMaxRoundTime_numericUpDown.TabIndex = 38;
            this.netTestMaxRoundTime_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestMaxRoundTime_numericUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // netTestMinRoundTime_numericUpDown
            // 
            this.netTestMinRoundTime_numericUpDown.Location = new System.Drawing.Point(95, 31);
            this.netTestMinRoundTime_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestMinRoundTime_numericUpDown.Name = "netTestMinRoundTime_numericUpDown";
            this.netTestMinRoundTime_numericUpDown.Size = new System.Drawing.Size(75, 21);
            this.netTestMinRoundTime_numericUpDown.TabIndex = 38;
            this.netTestMinRoundTime_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestMinRoundTime_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(121, 309);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(89, 12);
            this.label7.TabIndex = 39;
            this.label7.Text = "时间单位：分钟";
            // 
            // netTestTimeout_numericUpDown
            // 
            this.netTestTimeout_numericUpDown.Location = new System.Drawing.Point(123, 254);
            this.netTestTimeout_numericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.netTestTimeout_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestTimeout_numericUpDown.Name = "netTestTimeout_numericUpDown";
            this.netTestTimeout_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestTimeout_numericUpDown.TabIndex = 38;
            this.netTestTimeout_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestTimeout_numericUpDown.Value = new decimal(new int[] {
            65,
            0,
            0,
            0});
            // 
            // netTestMaxFailNumByDataUnit_numericUpDown
            // 
            this.netTestMaxFailNumByDataUnit_numericUpDown.Location = new System.Drawing.Point(123, 225);
            this.netTestMaxFailNumByDataUnit_numericUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.netTestMaxFailNumByDataUnit_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestMaxFailNumByDataUnit_numericUpDown.Name = "netTestMaxFailNumByDataUnit_numericUpDown";
            this.netTestMaxFailNumByDataUnit_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestMaxFailNumByDataUnit_numericUpDown.TabIndex = 38;
            this.netTestMaxFailNumByDataUnit_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestMaxFailNumByDataUnit_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // netTestDataUnitNumsByTask_numericUpDown
            // 
            this.netTestDataUnitNumsByTask_numericUpDown.Location = new System.Drawing.Point(123, 198);
            this.netTestDataUnitNumsByTask_numericUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.netTestDataUnitNumsByTask_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestDataUnitNumsByTask_numericUpDown.Name = "netTestDataUnitNumsByTask_numericUpDown";
            this.netTestDataUnitNumsByTask_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestDataUnitNumsByTask_numericUpDown.TabIndex = 38;
            this.netTestDataUnitNumsByTask_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestDataUnitNumsByTask_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // netTestTaskNums_numericUpDown
            // 
            this.netTestTaskNums_numericUpDown.Location = new System.Drawing.Point(123, 171);
            this.netTestTaskNums_numericUpDown.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.netTestTaskNums_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestTaskNums_numericUpDown.Name = "netTestTaskNums_numericUpDown";
            this.netTestTaskNums_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestTaskNums_numericUpDown.TabIndex = 38;
            this.netTestTaskNums_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestTaskNums_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(123, 525);
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(76, 21);
            this.numericUpDown1.TabIndex = 38;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(28, 256);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(89, 12);
            this.label8.TabIndex = 39;
            this.label8.Text = "超时时间（秒）";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(40, 200);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(77, 12);
            this.label6.TabIndex = 39;
            this.label6.Text = "单任务数据项";
            // 
            // netTestMaxRoundNums_numericUpDown
            // 
            this.netTestMaxRoundNums_numericUpDown.Location = new System.Drawing.Point(123, 61);
            this.netTestMaxRoundNums_numericUpDown.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.netTestMaxRoundNums_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.netTestMaxRoundNums_numericUpDown.Name = "netTestMaxRoundNums_numericUpDown";
            this.netTestMaxRoundNums_numericUpDown.Size = new System.Drawing.Size(76, 21);
            this.netTestMaxRoundNums_numericUpDown.TabIndex = 38;
            this.netTestMaxRoundNums_numericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.netTestMaxRoundNums_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(64, 118);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(53, 12);
            this.label9.TabIndex = 39;
            this.label9.Text = "文件升级";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(52, 173);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(65, 12);
            this.label5.TabIndex = 39;
            this.label5.Text = "抄表任务数";
            // 
            // netTestStatisticFileEn_checkBox
            // 
            this.netTestStatisticFileEn_checkBox.AutoSize = true;
            this.netTestStatisticFileEn_checkBox.Enabled = false;
            this.netTestStatisticFileEn_checkBox.Location = new System.Drawing.Point(25, 602);
            this.netTestStatisticFileEn_checkBox.Name = "netTestStatisticFileEn_checkBox";
            this.netTestStatisticFileEn_checkBox.Size = new System.Drawing.Size(180, 16);
            this.netTestStatisticFileEn_checkBox.TabIndex = 37;
            this.netTestStatisticFileEn_checkBox.Text = "生成统计文件(Access,Excel)";
            this.netTestStatisticFileEn_checkBox.UseVisualStyleBackColor = true;
            // 
            // netTestSwitchBaudRate_comboBox
            // 
            this.netTestSwitchBaudRate_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.netTestSwitchBaudRate_comboBox.FormattingEnabled = true;
            this.netTestSwitchBaudRate_comboBox.Items.AddRange(new object[] {
            "9600",
            "115200"});
            this.netTestSwitchBaudRate_comboBox.Location = new System.Drawing.Point(123, 142);
            this.netTestSwitchBaudRate_comboBox.Name = "netTestSwitchBaudRate_comboBox";
            this.netTestSwitchBaudRate_comboBox.Size = new System.Drawing.Size(76, 20);
            this.netTestSwitchBaudRate_comboBox.TabIndex = 35;
            // 
            // netTestIAP_comboBox
            // 
            this.netTestIAP_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.netTestIAP_comboBox.Enabled = false;
            this.netTestIAP_comboBox.FormattingEnabled = true;
            this.netTestIAP_comboBox.Items.AddRange(new object[] {
            "本地通信模块",
            "子节点模块",
            "主节点和子节点模块"});
            this.netTestIAP_comboBox.Location = new System.Drawing.Point(123, 115);
            this.netTestIAP_comboBox.Name = "netTestIAP_comboBox";
            this.netTestIAP_comboBox.Size = new System.Drawing.Size(76, 20);
            this.netTestIAP_comboBox.TabIndex = 35;
            // 
            // netTestConcentratorType_comboBox
            // 
            this.netTestConcentratorType_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.netTestConcentratorType_comboBox.FormattingEnabled = true;
            this.netTestConcentratorType_comboBox.Items.AddRange(new object[] {
            "13标准_国网路由",
            "16标准_国网并发",
            "16标准_南网并发",
            "16标准_国网升级",
            "13标准_国网点抄"});
            this.netTestConcentratorType_comboBox.Location = new System.Drawing.Point(25, 31);
            this.netTestConcentratorType_comboBox.Name = "netTestConcentratorType_comboBox";
            this.netTestConcentratorType_comboBox.Size = new System.Drawing.Size(175, 20);
            this.netTestConcentratorType_comboBox.TabIndex = 33;
            this.netTestConcentratorType_comboBox.DropDownClosed += new System.EventHandler(this.netTestConcentratorType_comboBox_DropDownClosed);
            // 
            // netTestDataUnitFailNumEn_checkBox
            // 
            this.netTestDataUnitFailNumEn_checkBox.AutoSize = true;
            this.netTestDataUnitFailNumEn_checkBox.Checked = true;
            this.netTestDataUnitFailNumEn_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.netTestDataUnitFailNumEn_checkBox.Location = new System.Drawing.Point(9, 226);
            this.netTestDataUnitFailNumEn_checkBox.Name = "netTestDataUnitFailNumEn_checkBox";
            this.netTestDataUnitFailNumEn_checkBox.Size = new System.Drawing.Size(108, 16);
            this.netTestDataUnitFailNumEn_checkBox.TabIndex = 31;
            this.netTestDataUnitFailNumEn_checkBox.Text = "数据项失败次数";
            this.netTestDataUnitFailNumEn_checkBox.UseVisualStyleBackColor = true;
            this.netTestDataUnitFailNumEn_checkBox.CheckedChanged += new System.EventHandler(this.netTestDataUnitFailNumEn_checkBox_CheckedChanged);
            // 
            // netTestSwitchBaudrateEn_checkBox
            // 
            this.netTestSwitchBaudrateEn_checkBox.AutoSize = true;
            this.netTestSwitchBaudrateEn_checkBox.Location = new System.Drawing.Point(33, 144);
            this.netTestSwitchBaudrateEn_checkBox.Name = "netTestSwitchBaudrateEn_checkBox";
            this.netTestSwitchBaudrateEn_checkBox.Size = new System.Drawing.Size(84, 16);
            this.netTestSwitchBaudrateEn_checkBox.TabIndex = 31;
            this.netTestSwitchBaudrateEn_checkBox.Text = "切换波特率";
            this.netTestSwitchBaudrateEn_checkBox.UseVisualStyleBackColor = true;
            // 
            // realTime_checkBox
            // 
            this.realTime_checkBox.AutoSize = true;
            this.realTime_checkBox.Checked = true;
            this.realTime_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.realTime_checkBox.Location = new System.Drawing.Point(128, 357);
            this.realTime_checkBox.Name = "realTime_checkBox";
            this.realTime_checkBox.Size = new System.Drawing.Size(72, 16);
            this.realTime_checkBox.TabIndex = 31;
            this.realTime_checkBox.Text = "实时打印";
            this.realTime_checkBox.UseVisualStyleBackColor = true;
            this.realTime_checkBox.CheckedChanged += new System.EventHandler(this.realTime_checkBox_CheckedChanged);
            // 
            // netTestFirstRoundRst_checkBox
            // 
            this.netTestFirstRoundRst_checkBox.AutoSize = true;
            this.netTestFirstRoundRst_checkBox.Checked = true;
            this.netTestFirstRoundRst_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.netTestFirstRoundRst_checkBox.Location = new System.Drawing.Point(25, 357);
            this.netTestFirstRoundRst_checkBox.Name = "netTestFirstRoundRst_checkBox";
            this.netTestFirstRoundRst_checkBox.Size = new System.Drawing.Size(84, 16);
            this.netTestFirstRoundRst_checkBox.TabIndex = 31;
            this.netTestFirstRoundRst_checkBox.Text = "第一轮复位";
            this.netTestFirstRoundRst_checkBox.UseVisualStyleBackColor = true;
            // 
            // netTestPrime_checkBox
            // 
            this.netTestPrime_checkBox.AutoSize = true;
            this.netTestPrime_checkBox.Location = new System.Drawing.Point(33, 329);
            this.netTestPrime_checkBox.Name = "netTestPrime_checkBox";
            this.netTestPrime_checkBox.Size = new System.Drawing.Size(84, 16);
            this.netTestPrime_checkBox.TabIndex = 31;
            this.netTestPrime_checkBox.Text = "重点表功能";
            this.netTestPrime_checkBox.UseVisualStyleBackColor = true;
            // 
            // netTestPrimeNum_textBox
            // 
            this.netTestPrimeNum_textBox.Location = new System.Drawing.Point(122, 327);
            this.netTestPrimeNum_textBox.Name = "netTestPrimeNum_textBox";
            this.netTestPrimeNum_textBox.Size = new System.Drawing.Size(76, 21);
            this.netTestPrimeNum_textBox.TabIndex = 24;
            this.netTestPrimeNum_textBox.Text = "10";
            this.netTestPrimeNum_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // netTestHostAddress_textBox
            // 
            this.netTestHostAddress_textBox.Location = new System.Drawing.Point(123, 88);
            this.netTestHostAddress_textBox.Name = "netTestHostAddress_textBox";
            this.netTestHostAddress_textBox.Size = new System.Drawing.Size(76, 21);
            this.netTestHostAddress_textBox.TabIndex = 24;
            this.netTestHostAddress_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // netTesthostAddress_checkBox
            // 
            this.netTesthostAddress_checkBox.AutoSize = true;
            this.netTesthostAddress_checkBox.Location = new System.Drawing.Point(33, 90);
            this.netTesthostAddress_checkBox.Name = "netTesthostAddress_checkBox";
            this.netTesthostAddress_checkBox.Size = new System.Drawing.Size(84, 16);
            this.netTesthostAddress_checkBox.TabIndex = 23;
            this.netTesthostAddress_checkBox.Text = "主节点地址";
            this.netTesthostAddress_checkBox.UseVisualStyleBackColor = true;
            // 
            // netAssocRate_textBox
            // 
            this.netAssocRate_textBox.Location = new System.Drawing.Point(123, 559);
            this.netAssocRate_textBox.Name = "netAssocRate_textBox";
            this.netAssocRate_textBox.Size = new System.Drawing.Size(77, 21);
            this.netAssocRate_textBox.TabIndex = 22;
            this.netAssocRate_textBox.Text = "0";
            this.netAssocRate_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Enabled = false;
            this.checkBox1.Location = new System.Drawing.Point(25, 526);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(96, 16);
            this.checkBox1.TabIndex = 21;
            this.checkBox1.Text = "切换网络模型";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // netAssocRate_checkBox
            // 
            this.netAssocRate_checkBox.AutoSize = true;
            this.netAssocRate_checkBox.Location = new System.Drawing.Point(25, 561);
            this.netAssocRate_checkBox.Name = "netAssocRate_checkBox";
            this.netAssocRate_checkBox.Size = new System.Drawing.Size(72, 16);
            this.netAssocRate_checkBox.TabIndex = 21;
            this.netAssocRate_checkBox.Text = "入网比率";
            this.netAssocRate_checkBox.UseVisualStyleBackColor = true;
            // 
            // netTestRoundNumEn_checkBox
            // 
            this.netTestRoundNumEn_checkBox.AutoSize = true;
            this.netTestRoundNumEn_checkBox.Location = new System.Drawing.Point(45, 62);
            this.netTestRoundNumEn_checkBox.Name = "netTestRoundNumEn_checkBox";
            this.netTestRoundNumEn_checkBox.Size = new System.Drawing.Size(72, 16);
            this.netTestRoundNumEn_checkBox.TabIndex = 5;
            this.netTestRoundNumEn_checkBox.Text = "抄收轮数";
            this.netTestRoundNumEn_checkBox.UseVisualStyleBackColor = true;
            // 
            // netTestLog_tabPage
            // 
            this.netTestLog_tabPage.Controls.Add(this.log_richTextBox);
            this.netTestLog_tabPage.Location = new System.Drawing.Point(4, 22);
            this.netTestLog_tabPage.Name = "netTestLog_tabPage";
            this.netTestLog_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.netTestLog_tabPage.Size = new System.Drawing.Size(986, 643);
            this.netTestLog_tabPage.TabIndex = 1;
            this.netTestLog_tabPage.Text = "日志信息";
            this.netTestLog_tabPage.UseVisualStyleBackColor = true;
            // 
            // log_richTextBox
            // 
            this.log_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.log_richTextBox.Location = new System.Drawing.Point(3, 3);
            this.log_richTextBox.Name = "log_richTextBox";
            this.log_richTextBox.RightMargin = 100000;
            this.log_richTextBox.Size = new System.Drawing.Size(980, 637);
            this.log_richTextBox.TabIndex = 0;
            this.log_richTextBox.Text = "";
            this.log_richTextBox.WordWrap = false;
            // 
            // netTestStatistics_tabPage
            // 
            this.netTestStatistics_tabPage.Controls.Add(this.statistics_tabControl);
            this.netTestStatistics_tabPage.Location = new System.Drawing.Point(4, 22);
            this.netTestStatistics_tabPage.Name = "netTestStatistics_tabPage";
            this.netTestStatistics_tabPage.Size = new System.Drawing.Size(986, 643);
            this.netTestStatistics_tabPage.TabIndex = 2;
            this.netTestStatistics_tabPage.Text = "统计信息";
            this.netTestStatistics_tabPage.UseVisualStyleBackColor = true;
            // 
            // statistics_tabControl
            // 
            this.statistics_tabControl.Controls.Add(this.round_tabPage);
            this.statistics_tabControl.Controls.Add(this.node_tabPage);
            this.statistics_tabControl.Controls.Add(this.picture_tabPage);
            this.statistics_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statistics_tabControl.Location = new System.Drawing.Point(0, 0);
            this.statistics_tabControl.Name = "statistics_tabControl";
            this.statistics_tabControl.SelectedIndex = 0;
            this.statistics_tabControl.Size = new System.Drawing.Size(986, 643);
            this.statistics_tabControl.TabIndex = 0;
            // 
            // round_tabPage
            // 
            this.round_tabPage.Controls.Add(this.round_dataGridView);
            this.round_tabPage.Location = new System.Drawing.Point(4, 22);
            this.round_tabPage.Name = "round_tabPage";
            this.round_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.round_tabPage.Size = new System.Drawing.Size(978, 617);
            this.round_tabPage.TabIndex = 0;
            this.round_tabPage.Text = "每轮统计信息";
            this.round_tabPage.UseVisualStyleBackColor = true;
            // 
            // round_dataGridView
            // 
            this.round_dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.round_dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.round_dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.round_dataGridView.Location = new System.Drawing.Point(3, 3);
            this.round_dataGridView.Name = "round_dataGridView";
            this.round_dataGridView.RowTemplate.Height = 23;
            this.round_dataGridView.Size = new System.Drawing.Size(972, 611);
            this.round_dataGridView.TabIndex = 0;
            // 
            // node_tabPage
            // 
            this.node_tabPage.Controls.Add(this.node_dataGridView);
            this.node_tabPage.Location = new System.Drawing.Point(4, 22);
            this.node_tabPage.Name = "node_tabPage";
            this.node_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.node_tabPage.Size = new System.Drawing.Size(978, 617);
            this.node_tabPage.TabIndex = 1;
            this.node_tabPage.Text = "每个节点统计信息";
            this.node_tabPage.UseVisualStyleBackColor = true;
            // 
            // node_dataGridView
            // 
            this.node_dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.node_dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.node_dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.node_dataGridView.Location = new System.Drawing.Point(3, 3);
            this.node_dataGridView.Name = "node_dataGridView";
            this.node_dataGridView.RowTemplate.Height = 23;
            this.node_dataGridView.Size = new System.Drawing.Size(972, 611);
            this.node_dataGridView.TabIndex = 0;
            // 
            // picture_tabPage
            // 
            this.picture_tabPage.Controls.Add(this.comboBox1);
            this.picture_tabPage.Controls.Add(this.groupBox1);
            this.picture_tabPage.Location = new System.Drawing.Point(4, 22);
            this.picture_tabPage.Name = "picture_tabPage";
            this.picture_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.picture_tabPage.Size = new System.Drawing.Size(978, 617);
            this.picture_tabPage.TabIndex = 2;
            this.picture_tabPage.Text = "图表统计信息";
            this.picture_tabPage.UseVisualStyleBackColor = true;
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(838, 13);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(132, 20);
            this.comboBox1.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(826, 604);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "报表";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendNums_toolStripStatusLabel,
            this.recvNums_toolStripSplitButton,
            this.runStatus_toolStripStatusLabel,
            this.timeShow_toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 701);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1008, 29);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // sendNums_toolStripStatusLabel
            // 
            this.sendNums_toolStripStatusLabel.AutoSize = false;
            this.sendNums_toolStripStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.sendNums_toolStripStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.sendNums_toolStripStatusLabel.Name = "sendNums_toolStripStatusLabel";
            this.sendNums_toolStripStatusLabel.Size = new System.Drawing.Size(120, 24);
            this.sendNums_toolStripStatusLabel.Text = "Tx：100000000";
            this.sendNums_toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // recvNums_toolStripSplitButton
            // 
            this.recvNums_toolStripSplitButton.AutoSize = false;
            this.recvNums_toolStripSplitButton.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.recvNums_toolStripSplitButton.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
            this.recvNums_toolStripSplitButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.recvNums_toolStripSplitButton.Image = ((System.Drawing.Image)(resources.GetObject("recvNums_toolStripSplitButton.Image")));
            this.recvNums_toolStripSplitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.recvNums_toolStripSplitButton.Name = "recvNums_toolStripSplitButton";
            this.recvNums_toolStripSplitButton.Size = new System.Drawing.Size(120, 24);
            this.recvNums_toolStripSplitButton.Text = "Rx：100000000";
            this.recvNums_toolStripSplitButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // runStatus_toolStripStatusLabel
            // 
            this.runStatus_toolStripStatusLabel.AutoSize = false;
            this.runStatus_toolStripStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(((System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)));
            this.runStatus_toolStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.runStatus_toolStripStatusLabel.Name = "runStatus_toolStripStatusLabel";
            this.runStatus_toolStripStatusLabel.Size = new System.Drawing.Size(620, 24);
            this.runStatus_toolStripStatusLabel.Text = "运行信息";
            this.runStatus_toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timeShow_toolStripStatusLabel
            // 
            this.timeShow_toolStripStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.timeShow_toolStripStatusLabel.Name = "timeShow_toolStripStatusLabel";
            this.timeShow_toolStripStatusLabel.Size = new System.Drawing.Size(130, 24);
            this.timeShow_toolStripStatusLabel.Text = "2017-02-08 14:13:00";
            // 
            // netTest_tabControl
            // 
            this.netTest_tabControl.Controls.Add(this.netTest_tabPage);
            this.netTest_tabControl.Controls.Add(this.gdw3762_tabPage);
            this.netTest_tabControl.Controls.Add(this.protocolAnalysis_tabPage);
            this.netTest_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.netTest_tabControl.Location = new System.Drawing.Point(0, 0);
            this.netTest_tabControl.Name = "netTest_tabControl";
            this.netTest_tabControl.SelectedIndex = 0;
            this.netTest_tabControl.Size = new System.Drawing.Size(1008, 701);
            this.netTest_tabControl.TabIndex = 2;
            // 
            // netTest_tabPage
            // 
            this.netTest_tabPage.Controls.Add(this.netTestMain_tabControl);
            this.netTest_tabPage.Location = new System.Drawing.Point(4, 22);
            this.netTest_tabPage.Name = "netTest_tabPage";
            this.netTest_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.netTest_tabPage.Size = new System.Drawing.Size(1000, 675);
            this.netTest_tabPage.TabIndex = 0;
            this.netTest_tabPage.Text = "组网测试";
            this.netTest_tabPage.UseVisualStyleBackColor = true;
            // 
            // gdw3762_tabPage
            // 
            this.gdw3762_tabPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gdw3762_tabPage.Controls.Add(this.tableLayoutPanel1);
            this.gdw3762_tabPage.Location = new System.Drawing.Point(4, 22);
            this.gdw3762_tabPage.Name = "gdw3762_tabPage";
            this.gdw3762_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.gdw3762_tabPage.Size = new System.Drawing.Size(1000, 675);
            this.gdw3762_tabPage.TabIndex = 1;
            this.gdw3762_tabPage.Text = "376.2协议测试";
            this.gdw3762_tabPage.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(990, 665);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.DarkSlateGray;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 30);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1MinSize = 200;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2MinSize = 100;
            this.splitContainer1.Size = new System.Drawing.Size(990, 635);
            this.splitContainer1.SplitterDistance = 466;
            this.splitContainer1.TabIndex = 2;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbStart,
            this.tsbStop,
            this.toolStripSeparator2,
            this.tsbClearCase,
            this.tsbCasesSelect,
            this.tsbCaseEdit,
            this.tsbRunSetting});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(990, 30);
            this.toolStrip2.TabIndex = 1;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // tsbStart
            // 
            this.tsbStart.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbStart.Image = ((System.Drawing.Image)(resources.GetObject("tsbStart.Image")));
            this.tsbStart.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStart.Name = "tsbStart";
            this.tsbStart.Size = new System.Drawing.Size(90, 27);
            this.tsbStart.Text = "开始  ";
            // 
            // tsbStop
            // 
            this.tsbStop.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(78, 27);
            this.tsbStop.Text = "停止";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // tsbClearCase
            // 
            this.tsbClearCase.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbClearCase.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearCase.Image")));
            this.tsbClearCase.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbClearCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearCase.Name = "tsbClearCase";
            this.tsbClearCase.Size = new System.Drawing.Size(128, 27);
            this.tsbClearCase.Text = "清空用例  ";
            // 
            // tsbCasesSelect
            // 
            this.tsbCasesSelect.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbCasesSelect.Image = ((System.Drawing.Image)(resources.GetObject("tsbCasesSelect.Image")));
            this.tsbCasesSelect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbCasesSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCasesSelect.Name = "tsbCasesSelect";
            this.tsbCasesSelect.Size = new System.Drawing.Size(128, 27);
            this.tsbCasesSelect.Text = "用例筛选  ";
            // 
            // tsbCaseEdit
            // 
            this.tsbCaseEdit.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbCaseEdit.Image = ((System.Drawing.Image)(resources.GetObject("tsbCaseEdit.Image")));
            this.tsbCaseEdit.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbCaseEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCaseEdit.Name = "tsbCaseEdit";
            this.tsbCaseEdit.Size = new System.Drawing.Size(127, 27);
            this.tsbCaseEdit.Text = "用例编辑  ";
            // 
            // tsbRunSetting
            // 
            this.tsbRunSetting.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tsbRunSetting.Image = ((System.Drawing.Image)(resources.GetObject("tsbRunSetting.Image")));
            this.tsbRunSetting.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbRunSetting.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRunSetting.Name = "tsbRunSetting";
            this.tsbRunSetting.Size = new System.Drawing.Size(116, 27);
            this.tsbRunSetting.Text = "运行设置";
            // 
            // protocolAnalysis_tabPage
            // 
            this.protocolAnalysis_tabPage.Location = new System.Drawing.Point(4, 22);
            this.protocolAnalysis_tabPage.Name = "protocolAnalysis_tabPage";
            this.protocolAnalysis_tabPage.Size = new System.Drawing.Size(1000, 675);
            this.protocolAnalysis_tabPage.TabIndex = 2;
            this.protocolAnalysis_tabPage.Text = "协议解析";
            this.protocolAnalysis_tabPage.UseVisualStyleBackColor = true;
            // 
            // mainShowForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 730);
            this.Controls.Add(this.netTest_tabControl);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "mainShowForm";
            this.Text = "模拟集中器_V1.16";
            this.Shown += new System.EventHandler(this.mainShowForm_Shown);
            this.netTestMain_tabControl.ResumeLayout(false);
            this.netTestSet_tabPage.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.netTestBasicSettings_groupBox.ResumeLayout(false);
            this.netTestBasicSettings_groupBox.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxRoundTime_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMinRoundTime_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestTimeout_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxFailNumByDataUnit_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestDataUnitNumsByTask_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestTaskNums_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.netTestMaxRoundNums_numericUpDown)).EndInit();
            this.netTestLog_tabPage.ResumeLayout(false);
            this.netTestStatistics_tabPage.ResumeLayout(false);
            this.statistics_tabControl.ResumeLayout(false);
            this.round_tabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.round_dataGridView)).EndInit();
            this.node_tabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.node_dataGridView)).EndInit();
            this.picture_tabPage.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.netTest_tabControl.ResumeLayout(false);
            this.netTest_tabPage.ResumeLayout(false);
            this.gdw3762_tabPage.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TabControl netTestMain_tabControl;
        private System.Windows.Forms.TabPage netTestSet_tabPage;
        private System.Windows.Forms.TabPage netTestLog_tabPage;
        private System.Windows.Forms.TabPage netTestStatistics_tabPage;
        private System.Windows.Forms.TabControl statistics_tabControl;
        private System.Windows.Forms.TabPage round_tabPage;
        private System.Windows.Forms.TabPage node_tabPage;
        private System.Windows.Forms.TabPage picture_tabPage;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox log_richTextBox;
        private System.Windows.Forms.DataGridView round_dataGridView;
        private System.Windows.Forms.DataGridView node_dataGridView;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckedListBox netTestDataUnit_checkedListBox;
        private System.Windows.Forms.GroupBox netTestBasicSettings_groupBox;
        /// <summary>
        /// Internal rather than private, so it is visible to other types in this assembly; the
        /// whole form is passed to netTestClass.Start.
        /// </summary>
        internal System.Windows.Forms.NumericUpDown netTestMaxRoundNums_numericUpDown;
        private System.Windows.Forms.NumericUpDown netTestMinRoundTime_numericUpDown;
        private System.Windows.Forms.NumericUpDown netTestMaxRoundTime_numericUpDown;
        private System.Windows.Forms.CheckBox netTestStatisticFileEn_checkBox;
        private System.Windows.Forms.ComboBox netTestConcentratorType_comboBox;
        private System.Windows.Forms.CheckBox netTestLimitRoundTimeEn_checkBox;
        internal System.Windows.Forms.TextBox netTestHostAddress_textBox;
        internal System.Windows.Forms.CheckBox netTesthostAddress_checkBox;
        internal System.Windows.Forms.TextBox netAssocRate_textBox;
        internal System.Windows.Forms.CheckBox netAssocRate_checkBox;
        internal System.Windows.Forms.CheckBox netTestRoundNumEn_checkBox;
        private System.Windows.Forms.Button allSelectDataUnit_button;
        private System.Windows.Forms.Button cancelSelectDataUnit_button;
        private System.Windows.Forms.Button deleteDataUnit_button;
        private System.Windows.Forms.TextBox tempDataUnit_textBox;
        private System.Windows.Forms.Button addDataUnitAddress_button;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label showSelectedNum_label;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button netTestfileDirectory_button;
        private System.Windows.Forms.Button netTestSerialportSet_button;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel sendNums_toolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel recvNums_toolStripSplitButton;
        private System.Windows.Forms.ToolStripStatusLabel runStatus_toolStripStatusLabel;
        private System.Windows.Forms.GroupBox groupBox5;
        /// <summary>
        /// Internal so code outside the form can read the checked meter addresses once a test has
        /// started.
        /// </summary>
        internal System.Windows.Forms.CheckedListBox netTestMeterAddress_checkedListBox;
        private System.Windows.Forms.ToolStripStatusLabel timeShow_toolStripStatusLabel;
        private System.Windows.Forms.Button netTestloadAddress_button;
        private System.Windows.Forms.TabControl netTest_tabControl;
        private System.Windows.Forms.TabPage netTest_tabPage;
        private System.Windows.Forms.TabPage gdw3762_tabPage;
        private System.Windows.Forms.TabPage protocolAnalysis_tabPage;
        private System.Windows.Forms.Button netTestAnalysisLog_button;
        private System.Windows.Forms.Button netTestStart_button;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.CheckBox checkBox1;
        internal System.Windows.Forms.NumericUpDown netTestTaskNums_numericUpDown;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown netTestDataUnitNumsByTask_numericUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown netTestMaxFailNumByDataUnit_numericUpDown;
        private System.Windows.Forms.ComboBox netTestIAP_comboBox;
        private System.Windows.Forms.CheckBox netTestPrime_checkBox;
        private System.Windows.Forms.ComboBox netTestSwitchBaudRate_comboBox;
        private System.Windows.Forms.CheckBox netTestSwitchBaudrateEn_checkBox;
        private System.Windows.Forms.Button netTestLoadSettingFile_button;
        private System.Windows.Forms.Button netTestSaveSettingsFile_button;
        private System.Windows.Forms.NumericUpDown netTestTimeout_numericUpDown;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox netTestDataUnitFailNumEn_checkBox;
        private System.Windows.Forms.TextBox nodeRegisterTime_textBox;
        private System.Windows.Forms.CheckBox nodeRegisterEnable_checkBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox netTestPrimeNum_textBox;
        internal System.Windows.Forms.CheckBox netTestFirstRoundRst_checkBox;
        private System.Windows.Forms.CheckBox realTime_checkBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton tsbStart;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbClearCase;
        private System.Windows.Forms.ToolStripButton tsbCasesSelect;
        private System.Windows.Forms.ToolStripButton tsbCaseEdit;
        private System.Windows.Forms.ToolStripButton tsbRunSetting;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label9;

        /// <summary>
        /// Drives the clock in the status bar every second and, when its interval is shortened to
        /// 50 ms, the deferred refresh of the selected-item count.
        /// </summary>
        private System.Windows.Forms.Timer secondTimer;

        /// <summary>
        /// Set by the ItemCheck handler and cleared by secondTimer_Tick once the label has been
        /// redrawn.
        /// </summary>
        private bool updateShowSelectedNum = false;
        /// <summary>
        /// Comes from the first command-line argument; when true, Timer_Tick presses the start
        /// button without user input.
        /// </summary>
        private bool autoStart = false;
        /// <summary>
        /// True only when the form was built with the argument constructor; it decides where the
        /// settings path comes from and whether a finished test closes the process.
        /// </summary>
        bool isInvoked = false;
        /// <summary>
        /// Prefix of the selected-count label; the count is appended as a plain integer.
        /// </summary>
        private const string strInfoSelect = "已选中数据项：";

        /// <summary>
        /// Interactive start: the settings path is later taken from the saved user settings.
        /// </summary>
        public mainShowForm()
        {
            ProgramStart();
        }
        /// <summary>
        /// 监听窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainShowForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // recordLog is created only in VariableInit on Shown, so it can still be null if the
            // window closes before it was first shown.
            if (recordLog != null)
            {
                recordLog.Close(false);
            }
            // Ends the whole process, not just this window, so any other forms or threads still
            // running stop with it.
            System.Environment.Exit(System.Environment.ExitCode);
        }
        /// <summary>
        /// Scripted start. args[0] must parse as a boolean ("True"/"False") or Convert throws
        /// before the form is built; args[1], if present, is the settings file path used instead of
        /// the saved one.
        /// </summary>
        public mainShowForm(string[] args)
        {
            if (args.Length!=0)
            {
                autoStart=Convert.ToBoolean(args[0]);
            }
            if (args.Length > 1)
            {
                netTestSettingFilePath = args[1];
            }
            isInvoked = true;
            // isInvoked is set before ProgramStart, though nothing in ProgramStart reads it;
            // LoadUISettings and the activeStop handler use it later.
            ProgramStart();
            
        }
        
        /// <summary>
        /// Shared by both constructors; the designer controls must exist before addControls places
        /// the extra views into splitContainer1.
        /// </summary>
        private void ProgramStart()
        {
            InitializeComponent();
            addControls();
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainShowForm_FormClosed);
        }

        private ShowAndSave recordLog;
        LogShowAndSave.ShowForm logshow;
        private XCaseViewForm m_XCaseView;
        /// <summary>
        /// 添加控件
        /// </summary>
        private void addControls()
        {
            // Replaces the designer caption with the executable's file name, so renaming the exe
            // changes the title.
            this.Text = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // The case view fills the upper panel of the split container on the protocol-test tab;
            // Init is called after it is parented.
            m_XCaseView = new XCaseViewForm();
            m_XCaseView.Dock = DockStyle.Fill;
            m_XCaseView.Visible = true;
            m_XCaseView.Margin = new Padding(1);
            splitContainer1.Panel1.Controls.Add(m_XCaseView);
            m_XCaseView.Init();

            // The log view fills the lower panel; its arguments are passed through unchanged to
            // the LogShowAndSave library.
            logshow = new LogShowAndSave.ShowForm(LogShowAndSave.ShowForm.ShowStyle.INIT, null);
            this.splitContainer1.Panel2.Controls.Add(logshow);

            logshow.Add("CCO", null,500);
        }



        /// <summary>
        /// Initialisation is deferred to Shown so the window handle exists before timers start and
        /// before settings are loaded into the controls.
        /// </summary>
        private void mainShowForm_Shown(object sender, EventArgs e)
        {
            VariableInit();

            // One-shot timer: Timer_Tick stops it on its first tick, one second after the window
            // appears, giving the form time to finish painting before an automatic start.
            Timer aTimer = new Timer() { Interval = 1000, Enabled = true };
            aTimer.Tick += Timer_Tick;
        }
        /// <summary>
        /// Runs once: the sender is this one-shot timer and is stopped immediately so the tick
        /// cannot repeat.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            (sender as Timer).Stop();

            // Records in the log whether the form was started with arguments.
            recordLog.ShowSave(isInvoked.ToString(), "isInvoked", ShowAndSave.Option.SaveAndShow,0);

            if (autoStart)
            {
                // Calls the click handler directly, passing null sender and args, which the
                // handler does not use.
                netTestStart_button_Click(null, null);
                // The handler already re-enables the button on every path; this leaves it enabled
                // so the user can stop the automatic test.
                netTestStart_button.Enabled = true;
            }
        }


        /// <summary>
        /// 加载个性化参数
        /// </summary>
        private void LoadUISettings()
        {
            // With arguments, netTestSettingFilePath was already set by the constructor (or left
            // null when only args[0] was given); otherwise it comes from the application's user
            // settings.
            if (!isInvoked)
            {
                netTestSettingFilePath = SimulatedConcentrator.Properties.Settings.Default.netTestSettingsListPath;
            }
            
            // On failure the defaults are applied on top of whatever the partial load left in the
            // controls.
            if (!LoadSettingsFile(netTestSettingFilePath))
            {
                NetTestDefaultSettings();
                runStatus_toolStripStatusLabel.Text = "加载默认配置";
            }
            else
            {
                runStatus_toolStripStatusLabel.Text = "加载配置文件："+ netTestSettingFilePath;
            }
            // Re-applies the type-dependent enable states. Example: defaults select index 2,
            // "16标准_南网并发", so the data-items-per-task value of 4 set by the defaults is forced
            // back to 1 and disabled here.
            netTestConcentratorType_comboBox_DropDownClosed(null, null);
        }
        /// <summary>
        /// The order matters: secondTimer must exist before LoadUISettings, because checking data
        /// items during loading raises ItemCheck, whose handler calls secondTimer.Start.
        /// </summary>
        private void VariableInit()
        {

            secondTimer = new System.Windows.Forms.Timer();
            secondTimer.Tick += new System.EventHandler(this.secondTimer_Tick);
            secondTimer.Interval = 1000;
            secondTimer.Start();

            // The rich text log must exist before any test can be started, because every test
            // object receives it.
            recordLog = new ShowAndSave(log_richTextBox, null,500);

            LoadUISettings();
        }

        /// <summary>
        /// Runs every second to refresh the clock; after an ItemCheck it runs once at 50 ms and
        /// then resets itself to the one-second rate.
        /// </summary>
        private void secondTimer_Tick(object sender, EventArgs e)
        {
            this.timeShow_toolStripStatusLabel.Text = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (updateShowSelectedNum)
            {
                // ItemCheck fires before the new check state is applied, so the count is read
                // here, a tick later, when CheckedItems already reflects the change.
                this.showSelectedNum_label.Text = strInfoSelect + this.netTestDataUnit_checkedListBox.CheckedItems.Count;
                updateShowSelectedNum = false;
                secondTimer.Interval = 1000;
                secondTimer.Start();
            }
        }

        /// <summary>
        /// Instead of counting here, where the old state would be seen, the update is deferred to
        /// the next 50 ms tick; several rapid checks share one label refresh.
        /// </summary>
        private void netTestDataUnit_checkedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            updateShowSelectedNum = true;
            secondTimer.Interval = 50;
            secondTimer.Start();
        }

        /// <summary>
        /// Called both from the drop-down and directly with null arguments; it compares against the
        /// display text of the selected item, so renaming an entry in the designer list changes
        /// which types take these branches.
        /// </summary>
        private void netTestConcentratorType_comboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Only the concurrent type allows more than one data item per task.
            if (this.netTestConcentratorType_comboBox.SelectedItem.ToString() == "16标准_国网并发")
            {
                this.netTestDataUnitNumsByTask_numericUpDown.Enabled = true;
            }
            else
            {
                // Value is set before disabling, so every other type runs with exactly one data
                // item per task even if a settings file stored more.
                this.netTestDataUnitNumsByTask_numericUpDown.Value = 1;
                this.netTestDataUnitNumsByTask_numericUpDown.Enabled = false;
            }
            // The IAP module selector is meaningful only for the upgrade type and is disabled
            // otherwise, but its selection is still saved.
            if (this.netTestConcentratorType_comboBox.SelectedItem.ToString() == "16标准_国网升级")
            {
                this.netTestIAP_comboBox.Enabled = true;
            }
            else
            {
                this.netTestIAP_comboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Subscribed in the designer but has no body; the limit flag is only read when a test
        /// starts.
        /// </summary>
        private void netTestLimitRoundTimeEn_checkBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Subscribed in the designer but has no body; the flag is only read when a test starts.
        /// </summary>
        private void netTestDataUnitFailNumEn_checkBox_CheckedChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The serial-port dialog; it wraps sPort and is rebuilt on every successful settings load
        /// so it always wraps the current port object.
        /// </summary>
        UniversalForm.SerialPortSet netTestSerialPortSet;

        /// <summary>
        /// The dialog reports its result through this event; e must be a PortSet or the cast
        /// throws.
        /// </summary>
        private void netTestSerialPortSet_ReturnResult(object sender, EventArgs e)
        {
            UniversalForm.SerialPortSet.PortSet returnValue = (UniversalForm.SerialPortSet.PortSet)e;
            // The start button is enabled only after a port was confirmed, which is why the
            // designer leaves it disabled.
            if (returnValue.enable)
            {
                netTestStart_button.Enabled = true;
                if (netTestSwitchBaudrateEn_checkBox.Checked)
                {
                    // When switching is on, the combo value (9600 or 115200) replaces the baud
                    // rate chosen in the dialog.
                    netTestSerialPortSet.portSet.port.BaudRate = Int32.Parse(this.netTestSwitchBaudRate_comboBox.SelectedItem.ToString());
                }
                // Enlarges the driver receive buffer to 40960 bytes for every confirmed port.
                netTestSerialPortSet.portSet.port.ReadBufferSize = 40960;
            }
            else
            {
                netTestStart_button.Enabled = false;
            }
            UniversalForm.SerialPortSet set = (UniversalForm.SerialPortSet)sender;
            // The dialog is hidden, not closed, so the same instance and its port can be shown
            // again.
            set.Hide();
        }
        /// <summary>
        /// 载入配置文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool LoadSettingsFile(string filePath)
        {
            // Returns true only when the whole file was applied; any exception leaves the controls
            // partly updated and returns false.
            bool flag = false;
            try
            {
                // An empty or missing path is not an error: it returns false quietly and
                // LoadUISettings then falls back to defaults.
                if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                {
                    return flag;
                }
                UniversalProject.Ini mIni = new UniversalProject.Ini(filePath);
                List<UniversalProject.IniStruct> iniAllData = mIni.ReadValues();
                // A fresh port object is created on every load, so a port set up earlier through
                // the dialog is replaced here.
                sPort = new System.IO.Ports.SerialPort();
                foreach (UniversalProject.IniStruct readData in iniAllData)
                {
                    string strTemp;
                    // Sections are applied in file order; keys absent from a section leave the
                    // matching control unchanged.
                    if (readData.Section == NetTestKeyValue.section_basic)//基本项
                    {
                        //基本配置项
                        if (readData.ContainKey(NetTestKeyValue.concentratorType))
                        {
                            strTemp = readData[NetTestKeyValue.concentratorType];
                            // The index must be in 0..4 for the five concentrator types, or the
                            // combo throws and the load fails.
                            netTestConcentratorType_comboBox.SelectedIndex = Convert.ToInt32(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.roundNumEn))
                        {
                            strTemp = readData[NetTestKeyValue.roundNumEn];
                            netTestRoundNumEn_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.roundNums))
                        {
                            strTemp = readData[NetTestKeyValue.roundNums];
                            // NumericUpDown throws when the value is outside its Minimum/Maximum,
                            // here 1..100000000; the same applies to the other numeric fields
                            // below.
                            netTestMaxRoundNums_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.hostNodeEn))
                        {
                            strTemp = readData[NetTestKeyValue.hostNodeEn];
                            netTesthostAddress_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.hostNodeAddress))
                        {
                            strTemp = readData[NetTestKeyValue.hostNodeAddress];
                            netTestHostAddress_textBox.Text = strTemp;
                        }
                        if (readData.ContainKey(NetTestKeyValue.rrcEn))
                        {
                            strTemp = readData[NetTestKeyValue.rrcEn];
                            netTestPrime_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.rrcType))
                        {
                            strTemp = readData[NetTestKeyValue.rrcType];
                            // Valid indices are 0..2 for the three module choices.
                            netTestIAP_comboBox.SelectedIndex = Convert.ToInt32(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.switchBaudrateEn))
                        {
                            strTemp = readData[NetTestKeyValue.switchBaudrateEn];
                            netTestSwitchBaudrateEn_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.switchBaudrateValue))
                        {
                            strTemp = readData[NetTestKeyValue.switchBaudrateValue];
                            // Valid indices are 0 for 9600 and 1 for 115200.
                            netTestSwitchBaudRate_comboBox.SelectedIndex = Convert.ToInt32(strTemp);
                        }
                        //每个任务抄读的数据单元数
                        if (readData.ContainKey(NetTestKeyValue.taskNums))
                        {
                            strTemp = readData[NetTestKeyValue.taskNums];
                            // Range 1..500; for example a stored 600 throws, the load returns
                            // false, and the defaults are applied on top.
                            netTestTaskNums_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }
                        //每个任务抄读的数据单元条数
                        if (readData.ContainKey(NetTestKeyValue.dataUnitByTask))
                        {
                            strTemp = readData[NetTestKeyValue.dataUnitByTask];
                            // Range 1..20; for non-concurrent types LoadUISettings afterwards
                            // resets this to 1 anyway.
                            netTestDataUnitNumsByTask_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }
                        //数据单元失败的次数配置
                        if (readData.ContainKey(NetTestKeyValue.failNumByDataUnitEn))
                        {
                            strTemp = readData[NetTestKeyValue.failNumByDataUnitEn];
                            netTestDataUnitFailNumEn_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.maxFailNumByDataUnit))
                        {
                            strTemp = readData[NetTestKeyValue.maxFailNumByDataUnit];
                            // Range 1..20.
                            netTestMaxFailNumByDataUnit_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }
                        //每轮时间配置
                        if (readData.ContainKey(NetTestKeyValue.limitEveryRoundTimeEn))
                        {
                            strTemp = readData[NetTestKeyValue.limitEveryRoundTimeEn];
                            netTestLimitRoundTimeEn_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.everyRoundMaxTime))
                        {
                            strTemp = readData[NetTestKeyValue.everyRoundMaxTime];
                            // Range 2..100 with the NumericUpDown default maximum of 100; the
                            // designer sets only the minimum.
                            netTestMaxRoundTime_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.everyRoundMinTime))
                        {
                            strTemp = readData[NetTestKeyValue.everyRoundMinTime];
                            // Range 1..100.
                            netTestMinRoundTime_numericUpDown.Value = Convert.ToDecimal(strTemp);
                        }

                        //生成统计文件使能
                        if (readData.ContainKey(NetTestKeyValue.creatStatisticFile))
                        {
                            strTemp = readData[NetTestKeyValue.creatStatisticFile];
                            netTestStatisticFileEn_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        //每个任务最大超时时间配置
                        if (readData.ContainKey(NetTestKeyValue.timeoutByTask))
                        {
                            strTemp = readData[NetTestKeyValue.timeoutByTask];
                            // Range 1..1000; the value is converted to int first, so a fractional
                            // value in the file makes Convert throw.
                            netTestTimeout_numericUpDown.Value = Convert.ToInt32(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.firstRoundResetEn))
                        {
                            strTemp = readData[NetTestKeyValue.firstRoundResetEn];
                            netTestFirstRoundRst_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                        if (readData.ContainKey(NetTestKeyValue.RealTimePrintEn))
                        {
                            strTemp = readData[NetTestKeyValue.RealTimePrintEn];
                            realTime_checkBox.Checked = Convert.ToBoolean(strTemp);
                        }
                    }
                    else if (readData.Section == NetTestKeyValue.section_dataUnit)//数据项
                    {
                        // The list is replaced, not merged: only the items named in this section
                        // remain, each checked according to its stored boolean.
                        this.netTestDataUnit_checkedListBox.Items.Clear();
                        try
                        {
                            // Each key in the section is an item name and each value its checked
                            // state; an unparsable value stops the remaining items but not the
                            // rest of the load.
                            foreach (var obj in readData)
                            {
                                this.netTestDataUnit_checkedListBox.Items.Add(obj.Key, Convert.ToBoolean(obj.Value));
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        // Unlike the other places, this writes only the bare count without the
                        // prefix; the next ItemCheck refresh restores the prefixed form.
                        showSelectedNum_label.Text = this.netTestDataUnit_checkedListBox.CheckedItems.Count.ToString();
                    }
                    else if (readData.Section == NetTestKeyValue.section_meterAddress)//表地址
                    {

                        // The key is read without a ContainKey check. A stored "NULL" (written by
                        // NetTestSaveSettings when there was no list) normally names no existing
                        // file, so the address list stays unchanged.
                        netTestMeterAddressFilePath = readData[NetTestKeyValue.meterAddressListFile];
                        netTestLoadMeterAddress(netTestMeterAddressFilePath);
                    }
                    else if (readData.Section == NetTestKeyValue.section_comm)//串口配置
                    {
                        if (readData.ContainKey(NetTestKeyValue.commName))
                        {
                            // Port name and baud rate come from the file; the framing below is
                            // fixed.
                            sPort.PortName = readData[NetTestKeyValue.commName];
                        }
                        if (readData.ContainKey(NetTestKeyValue.commBaudRate))
                        {
                            strTemp = readData[NetTestKeyValue.commBaudRate];
                            sPort.BaudRate = Convert.ToInt32(strTemp);
                        }
                    }
                }

                // Framing is always even parity, 8 data bits and 1 stop bit, whatever the file
                // contains.
                sPort.Parity = System.IO.Ports.Parity.Even;
                sPort.DataBits = 8;
                sPort.StopBits = System.IO.Ports.StopBits.One;
                // The previous dialog wrapped the old port object, so it is disposed and rebuilt
                // around the new one.
                if (netTestSerialPortSet != null)
                {
                    netTestSerialPortSet.Dispose();
                }
                netTestSerialPortSet = new UniversalForm.SerialPortSet(this.sPort);
                netTestSerialPortSet.ReturnResult += netTestSerialPortSet_ReturnResult;
                // Remembers the path for the next interactive start; netTestSettingFilePath itself
                // is set by the callers, not here.
                SimulatedConcentrator.Properties.Settings.Default.netTestSettingsListPath = filePath;
                SimulatedConcentrator.Properties.Settings.Default.Save();

                flag = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return flag;
        }

        /// <summary>
        /// A missing file, or a null path, leaves the current list untouched.
        /// </summary>
        private void netTestLoadMeterAddress(string _path)
        {
            if (!System.IO.File.Exists(_path))
            {
                return;
            }
            string[] addressData = UniversalProject.UsefullFuncClass.ReadAddressFromFile(_path);
            netTestMeterAddress_checkedListBox.Items.Clear();
            foreach (var address in addressData)
            {
                // Every loaded address starts checked, and the list is cleared first, so loading
                // never merges two address files.
                netTestMeterAddress_checkedListBox.Items.Add(address, true);
            }
        }

        /// <summary>
        /// Last address-list path; it becomes the dialog's starting point and is written into saved
        /// settings.
        /// </summary>
        string netTestMeterAddressFilePath;
        /// <summary>
        /// Path of the settings file in use; the test object receives it in Start and
        /// CreatPathFunction writes the log directory into it.
        /// </summary>
        string netTestSettingFilePath;

        private void netTestLoadSettingFile_button_Click(object sender, EventArgs e)
        {
            // The dialog starts in the program folder; a cancelled dialog leaves everything as it
            // was.
            string path = UniversalProject.DialogFilePath.ReturnOpenPath(UniversalProject.DialogFilePath.ExtensionType.TXT, Application.StartupPath, true);
            if (!string.IsNullOrEmpty(path))
            {
                if (!LoadSettingsFile(path))
                {
                    MessageBox.Show("配置文件读取失败");
                }
                else
                {
                    // Stored only after a successful load, so a failed load keeps the previous
                    // path in use.
                    netTestSettingFilePath = path;
                    runStatus_toolStripStatusLabel.Text = "加载配置文件：" + path;
                }
            }
        }

        private void netTestloadAddress_button_Click(object sender, EventArgs e)
        {
            // The result overwrites the remembered path even when it does not name an existing
            // file, in which case the list itself stays as it was.
            netTestMeterAddressFilePath = UniversalProject.DialogFilePath.ReturnOpenPath(UniversalProject.DialogFilePath.ExtensionType.TXT, netTestMeterAddressFilePath, true);

            netTestLoadMeterAddress(netTestMeterAddressFilePath);
        }

        private void netTestSerialportSet_button_Click(object sender, EventArgs e)
        {
            // Created lazily when no settings file has been loaded; LoadSettingsFile otherwise
            // already built both the port and the dialog.
            if (netTestSerialPortSet == null)
            {
                if (sPort == null)
                {
                    sPort = new System.IO.Ports.SerialPort();
                }
                netTestSerialPortSet = new UniversalForm.SerialPortSet(this.sPort);
                netTestSerialPortSet.ReturnResult += netTestSerialPortSet_ReturnResult;
            }
            // Modal; the chosen settings arrive through netTestSerialPortSet_ReturnResult, which
            // also hides the dialog.
            netTestSerialPortSet.ShowDialog();
        }


        /// <summary>
        /// The running test; null when idle, and its presence together with the button text decides
        /// whether a click starts or stops.
        /// </summary>
        NetTest netTestClass;
        System.IO.Ports.SerialPort sPort;
        /// <summary>
        /// Toggles on the button text: "开始测试" starts a test and sets it to "停止测试", anything else
        /// stops the current one. The button is disabled during the work to prevent a second click
        /// re-entering, and re-enabled on every exit path.
        /// </summary>
        private void netTestStart_button_Click(object sender, EventArgs e)
        {
            netTestStart_button.Enabled = false;
            try
            {
                if (netTestStart_button.Text == "开始测试")
                {
                    string strConcentratorType = netTestConcentratorType_comboBox.SelectedItem.ToString();

                    // The previous run's log is cleared before the checks, so it is lost even if
                    // the start is then refused.
                    log_richTextBox.Clear();
                    if (netTestMeterAddress_checkedListBox.CheckedItems.Count<1)
                    {
                        MessageBox.Show("需要载入表地址");
                        netTestStart_button.Enabled = true;
                        return;
                    }
                    if (netTestDataUnit_checkedListBox.CheckedItems.Count < 1)
                    {
                        MessageBox.Show("至少选择一个数据单元");
                        netTestStart_button.Enabled = true;
                        return;
                    }

                    // Only a warning: the start continues, and CreatPathFunction then asks the
                    // user to save a new settings file.
                    if (!System.IO.File.Exists(netTestSettingFilePath))
                    {
                        MessageBox.Show("配置文件不存在，请检查传入的配置文件路径。");
                    }

                    if (!CreatPathFunction())
                    {
                        netTestStart_button.Enabled = true;
                        return;
                    }

                    // The node grid is rebuilt per run because the upgrade type uses different
                    // columns from the reading types.
                    node_dataGridView.Columns.Clear();
                    if (strConcentratorType == "16标准_国网升级")
                    {
                        MeterIAP.SetMeterIapInfo(node_dataGridView);
                    }
                    else
                    {
                        if (strConcentratorType!= "13标准_国网路由")
                        {
                            // The routing type takes no per-task timeout; every other reading type
                            // passes the timeout in seconds.
                            NetTest.SetTaskInfo((int)netTestTimeout_numericUpDown.Value);
                        }
                        // Round limits are passed in minutes together with the number of checked
                        // data items.
                        NetTest.SetRoundInfo(netTestLimitRoundTimeEn_checkBox.Checked, (int)netTestMinRoundTime_numericUpDown.Value, (int)netTestMaxRoundTime_numericUpDown.Value, round_dataGridView, netTestDataUnit_checkedListBox.CheckedItems.Count);
                        // The key-meter count is parsed from free text, so a non-numeric entry
                        // throws and the catch block aborts the start.
                        NetTest.SetMeterInfo(netTestDataUnit_checkedListBox, (int)netTestMaxFailNumByDataUnit_numericUpDown.Value, (int)netTestDataUnitNumsByTask_numericUpDown.Value, node_dataGridView, netTestDataUnitFailNumEn_checkBox.Checked, netTestPrime_checkBox.Checked, Convert.ToInt32(netTestPrimeNum_textBox.Text));
                    }

                    // Each type gets its own test class on the port from the dialog; if no dialog
                    // exists yet, the null access throws and the catch below reports it.
                    if (strConcentratorType == "16标准_国网并发")
                    {
                        netTestClass = new NetTest_GDW_SIMU(netTestSerialPortSet.portSet.port, recordLog);
                    }
                    else if (strConcentratorType == "16标准_南网并发")
                    {
                        // These forced values are written after SetMeterInfo has already read the
                        // controls; DropDownClosed normally has them at 1 for this type already.
                        netTestDataUnitNumsByTask_numericUpDown.Value = 1;
                        netTestClass = new NetTest_NDW(netTestSerialPortSet.portSet.port, recordLog);
                    }
                    else if (strConcentratorType == "13标准_国网路由")
                    {
                        netTestDataUnitNumsByTask_numericUpDown.Value = 1;
                        netTestDataUnitFailNumEn_checkBox.Checked = false;
                        netTestClass = new NetTest_GDW_Route(netTestSerialPortSet.portSet.port, recordLog);
                    }
                    else if (strConcentratorType == "16标准_国网升级")
                    {
                        // The upgrade asks for a BIN image each time; a cancelled or missing file
                        // aborts the start with the button re-enabled.
                        string filePath = UniversalProject.DialogFilePath.ReturnOpenPath(UniversalProject.DialogFilePath.ExtensionType.BIN, Application.StartupPath, true);
                        if (System.IO.File.Exists(filePath))
                        {
                            recordLog.ShowSave(filePath, "IAP file path", ShowAndSave.Option.ERROR, 0);
                            // The round-time maximum is reused here as a parameter of the upgrade
                            // test.
                            netTestClass = new NetTest_IAP(netTestSerialPortSet.portSet.port, recordLog, filePath, netTestIAP_comboBox.SelectedItem.ToString(), (int)netTestMaxRoundTime_numericUpDown.Value);
                        }
                        else
                        {
                            this.netTestStart_button.Enabled = true;
                            return;
                        }
                    }
                    else if (strConcentratorType == "13标准_国网点抄")
                    {
                        netTestDataUnitNumsByTask_numericUpDown.Value = 1;
                        netTestTaskNums_numericUpDown.Value = 1;
                        netTestClass = new NetTest_GDW_READ(netTestSerialPortSet.portSet.port, recordLog);
                    }
                    // activeStop lets the test object end itself; the form then resets as if the
                    // user had pressed stop.
                    netTestClass.activeStop += netTestClass_activeStop;
                    // Start receives the form and the settings path; on false the object is
                    // dropped and the button keeps its start text.
                    if (netTestClass.Start(this, netTestSettingFilePath))
                    {
                        this.netTestStart_button.Text = "停止测试";
                    }
                    else
                    {
                        netTestClass = null;
                    }
                }
                else
                {
                    // If Stop returns false the test keeps running and the button stays in its
                    // stop state, so the user can try again.
                    if (netTestClass.Stop(false))
                    {
                        netTestClass = null;
                        netTestStart_button.Text = "开始测试";
                        this.netTestBasicSettings_groupBox.Enabled = true;
                    }
                }
                this.netTestStart_button.Enabled = true;
            }
            catch (Exception ex)
            {
                // Joins message, inner exception, source, stack trace and target site into one box
                // so the failing call can be traced.
                string message = string.Format("Msg:{0};Inr:{1};Src:{2};Stc:{3};Tag:{4}.", ex.Message, ex.InnerException, ex.Source, ex.StackTrace, ex.TargetSite);

                MessageBox.Show(message, "Err");
                // Any failure leaves the form idle, so the next click tries a fresh start.
                netTestClass = null;
                netTestStart_button.Enabled = true;
            }
        }


        private void netTestClass_activeStop(object sender, EventArgs e)
        {
            // Invoke runs the body on the form's UI thread, so the event may be raised from any
            // thread, and the caller waits until the form has been updated.
            this.Invoke(new MethodInvoker(delegate()
            {
                netTestStart_button.Text = "开始测试";
                this.netTestBasicSettings_groupBox.Enabled = true;
                if (isInvoked)
                {
                    // A form launched with arguments runs one test and then ends the process
                    // through the same path as closing the window.
                    MainShowForm_FormClosed(null, null);
                }
            }));
        }

        /// <summary>
        /// 创建输出文件目录
        /// </summary>
        /// <returns></returns>
        private bool CreatPathFunction()
        {
            // Always returns true; the flag exists only to match the caller's check.
            bool flag = false;
            if (!System.IO.File.Exists(netTestSettingFilePath))
            {
                // Without a settings file a save dialog is shown first; the log location is
                // written into whichever file that produces.
                NetTestSaveSettings();
            }
            UniversalProject.Ini mIni = new UniversalProject.Ini(netTestSettingFilePath);
            // Plain string concatenation after the settings directory, so any path separator must
            // come from NetTest.directoryName.
            mIni.Write(NetTestKeyValue.section_LogFile, NetTestKeyValue.logFile, Path.GetDirectoryName(this.netTestSettingFilePath) + NetTest.directoryName);
            flag = true;
            return flag;
        }

        /// <summary>
        /// Subscribed in the designer but has no body, so the button does nothing.
        /// </summary>
        private void netTestAnalysisLog_button_Click(object sender, EventArgs e)
        {

        }

        private void netTestSaveSettingsFile_Click(object sender, EventArgs e)
        {
            NetTestSaveSettings();
        }
        /// <summary>
        /// Always asks for a target path; cancelling the dialog writes nothing and keeps the
        /// current settings path.
        /// </summary>
        private void NetTestSaveSettings()
        {
            UniversalProject.Ini mIni;

            string pathTemp;
            if (!string.IsNullOrEmpty(netTestSettingFilePath))
            {
                // The dialog opens beside the current settings file, or in the program folder when
                // none is set yet.
                pathTemp = Path.GetDirectoryName(netTestSettingFilePath);
            }
            else
            {
                pathTemp = Application.StartupPath;
            }

            string path = UniversalProject.DialogFilePath.ReturnSavePath(UniversalProject.DialogFilePath.ExtensionType.TXT, pathTemp, true);
            if (!string.IsNullOrEmpty(path))
            {
                mIni = new UniversalProject.Ini(path);
                //基本配置项
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.concentratorType, netTestConcentratorType_comboBox.SelectedIndex.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.roundNumEn, netTestRoundNumEn_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.roundNums, netTestMaxRoundNums_numericUpDown.Value.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.hostNodeEn, netTesthostAddress_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.hostNodeAddress, this.netTestHostAddress_textBox.Text);
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.rrcEn, netTestPrime_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.rrcType, netTestIAP_comboBox.SelectedIndex.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.switchBaudrateEn, netTestSwitchBaudrateEn_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.switchBaudrateValue, netTestSwitchBaudRate_comboBox.SelectedIndex.ToString());
                //每个任务抄读的数据单元数
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.taskNums, this.netTestTaskNums_numericUpDown.Value.ToString());
                //每个任务抄读的数据单元条数
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.dataUnitByTask, this.netTestDataUnitNumsByTask_numericUpDown.Value.ToString());
                //数据单元失败的次数配置
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.failNumByDataUnitEn, netTestDataUnitFailNumEn_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.maxFailNumByDataUnit, this.netTestMaxFailNumByDataUnit_numericUpDown.Value.ToString());
                //每个任务最大超时时间配置
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.timeoutByTask, this.netTestTimeout_numericUpDown.Value.ToString());
                //每轮时间配置
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.limitEveryRoundTimeEn, netTestLimitRoundTimeEn_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.everyRoundMinTime, this.netTestMinRoundTime_numericUpDown.Value.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.everyRoundMaxTime, this.netTestMaxRoundTime_numericUpDown.Value.ToString());
                //生成统计文件使能
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.creatStatisticFile, netTestStatisticFileEn_checkBox.Checked.ToString());


                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.RealTimePrintEn, realTime_checkBox.Checked.ToString());
                mIni.Write(NetTestKeyValue.section_basic, NetTestKeyValue.firstRoundResetEn, netTestFirstRoundRst_checkBox.Checked.ToString());

                // The comm section is written only when a port has been set up; otherwise the file
                // keeps no port name and baud rate.
                if (netTestSerialPortSet != null && netTestSerialPortSet.portSet != null && netTestSerialPortSet.portSet.port != null)
                {
                    mIni.Write(NetTestKeyValue.section_comm, NetTestKeyValue.commName, netTestSerialPortSet.portSet.port.PortName);
                    mIni.Write(NetTestKeyValue.section_comm, NetTestKeyValue.commBaudRate, netTestSerialPortSet.portSet.port.BaudRate.ToString());
                }

                // Every data item is written as its own key with its checked state, built-in and
                // custom alike, so the list is restored exactly on load.
                for (int i = 0; i < this.netTestDataUnit_checkedListBox.Items.Count; i++)
                {
                    string strState = this.netTestDataUnit_checkedListBox.GetItemChecked(i).ToString();
                    mIni.Write(NetTestKeyValue.section_dataUnit, this.netTestDataUnit_checkedListBox.Items[i].ToString(), strState);
                }

                if (!string.IsNullOrEmpty(netTestMeterAddressFilePath) && System.IO.File.Exists(netTestMeterAddressFilePath))
                {
                    mIni.Write(NetTestKeyValue.section_meterAddress, NetTestKeyValue.meterAddressListFile, this.netTestMeterAddressFilePath);
                }
                else
                {
                    // "NULL" marks that no valid address file was loaded; the loader then normally
                    // finds no such file and skips it.
                    mIni.Write(NetTestKeyValue.section_meterAddress, NetTestKeyValue.meterAddressListFile, "NULL");
                }

                // The new file becomes both the remembered path for the next session and the one
                // used by the next test.
                SimulatedConcentrator.Properties.Settings.Default.netTestSettingsListPath = path;
                SimulatedConcentrator.Properties.Settings.Default.Save();

                netTestSettingFilePath = path;
            }
        }

        /// <summary>
        /// 打开存储文件的目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void netTestfileDirectory_button_Click(object sender, EventArgs e)
        {
            // Opens Explorer with the log file selected; the path is NetTest.filePath plus ".txt",
            // so nothing is highlighted before a test has set a file name.
            System.Diagnostics.Process.Start("Explorer.exe", "/select," + NetTest.filePath + ".txt"); 
        }
        /// <summary>
        /// 设置配置文件。无配置文件时的默认值
        /// </summary>
        private void NetTestDefaultSettings()
        {
            // Index 2 is the third entry, "16标准_南网并发"; LoadUISettings then forces data items per
            // task to 1 for it.
            netTestConcentratorType_comboBox.SelectedIndex = 2;

            netTestRoundNumEn_checkBox.Checked = false;
            netTestMaxRoundNums_numericUpDown.Value = 1;

            netTesthostAddress_checkBox.Checked = true;
            netTestHostAddress_textBox.Text = "1234567890";
            netTestPrime_checkBox.Checked = false;

            // Index 1 is the second module choice; index 0 of the baud combo is 9600.
            netTestIAP_comboBox.SelectedIndex = 1;
            netTestSwitchBaudrateEn_checkBox.Checked = false;
            netTestSwitchBaudRate_comboBox.SelectedIndex = 0;
            //每个任务抄读的数据单元数
            netTestTaskNums_numericUpDown.Value = 4;
            //每个任务抄读的数据单元条数
            netTestDataUnitNumsByTask_numericUpDown.Value = 4;
            //数据单元失败的次数配置
            netTestDataUnitFailNumEn_checkBox.Checked = true;
            netTestMaxFailNumByDataUnit_numericUpDown.Value = 1;
            //每轮时间配置
            netTestLimitRoundTimeEn_checkBox.Checked = true;
            netTestMinRoundTime_numericUpDown.Value = 1;
            // Within the 2..100 range the round-time maximum allows.
            netTestMaxRoundTime_numericUpDown.Value = 60;
            //生成统计文件使能
            netTestStatisticFileEn_checkBox.Checked = true;
            //每个任务最大超时时间配置
            netTestTimeout_numericUpDown.Value = 60;
            // Appends without clearing, then checks the first ten; with an empty list that gives
            // 41 items, 10 of them checked, and a label count of 10.
            netTestDataUnit_checkedListBox.Items.AddRange(netTestDataUnitDefault);
            for (int i = 0; i < 10; i++)
            {
                // Each check raises ItemCheck, which also schedules the timer refresh of the
                // label.
                netTestDataUnit_checkedListBox.SetItemCheckState(i, CheckState.Checked);
            }
            // Set directly because this runs during startup; after the loop the checks are
            // applied, so the count is current.
            showSelectedNum_label.Text = strInfoSelect + this.netTestDataUnit_checkedListBox.CheckedItems.Count;
        }
        /// <summary>
        /// The built-in data items; deleteDataUnit_button_Click compares against this list to
        /// refuse deleting them, so only user-added items can be removed.
        /// </summary>
        private static string[] netTestDataUnitDefault =
        {"DT645_00000000","DT645_00000001","DT645_00000002","DT645_00000003","DT645_00000004","DT645_00000005","DT645_00000006","DT645_00000007","DT645_00000008","DT645_00000009","DT645_0000000A",
             "DT645_0000000B","DT645_0000000C","DT645_00000100","DT645_00000101","DT645_00000102","DT645_00000103","DT645_00000104","DT645_00000105","DT645_00000106","DT645_00000107","DT645_00000108",
             "DT645_00000109","DT645_0000010A","DT645_0000010B","DT645_0000010C","DT645_00000200","DT645_00000201","DT645_00000202","DT645_00000203","DT645_00000204","DT645_00000205","DT645_00000206",
             "DT645_00000207","DT645_00000208","DT645_00000209","DT645_0000020A","DT645_0000020B","DT645_0000020C","DT698_1","DT698_2"};
        /// <summary>
        /// Section and key names shared by loading and saving; changing a string here makes
        /// existing settings files unreadable for that entry. meterAddressListFile and logFile have
        /// the same text but live in different sections.
        /// </summary>
        private struct NetTestKeyValue
        {
            internal const string section_basic = "基本项";
            internal const string concentratorType = "集中器版本";
            internal const string roundNumEn = "轮数限制使能";
            internal const string roundNums = "测试轮数";
            internal const string hostNodeAddress = "主节点地址";
            internal const string hostNodeEn = "主节点地址使能";
            internal const string rrcEn = "RRC使能";
            internal const string rrcType = "RRC类型";
            internal const string switchBaudrateEn = "切换波特率使能";
            internal const string switchBaudrateValue = "切换波特率的值";
            internal const string taskNums = "最大任务数";
            internal const string dataUnitByTask = "单任务数据项数";
            internal const string failNumByDataUnitEn = "数据项失败次数使能";
            internal const string maxFailNumByDataUnit = "数据项失败次数";
            internal const string limitEveryRoundTimeEn = "限制每轮时间使能";
            internal const string everyRoundMaxTime = "每轮最大时间";
            internal const string everyRoundMinTime = "每轮最小时间";
            internal const string firstRoundResetEn = "第一轮复位";
            internal const string RealTimePrintEn = "实时打印";
            internal const string creatStatisticFile = "生成统计文件使能";

            internal const string section_dataUnit = "抄表数据项";

            internal const string section_meterAddress = "表地址";
            internal const string meterAddressListFile = "文件存储路径";
            internal const string timeoutByTask = "单任务超时时间";

            internal const string section_LogFile = "日志文件";
            internal const string logFile = "文件存储路径";

            internal const string section_comm = "串口配置";
            internal const string commName = "串口名称";
            internal const string commBaudRate = "串口波特率";
        }

        private void deleteDataUnit_button_Click(object sender, EventArgs e)
        {
            // Checked items are copied into an array first, because removing items while
            // enumerating CheckedItems would change the collection being walked.
            string[] strTemps = new string[this.netTestDataUnit_checkedListBox.CheckedItems.Count];
            netTestDataUnit_checkedListBox.CheckedItems.CopyTo(strTemps, 0);
            foreach (var strTemp in strTemps)
            {
                // Linear search in the built-in list; a checked built-in item is silently kept.
                bool isCustom = true;
                for (int i = 0; i < netTestDataUnitDefault.Length; i++)
                {
                    if (strTemp == netTestDataUnitDefault[i])
                    {
                        isCustom = false;
                        break;
                    }
                }
                if (isCustom)
                {
                    netTestDataUnit_checkedListBox.Items.Remove(strTemp);
                }
            }
        }

        /// <summary>
        /// Each SetItemChecked raises ItemCheck, so the count label catches up on the next short
        /// timer tick.
        /// </summary>
        private void allSelectDataUnit_button_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < netTestDataUnit_checkedListBox.Items.Count; i++)
            {
                this.netTestDataUnit_checkedListBox.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// Clears every check rather than inverting them.
        /// </summary>
        private void cancelSelectDataUnit_button_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < netTestDataUnit_checkedListBox.Items.Count; i++)
            {
                this.netTestDataUnit_checkedListBox.SetItemChecked(i, false);
            }
        }

        private void addDataUnitAddress_button_Click(object sender, EventArgs e)
        {
            // The box is upper-cased in place, so "dt645_x" is shown and stored as "DT645_X".
            tempDataUnit_textBox.Text = tempDataUnit_textBox.Text.ToUpper();
            // Contains, not StartsWith: any text holding either marker is accepted, and anything
            // else is ignored without a message.
            if (tempDataUnit_textBox.Text.Contains("DT645_")||tempDataUnit_textBox.Text.Contains("JQ97_"))
            {
                // Duplicates are detected by exact string match after upper-casing.
                if (!netTestDataUnit_checkedListBox.Items.Contains(tempDataUnit_textBox.Text))
                {
                    netTestDataUnit_checkedListBox.Items.Add(tempDataUnit_textBox.Text, true);
                }
                else
                {
                    MessageBox.Show("添加的项已存在");
                }
            }
        }

        /// <summary>
        /// Pushes the flag into both static printers; it also runs when loading settings changes
        /// the check box, but not when the stored value matches the current state.
        /// </summary>
        private void realTime_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            NetTest.SetRealTimePrint(realTime_checkBox.Checked);
            MeterOfConcentrator.SetRealTimePrint(realTime_checkBox.Checked);
        }
        
}
}

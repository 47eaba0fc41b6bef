/*
 * Tracks one round of a simulated concentrator: counts of sent and received messages, meters
 * finishing their day freeze and event reports, and the times at which 50% to 98% of meters were
 * done, mirrored into one row of a shared DataGridView and a matching spreadsheet row.
 * CreatRoundStaticDGV must run first to set the time limits and build the twelve columns, then
 * CreatExcelTitle to create the sheet; only then can a round be constructed. Grid writes are
 * marshalled to the UI thread through Invoke. A one-shot timer and RoundFinish together decide
 * when the round ends, which is announced through TheEndTime.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using LogShowAndSave;
using BLL;

namespace SimulatedConcentrator
{
    /// <summary>
    /// Instance state covers one round, while the grid, sheet, header titles and time limits are
    /// static and shared, so every round adds its own row to the same grid and the same sheet.
    /// </summary>
    public class RoundOfConcentrator
    {
        #region 成员变量
        /// <summary>
        /// 窗口显示统计数据
        /// </summary>
        static DataGridView statisticShow;
        /// <summary>
        /// 窗口显示此轮表格行对象
        /// </summary>
        DataGridViewRow statisticShowRow;
        /// <summary>
        /// 表格数据库对象
        /// </summary>
        static MyExcel roundSheet;
        /// <summary>
        /// 是否限制时间
        /// </summary>
        static bool isLimitTime;
        /// <summary>
        /// 最小时间间隔 min * 60 * 1000
        /// </summary>
        static int minTimeInterval;
        /// <summary>
        /// 最大时间间隔 min * 60 * 1000
        /// </summary>
        static int maxTimeInterval;
        /// <summary>
        /// 编写软件支持配置的每个电表数据单元数目
        /// </summary>
        static int dataUnitNumsOfEveryMeter;
        /// <summary>
        /// 轮次编号
        /// </summary>
        int roundNum;
        /// <summary>
        /// 耗时节点
        /// </summary>
        RoundConsumeTimeStep roundStep;
        /// <summary>
        /// 倒计时到最大时间
        /// </summary>
        public System.Timers.Timer CountDownTimer;
        /// <summary>
        /// 日志记录引用
        /// </summary>
        LogShowAndSave.ShowAndSave logrecord;
        /// <summary>
        /// 在轮次结束时间段内报文还未收到,规约再没必要继续的时候标志
        /// </summary>
        bool isTimeOver;
        /// <summary>
        /// 当前轮次日冻结结束标志
        /// </summary>
        bool isDayFreezeOver;
        /// <summary>
        /// 所有报文发送完成标志
        /// </summary>
        bool isSendNumRunOut;
        /// <summary>
        /// 当前轮次完成标志
        /// </summary>
        bool isFinishRound;
        /// <summary>
        /// 电表日冻结完成数目
        /// </summary>
        int meterOfDayfreezeFinish;
        /// <summary>
        /// 电表日冻结完成比率
        /// </summary>
        double dayFinishRate;
        /// <summary>
        /// 完成50％耗时
        /// </summary>
        TimeSpan roundConsumeTime50;
        /// <summary>
        /// 完成60％耗时
        /// </summary>
        TimeSpan roundConsumeTime60;
        /// <summary>
        /// 完成70％耗时
        /// </summary>
        TimeSpan roundConsumeTime70;
        /// <summary>
        /// 完成80％耗时
        /// </summary>
        TimeSpan roundConsumeTime80;
        /// <summary>
        /// 完成90％耗时
        /// </summary>
        TimeSpan roundConsumeTime90;
        /// <summary>
        /// 完成95％耗时
        /// </summary>
        TimeSpan roundConsumeTime95;
        /// <summary>
        /// 完成98％耗时
        /// </summary>
        TimeSpan roundConsumeTime98;
        /// <summary>
        /// 开始时间
        /// </summary>
        DateTime startTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        DateTime endTime;
        /// <summary>
        /// 距离开始的最后通信时间
        /// </summary>
        TimeSpan lastCommunicationTime;
        /// <summary>
        /// 本轮到目前为止耗时时间
        /// </summary>
        TimeSpan roundConsumeTime;
        /// <summary>
        /// 当前成功接收比率
        /// </summary>
        double successRate;
        /// <summary>
        /// 已发送数目
        /// </summary>
        int sendNum;
        /// <summary>
        /// 已接收数目
        /// </summary>
        int recvNum;
        /// <summary>
        /// 平均耗时
        /// </summary>
        double avgTime;
        /// <summary>
        /// 总设备数目
        /// </summary>
        int meterCount;
        /// <summary>
        /// 事件上报次数
        /// </summary>
        int eventCounter;
        /// <summary>
        /// 总通信时间
        /// </summary>
        TimeSpan allTime;
        /// <summary>
        /// 主程序界面表格主要信息名称
        /// </summary>
        public const string sheetName = "Round";
        /// <summary>
        /// 表格标题
        /// </summary>
        static string[] title;
        /// <summary>
        /// 本轮表格数据
        /// </summary>
        string[] excelData;
        /// <summary>
        /// 表格路径
        /// </summary>
        static string excelPath;
        /// <summary>
        /// 接收统计锁
        /// </summary>
        readonly object lockIncrement = new object();
        /// <summary>
        /// 轮次改变时间触发函数
        /// </summary>
        public event EventHandler TheEndTime;
        #endregion

        #region 结构体标题定义
        /// <summary>
        /// 创建DataGridView可供配置的属性对象
        /// </summary>
        struct DataGridViewCreatColumnType
        {
            /// <summary>
            /// 列序号
            /// </summary>
            private int index;
            /// <summary>
            /// 列名称
            /// </summary>
            private string name;
            /// <summary>
            /// 列单元格长度
            /// </summary>
            private int columnLength;
            /// <summary>
            /// 列分隔长度
            /// </summary>
            private int dividerWith;
            /// <summary>
            /// 冻结标志
            /// </summary>
            private bool isFrozen;
            /// <summary>
            /// 只读标志
            /// </summary>
            private bool isReadOnly;

            /// <summary>
            /// 构造函数
            /// </summary>
            public DataGridViewCreatColumnType(int _serialNum, string _name, int _columnLength, int _dividerWith = 0, bool _isFrozen = false, bool _isReadOnly = true)
            {
                name = _name;
                columnLength = _columnLength;
                dividerWith = _dividerWith;
                isFrozen = _isFrozen;
                isReadOnly = _isReadOnly;
                // Index is both the column's position in the grid and the slot the column uses in
                // the title and excelData arrays, which keeps cells and spreadsheet values lined
                // up.
                index = _serialNum;
            }

            /// <summary>
            /// 属性访问器
            /// </summary>
            public int Index { get { return index; } }
            /// <summary>
            /// Name is the header text; UpdateRowInfoWhenMeterFinishDayfreeze passes the
            /// round-number column's Name as the key column when updating the spreadsheet row.
            /// </summary>
            public string Name { get { return name; } }
            public int ColumnLength { get { return columnLength; } }
            public int DividerWith { get { return dividerWith; } }
            public bool IsFrozen { get { return isFrozen; } }
            public bool IsReadOnly { get { return isReadOnly; } }
        }

        /// <summary>
        /// 轮次展示信息对象定义
        /// </summary>
        struct RoundShowInfo
        {
            /// <summary>
            /// These static descriptors hold default values (Index 0, Name null) until
            /// CreatRoundStaticDGV assigns them, and every round shares them, so all cell lookups
            /// depend on that call having run.
            /// </summary>
            internal static DataGridViewCreatColumnType roundNum;
            internal static DataGridViewCreatColumnType dayFinishRate;
            internal static DataGridViewCreatColumnType startTime;
            internal static DataGridViewCreatColumnType roundConsumeTime;
            internal static DataGridViewCreatColumnType successRate;
            internal static DataGridViewCreatColumnType sendNum;
            internal static DataGridViewCreatColumnType recvNum;
            internal static DataGridViewCreatColumnType avgTime;
            internal static DataGridViewCreatColumnType avgTime_comm;
            internal static DataGridViewCreatColumnType lastCommunicationTime;
            internal static DataGridViewCreatColumnType eventCounter;
            internal static DataGridViewCreatColumnType all_lvl;
           
        }
      
        #endregion

        #region 内部类定义
        /// <summary>
        /// 耗时节点定义
        /// </summary>
        enum RoundConsumeTimeStep
        {
            /// <summary>
            /// The constructor starts at Step50 and UpdateRoundTotalStatistic advances one step per
            /// passed threshold; None is reached only after the 98% time is captured, which stops
            /// further captures.
            /// </summary>
            None,
            Step50,
            Step60,
            Step70,
            Step80,
            Step90,
            Step95,
            Step98,
        }
        #endregion

        #region 委托定义
        /// <summary>
        /// Both delegates let the grid methods re-invoke themselves on the thread that owns the
        /// DataGridView when they are called from another thread.
        /// </summary>
        private delegate void CreatDataGridViewRow(int _num, string _sTime);
        private delegate void UpdateDataGridViewRow(DataGridViewRow _row);
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_roundNum">轮次编号</param>
        /// <param name="_startTime">开始时间</param>
        /// <param name="_meterCount">电表数目</param>
        /// <param name="_logrecord">共享变量</param>
        public RoundOfConcentrator(int _roundNum, DateTime _startTime, int _meterCount, ShowAndSave _logrecord)
        {
            // Each round owns its own timer; AutoReset is off so it fires once per Start, and
            // RoundFinish decides whether to re-arm it for the remaining span up to the maximum.
            CountDownTimer = new System.Timers.Timer();
            CountDownTimer.Elapsed += new System.Timers.ElapsedEventHandler(CountDownTimer_Elapsed);
            CountDownTimer.AutoReset = false;
            // minTimeInterval is static and set in milliseconds by CreatRoundStaticDGV, which
            // therefore has to run before any round is created; the countdown runs from
            // construction, not from _startTime.
            CountDownTimer.Interval = minTimeInterval;
            CountDownTimer.Start();
            isTimeOver = false;

            roundNum = _roundNum;
            startTime = _startTime;
            meterCount = _meterCount;
            // Starting at Step50 means the first milestone captured is the 50% completion time.
            roundStep = RoundConsumeTimeStep.Step50;
            meterOfDayfreezeFinish = 0;
            sendNum = 0;
            recvNum = 0;
            successRate = 0;
            eventCounter = 0;
            allTime = new System.TimeSpan(0);
            isDayFreezeOver = false;
            isFinishRound = false;
            isSendNumRunOut = false;

            // Adding the row needs StatisticShow and roundSheet, so CreatRoundStaticDGV and
            // CreatExcelTitle must both have been called; the start time is formatted with
            // milliseconds after a space, and the same string goes to the grid and the sheet.
            CreatStatisticAtTheBegin(roundNum, startTime.ToString("yyyy-MM-dd HH:mm:ss fff"));
            logrecord = _logrecord;
            // All_lvl starts at zero here and grows through UpdateLvl.
            All_lvl = 0;
        }
        #endregion

        #region 委托函数
        /// <summary>
        /// 创建当前编号的轮次行统计
        /// </summary>
        /// <param name="_num"></param>
        /// <param name="_sTime"></param>
        private void CreatStatisticAtTheBegin(int _num, string _sTime)
        {
            // Invoke is synchronous, so a worker-thread caller waits until the UI thread has added
            // the row and inserted the spreadsheet row.
            if (StatisticShow.InvokeRequired)
            {
                CreatDataGridViewRow CreatRow = new CreatDataGridViewRow(CreatStatisticAtTheBegin);
                StatisticShow.Invoke(CreatRow, new object[] {  _num, _sTime});
            }
            else
            {
                //第一行
                object[] firstLine = new object[StatisticShow.ColumnCount];
                // Only the round number and start time are filled now; the other cells stay null
                // until the first statistics update.
                firstLine[RoundShowInfo.roundNum.Index] = _num;
                firstLine[RoundShowInfo.startTime.Index] = _sTime;
                // The row is added first and then looked up again by round number, so
                // statisticShowRow refers to the grid's own row, the first one carrying this round
                // number.
                StatisticShow.Rows.Add(firstLine);
                //存储本行对象
                statisticShowRow = ReturnRowByColumnValue(RoundShowInfo.roundNum.Index, _num);
                //创建表格数据
                excelData = new string[firstLine.Length];
                excelData[RoundShowInfo.roundNum.Index] = _num.ToString();
                excelData[RoundShowInfo.startTime.Index] = _sTime;
                // Starting at 2 relies on roundNum and startTime being columns 0 and 1, as fixed
                // by the serial order in CreatRoundStaticDGV; every later slot gets an underscore
                // placeholder until statistics arrive.
                for (int i = 2; i < excelData.Length; i++)
                {
                    excelData[i] = "_";
                }
                // The round's spreadsheet row is inserted once here; later changes go through
                // updateRowToExcel keyed by the round number.
                roundSheet.insertRowToExcelSheet(sheetName, title, excelData, false);
            }
        }
        #endregion

        #region DataGridView
        /// <summary>
        /// 当外部通知电表抄读完成满足设定的百分比时改变展示
        /// </summary>
        /// <param name="_row">本轮表格行</param>
        private void UpdateRowInfoWhenMeterFinishDayfreeze(DataGridViewRow _row)
        {
            // Same marshalling as row creation: from a worker thread the call blocks until the UI
            // thread has written both the cells and the spreadsheet row.
            if (StatisticShow.InvokeRequired)
            {
                UpdateDataGridViewRow setRow = new UpdateDataGridViewRow(UpdateRowInfoWhenMeterFinishDayfreeze);
                StatisticShow.Invoke(setRow, new object[] { _row });
            }
            else
            {
                // Rates use the P2 percent format, so a rate of 0.8 appears as 80.00 with a
                // percent sign, spaced according to the current culture.
                _row.Cells[RoundShowInfo.dayFinishRate.Index].Value = dayFinishRate.ToString("P2");
                // Durations are shown in whole seconds: 83.6 s rounds to 84 in the grid, and the
                // spreadsheet's F0 format also gives 84.
                _row.Cells[RoundShowInfo.roundConsumeTime.Index].Value = Math.Round(roundConsumeTime.TotalSeconds, 0);
                _row.Cells[RoundShowInfo.successRate.Index].Value = successRate.ToString("P2");
                _row.Cells[RoundShowInfo.sendNum.Index].Value = sendNum;
                _row.Cells[RoundShowInfo.recvNum.Index].Value = recvNum;
                // avgTime is elapsed round seconds per received message, while avgTime_comm is the
                // mean of the individual response times; both keep three decimals.
                _row.Cells[RoundShowInfo.avgTime.Index].Value = Math.Round(avgTime, 3);
                _row.Cells[RoundShowInfo.avgTime_comm.Index].Value = Math.Round(avgTime_comm, 3);
                _row.Cells[RoundShowInfo.lastCommunicationTime.Index].Value = Math.Round(lastCommunicationTime.TotalSeconds, 0);
                _row.Cells[RoundShowInfo.eventCounter.Index].Value = eventCounter;
                _row.Cells[RoundShowInfo.all_lvl.Index].Value = All_lvl;

                //同时更新保存excel数据
                excelData[RoundShowInfo.dayFinishRate.Index] = dayFinishRate.ToString("P2");
                // The spreadsheet copy uses string formats that match the grid's rounding, written
                // into the same column slots.
                excelData[RoundShowInfo.roundConsumeTime.Index] = roundConsumeTime.TotalSeconds.ToString("F0");
                excelData[RoundShowInfo.successRate.Index] = successRate.ToString("P2");
                excelData[RoundShowInfo.sendNum.Index] = sendNum.ToString();
                excelData[RoundShowInfo.recvNum.Index] = recvNum.ToString();
                excelData[RoundShowInfo.avgTime.Index] = avgTime.ToString("F3");
                excelData[RoundShowInfo.avgTime_comm.Index] = avgTime_comm.ToString("F3");
                excelData[RoundShowInfo.lastCommunicationTime.Index] = lastCommunicationTime.TotalSeconds.ToString("F0");
                excelData[RoundShowInfo.eventCounter.Index] = eventCounter.ToString();
                excelData[RoundShowInfo.all_lvl.Index] = All_lvl.ToString();
                // The spreadsheet row updated is the one holding this round number under the
                // round-number column's header text.
                roundSheet.updateRowToExcel(sheetName, title, excelData, roundNum.ToString(), RoundShowInfo.roundNum.Name, false);
            }
        }

        /// <summary>
        /// 根据强制列的阈值查找行
        /// </summary>
        /// <param name="_columnIndex">列索引</param>
        /// <param name="_value">阈值</param>
        /// <returns></returns>
        private DataGridViewRow ReturnRowByColumnValue(int _columnIndex, int _value)
        {
            // Linear scan that returns the first row whose cell in the given column equals the
            // value, or null when none does.
            DataGridViewRow ret = null;
            foreach (DataGridViewRow row in StatisticShow.Rows)
            {
                // The cast expects the cell to hold a boxed int, as rows added by
                // CreatStatisticAtTheBegin do; a null or non-int value in that column would throw.
                if ((int)row.Cells[_columnIndex].Value == _value)
                {
                    ret = row;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 配置DataGridView界面列属性
        /// </summary>
        /// <param name="_data">所有可配置列属性</param>
        /// <param name="xDGVColumnCellStyle">所有可配置列样式</param>
        private static void DataGridViewColumn_Init(DataGridViewCreatColumnType _data, DataGridViewCellStyle xDGVColumnCellStyle)
        {
            // The row height is reapplied with every column; it is a template, so it only affects
            // rows added afterwards.
            StatisticShow.RowTemplate.Height = 27;
            DataGridViewTextBoxColumn xColumn = new DataGridViewTextBoxColumn();
            // Column names are the sheet name plus the index, for example Round0 for the round
            // number and Round11 for the level total.
            xColumn.Name = sheetName + _data.Index.ToString();
            xColumn.HeaderText = _data.Name;
            xColumn.ReadOnly = true;
            xColumn.DefaultCellStyle = xDGVColumnCellStyle;
            xColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
            xColumn.Frozen = _data.IsFrozen;
            xColumn.DividerWidth = _data.DividerWith;
            // Width comes from ColumnLength in pixels; with AutoSizeMode NotSet the grid's own
            // auto-size setting decides whether it is kept.
            xColumn.Width = _data.ColumnLength;
            StatisticShow.Columns.Add(xColumn);
        }
        #endregion

        #region 对外接口
        /// <summary>
        /// 计时结束触发函数
        /// </summary>
        private void CountDownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so RoundFinish and
            // everything it calls run off the UI thread here.
            RoundFinish(true);
        }
        /// <summary>
        /// 标志轮次结束方法
        /// </summary>
        internal void RoundFinish(bool _isTimeElapsed, bool _result = false)
        {
            // A caller passing _result true skips every state check and goes straight to finishing
            // the round.
            if (_result)
            {
                string debugInfo = string.Format("isDayFreezeOver: {0};isTimeOver: {1};CountDownTimer.Interval: {2}", 
                    isDayFreezeOver.ToString(), isTimeOver.ToString(), CountDownTimer.Interval.ToString());
            }
            else
            {
                if (_isTimeElapsed)
                {
                    // The one-shot timer is stopped before deciding, so it only runs again if the
                    // minimum-time branch below restarts it.
                    CountDownTimer.Stop();
                    // Either every meter is done or this is the second expiry, at the maximum
                    // time; in both cases the round ends now.
                    if (isDayFreezeOver || isTimeOver)
                    {
                        // Ending at the maximum time without all meters done: the statistics are
                        // refreshed at the current time with _isCurrentMeterFinish false, so no
                        // meter is counted, and isDayFreezeOver stays false, so that call does not
                        // come back into RoundFinish.
                        if (!isDayFreezeOver)
                        {
                            bool isWorking = true;
                            UpdateRoundTotalStatistic(DateTime.Now, ref isWorking, false);
                        }
                        _result = true;
                    }
                    else if (!isTimeOver)
                    {
                        //表示已过期需要赋标志
                        isTimeOver = true;
                        //定时器再延时到最大轮次
                        CountDownTimer.Interval = maxTimeInterval - minTimeInterval;
                        // First expiry at the minimum time: the timer is re-armed for the rest of
                        // the span, so with a 10 min minimum and 30 min maximum it fires at 600000
                        // ms, then after a further 1200000 ms, 30 minutes after construction.
                        CountDownTimer.Start();
                    }
                    else
                    {
                        logrecord.ShowSave("isTimeOver:" + isTimeOver.ToString() + " isDayFreezeOver:" + isDayFreezeOver.ToString(), "Debug_Round", ShowAndSave.Option.ERROR);
                    }
                }
                else //另一种方式触发结束，需要判断是否是否达到每轮次最大时间段
                {
                    // Ending by completion rather than by timer needs no time limit, the minimum
                    // time already passed, and either every meter done or the send budget used up.
                    // When meters finish before the minimum time, this branch declines and the
                    // round ends at the minimum-time expiry, which then sees isDayFreezeOver set.
                    // With isLimitTime true, only the timer path can end the round.
                    if (!isLimitTime && isTimeOver && (isDayFreezeOver || isSendNumRunOut))//应包含发送包达到最大次数的限制
                    {
                        _result = true;
                    }
                    else
                    {
                        // Reaching here only logs; the round stays open and the timer still
                        // decides when it ends.
                        logrecord.ShowSave("error", "Debug_Round", ShowAndSave.Option.ERROR);
                    }
                }
            }
            // Finishing marks the round done, stops the timer and raises TheEndTime with null
            // event arguments, on whichever thread made this call.
            if (_result)
            {
                isFinishRound = true;
                CountDownTimer.Stop();
                if (TheEndTime != null)
                {
                    TheEndTime(this, null);
                }
            }
        }
        /// <summary>
        /// 结束定时器
        /// </summary>
        public void Stop()
        {
            // Stop ends the timer and marks the round finished without raising TheEndTime; the
            // timer is disposed but the field keeps its reference.
            if (CountDownTimer != null)
            {
                isFinishRound = true;
                CountDownTimer.Stop();
                CountDownTimer.Dispose();
            }
        }


        /// <summary>
        /// 配置并创建静态属性表头
        /// </summary>
        /// <param name="_enable">是否有时间限制</param>
        /// <param name="_minTime">最小时间 min</param>
        /// <param name="_maxTime">最大时间 min</param>
        /// <param name="_dgv"></param>
        public static void CreatRoundStaticDGV(bool _enable, int _minTime, int _maxTime, DataGridView _dgv, int _dataUnitOfEveryMeter)
        {
            // All these settings are static and apply to every round created afterwards.
            isLimitTime = _enable;
            dataUnitNumsOfEveryMeter = _dataUnitOfEveryMeter;
            // Minutes become milliseconds: 5 gives 300000. Values above 35791 minutes exceed the
            // int range.
            minTimeInterval = _minTime * 60 * 1000;
            maxTimeInterval = _maxTime * 60 * 1000;
            // Columns and rows are cleared, so calling this again discards the rows of all earlier
            // rounds from the grid.
            StatisticShow = _dgv;
            
            StatisticShow.Columns.Clear();
            StatisticShow.Rows.Clear();

            //表格数据对齐方式、字体及样式
            DataGridViewCellStyle showRowStyle = new DataGridViewCellStyle();
            showRowStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            showRowStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            showRowStyle.WrapMode = DataGridViewTriState.True;
            showRowStyle.BackColor = SystemColors.Window;
            showRowStyle.SelectionBackColor = SystemColors.Highlight;
            showRowStyle.SelectionForeColor = SystemColors.HighlightText;
            showRowStyle.ForeColor = SystemColors.ControlText;//Mono 不会像 .NET 那样补上空的前景色
            // This later assignment overrides the MiddleLeft alignment set above, so cells are
            // centred.
            showRowStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            StatisticShow.DefaultCellStyle = showRowStyle;
            DataGridViewCellStyle altStyle = new DataGridViewCellStyle();
            // The clone copies the row style, so alternating rows differ only in back colour; the
            // style allocated on the previous line is replaced.
            altStyle = showRowStyle.Clone();
            altStyle.BackColor = SystemColors.ActiveBorder;
            StatisticShow.AlternatingRowsDefaultCellStyle = altStyle;

            //表格标题对齐
            StatisticShow.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            //加载表格标题
            int serial = 0;
            // serial++ numbers the columns 0 to 11 in call order, and these Index values address
            // both cells and spreadsheet slots, so reordering these calls moves data between
            // columns; roundNum and startTime must stay first because row creation fills from slot
            // 2 onward with placeholders.
            RoundShowInfo.roundNum = (new DataGridViewCreatColumnType(serial++, "轮数", 50, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.roundNum, showRowStyle);
            RoundShowInfo.startTime = (new DataGridViewCreatColumnType(serial++, "开始时间", 65, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.startTime, showRowStyle);
            RoundShowInfo.dayFinishRate = (new DataGridViewCreatColumnType(serial++, "日冻结", 50, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.dayFinishRate, showRowStyle);
            RoundShowInfo.roundConsumeTime = (new DataGridViewCreatColumnType(serial++, "本轮耗时", 65, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.roundConsumeTime, showRowStyle);
            RoundShowInfo.successRate = (new DataGridViewCreatColumnType(serial++, "成功率", 85, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.successRate, showRowStyle);
            RoundShowInfo.sendNum = (new DataGridViewCreatColumnType(serial++, "发送次数", 65, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.sendNum, showRowStyle);
            RoundShowInfo.recvNum = (new DataGridViewCreatColumnType(serial++, "接收次数", 65, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.recvNum, showRowStyle);
            RoundShowInfo.avgTime = (new DataGridViewCreatColumnType(serial++, "平均耗时", 65, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.avgTime, showRowStyle);
            RoundShowInfo.avgTime_comm = (new DataGridViewCreatColumnType(serial++, "单次通信平均耗时", 100, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.avgTime_comm, showRowStyle);
            RoundShowInfo.lastCommunicationTime = (new DataGridViewCreatColumnType(serial++, "最后冻结耗时", 85, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.lastCommunicationTime, showRowStyle);
            RoundShowInfo.eventCounter = (new DataGridViewCreatColumnType(serial++, "事件上报次数", 50, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.eventCounter, showRowStyle);
            RoundShowInfo.all_lvl = (new DataGridViewCreatColumnType(serial++, "总层级", 50, 0, false, true));
            DataGridViewColumn_Init(RoundShowInfo.all_lvl, showRowStyle);

        }
        /// <summary>
        /// 创建Excel表格标题及对象
        /// </summary>
        /// <param name="_excel"></param>
        public static void CreatExcelTitle(MyExcel _excel)
        {
            // Titles are copied from the headers in column order so that title[i] matches
            // excelData[i]; the grid columns must already exist.
            title = new string[StatisticShow.Columns.Count];
            for (int i = 0; i < StatisticShow.Columns.Count; i++)
            {
                title[i] = StatisticShow.Columns[i].HeaderText;
            }
            roundSheet = _excel;
            roundSheet.CreatExcelSheet(sheetName, title, true);
        }

        /// <summary>
        /// 报文发送统计
        /// </summary>
        public void SendStatistic()
        {
            // Counting sends takes no lock, unlike RecvStatistic, and does not recompute
            // successRate; the rate only changes on the next receive.
            sendNum += 1;
        }

        /// <summary>
        /// 撤销发送报文
        /// </summary>
        public void CancelSend()
        {
            // Undoes one SendStatistic count; successRate is not recomputed until the next
            // RecvStatistic.
            sendNum -= 1;
        }

        /// <summary>
        /// 报文接收统计
        /// </summary>
        /// <param name="_usedTime"></param>
        public void RecvStatistic(TimeSpan _usedTime, bool _timeout = false, bool _isTotalReceive = true)
        {
            // The lock covers only receive counting, the response-time sum and the rate; other
            // counters are updated without it.
            lock (lockIncrement)
            {
                // Only a complete reply that did not time out counts: it increments recvNum and
                // adds its response time to allTime. Timeouts and partial replies still refresh
                // the rate.
                if (!_timeout & _isTotalReceive)
                {
                    recvNum += 1;
                    allTime += _usedTime;
                }
                // Division is in double, so 8 receives over 10 sends gives 0.8; with sendNum 0
                // there is no exception, but the rate becomes NaN for 0/0 or infinity otherwise.
                successRate = (double)recvNum / sendNum;
            }
        }

        public void UpdateLvl(int _lvl)
        {
            // Adds to the running level total shown in the last column; the grid shows it at the
            // next UpdateRoundTotalStatistic call.
            All_lvl += _lvl;
        }

        /// <summary>
        /// 当外部通知此表抄读完成时改变此类统计数据变量值,以此与当前规约统计数据同步
        /// </summary>
        /// <param name="_DateTimeNow">本次日冻结对象完成时间</param>
        /// <param name="_isWorking">是否停止外部抄读标志</param>
        public void UpdateRoundTotalStatistic(DateTime _DateTimeNow, ref bool _isWorking, bool _isCurrentMeterFinish = true, bool _isSendNum = false)
        {
            //所有操作均用绝对时间操作，因为发送报文等操作是在另外的线程里执行的
            endTime = _DateTimeNow;
            roundConsumeTime = _DateTimeNow - startTime;
            // avgTime divides elapsed round seconds by the receive count: 120 s and 40 receives
            // give 3.0 s; with no receives it is 0.
            avgTime = recvNum > 0 ? (roundConsumeTime.TotalSeconds / recvNum) : 0;
            // isSendNumRunOut is overwritten on every call, so a later call with the default false
            // clears it again.
            isSendNumRunOut = _isSendNum;

            // With _isCurrentMeterFinish false, as the timer path in RoundFinish uses, only
            // timing, averages and the display are refreshed; no meter is counted.
            if (_isCurrentMeterFinish)
            {
                lastCommunicationTime = _DateTimeNow - startTime;
                meterOfDayfreezeFinish++;
                // The rate is the finished fraction of all meters, e.g. 45 of 50 gives 0.9; with
                // meterCount 0 the double division gives infinity, which passes every threshold
                // below.
                dayFinishRate = (double)meterOfDayfreezeFinish / meterCount;

                // The thresholds are separate ifs checked in order, so one call can pass several:
                // with 2 meters, the first finish records only the 50% time and the second, at
                // rate 1.0, records the 60% through 98% times with the same value.
                if ((dayFinishRate >= 0.50) && (roundStep == RoundConsumeTimeStep.Step50))
                {
                    roundConsumeTime50 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step60;
                }
                if ((dayFinishRate >= 0.6) && (roundStep == RoundConsumeTimeStep.Step60))
                {
                    roundConsumeTime60 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step70;
                }
                if ((dayFinishRate >= 0.7) && (roundStep == RoundConsumeTimeStep.Step70))
                {
                    roundConsumeTime70 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step80;
                }
                if ((dayFinishRate >= 0.8) && (roundStep == RoundConsumeTimeStep.Step80))
                {
                    roundConsumeTime80 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step90;
                }
                if ((dayFinishRate >= 0.9) && (roundStep == RoundConsumeTimeStep.Step90))
                {
                    roundConsumeTime90 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step95;
                }
                if ((dayFinishRate >= 0.95) && (roundStep == RoundConsumeTimeStep.Step95))
                {
                    roundConsumeTime95 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.Step98;
                }
                if ((dayFinishRate >= 0.98) && (roundStep == RoundConsumeTimeStep.Step98))
                {
                    roundConsumeTime98 = roundConsumeTime;
                    roundStep = RoundConsumeTimeStep.None;
                }
                // A count at or above meterCount marks the day freeze done; further calls keep
                // counting, so the rate can exceed 1.
                if (meterOfDayfreezeFinish >= meterCount)
                {
                    isDayFreezeOver = true;
                }
            }
            //更新表格界面
            UpdateRowInfoWhenMeterFinishDayfreeze(statisticShowRow);
            // Once done, every call, including any later one, tells the caller to stop via
            // _isWorking and asks RoundFinish to end the round, which succeeds only under the
            // conditions checked there.
            if (isDayFreezeOver)
            {
                _isWorking = false;
                RoundFinish(false);
            }
        }

        /// <summary>
        /// 事件上报统计
        /// </summary>
        public void CounterEvent(byte[] _data = null)
        {
            // Counts one event report; the total appears at the next statistics update.
            eventCounter += 1;
        }
        #endregion

        #region 属性访问器
        /// <summary>
        /// 当前轮次编号
        /// </summary>
        public int Num
        { 
            get {return roundNum;}
        }
        /// <summary>
        ///当前轮次日冻结完成标志
        /// </summary>
        public bool IsDayFreezeOver
        {
            // Set once every meter is counted and not cleared again within the round.
            get {return isDayFreezeOver;}
        }
        /// <summary>
        ///所有报文发送完成标志
        /// </summary>
        public bool IsSendNumRunOut
        {
            get {return isSendNumRunOut;}
        }
        /// <summary>
        ///当前轮次完成的所有标志
        /// </summary>
        public bool IsFinishRound
        {
            // Set by RoundFinish or Stop and stays true afterwards.
            get {return isFinishRound;}
        }
        /// <summary>
        ///总电表数目
        /// </summary>
        public int MeterCount
        {
            get {return meterCount;}
        }
        /// <summary>
        ///当前完成的电表数目
        /// </summary>
        public int MeterOfDayfreezeFinish
        {
            get {return meterOfDayfreezeFinish;}
        }
        /// <summary>
        ///当前日冻结完成比率
        /// </summary>
        public double DayFinishRate
        {
            get {return dayFinishRate;}
        }
        /// <summary>
        ///完成50%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime50
        {
            get { return roundConsumeTime50; }
        }
        /// <summary>
        ///完成60%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime60
        {
            get { return roundConsumeTime60; }
        }
        /// <summary>
        ///完成70%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime70
        {
            get { return roundConsumeTime70; }
        }
        /// <summary>
        ///完成80%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime80
        {
            get { return roundConsumeTime80; }
        }
        /// <summary>
        ///完成90%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime90
        {
            get { return roundConsumeTime90; }
        }
        /// <summary>
        ///完成95%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime95
        {
            get { return roundConsumeTime95; }
        }
        /// <summary>
        ///完成98%时耗时 
        /// </summary>
        public TimeSpan RoundConsumeTime98
        {
            get { return roundConsumeTime98; }
        }
        /// <summary>
        ///开始时间
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
        }
        /// <summary>
        ///结束时间
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
        }
        /// <summary>
        ///平均耗时
        /// </summary>
        double avgTime_comm
        {
            get
            {
                // Mean response time per counted reply: 12 s summed over 4 replies gives 3.0 s,
                // and 0 when nothing has been received.
                return (recvNum != 0) ? (allTime.TotalSeconds / recvNum) : 0;
            }
            
        }
        /// <summary>
        ///事件上报次数
        /// </summary>
        public int EventCounter
        {
            get { return eventCounter; }
        }

        /// <summary>
        /// Reset to 0 by the constructor and added to by UpdateLvl; the setter is public, so
        /// callers can also overwrite it.
        /// </summary>
        public int All_lvl { get; set; }

        /// <summary>
        ///窗口显示统计数据表格
        /// </summary>
        public static DataGridView StatisticShow
        {
            // Static and shared by every round; the setter is private, so only CreatRoundStaticDGV
            // assigns the grid.
            get { return statisticShow; }
            private set { statisticShow = value; }
        }
        #endregion
    }
}

/*
 * Tracks electricity meters that an IAP smart module upgrades inside a simulated concentrator, and
 * shows each meter's upgrade status as a row in a shared grid and sheet. SetMeterIapInfo must run
 * first. It creates the static IapInfos list and builds the eight grid columns, reusing the base
 * class's MeterShowInfo slots under upgrade-specific headers. Each MeterIAP constructor then calls
 * the overridden CreatDataGridViewRowFunction. That method adds the meter's IapInfo record to
 * IapInfos and inserts a row in which every column after the first two shows "_".
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using UniversalForm;
using UniversalProject;

namespace SimulatedConcentrator
{
    /// <summary>
    /// <para>名    称：电表(智能模块)升级站内管理对象</para>
    /// <para>功    能：智能模块式采集器下面的电表模块即电表升级应用模块</para>
    /// </summary>
    class MeterIAP : MeterOfConcentrator
    {
        /// <summary>
        /// This meter's own record; the same object is added to IapInfos, so later changes to it
        /// are visible through the shared list.
        /// </summary>
        IapInfo iapInfo;
        /// <summary>
        /// Null until SetMeterIapInfo runs, and replaced with an empty list on each call;
        /// constructing a meter before that call fails at IapInfos.Add.
        /// </summary>
        public static List<IapInfo> IapInfos;
        public static List<MeterIAP> meterList;

        public bool haveBeforeVer = false;  //只处理一次升级前版本号
        public bool haveAfterVer = false;  //只处理一次升级结果
        /// <summary>
        /// The fields are set before the row is created because CreatDataGridViewRowFunction reads
        /// address and serialNum and writes into iapInfo.
        /// </summary>
        public MeterIAP(byte[] _address, int _serialNum)
        {
            address = _address;
            serialNum = _serialNum;
            iapInfo = new IapInfo();
            CreatDataGridViewRowFunction(serialNum);
        }
        /// <summary>
        /// Assigns the statisticShow backing field, which the StatisticShow property then reads,
        /// and wraps column setup in SuspendLayout/ResumeLayout so the grid lays out once.
        /// </summary>
        static public void SetMeterIapInfo(DataGridView _dgv)
        {
            IapInfos = new List<IapInfo>();
            statisticShow = _dgv;
            StatisticShow.SuspendLayout();
            DataGridViewCellStyle CellStyle = new DataGridViewCellStyle();
            CellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            CellStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            CellStyle.WrapMode = DataGridViewTriState.True;
            CellStyle.BackColor = SystemColors.Window;
            CellStyle.ForeColor = SystemColors.WindowText;//Mono 不像 .NET 那样用表格的前景色补全空的 ForeColor，不设则文字不可见
            CellStyle.SelectionBackColor = SystemColors.Highlight;
            CellStyle.SelectionForeColor = SystemColors.HighlightText;
            CellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            StatisticShow.DefaultCellStyle = CellStyle;
            System.Windows.Forms.DataGridViewCellStyle alternatingRowsDefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            // The clone gives the alternating rows their own copy, so changing the back colour
            // leaves the base style used by normal rows unchanged.
            alternatingRowsDefaultCellStyle = CellStyle.Clone();
            alternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.ActiveBorder;
            StatisticShow.AlternatingRowsDefaultCellStyle = alternatingRowsDefaultCellStyle;
            StatisticShow.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // Each column takes the next value of i, so serialNum gets index 0, address gets 1 and
            // tei gets 7; the row builder relies on the first two positions.
            int i = 0;

            MeterShowInfo.serialNum = new DataGridViewCreatColumnType(i++, "序号", 54, 0, false, true, "SerialNum");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.serialNum, sheetName, CellStyle);

            MeterShowInfo.address = new DataGridViewCreatColumnType(i++, "地址", 80, 0, false, true, "Address");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.address, sheetName, CellStyle);

            // The base slots sendNum, recvNum, lastCommunicationTime, usedMaxTime and usedMinTime
            // are reused for the version, time, role and level columns shown in their headers.
            MeterShowInfo.sendNum = new DataGridViewCreatColumnType(i++, "升级前版本", 100, 0, false, true, "BeforeVer");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.sendNum, sheetName, CellStyle);

            MeterShowInfo.recvNum = new DataGridViewCreatColumnType(i++, "升级后版本", 100, 0, false, true, "AfterVer");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.recvNum, sheetName, CellStyle);

            MeterShowInfo.lastCommunicationTime = new DataGridViewCreatColumnType(i++, "升级时间", 85, 0, false, true, "UpdateTime");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.lastCommunicationTime, sheetName, CellStyle);

            MeterShowInfo.usedMaxTime = new DataGridViewCreatColumnType(i++, "角色", 60, 0, false, true, "Role");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.usedMaxTime, sheetName, CellStyle);

            MeterShowInfo.usedMinTime = new DataGridViewCreatColumnType(i++, "层级", 50, 0, false, true, "Level");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.usedMinTime, sheetName, CellStyle);

            MeterShowInfo.tei = new DataGridViewCreatColumnType(i++, "TEI", 54, 0, false, true, "Tei");
            MeterOfConcentrator.DataGridViewColumn_Init(MeterOfConcentrator.MeterShowInfo.tei, sheetName, CellStyle);

            StatisticShow.ResumeLayout();
        }
        protected override void CreatDataGridViewRowFunction(int _num)
        {
            iapInfo.SerialNum = _num;
            iapInfo.Address = UniversalProject.UsefullFuncClass.byteToHexStringNoSpace(address);
            IapInfos.Add(iapInfo);
            // The array is sized to the grid's current column count, so each cell lines up with
            // one column's Index.
            excelData = new String[StatisticShow.ColumnCount];
            excelData[MeterOfConcentrator.MeterShowInfo.serialNum.Index] = _num.ToString();
            excelData[MeterOfConcentrator.MeterShowInfo.address.Index] = UniversalProject.UsefullFuncClass.byteToHexStringNoSpace(address);
            // Starting at 2 skips the serial-number and address cells; with eight columns, indices
            // 2 to 7 get "_".
            for (int i = 2; i < excelData.Length; i++)
            {
                excelData[i] = "_";
            }
            MeterOfConcentrator.meterSheet.insertRowToExcelSheet(sheetName, title, excelData,false);
        }

        /// <summary>
        /// A plain record of one meter's upgrade state; its property names match the data property
        /// names given to the columns.
        /// </summary>
        public class IapInfo
        {
            /// <summary>
            /// 升级前版本
            /// </summary>
            public string BeforeVer { get; set; } = "NULL";
            /// <summary>
            /// 升级后版本
            /// </summary>
            public string AfterVer { get; set; }
            public string Address { get; set; }
            public int SerialNum { get; set; }
            /// <summary>
            /// 升级的时间
            /// </summary>
            public string UpdateTime { get; set; } = "2018-07-30 09:15:00";
            /// <summary>
            /// 是否升级成功
            /// </summary>
            public bool Success { get; set; } = false;

            public string Role { get; set; } = "NULL";
            public string Level { get; set; }
            /// <summary>
            /// Defaults to 0 until it is assigned.
            /// </summary>
            public int Tei { get; set; }
        }
    }
}

/*
 * Simulates a concentrator under the GDW 2013 protocol over a serial port. It turns incoming 376.2
 * frames into state changes, replies and task results. The constructor builds a receiver for 376.1
 * and 376.2 frames, opens the port through SerialPortConnect and registers ReadMeterFunction for
 * the ReadMeter state. Handle3762Frame parses each frame and branches on its AFN/Fn type. Login
 * and heartbeat frames move netTestState forward and restart the control timer. Confirm/deny
 * frames, timer reports, events and bus scans are logged and, where needed, answered; F1H F1
 * uploads are matched to running tasks in F1_F1_Func. CheckNetFunction moves to ReadMeter once the
 * base check returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using System.IO.Ports;

using LogShowAndSave;

using Model;
using BLL;
using UniversalProject;


namespace SimulatedConcentrator
{
    /// <summary>
    /// 有 模拟程序 
    /// 2013 规约
    /// NetTest_GDW_SIMU.cs
    /// </summary>
    class NetTest_GDW_SIMU : NetTest
    {
        /// <summary>
        /// The serial port is opened here, so a constructed instance is already connected and
        /// receiving before any state loop runs.
        /// </summary>
        public NetTest_GDW_SIMU(System.IO.Ports.SerialPort _sp, ShowAndSave _recordLog)
            : base(_recordLog)
        {

            // Marks this test as the GDW variant so code that reads testType can tell the protocol
            // apart.
            testType = TestType.GDW;

            // 给 协议接受类 初始化
            receiveByProtocol = new ProtocolReceiveClass(2000,
                ProtocolReceiveClass.FrameType.Frame3761,
                ProtocolReceiveClass.FrameType.Frame3762);

            // 给 串口连接类 初始化
            spConnect = new SerialPortConnect(receiveByProtocol, null);

            // 串口打开
            // 带异常处理 和 提示
            spConnect.Open(_sp);

            // Adds the ReadMeter step to the state dispatch table; CheckNetFunction later switches
            // into this state.
            loopControl.Add(NetTestState.ReadMeter, ReadMeterFunction);
        }

        /// <summary>
        /// 处理 3762 数据帧
        /// 用于底层扩展
        /// </summary>
        /// <param name="_data"></param>
        protected override void Handle3762Frame(byte[] _data)
        {
            // Taken once per frame so every log entry of this frame shares one timestamp in ticks.
            DateTime dt = DateTime.Now;
            // Keeps 0xFF until a valid frame supplies its sequence number; replies that echo
            // seqNum are only built after that assignment.
            byte seqNum = 0xFF;
            Entity3762 e3762_receive = null;
            try
            {
                // Any parse or field access failure inside the try block, including in F1_F1_Func,
                // is logged by the catch block and the frame is dropped.
                e3762_receive = new Entity3762(_data);

                // 校验成功处理
                if (e3762_receive != null && e3762_receive.IsRightPacket)
                {
                    // The received sequence number is echoed in reply frames so the CCO can pair
                    // each reply with its request.
                    seqNum = e3762_receive.infoArea.SequenceNum;
                    // Two-digit hex text of the sequence, e.g. 10 becomes "0A", used in log
                    // labels.
                    String str_num = seqNum.ToString("X2");
                    // Incremented atomically so the count stays correct if frames are handled on
                    // more than one thread.
                    System.Threading.Interlocked.Increment(ref receiveCount);

                    // 通讯类型
                    String str_type = e3762_receive.appArea.Type.ToString();

                    // 解析 登录，心跳，交采主动上服务 帧
                    if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN00H_F1)
                    {
                        // 登录，心跳 帧 停止 超时 重启 计时器
                        timeout = false;

                        // The label joins frame type, current state and running receive count, so
                        // the log shows which state each heartbeat arrived in.
                        recordLog.ShowSave(_data, str_type + netTestState.ToString() + receiveCount,
                            ShowAndSave.Option.Hide, dt.Ticks);

                        // 暂停状态 程序控制
                        if (netTestState == NetTestState.Pause)
                            netTestState = nextTestState;

                        // 清除功能信息
                        else if (netTestState == NetTestState.ClearArchives)
                            netTestState = NetTestState.RoundInit;

                        // 检查CCO地址是否符合
                        else if (netTestState == NetTestState.A_CCOAddr)
                        {
                            // Once the CCO answers in the address-check state, the test moves on
                            // to adding meter addresses.
                            netTestState = NetTestState.A_MeterAddr;
                        }

                        // 添加节点
                        else if (netTestState == NetTestState.A_MeterAddr)
                        {
                            netTestState = NetTestState.A_MeterAddr;
                        }

                        // 复位
                        else if (netTestState == NetTestState.Reset)
                            netTestState = NetTestState.Wait_03H_F10;

                        // In Wait_03H_F10 the timer runs with a 20 s interval to wait for a bus
                        // scan frame; in every other state a 1 ms interval lets the next step run
                        // at once.
                        if (netTestState == NetTestState.Wait_03H_F10)
                            ControlTimerStart(interval_20s);
                        else
                            ControlTimerStart(interval_1ms);
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN00H_F2)
                    {
                        // 报文确认 否认
                        String str_rcv = "";
                        // The first data unit byte holds the confirm/deny code; an empty data unit
                        // throws and is caught below.
                        switch (e3762_receive.appArea.DataUnit[0])
                        {
                            // Code 0x00 also restarts the control timer at 1 ms so the state loop
                            // continues without waiting.
                            case 0x00:
                                str_rcv = " timeout";
                                ControlTimerStart(interval_1ms);
                                break;
                            case 0x01:
                                str_rcv = " invalid DT";
                                break;
                            // Code 0x06 clears the timeout flag and resends the meter addresses;
                            // str_rcv stays empty for this code.
                            case 0x06:
                                // 报文超时
                                timeout = false;

                                // 模块被设置成了新节点模式
                                AddMeterAddressFunction();
                                break;
                            case 0x09:
                                str_rcv = "busy";
                                break;
                            case 0x0A:
                                str_rcv = "not support";
                                break;
                            case 0x6D:
                            case 0x6E:
                            // Codes 0x6D to 0x6F all mark the task carrying this frame's sequence
                            // number as failed; only 0x6F also restarts the task.
                            case 0x6F:
                                {
                                    // 报文否认
                                    str_rcv = "task not handle";
                                    TaskAddFail(e3762_receive.infoArea.SequenceNum);

                                    // CCO正在配置,需要停止
                                    if (e3762_receive.appArea.DataUnit[0] == 0x6F)
                                    {
                                        RestartTask();
                                    }
                                    break;
                                }
                        }

                        // Codes not handled by the switch are still logged, with only the type as
                        // label.
                        recordLog.ShowSave(_data, str_type + str_rcv,
                            ShowAndSave.Option.Hide, dt.Ticks);
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN14H_F2)
                    {
                        // 定时上报
                        recordLog.ShowSave(_data, str_type + " Timer",
                           ShowAndSave.Option.Hide, dt.Ticks);

                        // The reply to a timer report reuses the received sequence number and
                        // carries no data unit.
                        Entity3762.InfoAreaDown infoarea = new Entity3762.InfoAreaDown(false, seqNum, false, 0x00, 0x00, false, false, false, 0x00, 0x00, false, 0);
                        Entity3762.ApplicationArea appArea = new Entity3762.ApplicationArea(
                            Entity3762.ApplicationArea.AFNType.AFN14H_F2, null);

                        // A Reply control area in broadband mode marks this as an answer to the
                        // CCO's upload, not a new request.
                        Entity3762 e3762_send = new Entity3762(infoarea, appArea, null,
                            new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.Reply, Entity3762.ControlArea.CommunicationMode.Broadband));

                        // 回复报文
                        Send(e3762_send.Data, 0, str_type + "r_Timer", ShowAndSave.Option.Send, 0);
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFNF1H_F1)   // 请求7类2级任务数据
                    {
                        // 交采装置及转发电能表主动上传
                        F1_F1_Func(_data, e3762_receive, dt, str_type);
                        // Returns at once because F1_F1_Func writes its own log entry.
                        return;
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN03H_F10)
                    {
                        // 总线自动扫描 
                        recordLog.ShowSave(_data, str_type, ShowAndSave.Option.Hide, dt.Ticks);

                        // 允许被复位
                        if (netTestState == NetTestState.Wait_03H_F10)
                        {
                            // In the Wait_03H_F10 state a bus scan frame clears the archives; in
                            // every other state the CCO is sent a reset instead.
                            ClearArchivesFunction();
                        }
                        else
                        {
                            // A new downlink frame rather than a reply, so it does not reuse the
                            // received sequence number.
                            Entity3762.InfoAreaDown infoarea = new Entity3762.InfoAreaDown(false, 0x100, false, 0x00, 0x00, true, false, false, 0x00, 0x00, false, 0);
                            Entity3762.ControlArea controlArea = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart,
                                Entity3762.ControlArea.CommunicationMode.Broadband);
                            // AFN 05H F1 carries hostAddress as its data unit; the log label calls
                            // this a CCO reset.
                            Entity3762.ApplicationArea appArea = new Entity3762.ApplicationArea(
                                Entity3762.ApplicationArea.AFNType.AFN05H_F1, hostAddress);

                            Entity3762 e3762_send = new Entity3762(infoarea, appArea, null, controlArea);
                            Send(e3762_send.Data, 0, e3762_send.appArea.Type.ToString() + "CCO Reset", ShowAndSave.Option.Send, 0);
                        }
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN06H_F5)
                    {
                        // 发送 02_F1_04_04 提示
                        roundStatistic.CounterEvent(null);

                        // Each event upload is counted in the round statistics before it is logged
                        // and answered.
                        recordLog.ShowSave(_data, str_type + "_" + str_num,
                            ShowAndSave.Option.Hide, dt.Ticks);

                        // 依次提取数据
                        byte[] meterAddr = null;
                        // Scans the event payload for embedded 645 frames; the address of the
                        // first one is used, and meterAddr stays null if none is found.
                        List<ProtocolReceiveClass.DataAnalysisResult> listDAR = ProtocolReceiveClass.AnalysisByteArray(e3762_receive.appArea.DataUnit,
                            ProtocolReceiveClass.FrameType.Frame645);
                        foreach (ProtocolReceiveClass.DataAnalysisResult t in listDAR)
                        {
                            if (t.fType == ProtocolReceiveClass.FrameType.Frame645)
                            {
                                meterAddr = new Entity645(t.data).Address;
                                break;
                            }
                        }

                        foreach (MeterOfConcentrator meter in MeterOfConcentrator.meterList)
                        {
                            if (UsefullFuncClass.InquireByteArrayIsExsit(meterAddr, meter.Address))
                            {
                            }
                        }

                        // 用于关联超时计数器
                        Entity3762.ControlArea controlArea = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.Reply,
                                Entity3762.ControlArea.CommunicationMode.Broadband);

                        // The 00H F1 confirmation echoes the event's sequence number so the CCO
                        // can match it.
                        Entity3762.InfoAreaDown infoarea = new Entity3762.InfoAreaDown(false, seqNum, false, 0x00, 0x00, false, false, false, 0x00, 0x00, false, 0);
                        Entity3762.ApplicationArea appArea = new Entity3762.ApplicationArea(
                            Entity3762.ApplicationArea.AFNType.AFN00H_F1);

                        Entity3762 e3762_send = new Entity3762(infoarea, appArea, null, controlArea);

                        // 回复报文
                        Send(e3762_send.Data, 0, e3762_send.appArea.Type.ToString() + "_cnf Evnt", ShowAndSave.Option.Send, 0);

                        // 根据上报数据长度 判断是否 需要回复清除上报数据
                        if (e3762_receive.Length == 60 || e3762_receive.Length == 48)
                            return;

                        // Reached only when the upload length is neither 60 nor 48; a 645 write
                        // using the eventClear constants is then built to clear the meter's
                        // reported event.
                        Entity645.ControlArea controlArea_645 = new Entity645.ControlArea(Entity645.ControlArea.FunctionCode.WriteData, false, false, false);
                        Entity645.DataArea dataArea_645 = new Entity645.DataArea(Entity645.ConstontData.eventClearDT, Entity645.ConstontData.eventClearData);
                        // The 645 frame is addressed to the meter found in the event payload.
                        Entity645 e645 = new Entity645(controlArea_645, dataArea_645, meterAddr, 0x00, false);

                        appArea = new Entity3762.ApplicationArea(
                            Entity3762.ApplicationArea.AFNType.AFN13H_F1, e645.Data);

                        // The address area routes the 13H F1 forward frame from hostAddress to
                        // that meter.
                        Entity3762.AddressArea addressArea = new Entity3762.AddressArea(hostAddress, meterAddr);

                        // The first flag differs from the confirmation frame, which sets it to
                        // false and builds no address area.
                        infoarea = new Entity3762.InfoAreaDown(true, 0x100, false, 0x00, 0x00, true, false, false, 0x00, 0x00, false, 0);

                        e3762_send = new Entity3762(infoarea, appArea, addressArea, controlArea);

                        // 清除上报事件
                        Send(e3762_send.Data, 0, e3762_send.appArea.Type.ToString() + "_clr Evnt", ShowAndSave.Option.Send, 0);
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN14H_F3)
                    {
                        // 请求电能
                        recordLog.ShowSave(_data, str_type + "_" + str_num,
                            ShowAndSave.Option.Hide, dt.Ticks);
                    }
                    else if (e3762_receive.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN10H_F21)
                    {
                        // 最大需量清零时，抄读表计最大需量示值数据上行报文
                        recordLog.ShowSave(_data, str_type + "_" + str_num,
                            ShowAndSave.Option.Hide, dt.Ticks);

                        // The data unit is read as a DT10H_F21 object; its text form is logged
                        // next to the raw bytes.
                        Entity3762.DT10H_F21 dt10h = e3762_receive.appArea.DataUnitObj as Entity3762.DT10H_F21;
                        recordLog.ShowSave(dt10h.ToString(), str_type + "_" + str_num,
                            ShowAndSave.Option.Hide, dt.Ticks);

                        // 回调函数
                        Handle10HF21(e3762_receive);
                    }
                    else
                    {
                        // Any other frame type is only logged, with no reply and no state change.
                        recordLog.ShowSave(_data, str_type,
                            ShowAndSave.Option.Hide, dt.Ticks);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in separate error entries: message, inner exception,
                // source, stack trace and target method.
                recordLog.ShowSave(ex.Message, "Err",
                    ShowAndSave.Option.ERROR, 0);
                recordLog.ShowSave(ex.InnerException != null ? ex.InnerException.ToString() : String.Empty, "Err",
                    ShowAndSave.Option.ERROR, 0);
                recordLog.ShowSave(ex.Source, "Err",
                    ShowAndSave.Option.ERROR, 0);
                recordLog.ShowSave(ex.StackTrace, "Err",
                    ShowAndSave.Option.ERROR, 0);
                recordLog.ShowSave(ex.TargetSite.ToString(), "Err",
                    ShowAndSave.Option.ERROR, 0);
                return;
            }
        }

        /// <summary>
        /// F1 F1
        /// 交采装置及转发电能表主动上传
        /// </summary>
        private void F1_F1_Func(byte[] _data, Entity3762 _e3762_receive, DateTime _dt, String _diType)
        {
            // Tracks whether any task claimed this upload, to log unmatched frames.
            bool b_rcv = false;

            // With no task list, or an empty one, the upload is logged as received but not
            // handled.
            if (taskList == null || taskList.Count < 1)
            {
                recordLog.ShowSave(_data, _diType + "N_Rx",
                    ShowAndSave.Option.Hide, _dt.Ticks);
                return;
            }

            foreach (NetTestTask t in taskList)
            {
                // Null or idle tasks are skipped, so late uploads for finished tasks are not
                // matched.
                if (t == null || !t.IsTaskWorking) continue;

                // A task matches only if both the frame's sequence number and its source address
                // fit the task's meter.
                if (t.CompareSequenceNum(_e3762_receive.infoArea.SequenceNum) &&
                    UsefullFuncClass.InquireByteArrayIsExsit(_e3762_receive.addressArea.OriAddress, t.Meter.Address))
                {
                    b_rcv = true;
                    // 记录 转换后数据
                    String str_trans_data = UsefullFuncClass.byteToHexString(_data);

                    // 用于处理R_3762数据
                    if (_e3762_receive.appArea.DataUnit.Length < 17)
                    {
                        // A data unit under 17 bytes is passed on as a reply with no payload (flag
                        // true, null buffer).
                        HandleReceiveTask(t, _dt, true, null, str_trans_data, 0x100);
                    }
                    else
                    {
                        // The payload length is little-endian in data unit bytes 1 and 2; e.g.
                        // 0x10, 0x01 gives 0x0110 = 272 bytes, copied from offset 3.
                        byte[] newBuffer = new byte[_e3762_receive.appArea.DataUnit[1] + ((_e3762_receive.appArea.DataUnit[2]) << 8)];
                        // If the stated length runs past the data unit, Array.Copy throws and the
                        // catch in Handle3762Frame logs it.
                        Array.Copy(_e3762_receive.appArea.DataUnit, 3, newBuffer, 0, newBuffer.Length);

                        HandleReceiveTask(t, _dt, false, newBuffer, str_trans_data, 0x100);
                    }
                    // Only the first matching task gets the upload.
                    break;
                }
            }

            if (!b_rcv)
            {
                // Logged when no running task matched the sequence number and address.
                recordLog.ShowSave(_data, _diType + " N_Mtch",
                    ShowAndSave.Option.Hide, _dt.Ticks);
            }
        }


        /// <summary>
        /// CCO 被访问后被置于 空闲模式 后
        /// 重新初始化
        /// </summary>
        /// <returns></returns>
        protected override int CheckNetFunction()
        {
            // The base check runs first; this override only adds the state change on success.
            int checkResult = base.CheckNetFunction();

            if (checkResult == 0)
            {
                // A result of 0 means the check passed, so meter reading starts with a 1 s timer;
                // other results are returned unchanged and the state is left alone.
                netTestState = NetTestState.ReadMeter;
                ControlTimerStart(interval_1s);
            }
            return checkResult;
        }
    }
}

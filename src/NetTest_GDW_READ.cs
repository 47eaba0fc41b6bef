/*
 * Drives a simulated concentrator over a serial port: each incoming Entity3762 frame is parsed,
 * logged and used to move the test's state machine, answer the module's requests and pass
 * meter-reading replies to the running read tasks. The constructor sets up a receiver for
 * Frame3762 frames, opens the port and registers ReadMeterFunction for the ReadMeter state.
 * Handle3762Frame dispatches on the frame's AFN type, and AFN13H_F1 replies go to HandleReceive,
 * which finds the working NetTestTask_read whose sequence number and meter address match.
 * CheckNetFunction moves the test into the ReadMeter state once the base network check returns
 * zero.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using BLL;
using Model;
using LogShowAndSave;
using UniversalProject;

namespace SimulatedConcentrator
{
    class NetTest_GDW_READ : NetTest
    {
        private MeterOfConcentrator curMeter;
        protected int commLevelUp = 0;
        protected int commLevelDown = 0;
        protected MeterOfConcentrator.CommunicateType communicateType = MeterOfConcentrator.CommunicateType.Route;
        public NetTest_GDW_READ(SerialPort _sp, ShowAndSave _recordLog)
            : base(_recordLog)
        {
            testType = TestType.GDW;
            receiveByProtocol = new ProtocolReceiveClass(2000, new ProtocolReceiveClass.FrameType[] { ProtocolReceiveClass.FrameType.Frame3762 });
            spConnect = new SerialPortConnect(receiveByProtocol, null);
            spConnect.Open(_sp);
            // ReadMeterFunction runs while the state machine is in ReadMeter, which
            // CheckNetFunction switches to.
            loopControl.Add(NetTestState.ReadMeter, ReadMeterFunction);
        }

        /// <summary>
        /// Parses one received frame and acts on its AFN type. A frame that fails IsRightPacket is
        /// dropped without logging, and any exception is logged rather than rethrown, so the
        /// receive path keeps running.
        /// </summary>
        protected override void Handle3762Frame(byte[] _data)
        {
            DateTime dtTemp = DateTime.Now;
            // Stays 0xff until a valid frame supplies its sequence number.
            byte seq = 0xff;
            Model.Entity3762 e3762_receive = null;
            try
            {
                e3762_receive = new Model.Entity3762(_data);
                if (null != e3762_receive && e3762_receive.IsRightPacket)
                {
                    seq = e3762_receive.infoArea.SequenceNum;
                    string seqString = seq.ToString("X2");
                    // Counts only well-formed frames; the count is appended to the log label of
                    // confirm frames.
                    Interlocked.Increment(ref receiveCount);
                    string diType = e3762_receive.appArea.Type.ToString();
                    switch (e3762_receive.appArea.Type)
                    {
                        // Confirm: clears the timeout flag and advances the state that was waiting
                        // for it, for example Reset to Wait_03H_F10 and A_CCOAddr to A_MeterAddr.
                        // Other states are left unchanged.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN00H_F1:
                            timeout = false;
                            recordLog.ShowSave(_data, netTestState.ToString() + receiveCount, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            switch (netTestState)
                            {
                                case NetTestState.Pause:
                                    netTestState = nextTestState;
                                    break;
                                case NetTestState.ClearArchives:
                                    netTestState = NetTestState.RoundInit;
                                    break;
                                case NetTestState.A_CCOAddr:
                                    netTestState = NetTestState.A_MeterAddr;
                                    break;
                                case NetTestState.A_MeterAddr:
                                    netTestState = NetTestState.A_MeterAddr;
                                    break;
                                case NetTestState.Reset:
                                    netTestState = NetTestState.Wait_03H_F10;
                                    break;
                                default:
                                    break;
                            }
                            // After a reset, the module is given the longer interval_20s before
                            // the next step; every other confirm re-arms the control timer almost
                            // at once.
                            if (netTestState == NetTestState.Wait_03H_F10)
                            {
                                ControlTimerStart(interval_20s);
                            }
                            else
                            {
                                ControlTimerStart(interval_1ms);//查询间隔再缩小，但应对集中器掉电情况，启动后，第一帧不能马上发送
                            }
                            break;
                        // Deny: the first data byte is the reason code, which picks the log suffix
                        // and, for some codes, a follow-up action. Codes not listed are logged
                        // with no suffix.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN00H_F2:
                            string sTemp = string.Empty;
                            switch (e3762_receive.appArea.DataUnit[0])
                            {
                                // A timeout denial re-arms the control timer at once.
                                case 0:
                                    sTemp = " timeout";
                                    ControlTimerStart(interval_1ms);//查询间隔再缩小，但应对集中器掉电情况，启动后，第一帧不能马上发送
                                    break;
                                case 1:
                                    sTemp = " invalid DT";
                                    break;
                                case 6://0x06  网络搜索完毕
                                    timeout = false;
                                    AddMeterAddressFunction();
                                    break;
                                case 9://0x09  网络繁忙
                                    sTemp = "busy";
                                    break;
                                case 0x0a://0x0a 不支持，也许是任务队列现在满了，该任务没被添加  重排采抄任务
                                    sTemp = "not support";
                                    break;
                                case 0x6D://任务已满
                                    sTemp = "task full";
                                    TaskAddFail(e3762_receive.infoArea.SequenceNum);
                                    break;
                                default:
                                    break;

                            }
                            recordLog.ShowSave(_data, diType + sTemp, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            break;
                        // Answers the module's request with an AFN14H_F2 reply-direction frame
                        // that echoes the received sequence number and carries no address area or
                        // data.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN14H_F2:
                            recordLog.ShowSave(_data, diType + " Timer", ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            Model.Entity3762.InfoArea iArea = new Model.Entity3762.InfoAreaDown(
                                false, seq, false, 0, 0, false, false, false, 0, 0, false, 0);
                            Model.Entity3762.ApplicationArea apArea = new Model.Entity3762.ApplicationArea(
                                Model.Entity3762.ApplicationArea.AFNType.AFN14H_F2,
                                null, Model.Entity3762.ApplicationArea.StandardYear.Y2005,
                                Model.Entity3762.ApplicationArea.ProtocolType.CJT188, false);
                            Model.Entity3762 e3762_tmrCnfDny = new Model.Entity3762(iArea, apArea, null,
                                new Model.Entity3762.ControlArea(Model.Entity3762.ControlArea.ControlAreaType.Reply, Model.Entity3762.ControlArea.CommunicationMode.Broadband), 0);
                            Send(e3762_tmrCnfDny.Data, 0, diType + "r_Timer", ShowAndSave.Option.Send);
                            break;
                        case Model.Entity3762.ApplicationArea.AFNType.AFN14H_F1:
                            recordLog.ShowSave(_data, diType + " Req", ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            break;
                        case Model.Entity3762.ApplicationArea.AFNType.AFN06H_F2:
                            recordLog.ShowSave(_data, diType + " Rep", ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            break;
                        // While the test waits after a reset, this starts archive clearing; in any
                        // other state it sends AFN05H_F1 with the host address as data, logged as
                        // a CCO reset.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN03H_F10:
                            recordLog.ShowSave(_data, diType, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            if (netTestState == NetTestState.Wait_03H_F10)
                            {
                                ClearArchivesFunction();
                            }
                            else
                            {
                                iArea = new Model.Entity3762.InfoAreaDown(false, 256,
                                    false, 0, 0, true, false, false, 0, 0, false, 0);
                                Model.Entity3762.ControlArea cArea = new Model.Entity3762.ControlArea(Model.Entity3762.ControlArea.ControlAreaType.DownStart, Model.Entity3762.ControlArea.CommunicationMode.Broadband);
                                apArea = new Model.Entity3762.ApplicationArea(Model.Entity3762.ApplicationArea.AFNType.AFN05H_F1, hostAddress, Model.Entity3762.ApplicationArea.StandardYear.Y2005, Model.Entity3762.ApplicationArea.ProtocolType.CJT188, false);
                                Model.Entity3762 master = new Model.Entity3762(iArea, apArea, null, cArea, 0);
                                Send(master.Data, 0, master.appArea.Type.ToString() + "CCO Reset", ShowAndSave.Option.Send);
                            }
                            break;
                        // Event report: counts it, confirms it with the received sequence number,
                        // then sends the meter an Entity645 write frame with the event-clear
                        // identifier and data inside an AFN13H_F1 frame.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN06H_F5:
                            roundStatistic.CounterEvent(null);
                            recordLog.ShowSave(_data, diType + "_" + seqString, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            Model.Entity645.ControlArea cArea645 = new Model.Entity645.ControlArea(Model.Entity645.ControlArea.FunctionCode.WriteData, false, false, false);
                            Model.Entity645.DataArea dArea645 = new Model.Entity645.DataArea(
                                Model.Entity645.ConstontData.eventClearDT, Model.Entity645.ConstontData.eventClearData, null, null);
                            byte[] addr645 = null;
                            // Takes the meter address from the 645 frames inside the data unit; if
                            // several are found, the last one wins, and if none are found, addr645
                            // stays null.
                            foreach (ProtocolReceiveClass.DataAnalysisResult resultTemp
                            in ProtocolReceiveClass.AnalysisByteArray(e3762_receive.appArea.DataUnit, new ProtocolReceiveClass.FrameType[] { ProtocolReceiveClass.FrameType.Frame645 }))
                            {
                                if (resultTemp.fType == ProtocolReceiveClass.FrameType.Frame645)
                                {
                                    addr645 = new Model.Entity645(resultTemp.data).Address;
                                }
                            }
                            // The confirm goes out before the clear frame.
                            Send(CreatSendData(NetTestState.Confirm, new byte[] { seq }), 0, "_cnf Evnt", ShowAndSave.Option.Send);
                            Model.Entity645 e645Erase = new Model.Entity645(cArea645, dArea645, addr645, 0, false);
                            Model.Entity3762.ApplicationArea apArea2 = new Model.Entity3762.ApplicationArea(Model.Entity3762.ApplicationArea.AFNType.AFN13H_F1,
                                e645Erase.Data, Model.Entity3762.ApplicationArea.StandardYear.Y2005,
                                Model.Entity3762.ApplicationArea.ProtocolType.CJT188, false);
                            Model.Entity3762.AddressArea aArea = new Model.Entity3762.AddressArea(hostAddress, addr645, null);
                            iArea = new Model.Entity3762.InfoAreaDown(true, 256, false, 0, 0, true, false, false, 0, 0, false, 0);
                            // No control area is passed here, unlike the other frames built in
                            // this method.
                            Model.Entity3762 master1 = new Model.Entity3762(iArea, apArea2, aArea, null, 0);
                            Send(master1.Data, 0, master1.appArea.Type.ToString() + "_clr Evnt", ShowAndSave.Option.Send);
                            break;
                        // Meter data replies are matched to a task here instead of being logged
                        // directly; HandleReceive does its own logging.
                        case Model.Entity3762.ApplicationArea.AFNType.AFN13H_F1:
                            HandleReceive(_data, e3762_receive, dtTemp, diType);
                            break;
                        case Model.Entity3762.ApplicationArea.AFNType.AFN10H_F21:
                            recordLog.ShowSave(_data, diType + "_" + seqString, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            Handle10HF21(e3762_receive);
                            break;
                        default:
                            recordLog.ShowSave(_data, diType, ShowAndSave.Option.SaveAndShow, dtTemp.Ticks);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Each part of the exception is logged as a separate error entry.
                recordLog.ShowSave(e.Message, "Err", ShowAndSave.Option.ERROR);
                if (e.InnerException != null)
                    recordLog.ShowSave(e.InnerException.ToString(), "Err", ShowAndSave.Option.ERROR);
                recordLog.ShowSave(e.Source, "Err", ShowAndSave.Option.ERROR);
                recordLog.ShowSave(e.StackTrace, "Err", ShowAndSave.Option.ERROR);
                recordLog.ShowSave(e.TargetSite.ToString(), "Err", ShowAndSave.Option.ERROR);
            }
        }

        /// <summary>
        /// Finds the read task this reply belongs to and passes the result on through
        /// HandleReceiveTask; with no tasks, the frame is only logged as N_Rx.
        /// </summary>
        private void HandleReceive(byte[] _data, Model.Entity3762 _e3762_receive, DateTime _dt, string _diType)
        {
            {
                bool isMatch = false;
                if (taskList == null || taskList.Count < 1)
                {
                    recordLog.ShowSave(_data, _diType + "N_Rx", ShowAndSave.Option.SaveAndShow, _dt.Ticks);
                    return;
                }
                else
                {
                    // Each entry of taskList is taken as NetTestTask_read, and null or idle tasks
                    // are skipped.
                    foreach (NetTestTask_read nTTItem in taskList)
                    {
                        if (nTTItem == null || !nTTItem.IsTaskWorking)
                        {
                            continue;
                        }
                        // Both tests must pass: the task's CompareSequenceNum, and the frame's
                        // source address containing the task's meter address as checked by
                        // InquireByteArrayIsExsit. Because of &&, the address is tested only after
                        // the sequence test succeeds.
                        if (nTTItem.CompareSequenceNum(_e3762_receive.infoArea.SequenceNum) &&
                            UsefullFuncClass.InquireByteArrayIsExsit(_e3762_receive.addressArea.OriAddress, nTTItem.Meter.Address, 0, 0)
                            )
                        {
                            isMatch = true;
                            string sTemp = UsefullFuncClass.byteToHexString(_data);
                            Model.Entity3762.DT13H_F1 e3762_dat = (_e3762_receive.appArea.DataUnitObj as Model.Entity3762.DT13H_F1);
                            // A data field shorter than 10 bytes is reported as a timeout with no
                            // data; otherwise a fresh copy of the data is passed on. Example:
                            // DtLength 4 takes the timeout path, while DtLength 20 passes its
                            // data.
                            if (e3762_dat.DtLength < 10)
                            {
                                HandleReceiveTask(nTTItem, _dt, true, null, sTemp, 256);
                            }
                            else
                            {
                                byte[] tempByteArr = new byte[e3762_dat.DtData.Length];
                                Array.Copy(e3762_dat.DtData, tempByteArr, tempByteArr.Length);
                                HandleReceiveTask(nTTItem, _dt, false, tempByteArr, sTemp, 256);
                            }
                            // Only the first matching task receives the reply.
                            break;
                        }
                    }
                    // A reply that matches no working task is logged as N_Mtch and otherwise
                    // ignored.
                    if (!isMatch)
                    {
                        recordLog.ShowSave(_data, _diType + " N_Mtch", ShowAndSave.Option.SaveAndShow, _dt.Ticks);
                    }
                }
            }
        }

        /// <summary>
        /// 检查广播网络
        /// </summary>
        protected override int CheckNetFunction()
        {
            // Only a result of 0 switches to ReadMeter and arms the control timer at 1 s; the
            // result is returned unchanged either way.
            int checkResult = base.CheckNetFunction();
            if (checkResult == 0)
            {
                netTestState = NetTestState.ReadMeter;//网络检查完毕后，进入读表端口候电状态
                ControlTimerStart(interval_1s);
            }
            return checkResult;
        }
    }
}

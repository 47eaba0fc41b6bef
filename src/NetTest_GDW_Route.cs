/*
 * Simulates a concentrator's route-mode reading test over a serial port using 376.2 frames. The
 * constructor opens the port with a 376.2 frame receiver and adds a ReStart step to the base
 * control loop. Handle3762Frame parses each incoming frame, switches on its AFN type, moves the
 * shared netTestState along and sends any answer. A route request (14H_F1) is answered by
 * Handle14H_F1 with the next read for that meter. The matching 06H_F2 reply, or a later request
 * while the read is still outstanding, is settled by HandleReceive. These two hand over through
 * curMeter, the timeout flag and timeRorMeter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using LogShowAndSave;
using Model;
using System.IO.Ports;
using BLL;
using UniversalProject;

namespace SimulatedConcentrator
{
  /// <summary>
  /// 路由测试类。
  /// </summary>
  class NetTest_GDW_Route : NetTest
  {
    /// <summary>
    /// Meter whose read was last sent by Handle14H_F1, so HandleReceive knows which meter the next
    /// reply or timeout belongs to; while still null, HandleReceive returns without recording
    /// anything.
    /// </summary>
    private MeterOfConcentrator curMeter;
    /// <summary>
    /// Reset each time a read is sent; HandleReceive turns its ticks into the response time of a
    /// matched reply.
    /// </summary>
    private MTimer timeRorMeter;
    public MeterOfConcentrator.CommunicateType CommunicateType { get { return communicateType; } }
    /// <summary>
    /// Passed unchanged to SetRRCinfo on every successful reply; nothing in this class changes them
    /// from 0.
    /// </summary>
    protected int commLevelUp = 0, commLevelDown = 0;
    /// <summary>
    /// Tags each successful reply's RRC info as route-mode reading.
    /// </summary>
    protected MeterOfConcentrator.CommunicateType communicateType = MeterOfConcentrator.CommunicateType.Route;

    /// <summary>
    /// 测试类构造函数。
    /// </summary>
    /// <param name="_sp">串口名称。</param>
    /// <param name="_recordLog">日志记录类。</param>
    public NetTest_GDW_Route(SerialPort _sp, ShowAndSave _recordLog)
      : base(_recordLog)
    {
      testType = TestType.GDW;

      //实例化串口管理类。
      receiveByProtocol = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3762);
      // The connection is opened on the given port inside the constructor, so frames can arrive as
      // soon as the object exists.
      spConnect = new SerialPortConnect(receiveByProtocol, null);
      spConnect.Open(_sp);

      timeRorMeter = new MTimer();

      // CheckNetFunction switches to ReStart when a round finishes, and this entry makes the loop
      // run ReStartFunction for that state.
      loopControl.Add(NetTestState.ReStart, ReStartFunction);
    }

    #region 功能函数。

    /// <summary>
    /// 处理集中器数据接口。
    /// </summary>
    /// <param name="_data">数据域数据。</param>
    protected override void Handle3762Frame(byte[] _data)
    {
      // Taken once on arrival and used as the timestamp of every log entry for this frame, and as
      // the stop time HandleReceive records for a read.
      DateTime dtTemp_Start = DateTime.Now;

      // Keeps 0xff only if parsing throws before the header is read; otherwise it holds the
      // frame's own sequence number, which confirms and timer replies echo back.
      byte seqNum = 0xff;//帧流水号。

      Entity3762 e3762 = null;

      try
      {
        e3762 = new Entity3762(_data);

        // Frames that fail IsRightPacket are dropped silently: not logged, not counted.
        if (e3762 != null && e3762.IsRightPacket)
        {
          seqNum = e3762.infoArea.SequenceNum;
          string strSeqNum = seqNum.ToString("X2");
          Interlocked.Increment(ref receiveCount);//接收统计次数。
          string str = e3762.appArea.Type.ToString();

          switch (e3762.appArea.Type)
          {
            #region 应答帧。
            case Entity3762.ApplicationArea.AFNType.AFN00H_F1:
              timeout = false;
              recordLog.ShowSave(_data, netTestState.ToString() + receiveCount, ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。

              // An acknowledgement advances the setup sequence. Pause resumes nextTestState,
              // ClearArchives moves to RoundInit, A_CCOAddr moves to A_MeterAddr, and Reset moves
              // to Wait_03H_F10. A_MeterAddr stays where it is, so each acknowledged address lets
              // the loop send the next one.
              if (netTestState == NetTestState.Pause) { netTestState = nextTestState; }
              else if (netTestState == NetTestState.ClearArchives) { netTestState = NetTestState.RoundInit; }
              else if (netTestState == NetTestState.A_CCOAddr) { netTestState = NetTestState.A_MeterAddr; }
              else if (netTestState == NetTestState.A_MeterAddr) { netTestState = NetTestState.A_MeterAddr; }
              else if (netTestState == NetTestState.Reset) { netTestState = NetTestState.Wait_03H_F10; }

              // After a reset, the CCO gets 20 s to send its 03H_F10 report. In Route_Tx the
              // control timer is stopped because the CCO's own route requests drive the reading.
              // Every other state re-runs the control loop after 1 ms.
              if (netTestState == NetTestState.Wait_03H_F10)
              {
                ControlTimerStart(interval_20s);
              }
              else if (netTestState == NetTestState.Route_Tx)
              {
                ControlTimerStop();
                timeout = false;
              }
              else
              {
                ControlTimerStart(interval_1ms);
              }
              break;
            #endregion
            #region 否认帧。
            case Entity3762.ApplicationArea.AFNType.AFN00H_F2:
              string strForNAC = string.Empty;
              // The first data byte is the denial reason. Code 0 re-runs the control loop, code 6
              // goes straight on to adding meter addresses, and code 109 reports the task with
              // this sequence number as failed. Every other code is only logged, with an empty
              // suffix for codes not listed.
              switch (e3762.appArea.DataUnit[0])
              {
                case 0:
                  strForNAC = " timeout";
                  ControlTimerStart(interval_1ms);
                  break;
                case 1:
                  strForNAC = " invalid DT";
                  break;
                case 6:
                  timeout = false;
                  AddMeterAddressFunction();
                  break;
                case 9:
                  strForNAC = "busy";
                  break;
                case 10:
                  strForNAC = "not support";
                  break;
                case 109:
                  strForNAC = "task full";
                  TaskAddFail(e3762.infoArea.SequenceNum);
                  break;
              }
              recordLog.ShowSave(_data, str + strForNAC, ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
              break;
            #endregion
            #region Timer
            case Entity3762.ApplicationArea.AFNType.AFN14H_F2:
              recordLog.ShowSave(_data, str + " Timer", ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
              // The timer request is answered with an AFN14H_F2 frame that has no data and carries
              // the request's own sequence number.
              Entity3762.InfoAreaDown infoAreaTimer = new Entity3762.InfoAreaDown(false, seqNum, false, 0, 0, false, false, false, 0, 0, false, 0);
              Entity3762.ApplicationArea appAreaTimer = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F2, null, Entity3762.ApplicationArea.StandardYear.Y2009, Entity3762.ApplicationArea.ProtocolType._698_1_2013, false);
              Entity3762 m_e3762Timer = new Entity3762(infoAreaTimer, appAreaTimer, null, new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband), 0);
              Send(m_e3762Timer.Data, 0, str + "r_Timer", ShowAndSave.Option.Send, 0);
              break;
            #endregion
            #region 路由请求 14H_F1。
            case Entity3762.ApplicationArea.AFNType.AFN14H_F1:
              // Route requests that arrive outside the two routing states are ignored and not
              // logged.
              if (netTestState == NetTestState.Route_Rx || netTestState == NetTestState.Route_Tx)
              {
                recordLog.ShowSave(_data, str + " Req", ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
                // timeout still being true means the read sent for the previous request never got
                // its 06H_F2 reply. It is booked as a timeout against curMeter before the new
                // request replaces curMeter.
                if (netTestState == NetTestState.Route_Tx && timeout)
                { //前一个未完成,读取前一个档案
                  HandleReceive(e3762, true, dtTemp_Start);
                }
                Handle14H_F1(e3762);
                // Set even when the meter is unknown or finished, so a reply is only accepted
                // after at least one request.
                netTestState = NetTestState.Route_Tx;
              }
              break;
            #endregion
            #region 路由回复 14H_F9。
            case Entity3762.ApplicationArea.AFNType.AFN06H_F2:
              // A reply is taken only while a read is outstanding. The state moves to Route_Rx
              // first, so a duplicate reply is ignored.
              if (netTestState == NetTestState.Route_Tx)
              {
                recordLog.ShowSave(_data, str + " Rep", ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。

                netTestState = NetTestState.Route_Rx;
                HandleReceive(e3762, false, dtTemp_Start);
                Send(CreatSendData(NetTestState.Confirm, new byte[] { seqNum }), 0, "Confirm", ShowAndSave.Option.Send, 0);
                // Cleared so that the next route request does not count this already settled read
                // as a timeout.
                timeout = false;
              }
              break;
            #endregion
            #region 复位。
            case Entity3762.ApplicationArea.AFNType.AFN03H_F10:
              recordLog.ShowSave(_data, str, ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。

              // In Wait_03H_F10 this report finishes the reset sequence, and the test moves on to
              // clearing archives. In any other state it is answered with an AFN05H_F1 frame that
              // carries hostAddress.
              if (netTestState == NetTestState.Wait_03H_F10)
              { //配置复位后，测试延时发送 03H_FxxH
                ClearArchivesFunction();
              }
              else
              {
                Entity3762.InfoAreaDown infoArea = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0, false, 0);
                Entity3762.ControlArea control = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.Reply, Entity3762.ControlArea.CommunicationMode.Broadband);
                Entity3762.ApplicationArea appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F1, hostAddress, Entity3762.ApplicationArea.StandardYear.Y2009, Entity3762.ApplicationArea.ProtocolType._698_1_2013, false);
                Entity3762 m_e3762F5H = new Entity3762(infoArea, appArea, null, control, 0);
                Send(m_e3762F5H.Data, 0, m_e3762F5H.appArea.Type.ToString() + "CCO Reset", ShowAndSave.Option.Send, 0);
              }
              break;
            #endregion
            #region 事件清除。重要事件
            case Entity3762.ApplicationArea.AFNType.AFN06H_F5:
              // An event report is counted, confirmed, and followed by a 645 event-clear command
              // wrapped in a 13H_F1 frame addressed to the reporting meter.
              roundStatistic.CounterEvent();
              recordLog.ShowSave(_data, (str + "_" + strSeqNum), ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。

              Entity645.ControlArea control645 = new Entity645.ControlArea(Entity645.ControlArea.FunctionCode.BroadcastCheckTime,
                false, false, false);
              Entity645.DataArea dataArea645 = new Entity645.DataArea(Entity645.ConstontData.eventClearDT,
                Entity645.ConstontData.eventClearData, null, null);
              byte[] meterAddr = null;
              // The meter address comes from the 645 frames found inside the report's data unit;
              // when several are present the last one wins, and when none is found meterAddr stays
              // null.
              foreach (ProtocolReceiveClass.DataAnalysisResult rst in ProtocolReceiveClass.AnalysisByteArray(e3762.appArea.DataUnit, ProtocolReceiveClass.FrameType.Frame645))
              {
                if (rst.fType == ProtocolReceiveClass.FrameType.Frame645)
                {
                  meterAddr = new Entity645(rst.data).Address;
                }
              }
              // The confirm goes out before the clear command, so the CCO gets its acknowledgement
              // first.
              Send(CreatSendData(NetTestState.Confirm, new byte[] { seqNum }), 0, "_cnf Evnt", ShowAndSave.Option.Send, 0);

              Entity645 entity645 = new Entity645(control645, dataArea645, meterAddr, 0);

              Entity3762.ApplicationArea appAreaEvent = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN13H_F1, entity645.Data, Entity3762.ApplicationArea.StandardYear.Y2009, Entity3762.ApplicationArea.ProtocolType._698_1_2013, false);
              Entity3762.AddressArea addArea = new Entity3762.AddressArea(hostAddress, meterAddr, null);
              Entity3762.InfoAreaDown infoAreaEvent = new Entity3762.InfoAreaDown(true, 256, false, 0, 0, true, false, false, 0, 0, false, 0);
              Entity3762 m_e3762F13H = new Entity3762(infoAreaEvent, appAreaEvent, addArea, null, 0);
              Send(m_e3762F13H.Data, 0, m_e3762F13H.appArea.Type.ToString() + "_clr Evnt", ShowAndSave.Option.Send, 0);
              break;
            #endregion
            #region 计量电能表事件数据(重要事件)确认帧。
            case Entity3762.ApplicationArea.AFNType.AFN13H_F1:
              recordLog.ShowSave(_data, (str + "_" + strSeqNum), ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
              break;
            #endregion
            #region 上行主动上报和应答帧。
            case Entity3762.ApplicationArea.AFNType.AFN10H_F21:
              recordLog.ShowSave(_data, (str + "_" + strSeqNum), ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
              Handle10HF21(e3762);
              break;
            #endregion
            #region 其他帧。
            // Any other AFN type is only logged and gets no answer.
            default:
              recordLog.ShowSave(_data, str, ShowAndSave.Option.SaveAndShow, dtTemp_Start.Ticks, false);//记录收到的数据。
              break;
            #endregion
          }
        }
      }
      catch (Exception ex)
      {
        recordLog.ShowSave(ex.Message, "Err", ShowAndSave.Option.ERROR, 0);
        if (ex.InnerException != null)
          recordLog.ShowSave(ex.InnerException.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.Source, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.StackTrace, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.TargetSite.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
      }
    }

    /// <summary>
    /// 处理路由请求。
    /// </summary>
    /// <param name="_e3762">3762格式数据。</param>
    void Handle14H_F1(Entity3762 _e3762)
    {
      // isWorking is set back to false after the catch block, so it is cleared even when handling
      // throws.
      isWorking = true;//工作中。

      try
      {
        Entity3762.DT14H_F1 dtUnit = _e3762.appArea.DataUnitObj as Entity3762.DT14H_F1;
        // The meter is looked up by the address in the request. An unknown address gets no reply
        // at all, and the timeout flag is left unchanged.
        MeterOfConcentrator meter = SearchMeter(dtUnit.Address);
        if (meter != null)
        {
          // Gives the next read frame for this meter, or null when it has nothing left to read.
          byte[] sendData = meter.IsNeedReadNow(true);
          if (sendData == null)//任务完成
          {
            // A finished meter gets the fixed AFN14H_F1 reply from CreatSendData, which echoes the
            // request's sequence number, and no timeout is armed.
            Send(CreatSendData(NetTestState.Route_Tx, new byte[] { _e3762.infoArea.SequenceNum }), 0, "Finish", ShowAndSave.Option.Send, 0);//记录发送的数据。
            timeout = false; //不进超时判断。
          }
          else
          {
            // The reply data is 0x02, 0x00, a one-byte frame length, the frame, then a trailing 0.
            // For example, a 16-byte frame becomes 02 00 10, the 16 bytes, then 00, which is 20
            // bytes in all. The length field is one byte, so the frame must stay within 255 bytes.
            List<byte> listData = new List<byte>();
            listData.Add(0x02);
            listData.Add(0x00);
            listData.Add((byte)sendData.Length);
            listData.AddRange(sendData);
            listData.Add(0);

            Entity3762.ControlArea control = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
            Entity3762.InfoAreaDown infoArea = new Entity3762.InfoAreaDown(true, _e3762.infoArea.SequenceNum, false, 0, 0, false, false, false, 0, 0, false, 0);
            Entity3762.ApplicationArea appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F1, listData.ToArray(), Entity3762.ApplicationArea.StandardYear.Y2009, Entity3762.ApplicationArea.ProtocolType._698_1_2013, false);
            Entity3762.AddressArea addArea = new Entity3762.AddressArea(hostAddress, meter.Address, null);
            Entity3762 m_e3762A14H_Dn = new Entity3762(infoArea, appArea, addArea, control, 0);
            Send(m_e3762A14H_Dn.Data, 0, " Rsp", ShowAndSave.Option.Send, 0);//发送时，记录发送的数据。
            // These four steps arm the timeout, remember the meter and restart its timer. A 06H_F2
            // reply or the next request can then settle this read in HandleReceive.
            timeout = true; //进超时判断
            curMeter = meter;
            timeRorMeter.Reset();
            roundStatistic.SendStatistic();
          }
        }
      }
      catch (Exception ex)
      {
        recordLog.ShowSave(ex.Message, "Err", ShowAndSave.Option.ERROR, 0);
        if (ex.InnerException != null)
          recordLog.ShowSave(ex.InnerException.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.Source, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.StackTrace, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.TargetSite.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
      }

      isWorking = false;//工作结束。
    }

    /// <summary>
    /// Settles the outstanding read of curMeter. With _istimeout true on entry, the reply content
    /// is not examined and a zero duration is recorded. Otherwise the reply's meter is checked, its
    /// data is verified, and the elapsed time is recorded, all before the round totals are updated.
    /// </summary>
    void HandleReceive(Entity3762 _e3762, bool _istimeout, DateTime _dtTemp)
    {
      isWorking = true;//工作中。

      try
      {
        if (curMeter == null)
        { return; }

        TimeSpan ts;
        if (_istimeout)
        {
          ts = new TimeSpan(0);
        }
        else
        {
          // This is the time since Handle14H_F1 reset the timer, that is, the response time of
          // this read.
          ts = new TimeSpan(timeRorMeter.GetTimeTicks());

          Entity3762.DT06H_F2 dtUnit = _e3762.appArea.DataUnitObj as Entity3762.DT06H_F2;
          MeterOfConcentrator meter;
          // The reply's source address is used when the frame has an address area; otherwise the
          // address is taken from the 645 frame in the reply content.
          if (_e3762.addressArea != null)
            meter = SearchMeter(_e3762.addressArea.OriAddress);
          else
          {
            Entity645 e645 = new Entity645(dtUnit.Content);
            meter = SearchMeter(e645.Address);
          }
          // A reply from another meter, or from an unknown one, is counted as a timeout for
          // curMeter rather than as a success.
          if (meter == null || meter.SerialNum != curMeter.SerialNum)//回复的表地不匹配，认为超时。
          {
            _istimeout = true;
          }
          if (!_istimeout)
          {
            // curMeter decides whether the content answers its read; a false result turns the read
            // into a failure, and RRC info is stored only when it is accepted.
            _istimeout = !curMeter.ReturnFinishSignByReceiveData(dtUnit.Content, true);
            curMeter.SetRRCinfo(communicateType, commLevelUp, commLevelDown);
          }
        }
        // The frame is cast to its upward info area to pass the reported phase with the stop
        // information.
        curMeter.SetStopInfo(ts, _dtTemp, _istimeout, (_e3762.infoArea as Entity3762.InfoAreaUp).ActualPhaseSign);
        roundStatistic.RecvStatistic(ts, _istimeout, true);
        // Once every archive of this meter has been read, the round totals are updated.
        if (curMeter.AllFinish)//全部档案抄读成功
        {
          roundStatistic.UpdateRoundTotalStatistic(_dtTemp, ref isWorking, true);
        }
      }
      catch (Exception ex)
      {
        recordLog.ShowSave(ex.Message, "Err", ShowAndSave.Option.ERROR, 0);
        if (ex.InnerException != null)
          recordLog.ShowSave(ex.InnerException.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.Source, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.StackTrace, "Err", ShowAndSave.Option.ERROR, 0);
        recordLog.ShowSave(ex.TargetSite.ToString(), "Err", ShowAndSave.Option.ERROR, 0);
      }

      isWorking = false;
    }
    #endregion

    /// <summary>
    /// Only Route_Tx is built here; every other state falls through to the base frame builder.
    /// </summary>
    protected override byte[] CreatSendData(NetTestState _nts, byte[] _data = null)
    {
      Entity3762.InfoArea infoArea = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0, false, 0);
      Entity3762.ApplicationArea appArea = null;
      Entity3762.ControlArea control = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.Reply, Entity3762.ControlArea.CommunicationMode.Broadband);
      switch (_nts)
      {
        case NetTestState.Route_Tx:
          control = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
          // For Route_Tx, _data must hold at least one byte, which is the request's sequence
          // number to echo.
          infoArea = new Entity3762.InfoAreaDown(false, _data[0], false, 0, 0, false, false, false, 0, 0, false, 0);
          // This fixed data starts with 0x01, where a reply carrying a read starts with 0x02.
          // Handle14H_F1 sends it when a meter has nothing left to read.
          appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F1, new byte[] { 0x01, 0x00, 0, 0 }, Entity3762.ApplicationArea.StandardYear.Y2009, Entity3762.ApplicationArea.ProtocolType._698_1_2013, false);
          break;
        default:
          return base.CreatSendData(_nts, _data);
      }
      Entity3762 e3762 = new Entity3762(infoArea, appArea, null, control, 0);

      return e3762.Data;
    }

    /// <summary>
    /// 处理日常速率抄读控制。
    /// </summary>
    /// <returns>超时判断，0为全成功，-1为超时失败，1为数据出错失败。</returns>
    protected override int CheckNetFunction()
    {
      // A base result of 0 means the round finished. The test then switches to ReStart and runs
      // the loop again after 1 s. The results -1 and 1 are returned without any state change.
      int checkResult = base.CheckNetFunction();

      if (checkResult == 0)
      {//抄读完成。
        netTestState = NetTestState.ReStart;
        ControlTimerStart(interval_1s);
      }

      return checkResult;
    }
  }
}

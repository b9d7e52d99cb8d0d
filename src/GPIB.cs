/*
 * Drives a wafer prober over a VISA message-based session. FindIO collects instrument resource
 * names, ConnectOnSever opens the first one into a static session and subscribes to its service
 * requests, and OnServiceRequest then reacts to each status byte the prober raises. On status 'F'
 * it reads the wafer parameter block, the on-wafer site map and the current XY coordinates, logs
 * them into the inherited logString and calls runFlow. Status 'G' does the same without the
 * parameter block, and 'K' unloads the wafer and saves log and summary. SetBin packs per-site bin
 * results into a 'C' frame and writes it through Send, and P12_CMD builds command frames and turns
 * reply bytes into text. The order is ConnectIO (which runs FindIO), then ConnectOnSever, before
 * anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ivi.Visa;
using NationalInstruments.Visa;

namespace GpibIO
{
    /// <summary>
    /// Wafer parameters kept as the raw fixed-width text slices cut from the prober's reply in
    /// OnServiceRequest. No field is trimmed or converted to a number, so padding stays in the
    /// values.
    /// </summary>
    public struct WaferParameter
    {
        public string Wafer_name;
        public string Wafer_Size;
        public string Orientation_flat_direction;
        public string X_index_size;
        public string Y_index_size;
        public string Over_drive;
        public string Edge_correct;
        public string Consecutive_fail_Mode;
        public string Consecutive_fail_Count;
        public string Consecutive_fail_Skip;
        public string Pre_set_X;
        public string Pre_set_Y;
        public string Multi_testing_Y_or_N;
        public string Multi_testing_Mode;
        public string Multi_testing_Location;
        public string Multi_testing_Multiple_die;
    }
    /// <summary>
    /// Holds its state in fields inherited from EquipmentIO (iostatus, OnWafer, logString) and
    /// drives the shared flow through inherited runFlow, saveLog and saveSummary. The VISA session
    /// itself is static.
    /// </summary>
    public class Gpib : Common.IxvotorIO.EquipmentIO
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Filled by FindIO and never cleared, so every ConnectIO call appends the found resources
        /// again. OpenGpib only ever opens entry 0.
        /// </summary>
        List<string> gpibResource = new List<string>();
        /// <summary>
        /// Static, so one session is shared by every Gpib instance and by anything using MbSession.
        /// It stays null until OpenGpib succeeds.
        /// </summary>
        static IMessageBasedSession mbSession;
        /// <summary>
        /// 上晶时读取的wafer参数
        /// </summary>
        public WaferParameter waferParameter;
        public Gpib()
        {
        }
        public static IMessageBasedSession MbSession { get => mbSession; set => mbSession = value; }

        #region //私有方法
        /// <summary>
        /// 注册事件打开接口
        /// </summary>
        private void OpenGpib()
        {
            try
            {
                // The manager is disposed when this try block ends. The session it opened keeps
                // living in the static field.
                using var resourceManager = new ResourceManager();
                mbSession = (MessageBasedSession)resourceManager.Open(gpibResource[0]);
                mbSession.SynchronizeCallbacks = true;                 //创建轻量级共享会话sultenable异常捕获
                mbSession.TimeoutMilliseconds = 3000;                  //超时时间3秒；
                mbSession.TerminationCharacterEnabled = true;          //终止回车键
                // Because reads end at LF, each RawIO.Read or ReadString below returns one prober
                // reply line.
                mbSession.TerminationCharacter = (byte)'\x0A';     //终止\n 
            }

            catch (Exception err)
            {
                var msg = "Gpib connection failed.";
                logger.Error(err, msg);
                throw;
            }
            try
            {
                // Subscribed only after the session is fully configured, so no request arrives on
                // a half-set-up session.
                mbSession.ServiceRequest += OnServiceRequest;//注册事件处理程序

            }
            catch (Exception err)
            {
                logger.Error(err);
                throw;
            }

        }

        /// <summary>
        /// Gpib命令接收函数
        /// </summary>
        private void OnServiceRequest(object sender, VisaEventArgs e)
        {
            try
            {
                // Marks the link busy for the length of the handler. Both the normal end and the
                // catch block set it back to Succeeded, so a failure does not leave it busy.
                iostatus = Common.IxvotorIO.IOstatus.Communicationing;//激活信号
                var mb = (MessageBasedSession)sender;
                // The status byte is compared to letter codes, for example 0x46 for 'F'.
                byte flag = System.Convert.ToByte(mb.ReadStatusByte());
                switch (flag)
                {
                    case (byte)'F':
                        //接收参数请求
                        Send(P12_CMD.Func_cmd("Wafer Parameter Request"));

                        //数据读取并参数结构体压缩
                        string parameter = mb.RawIO.ReadString(); 
                        // Layout by character offset: name 0–19, size 20, flat direction 21–25, X
                        // and Y index 26–30 and 31–35, overdrive 36–38, edge correction 39–40,
                        // fail mode/count/skip 41–44, preset X and Y 45–50, multi-test fields
                        // 63–67. Characters 51–62 are not read.
                        WaferParameter write_data;
                        write_data.Wafer_name = parameter.Substring(0, 20);
                        write_data.Wafer_Size = parameter.Substring(20, 1);
                        write_data.Orientation_flat_direction = parameter.Substring(21, 5);
                        write_data.X_index_size = parameter.Substring(26, 5);
                        write_data.Y_index_size = parameter.Substring(31, 5);
                        write_data.Over_drive = parameter.Substring(36, 3);
                        write_data.Edge_correct = parameter.Substring(39, 2);
                        write_data.Consecutive_fail_Mode = parameter.Substring(41, 1);
                        write_data.Consecutive_fail_Count = parameter.Substring(42, 2);
                        write_data.Consecutive_fail_Skip = parameter.Substring(44, 1);
                        write_data.Pre_set_X = parameter.Substring(45, 3);
                        write_data.Pre_set_Y = parameter.Substring(48, 3);
                        write_data.Multi_testing_Y_or_N = parameter.Substring(63, 1);
                        write_data.Multi_testing_Mode = parameter.Substring(64, 1);
                        write_data.Multi_testing_Location = parameter.Substring(65, 2);
                        write_data.Multi_testing_Multiple_die = parameter.Substring(67, 1);
                        // Filling a local first and assigning the whole struct here means a parse
                        // failure leaves the previous waferParameter untouched.
                        waferParameter = write_data;

                        //获取on wafer信息
                        Send(P12_CMD.Func_cmd("On wafer information"));
                        // Raw bytes rather than a string, because each byte carries site bits that
                        // GetOnwaferSite decodes.
                        byte[] receive_wafer_bit = mb.RawIO.Read();
                        //接受并解析on wafer message
                        OnWafer = GetOnwaferSite(receive_wafer_bit);
                        HandleOnWaferMsg(OnWafer);

                        //发送坐标请求命令
                        Send(P12_CMD.Func_cmd("Current XY Coordinates"));
                        string xyCoordinate = mb.RawIO.ReadString();
                        HandleCoordinateMsg(xyCoordinate);
                        //上晶准备完成
                        runFlow();
                        break;
                    case (byte)'Y':
                        // Answers status 'Y' with the 'Q' frame from P12_CMD.
                        Send(P12_CMD.Func_cmd("Pass Input"));
                        break;
                    case (byte)'G':                     //wafer 准备
                        Send(P12_CMD.Func_cmd("On wafer information"));

                        // Same sequence as the 'F' branch but without the wafer parameter request,
                        // so waferParameter keeps its last value.
                        OnWafer=GetOnwaferSite(mb.RawIO.Read());
                        HandleOnWaferMsg(OnWafer);
                        //发送坐标请求命令
                        Send(P12_CMD.Func_cmd("Current XY Coordinates"));
                        HandleCoordinateMsg(mb.RawIO.ReadString());
                        //上晶准备完成
                        runFlow();
                        break;
                    case (byte)'K':
                        //wafer  unload
                        Send(P12_CMD.Func_cmd("Unload Wafer"));
                        // Runs after the unload command is written. The reply to that command is
                        // not read here.
                        saveLog();
                        saveSummary();
                        break;
                    case (byte)'H':
                        break;
                    case (byte)'I':
                        break;
                    case (byte)'J':
                        break;
                }
                iostatus = Common.IxvotorIO.IOstatus.Succeeded; //close信号
            }
            catch (Exception ex)
            {
                iostatus = Common.IxvotorIO.IOstatus.Succeeded;
                var msg = "OnServiceRequest " + ex.ToString();
                logger.Error(ex, msg);
                // Rethrows as a plain Exception whose message carries the original exception text.
                // The original exception object is not attached as inner exception.
                throw new Exception(msg);
            }
        }
        /// <summary>
        /// 获取wafer是否已点亮
        /// </summary>
        private int[] GetOnwaferSite(byte[] receive)
        {
            // Example: reply {0x05, 0x0A, CR, LF} gives count 8. Byte 0x05 sets sites 0 and 2,
            // byte 0x0A sets sites 5 and 7, so the result is {1,0,1,0,0,1,0,1}.
            int count=(receive.Length-2) * 4;
            int[] _array_site = new int[count];
            for (int n = 0; n < receive.Length-2; n++)
            {
                int x = receive[n];
                //复制状态
                for (int j = 0; j < 4; j++)
                {
                    // The masked value is either 0 or exactly 1<<j, so the four cases together
                    // mean "bit j is set".
                    switch (x & (1 << j))
                    {
                        case 0b00000001:
                        case 0b00000010:
                        case 0b00000100:
                        case 0b00001000:
                            _array_site[j + n * 4] = 1;
                            break;
                        default:
                            _array_site[j + n * 4] = 0;
                            break;
                    }

                }
            }
            return _array_site;
        }

        /// <summary>
        /// 检测On wafer信息
        /// </summary>
        private void HandleOnWaferMsg(int[] onWaferMsg)
        {
            for (int i = 0; i < onWaferMsg.Length; i++)
            {
                // Example: site 5 lit gives the line "Site:05 1". The "00" format pads the index
                // to two digits.
                logString +=  "Site:" + i.ToString("00") + " " + onWaferMsg[i].ToString() + Environment.NewLine;
            }
        }
        /// <summary>
        /// 检测X,Y坐标
        /// </summary>
        private void HandleCoordinateMsg(string msg)
        {
            logString += "x" + msg.Substring(0, 3) + ",y" + msg.Substring(3, 4) + Environment.NewLine;
        }
        #endregion

        #region  //继承虚函数覆写
        /// <summary>
        /// 寻找仪器
        /// </summary>
        public override void FindIO()
        {
            try
            {
                using (var resourceManager = new ResourceManager())
                {
                    foreach (string resource in resourceManager.Find("(GPIB|TCPIP|USB)?*INSTR"))
                    {
                        gpibResource.Add(resource);
                    }
                }
            }
            catch (Exception err)
            {
                string msg = "Gpib FindIO Error:";
                logger.Error(err, msg);
                throw new Exception(msg + err.ToString());
            }
            
        }
        /// <summary>
        /// 上晶准备阶段连接设备
        /// </summary>
        public override void ConnectOnSever()
        {
            if (gpibResource.Count == 0)
            {
                return;
            }
            else if (iostatus == Common.IxvotorIO.IOstatus.connected)
            {
                OpenGpib();
                // Moving off connected is also what later lets Dispose close the session.
                iostatus = Common.IxvotorIO.IOstatus.Succeeded;//等待上晶准备阶段
            }
        }
        /// <summary>
        /// 测试时连接设备
        /// </summary>
        public override void ConnectIO()
        {
            FindIO();
        }
        /// <summary>
        /// 关闭后断开连接
        /// </summary>
        public override void DisConnectIO()
        {
        }

        /// <summary>
        /// 设置下发分bin
        /// </summary>
        public override void SetBin(List<int> list_bin,int mode_flag)
        {
            int totalbin = list_bin.Count;
            List<int> listbit = new List<int>();
            List<int> list_head = new List<int>();
            List<byte> send_bin = new List<byte>();
            // Header accumulator. It always keeps 0x40 set, so an all-good group still sends 0x40.
            int x = 0b01000000;//头各项
            for (int i = 0; i < totalbin; i++)
            {
                if (list_bin[i] != 1)//区分好坏die
                {
                    // Precedence makes this 0x40 | (1 << (i % 4)). Example: site 6 with bin 3 sets
                    // bit 2, giving 0x44 if no other site in its group failed.
                    x |= 0b01000000 | 0b00000001 << i % 4;//最高位置1，低四位与象限对应
                }
                // The fourth site of a group closes its header and starts a fresh one.
                if (i % 4 == 3)
                {
                    list_head.Add(x);
                    x = 0b01000000;
                }
                switch (mode_flag)
                {
                    // Any mode other than 1 falls through to value mode, where the tag is the bin
                    // number itself.
                    default:
                    case 0://数值模式 
                        int _tag = list_bin[i];
                        listbit.Add((_tag &0xf) | 0b01000000);
                        listbit.Add(((_tag & 0xf0)>>4)| 0b01000000);
                        listbit.Add(((_tag & 0xf00)>>8)| 0b01000000);
                        listbit.Add(((_tag & 0xf000) >> 12) | 0b01000000);
                        listbit.Add(((_tag & 0xf0000) >> 16) | 0b01000000);
                        listbit.Add(((_tag & 0xf00000) >> 20) | 0b01000000);
                        listbit.Add(((_tag & 0xf000000) >> 24) | 0b01000000);
                        // The top mask keeps bits 28–30, so the eight nibbles carry 31 bits of the
                        // tag.
                        listbit.Add(((_tag & 0x70000000) >> 28) | 0b01000000);
                        break;                  
                    case 1://二进制模式

                        // Bit mode: the tag has only bit list_bin[i] set. Example: bin 3 gives tag
                        // 8, so the first byte is 0x48 and the other seven are 0x40.
                        _tag = 1 << list_bin[i];
                        listbit.Add((_tag & 0xf) | 0b01000000);
                        listbit.Add(((_tag & 0xf0) >> 4) | 0b01000000);
                        listbit.Add(((_tag & 0xf00) >> 8) | 0b01000000);
                        listbit.Add(((_tag & 0xf000) >> 12) | 0b01000000);
                        listbit.Add(((_tag & 0xf0000) >> 16) | 0b01000000);
                        listbit.Add(((_tag & 0xf00000) >> 20) | 0b01000000);
                        listbit.Add(((_tag & 0xf000000) >> 24) | 0b01000000);
                        listbit.Add(((_tag & 0x70000000) >> 28) | 0b01000000);
                        break;
                }

            }
            // A last partial group still gets its header. With four sites per group there is
            // exactly one header per 32 data bytes.
            if (totalbin % 4 != 0)
            {
                list_head.Add(x);
            }
            // Example: bins [1, 3] in mode 0 give 0x43, 0x42, then 0x41 and seven 0x40, then 0x43
            // and seven 0x40, then 0x0D 0x0A, 20 bytes in all. An empty list sends just 0x43 0x0D
            // 0x0A.
            send_bin.Add(0x43);
            for (int j = 0; j < listbit.Count; j++)
            {
                // 32 data bytes are four sites, so j/32 picks the header of the group being
                // written.
                if (j % 32 == 0)
                {
                    send_bin.Add(Convert.ToByte(list_head[j / 32]));
                }
                send_bin.Add(Convert.ToByte(listbit[j]));
            }
            send_bin.Add(0x0D);
            send_bin.Add(0x0A);
            Send(send_bin.ToArray());
        }
        /// <summary>
        /// Gpib 空对象释放
        /// </summary>
        public override void Dispose()
        {
            // Only a driver that opened the session (its status has left connected) closes it.
            if (iostatus != Common.IxvotorIO.IOstatus.connected)
            {
                mbSession.Dispose();
            }
            GC.Collect();
        }
        /// <summary>
        /// Expects a byte[] and writes it unchanged, adding no terminator. The callers in this file
        /// already end their frames with CR LF.
        /// </summary>
        public override void Send(object senddata)
        {
            byte[] send_bufferData = (byte[])senddata;
            mbSession.RawIO.Write(send_bufferData);
        }
        #endregion
    }

    /// <summary>
    /// Stateless helpers that map prober command names to byte frames and reply bytes to text.
    /// </summary>
    public class P12_CMD
    {
        /// <summary>
        /// Matches the name exactly and case-sensitively. Most commands are one letter followed by
        /// CR LF, and a few carry fixed argument bytes. A name that matches no case returns the
        /// bytes of "*IDN?" with no CR LF.
        /// </summary>
        public static byte[] Func_cmd(string str_flag)
        {
            byte[] flag = System.Text.Encoding.ASCII.GetBytes("*IDN?");
            switch (str_flag)
            {
                case "On wafer information":
                    byte[] a = System.Text.Encoding.ASCII.GetBytes("O");
                    flag = new[] { a[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Current XY Coordinates":
                    byte[] b = System.Text.Encoding.ASCII.GetBytes("A");
                    flag = new[] { b[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Reference Die XY Coordinates":
                    byte[] c = System.Text.Encoding.ASCII.GetBytes("a");
                    flag = new[] { c[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Transfer to Reference Die":
                    byte[] d = System.Text.Encoding.ASCII.GetBytes("B");
                    flag = new[] { d[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Designated Coordinate Indexing":
                    byte[] e = System.Text.Encoding.ASCII.GetBytes("b");
                    // Fixed argument bytes are sent as written for each of these commands,
                    // whatever the caller wants.
                    flag = new[] { e[0], (byte)0x01, (byte)0x01, (byte)0x01, (byte)0x01, (byte)0x01, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "BIN Input":
                    byte[] f = System.Text.Encoding.ASCII.GetBytes("C");
                    flag = new[] { f[0], (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x40, (byte)0x0D, (byte)0x0A };
                    break;
                case "BIN Input 2":
                    byte[] g = System.Text.Encoding.ASCII.GetBytes("c");
                    flag = new[] { g[0], (byte)0x40, (byte)0x0D, (byte)0x0A };
                    break;
                case "Z Axis Down":
                    byte[] h = System.Text.Encoding.ASCII.GetBytes("D");
                    flag = new[] { h[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Cassette Map Request":
                    byte[] i = System.Text.Encoding.ASCII.GetBytes("d");
                    flag = new[] { i[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Pass, Fail Count Request":
                    byte[] j = System.Text.Encoding.ASCII.GetBytes("E");
                    flag = new[] { j[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Buzzer ON, Stop":
                    byte[] k = System.Text.Encoding.ASCII.GetBytes("e");
                    flag = new[] { k[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Machine Number Request":
                    byte[] l = System.Text.Encoding.ASCII.GetBytes("F");
                    flag = new[] { l[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Hot Chuck Probing Temperature Request":
                    byte[] m = System.Text.Encoding.ASCII.GetBytes("f1");
                    // Two-character commands copy both bytes before CR LF. Example: "f1" gives
                    // {0x66, 0x31, 0x0D, 0x0A}.
                    flag = new[] { m[0], m[1], (byte)0x0D, (byte)0x0A };
                    break;
                case "Hot Chuck Setting Temperature Request":
                    byte[] n = System.Text.Encoding.ASCII.GetBytes("f2");
                    flag = new[] { n[0], n[1], (byte)0x0D, (byte)0x0A };
                    break;
                case "Wafer Parameter Request":
                    byte[] o = System.Text.Encoding.ASCII.GetBytes("G");
                    flag = new[] { o[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Multiple Channel Parameters Request":
                    byte[] p = System.Text.Encoding.ASCII.GetBytes("G#003");
                    flag = new[] { p[0], p[1], p[2], p[3], p[4], (byte)0x0D, (byte)0x0A };
                    break;
                case "Polish Needle Parameters Request":
                    byte[] q = System.Text.Encoding.ASCII.GetBytes("G#008");
                    flag = new[] { q[0], q[1], q[2], q[3], q[4], (byte)0x0D, (byte)0x0A };
                    break;
                case "Lot Parameter Request":
                    byte[] r = System.Text.Encoding.ASCII.GetBytes("g");
                    flag = new[] { r[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "X Index Drive":
                    byte[] s = System.Text.Encoding.ASCII.GetBytes("I");
                    byte[] s1 = System.Text.Encoding.ASCII.GetBytes("+");
                    flag = new[] { s[0], s1[0], (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x01, (byte)0x00, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "Y Index Drive":
                    byte t = System.Convert.ToByte('J');
                    byte t1 = System.Convert.ToByte('+');
                    flag = new[] { t, t1, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x01, (byte)0x00, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "Set Lot Parameter":
                    byte u = System.Convert.ToByte('L');
                    flag = new[] { u, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "Test Start":
                    byte v = System.Convert.ToByte('T');
                    flag = new[] { v, (byte)0x0D, (byte)0x0A };
                    break;
                case "Release Manual Test":
                    byte w = System.Convert.ToByte('t');
                    flag = new[] { w, (byte)0x0D, (byte)0x0A };
                    break;
                case "Unload Wafer":
                    byte[] x = System.Text.Encoding.ASCII.GetBytes("U");
                    flag = new[] { x[0], (byte)0x0D, (byte)0x0A };
                    break;
                case "Unload Reject Wafer":
                    byte y = System.Convert.ToByte('u');
                    flag = new[] { y, (byte)0x0D, (byte)0x0A };
                    break;
                case "Wafer Number Request":
                    byte z = System.Convert.ToByte('w');
                    flag = new[] { z, (byte)0x0D, (byte)0x0A };
                    break;
                case "X Axis Drive":
                    byte aa = System.Convert.ToByte('X');
                    byte a1 = System.Convert.ToByte('+');
                    flag = new[] { aa, a1, (byte)0x00, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "Y Axis Drive":
                    byte ab = System.Convert.ToByte('Y');
                    byte ac = System.Convert.ToByte('+');
                    flag = new[] { ab, ac, (byte)0x00, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "XY_simultaneous_drive":
                    byte ad = System.Convert.ToByte('X');
                    byte ad1 = System.Convert.ToByte('+');
                    byte ay = System.Convert.ToByte('-');
                    byte at = System.Convert.ToByte('Y');

                    // Builds an X move and a Y move in one frame, ending with a single CR LF.
                    flag = new[] { ad, ad1, (byte)0x00, (byte)0x01, at, ay, (byte)0x00, (byte)0x01, (byte)0x0D, (byte)0x0A };
                    break;
                case "Z Axis UP":
                    byte ae = System.Convert.ToByte('Z');
                    flag = new[] { ae, (byte)0x0D, (byte)0x0A };
                    break;
                case "Z Axis Drive":
                    byte af = System.Convert.ToByte('Z');
                    byte af1 = System.Convert.ToByte('+');
                    flag = new[] { af, af1, (byte)0x0D, (byte)0x0A };
                    break;
                case "Set Contact Position":
                    byte ag = System.Convert.ToByte('z');
                    flag = new[] { ag, (byte)0x0D, (byte)0x0A };
                    break;
                case "Pass Input":
                    byte[] bi = System.Text.Encoding.ASCII.GetBytes("Q");
                    flag = new[] { bi[0], (byte)0x0D, (byte)0x0A };
                    break;
            }
            return flag;
        }

        /// <summary>
        /// Maps the first reply byte to a message ending in a newline. For 'A', 'B', 'K' and 'O'
        /// the wording depends on which command name was last sent. Unknown bytes, and coordinate
        /// bytes for other commands, return null. An empty array throws.
        /// </summary>
        public static string Func_receive(byte[] SRQ_flag,string _send_item)
        {
            string _return_message = null;
            switch (SRQ_flag[0])
            {
                case (byte)'A':
                    if (_send_item == "XY_simultaneous_drive" || _send_item == "X Axis Drive" || _send_item == "X Index Drive")
                    {
                        _return_message = "X Axis Drive Complete" + Environment.NewLine;
                    }
                    else
                    {
                        _return_message = "X Index Complete" + Environment.NewLine;
                    }
                    break;
                case (byte)'B':

                    if (_send_item == "Y Index Drive" || _send_item == "Y Axis Drive" || _send_item == "XY_simultaneous_drive")
                    {
                        _return_message = "Y Axis Drive Complete" + Environment.NewLine;
                    }
                    else
                    {
                        _return_message = "Y Index Complete" + Environment.NewLine;
                    }
                    break;
                case (byte)'C':
                    _return_message = "Z UP Complete" + Environment.NewLine;
                    break;
                case (byte)'D':
                    _return_message = "Z DOWN Complete" + Environment.NewLine;
                    break;
                case (byte)'E':
                    _return_message = "Marking Complete" + Environment.NewLine;
                    break;
                case (byte)'F':
                    _return_message = "Initial Die, Reference Die" + Environment.NewLine;
                    break;
                case (byte)'G':
                    _return_message = "Index Transfer Complete" + Environment.NewLine;
                    break;
                case (byte)'H':
                    _return_message = "Lot End" + Environment.NewLine;
                    break;
                case (byte)'I':
                    _return_message = "Test Preparation Complete" + Environment.NewLine;
                    break;
                case (byte)'J':
                    _return_message = "Initial Wafer" + Environment.NewLine;
                    break;
                case (byte)'K':
                    // The same byte is reported as forced end for axis moves, forced end during
                    // indexing for index moves, and wafer end otherwise.
                    if (_send_item == "X Axis Drive" || _send_item == "Y Axis Drive" || _send_item == "Transfer to Reference Die" || _send_item == "XY_simultaneous_drive")
                    {
                        _return_message = "Forced End" + Environment.NewLine;
                    }
                    else if (_send_item == "Designated Coordinate Indexing" || _send_item == "X Index Drive" || _send_item == "Y Index Drive")
                    {
                        _return_message = "At the Time of Forced End" + Environment.NewLine;
                    }
                    else
                    {
                        _return_message = "Wafer End" + Environment.NewLine;
                    }
                    break;
                case (byte)'L':
                    _return_message = "Alignment Error" + Environment.NewLine;
                    break;
                case (byte)'M':
                    _return_message = "Continuous Fail Error" + Environment.NewLine;
                    break;
                case (byte)'N':
                    _return_message = "Prober Assist" + Environment.NewLine;
                    break;
                case (byte)'O':
                    if (_send_item == "Designated Coordinate Indexing" || _send_item == "X Axis Drive" || _send_item == "X Index Drive" || _send_item == "Y Index Drive" || _send_item == "Y Axis Drive" || _send_item == "XY_simultaneous_drive")
                    {
                        _return_message = "Transfer Destination is Off Wafer" + Environment.NewLine;
                    }
                    else
                    {
                        _return_message = "Outside Probe Area (Wafer End)" + Environment.NewLine;
                    }
                    break;
                case (byte)'P':
                    _return_message = "Prober Error" + Environment.NewLine;
                    break;
                case (byte)'Q':
                    _return_message = "Test Preparation Not Complete" + Environment.NewLine;
                    break;
                case (byte)'R':
                    _return_message = "Parameter Receive Preparation Complete" + Environment.NewLine;
                    break;
                case (byte)'S':
                    _return_message = "Z Limit" + Environment.NewLine;
                    break;
                case (byte)'Y':
                    _return_message = "Process Complete" + Environment.NewLine;
                    break;
                case (byte)'`':
                    _return_message = "Waiting I Command" + Environment.NewLine;
                    break;
                case (byte)'b':
                    _return_message = "Stop Status" + Environment.NewLine;
                    break;
                case (byte)'e':
                    _return_message = "I Command Error" + Environment.NewLine;
                    break;
                case (byte)'h':
                    _return_message = "Manual Test" + Environment.NewLine;
                    break;
                case 0xfe:
                    _return_message = "Command Error" + Environment.NewLine;
                    break;
                case 0xff:
                    _return_message = "Parameter Error" + Environment.NewLine;
                    break;
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x06:
                case 0x07:
                case 0x08:
                case 0x09:
                    // Bytes 0x01–0x09 are read as a coordinate reply. It needs at least six bytes,
                    // which are three raw digit values per axis.
                    if (_send_item == "Current XY Coordinates")
                    {
                        // Example: {1,2,3,0,4,5} gives X 123 and Y 45, returned as "X:123,Y:45".
                        int x = SRQ_flag[0] * 100 + SRQ_flag[1] * 10 + SRQ_flag[2];
                        int y = SRQ_flag[3] * 100 + SRQ_flag[4] * 10 + SRQ_flag[5];
                        _return_message = "X:" + x.ToString() + ",Y:" + y.ToString() + Environment.NewLine;

                    }
                    else if (_send_item == "Reference Die XY Coordinates")
                    {
                        int x = SRQ_flag[0] * 100 + SRQ_flag[1] * 10 + SRQ_flag[2];
                        int y = SRQ_flag[3] * 100 + SRQ_flag[4] * 10 + SRQ_flag[5];
                        _return_message = "X:" + x.ToString() + ",Y:" + y.ToString() + Environment.NewLine;
                    }
                    break;
            }
            return _return_message;
        }
    }
}

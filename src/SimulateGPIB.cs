/*
 * Stands in for the prober link without hardware while keeping the same EquipmentIO contract as
 * Gpib. ConnectIO decodes a fixed all-lit site map into OnWafer and logString and marks the link
 * busy, and ConnectOnSever starts a thread that calls runFlow after 30 seconds. SetBin builds the
 * same 'C' frame as Gpib but never writes it; it waits half a second and re-enters runFlow until
 * 100 calls have been made. FindIO, Send and Dispose do nothing, and DisConnectIO only sets the
 * status to Succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GpibIO
{
    public class SimulateGPIB : Common.IxvotorIO.EquipmentIO
    {
        #region  //重写虚函数
        /// <summary>
        /// Number of SetBin calls on this instance. It starts at zero and is never reset in this
        /// class.
        /// </summary>
        private int count;
        /// <summary>
        /// 模拟接收on wafer信息
        /// </summary>
        private void SimulateCard()
        {
            // Six 0xff bytes decode to 16 sites, all 1, because the last two bytes are dropped and
            // each remaining byte gives four bits.
            byte[] receive_wafer_bit = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            //接受并解析on wafer message
            OnWafer = GetOnwaferSite(receive_wafer_bit);
            HandleOnWaferMsg(OnWafer);
        }
        /// <summary>
        /// 获取wafer是否已点亮
        /// </summary>
        private int[] GetOnwaferSite(byte[] receive)
        {
            // Same decoding as Gpib: bit j of byte n becomes site n*4+j.
            int count = (receive.Length - 2) * 4;
            int[] _array_site = new int[count];
            for (int n = 0; n < receive.Length - 2; n++)
            {
                int x = receive[n];
                //复制状态
                for (int j = 0; j < 4; j++)
                {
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
            // Appends lines such as "Site:00 1" to the inherited logString.
            for (int i = 0; i < onWaferMsg.Length; i++)
            {
                logString += "Site:" + i.ToString("00") + " " + onWaferMsg[i].ToString() + Environment.NewLine;
            }
        }


        /// <summary>
        /// 寻找GPIB
        /// </summary>
        public override void FindIO()
        {
        }
        /// <summary>
        /// Loadwafer后连接设备 通讯打开
        /// </summary>
        public override void ConnectOnSever()
        {
            // Runs the delayed start off the caller's thread, so ConnectOnSever returns at once.
            new Thread(FlowStart).Start();
        }
        public override void ConnectIO()
        {
            SimulateCard();
            iostatus = Common.IxvotorIO.IOstatus.Communicationing;
        }
        /// <summary>
        /// 模拟激活到测试
        /// </summary>
        private void FlowStart()
        {
            // A 30-second pause before the flow starts.
            Thread.Sleep(30000);
            runFlow();
        }

        /// <summary>
        /// 测试后激活关闭信号，结束通讯
        /// </summary>
        public override void DisConnectIO()
        {
            iostatus = Common.IxvotorIO.IOstatus.Succeeded;//close信号
        }
        /// <summary>
        /// 设置并下发分bin
        /// </summary>
        public override void SetBin(List<int> list_bin, int mode_flag)
        {
            // Packs the frame exactly as Gpib.SetBin does. send_bin is built but not passed to
            // Send.
            int totalbin = list_bin.Count;
            List<int> listbit = new List<int>();
            List<int> list_head = new List<int>();
            List<byte> send_bin = new List<byte>();
            int x = 0b01000000;//头各项
            for (int i = 0; i < totalbin; i++)
            {
                if (list_bin[i] != 1)//区分好坏die
                {
                    x |= 0b01000000 | 0b00000001 << i % 4;//最高位置1，低四位与象限对应
                }
                if (i % 4 == 3)
                {
                    list_head.Add(x);
                    x = 0b01000000;
                }
                switch (mode_flag)
                {
                    default:
                    case 0://数值模式 
                        int tag = list_bin[i];
                        listbit.Add((tag & 0xf) | 0b01000000);
                        listbit.Add(((tag & 0xf0) >> 4) | 0b01000000);
                        listbit.Add(((tag & 0xf00) >> 8) | 0b01000000);
                        listbit.Add(((tag & 0xf000) >> 12) | 0b01000000);
                        listbit.Add(((tag & 0xf0000) >> 16) | 0b01000000);
                        listbit.Add(((tag & 0xf00000) >> 20) | 0b01000000);
                        listbit.Add(((tag & 0xf000000) >> 24) | 0b01000000);
                        listbit.Add(((tag & 0x70000000) >> 28) | 0b01000000);
                        break;
                    case 1://进制模式
                        tag = 1 << list_bin[i];
                        listbit.Add((tag & 0xf) | 0b01000000);
                        listbit.Add(((tag & 0xf0) >> 4) | 0b01000000);
                        listbit.Add(((tag & 0xf00) >> 8) | 0b01000000);
                        listbit.Add(((tag & 0xf000) >> 12) | 0b01000000);
                        listbit.Add(((tag & 0xf0000) >> 16) | 0b01000000);
                        listbit.Add(((tag & 0xf00000) >> 20) | 0b01000000);
                        listbit.Add(((tag & 0xf000000) >> 24) | 0b01000000);
                        listbit.Add(((tag & 0x70000000) >> 28) | 0b01000000);
                        break;
                }
            }
            if (totalbin % 4 != 0)
            {
                list_head.Add(x);
            }
            send_bin.Add(0x43);
            for (int j = 0; j < listbit.Count; j++)
            {
                if (j % 32 == 0)
                {
                    send_bin.Add(Convert.ToByte(list_head[j / 32]));
                }
                send_bin.Add(Convert.ToByte(listbit[j]));
            }
            send_bin.Add(0x0D);
            send_bin.Add(0x0A);
            // Half-second pause for each bin result before the next step.
            Thread.Sleep(500);
            count++;//测试计次
            // The count is checked after it is incremented, so the first 99 calls restart the flow
            // and the 100th and later calls end it.
            if (count < 100)//场次
            {
                runFlow();
            }
        }

        public override void Dispose()
        {
        }
        public override void Send(object senddata)
        {
        }
        #endregion
    }
}

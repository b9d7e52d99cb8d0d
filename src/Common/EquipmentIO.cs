/*
 * Base for equipment drivers: a subclass fills OnWafer, buffers text in logString, and calls
 * runFlow so that the test program subscribed to FlowEvent can test the lit sites and answer
 * through SetBin. saveLog and saveSummary both create LogFolder first, so the folder need not
 * exist beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Common.IxvotorIO
{
    /// <summary>
    /// 设备通讯状态
    /// </summary>
    public enum IOstatus
    {
        connected,
        Communicationing,
        Succeeded
    }

    /// <summary>
    /// 设备驱动基类
    /// </summary>
    public abstract class EquipmentIO : IDisposable
    {
        public IOstatus iostatus = IOstatus.connected;
        public string logString = "";
        /// <summary>
        /// on wafer信息，1为点亮
        /// </summary>
        public int[] OnWafer = new int[0];
        /// <summary>
        /// 日志与汇总文件夹
        /// </summary>
        public string LogFolder = Path.Combine(Directory.GetCurrentDirectory(), "Log");
        /// <summary>
        /// 测试流程：测试程序订阅，测试后调用SetBin
        /// </summary>
        public event EventHandler FlowEvent;

        /// <summary>
        /// 运行测试流程
        /// </summary>
        protected void runFlow()
        {
            // With no subscriber the null-conditional skips the call, so a wafer start then runs
            // no test at all.
            FlowEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// 保存日志并清空
        /// </summary>
        protected void saveLog()
        {
            Directory.CreateDirectory(LogFolder);
            // The file is named after the current day, so every save on that day appends to one
            // file; clearing the buffer afterwards stops a later save from writing the same text
            // twice.
            File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), logString);
            logString = "";
        }
        /// <summary>
        /// 保存wafer汇总
        /// </summary>
        protected void saveSummary()
        {
            Directory.CreateDirectory(LogFolder);
            // Example: for OnWafer {1,1,0} the appended line ends "Sites:3 Lit:2".
            File.AppendAllText(Path.Combine(LogFolder, "Summary.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Sites:" + OnWafer.Length + " Lit:" + OnWafer.Count(site => site == 1) + Environment.NewLine);
        }

        public abstract void FindIO();
        public abstract void ConnectOnSever();
        public abstract void ConnectIO();
        public abstract void DisConnectIO();
        public abstract void SetBin(List<int> list_bin, int mode_flag);
        public abstract void Dispose();
        public abstract void Send(object senddata);
    }
}

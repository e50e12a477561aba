/*
 * Wraps a native digital I/O card DLL through P/Invoke and exposes only opening the device and
 * reading one input bit. OpenDevice stores the handle in a static field that GetDIBit then reads,
 * so OpenDevice must succeed first. A handle equal to -1 marks a failed open.
 */
using System;
using System.Runtime.InteropServices; //DllImport所需口
using FennoTor.Halcon.Utility.Logging;
namespace FennoTor.Halcon
{
    //彩虹光电的串口卡DLL工具类，例如FY5400Y
    public static class FY5400LTool
    {
        //打开FY5400L_OpenDevice
        [DllImport("FY5400L.dll", EntryPoint = "FY5400L_OpenDevice")]
        private static extern IntPtr FY5400L_OpenDevice(int Devnum);

        //关闭FY5400L_CloseDevice
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_CloseDevice")]
        private static extern int FY5400L_CloseDevice(IntPtr hDevice);

        //读取8位数字I/O输入值FY5400L_DI
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_DI")]
        private static extern int FY5400L_DI(IntPtr hDevice);

        //读取单比特数字I/O输入值FY5400L_DI_Bit
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_DI_Bit")]
        private static extern int FY5400L_DI_Bit(IntPtr hDevice, int dich);

        //设置8位数字I/O输出值FY5400L_DO
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_DO")]
        private static extern int FY5400L_DO(IntPtr hDevice, int dodata);

        //设置单比特数字I/O输出值FY5400L_DO_Bit
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_DO_Bit")]
        private static extern int FY5400L_DO_Bit(IntPtr hDevice, int dochdata, int doch);

        //写芯片内部EEPROM字节FY5400L_EEPROM_WR
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_EEPROM_WR")]
        private static extern int FY5400L_EEPROM_WR(IntPtr hDevice, int wadr, int wdata);

        //读芯片内部EEPROM字节FY5400L_EEPROM_RD
        [DllImport("FY5400L.DLL", EntryPoint = "FY5400L_EEPROM_RD")]
        private static extern int FY5400L_EEPROM_RD(IntPtr hDevice, int radr);

        /// <summary>
        /// This handle is shared by all callers. It starts as IntPtr.Zero and is set only by
        /// OpenDevice.
        /// </summary>
        private static IntPtr hDevice;

        /// <summary>
        /// 打开设备
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        public static bool OpenDevice()
        {
            try
            {
                // Device number 0 is always opened. The catch covers managed exceptions, such as a
                // DLL that is missing or cannot be loaded.
                hDevice = FY5400L_OpenDevice(0);
            }
            catch (System.Exception)
            {
                Log.Error("Failed to open FY5400Y exception");
                return false;
            }
            // The native call reports failure by returning a handle equal to -1 rather than by
            // throwing.
            if (hDevice == new IntPtr(-1))
            {
                Log.Error("Failed to open FY5400Y");
                return false;
            }
            else
            {
                Log.Info("Open FY5400Y success");
                return true;
            }
        }
        /// <summary>
        /// 读取单比特数字I/O输入值
        /// </summary>
        public static bool GetDIBit(int index)
        {
            
            // After a failed open the handle is -1, so this returns false without calling the
            // device.
            if (hDevice == new IntPtr(-1))
            {
                return false;
            }
            else
            {
                try
                {
                    // A native result of 0 maps to true and any other value to false. Errors also
                    // give false, so false cannot tell an inactive input from a failure.
                    if (FY5400L_DI_Bit(hDevice, index) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }
                
            }
        }
    }
}

using FennoTor.Halcon.Utility.Logging;
using System;
using System.Runtime.InteropServices;

namespace FennoTor.Halcon
{
    public static class FY4405Tool
    {

        #region Function Declaration
        /// <summary>
        /// 打开FY-4405设备并返回已打开的设备的句柄。
        /// </summary>
        /// <param name="Devnum">设备的序号[从零开始]。</param>
        /// <returns>
        /// 设备句柄。
        /// </returns>
        [DllImport("FY4405.dll")]
        public static extern IntPtr FY4405_OpenDevice(int Devnum);

        /// <summary>
        /// 关闭通过“FY4405_OpenDevice”打开的dll访问的设备。
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <returns>
        /// 如果函数成功完成，则为非零值，否则为0。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_CloseDevice(IntPtr hDevice);

        /// <summary>
        /// 读取24位数字输入电平
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <returns>
        /// 检测到的电平12h34h56h
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_DI(IntPtr hDevice);

        /// <summary>
        /// 读取1路DI电平
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <param name="dich">DI通道，范围：Bit0-Bit23，通道值为0-23。</param>
        /// <returns>
        /// 指定通道的的电平。一般接GND读取出来是0，接5V是1，高阻悬空是2。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_DI_Bit(IntPtr hDevice, int dich);

        /// <summary>
        /// 写入24位数字输出电平
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <param name="dodata">DO的电平，范围：0-0XFFFFFF。</param>
        /// <returns>
        ///  0 成功，
        ///  非0 失败。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_DO(IntPtr hDevice, int dodata);

        /// <summary>
        /// 写入DO单路电平
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <param name="dobitdata">DO的电平，0xFF或任意值为1；0x00为0。</param>
        /// <param name="doch">IO的通道，对应P13的1-24路，范围：0-23。</param>
        /// <returns>
        ///  0 成功，
        ///  非0 失败。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_DO_Bit(IntPtr hDevice, int dobitdata, int doch);

        /// <summary>
        /// EEPROM编程
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <param name="wadr">写地址。</param>
        /// <param name="wdata">写数据。</param>
        /// <returns>
        ///  0 成功，
        ///  非0 失败。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_EEPROM_WR(IntPtr hDevice, int wadr, int wdata);

        /// <summary>
        /// 读EEPROM
        /// </summary>
        /// <param name="hDevice">设备句柄。</param>
        /// <param name="radr">读地址。</param>
        /// <returns>
        ///  0 成功，
        ///  非0 失败。
        /// </returns>
        [DllImport("FY4405.DLL")]
        public static extern int FY4405_EEPROM_RD(IntPtr hDevice, int radr);
        #endregion
        /// <summary>
        /// Shared by every caller in the process; it holds IntPtr.Zero until OpenDevice assigns it,
        /// and each OpenDevice call replaces it.
        /// </summary>
        static IntPtr hDevice;
        public static bool OpenDevice()
        {
            // If the P/Invoke throws, the assignment is skipped and hDevice keeps its earlier
            // value.
            try
            {
                // Always opens device 0, the first device.
                hDevice = FY4405_OpenDevice(0);
            }
            catch (Exception)
            {
                Log.Error("Failed to open FY4405Tool exception", "OpenDevice");
                return false;
            }
            if (hDevice == new IntPtr(-1))
            {
                Log.Error("Failed to open FY4405Tool", "OpenDevice");
                return false;
            }
            else
            {
                Log.Info("Open FY4405Tool success", "OpenDevice");
                return true;
            }

        }

        /// <summary>
        /// index is a DI channel from 0 to 23.
        /// </summary>
        public static bool GetDIBit(int index)
        {
            // Only -1, the value OpenDevice treats as a failed open, stops the native call here.
            if(hDevice == new IntPtr(-1))
            {
                return false;
            }
            else
            {
                try
                {
                    // FY4405_DI_Bit returns 0 for an input tied to GND, 1 for 5V and 2 for a
                    // floating input, so true means only "reads low"; 5V and floating both give
                    // false.
                    if (FY4405_DI_Bit(hDevice, index) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // A throwing native call, for example when FY4405.dll cannot be loaded, gives
                    // the same false as a high or floating input.
                    return false;
                }

       
            }
        }
    }
}

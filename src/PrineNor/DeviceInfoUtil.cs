/*
 * Gathers machine details once into static fields: time zone, language, working-area size, network
 * address, OS version, CPU, memory, video adapter and board serial. It draws on the .NET time zone
 * and culture APIs, Windows Forms, network interfaces and WMI queries. Init runs the private
 * probes and logs every field, and the public getters only return the stored values. Each probe
 * catches its own exceptions, logs them and returns "" or 0, so one failing source does not stop
 * the others. The device mark is the one value set from outside, through SetDeviceMark after the
 * server replies.
 */
using System;
using System.Drawing;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using DorriVik;

namespace PrineNor
{
    public static class DeviceInfoUtil
    {
        /// <summary>
        /// Makes Init run its probes only on the first call; there is no locking, so concurrent
        /// first calls could both run them.
        /// </summary>
        private static bool mHaveInit = false;
        /// <summary>
        /// The device id is never reassigned, so GetDid always returns this fixed value.
        /// </summary>
        private static string mDid = "00000000000000000000000000000000";
        /// <summary>
        /// Empty until SetDeviceMark stores the value returned by the control server.
        /// </summary>
        private static string mDeviceMark = "";
        private static string mTz = "";
        private static string mLang = "";
        private static int mWidth = 0;
        private static int mHeight = 0;
        private static string mMac = "";
        private static string mHost = "";
        private static string mBattery = "";
        private static string mModel = "";
        private static string mOS = "Windows";
        private static string mOSVer = "";
        private static string mCPU = "";
        private static string mMemory = "";
        private static string mGraph = "";
        private static string mBoard = "";
        private static string mBrand = "";    // 品牌
        private static string mFactory = "";  // 厂商
        private static string mUserPath = ""; // 用户文件夹目录

        /// <summary>
        /// Must run before the getters are read, since they return only what these assignments
        /// stored.
        /// </summary>
        public static void Init()
        {
            if (!mHaveInit)
            {
                mHaveInit = true;

                mTz = getTz();
                mLang = getLang();

                mWidth = getWidth();
                mHeight = getHeight();

                mMac = getMac().ToUpper();

                mOSVer = getOSVer();
                // Removes line feeds only; other whitespace in the processor name is kept.
                mCPU = getCPU().Replace("\n", "");
                mMemory = getMemory();
                mGraph = getGraph();
                mBoard = getBoard();

                DorriVik.LogMgr.Instance.write("-------------------Init DeviceInfo-------------------", true, false);
                DorriVik.LogMgr.Instance.write("did: " + mDid, true, false);
                DorriVik.LogMgr.Instance.write("tz: " + mTz, true, false);
                DorriVik.LogMgr.Instance.write("lang: " + mLang, true, false);
                DorriVik.LogMgr.Instance.write("width: " + mWidth, true, false);
                DorriVik.LogMgr.Instance.write("height: " + mHeight, true, false);
                DorriVik.LogMgr.Instance.write("mac: " + mMac, true, false);
                DorriVik.LogMgr.Instance.write("host: " + mHost, true, false);
                DorriVik.LogMgr.Instance.write("battery: " + mBattery, true, false);
                DorriVik.LogMgr.Instance.write("model: " + mModel, true, false);
                DorriVik.LogMgr.Instance.write("os: " + mOS, true, false);
                DorriVik.LogMgr.Instance.write("osVer: " + mOSVer, true, false);
                DorriVik.LogMgr.Instance.write("cpu: " + mCPU, true, false);
                DorriVik.LogMgr.Instance.write("memory: " + mMemory, true, false);
                DorriVik.LogMgr.Instance.write("graph: " + mGraph, true, false);
                DorriVik.LogMgr.Instance.write("board: " + mBoard, true, false);
                DorriVik.LogMgr.Instance.write("brand: " + mBrand, true, false);
                DorriVik.LogMgr.Instance.write("factory: " + mFactory, true, false);
                DorriVik.LogMgr.Instance.write("userPath: " + mUserPath, true, false);

            }
        }

        public static string GetDid()
        {
            return mDid;
        }

        public static string GetDeviceMark()
        {
            return mDeviceMark;
        }

        public static void SetDeviceMark(string deviceMark)
        {
            mDeviceMark = deviceMark;
        }

        public static string GetTz()
        {
            return mTz;
        }

        public static string GetLang()
        {
            return mLang;
        }

        public static int GetWidth()
        {
            return mWidth;
        }

        public static int GetHeight()
        {
            return mHeight;
        }

        public static string GetMac()
        {
            return mMac;
        }

        public static string GetHost()
        {
            return mHost;
        }

        public static string GetBattery()
        {
            return mBattery;
        }

        public static string GetModel()
        {
            return mModel;
        }

        public static string GetOS()
        {
            return mOS;
        }

        public static string GetOSVer()
        {
            return mOSVer;
        }

        public static string GetCPU()
        {
            return mCPU;
        }

        public static string GetMemory()
        {
            return mMemory;
        }

        public static string GetGraph()
        {
            return mGraph;
        }

        public static string GetBoard()
        {
            return mBoard;
        }

        public static string GetBrand()
        {
            return mBrand;
        }

        public static string GetFactory()
        {
            return mFactory;
        }

        public static string GetUserPath()
        {
            return mUserPath;
        }

        private static string getTz()
        {
            try
            {
                // Only the whole-hours part of the current UTC offset is kept, e.g. +05:30 gives
                // "5" and -03:30 gives "-3".
                TimeSpan tsTz = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                int fTz = tsTz.Hours;
                return fTz.ToString();
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getTz error: " + e.Message, true, false);
            }
            return "";
        }

        private static string getLang()
        {
            try
            {
                // The culture name has the form "en-US" and is empty for the invariant culture.
                return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getLang error: " + e.Message, true, false);
            }
            return "";
        }

        private static int getWidth()
        {
            try
            {
                // WorkingArea is the primary display minus taskbars and docked bars, so it is
                // smaller than the full screen resolution.
                Size size1 = SystemInformation.WorkingArea.Size;
                return size1.Width;
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getWidth error: " + e.Message, true, false);
            }
            return 0;
        }

        private static int getHeight()
        {
            try
            {
                Size size1 = SystemInformation.WorkingArea.Size;
                return size1.Height;
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getHeight error: " + e.Message, true, false);
            }
            return 0;
        }

        private static string getMac()
        {
            try
            {
                // Returns the address of the first interface that is up, in enumeration order,
                // passing over loopback and tunnel adapters, which have no card address.
                NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in nets)
                {
                    if (OperationalStatus.Up == ni.OperationalStatus && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        // Each byte becomes two uppercase hex digits joined by '-', e.g. bytes 0A
                        // 1B 2C give "0A-1B-2C". An interface with an empty physical address
                        // returns "" at once, without trying later interfaces.
                        byte[] address = ni.GetPhysicalAddress().GetAddressBytes();
                        StringBuilder stringBuilder = new StringBuilder();
                        for (int i = 0; i < address.Length; i++)
                        {
                            stringBuilder.Append(address[i].ToString("X2"));
                            if (i != address.Length - 1)
                            {
                                stringBuilder.Append("-");
                            }
                        }
                        return stringBuilder.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getMac error: " + e.Message, true, false);
            }
            return "";
        }

        private static string getOSVer()
        {
            try
            {
                string osName = "";
                string osVersion = "";
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                // If several instances are returned, the last one wins; with none, the result is
                // just the two-space separator.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    osName = mo.Properties["Name"].Value.ToString();
                    osVersion = mo.Properties["Version"].Value.ToString();
                }
                return (osName + "  " + osVersion);
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getOSVer error: " + e.Message, true, false);
            }
            return "";
        }

        private static string getCPU()
        {
            string cpuInfo = "";
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_Processor");
                // On machines with several processors, the name of the last one enumerated is
                // kept.
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    cpuInfo = obj["Name"].ToString();
                }
                managementObjectSearcher.Dispose();
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getCPU error: " + e.Message, true, false);
            }
            return cpuInfo;
        }

        private static string getMemory()
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher();
                // Capacity is summed in bytes over all memory modules and reported in MiB. For
                // example, two modules of 8589934592 bytes give 17179869184, then 16384. A
                // capacity that fails to parse returns "0" without logging.
                SelectQuery selectQuery = new SelectQuery("Win32_PhysicalMemory ", "", new string[] {"Capacity"});
                managementObjectSearcher.Query = selectQuery;
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator();
                long result = 0;
                while (enumerator.MoveNext())
                {
                    ManagementBaseObject current = enumerator.Current;
                    if (current.Properties["Capacity"].Value != null)
                    {
                        try
                        {
                            result = result + long.Parse(current.Properties["Capacity"].Value.ToString());
                        }
                        catch
                        {
                            return "0";
                        }
                    }
                }
                int size = (int)(result / (1024 * 1024));
                return size.ToString();
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getMemory error: " + e.Message, true, false);
            }
            return "";
        }

        private static string getGraph()
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                // Only the first video controller enumerated is reported; none gives "".
                foreach (ManagementObject obj in managementObjectSearcher.Get())
                {
                    return obj["Name"].ToString();
                }
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getGraph error: " + e.Message, true, false);
            }
            return "";
        }

        private static string getBoard()
        {
            try
            {
                ManagementClass managementClass = new ManagementClass("Win32_BaseBoard");
                foreach (ManagementBaseObject wmi in managementClass.GetInstances())
                {
                    // Returns the first board's serial. A null SerialNumber makes ToString throw,
                    // which is logged and yields "".
                    return wmi.Properties["SerialNumber"].Value.ToString();
                }
            }
            catch (Exception e)
            {
                DorriVik.LogMgr.Instance.write("getBoard error: " + e.Message, true, false);
            }
            return "";
        }
    }
}

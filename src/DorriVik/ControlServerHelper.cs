/*
 * Reports to a control server whose base URL comes from the "controlServerUrl" key of
 * configInfo.txt. PostDeviceInit sends device details synchronously, then stores the returned
 * device mark in DeviceInfoUtil and config.txt and keeps the server timestamp. PostQQCheck sends
 * scene events on a new thread, reusing a query string built once from DeviceInfoUtil.
 * DeviceInfoUtil.Init, then PostDeviceInit, should therefore run before the first PostQQCheck, or
 * the cached string carries blank or stale device values.
 */
using System;
using System.Collections;
using PrineNor;
using DorriVik;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace DorriVik
{
    public class ControlServerHelper
    {
		// QQ的正式环境
		private static string mHost = ConfigMgr.Instance.GetValue("controlServerUrl");
		
        /// <summary>
        /// Created on first use and shared by every request, including those on PostQQCheck's
        /// threads, with no locking.
        /// </summary>
        private static HttpRequest mHttpRequest = null;
        /// <summary>
        /// Seconds, derived from the server's "ts" in PostDeviceInit; stays 0 until a response
        /// arrives and is sent with every scene report.
        /// </summary>
        private static long startTime = 0;
        private static string mQQCheckParamString = "";

        private static HttpRequest GetHttpRequest()
        {
            if (mHttpRequest == null)
            {
                mHttpRequest = new HttpRequest();
            }
            return mHttpRequest;
        }

        private static string HttpGetImpl(string url)
        {
            return GetHttpRequest().HttpGetRequest(url);
        }

        /// <summary>
        /// The path is appended directly to mHost, so the configured base URL must end with '/'.
        /// Returns true only when the server answers result 1 with an args object.
        /// </summary>
        public static bool PostDeviceInit()
        {
            string url = string.Format("{0}v2/servlet/DeviceInit", mHost);

            string param = string.Format("init_type={0}", 1);
            param += "&os=" + HttpRequest.Escape(DeviceInfoUtil.GetOS());
            param += "&os_ver=" + HttpRequest.Escape(DeviceInfoUtil.GetOSVer());
            param += "&imei=";
            param += "&mac=" + HttpRequest.Escape(DeviceInfoUtil.GetMac());
            param += "&imsi=";
            param += "&brand=" + HttpRequest.Escape(DeviceInfoUtil.GetBrand());
            param += "&mobile=" + HttpRequest.Escape(DeviceInfoUtil.GetModel());
            param += "&app_ver=" + ConfigMgr.Instance.GameVersion;
            param += "&cpu_t=" + HttpRequest.Escape(DeviceInfoUtil.GetCPU());
            param += "&net=" + 1;
            param += "&device_mark=" + HttpRequest.Escape(DeviceInfoUtil.GetDeviceMark());
            param += "&provider=";
            param += "&device_id="; // 参数写死，页游加着防止报错
            param += "&game_mark=" + "zl_plus"; // 游戏标识
            // 加上如下设备信息用于统一上报数据
            param += "&ram=" + HttpRequest.Escape(DeviceInfoUtil.GetMemory());
            param += "&rom=" + HttpRequest.Escape(DeviceInfoUtil.GetMemory());

            // 是否需要下载.net
            if(ConfigMgr.Instance.NeedDownloadDotNet)
            {
                param += "&dotnet=" + 1;
            }
            else
            {
                param += "&dotnet=" + 0;
            }

            url = string.Format("{0}?{1}", url, param);

            string resp = HttpGetImpl(url);

            int result = 0;
            // A response that does not decode to a Hashtable leaves result at 0 and startTime
            // unchanged, and the raw response text is logged as the failure.
            Hashtable hash = MiniJSON.JsonDecode(resp) as Hashtable;
            if (hash != null)
            {
                result = System.Convert.ToInt32(hash["result"]);
            }

            bool success = false;
            string errorMessage = "";
            if (hash != null)
            {
                Hashtable args = (hash["args"] as Hashtable);
                if (result == 1)
                {
                    if (args != null)
                    {
                        // With result 1 and args present, a missing "device_mark" makes ToString
                        // throw.
                        string deviceMark = args["device_mark"].ToString();
                        DeviceInfoUtil.SetDeviceMark(deviceMark);
                        ConfigMgr.Instance.SaveGameConfig("DeviceMark", deviceMark);
                        success = true;
                    }
                }
                else
                {
                    if (args != null)
                    {
                        errorMessage = args["error_msg"].ToString();
                    }
                }
            }

            if (hash != null)
            {
                // Convert.ToInt64 turns a missing "ts" into 0; otherwise the value is divided by
                // 1000, e.g. 12345678 becomes 12345.
                startTime = System.Convert.ToInt64(hash["ts"])/1000;
            }

            if (success)
            {
                LogMgr.Instance.write("DeviceInit success", true, false);
            }
            else
            {
                string logError = "";
                if (string.IsNullOrEmpty(errorMessage))
                {
                    logError = resp;
                }
                else
                {
                    logError = errorMessage;
                }
                LogMgr.Instance.write("DeviceInit failed, message:" + logError, true, false);
            }

            return success;
        }

        /// <summary>
        /// Built on the first call and reused afterwards, so later changes to the device mark or
        /// device fields never reach scene reports; the did value is the only one not escaped.
        /// </summary>
        private static string GetQQCheckParamString()
        {
            if (!string.IsNullOrEmpty(mQQCheckParamString))
            {
				return mQQCheckParamString;			
			}
            mQQCheckParamString = "provider=YOUR_PROVIDER_ID";
            mQQCheckParamString += "&os=" + HttpRequest.Escape(DeviceInfoUtil.GetOS());
            mQQCheckParamString += "&osVer=" + HttpRequest.Escape(DeviceInfoUtil.GetOSVer());
            mQQCheckParamString += "&brand=" + HttpRequest.Escape(DeviceInfoUtil.GetBrand());
            mQQCheckParamString += "&did=" + DeviceInfoUtil.GetDeviceMark();
            mQQCheckParamString += "&mac=" + HttpRequest.Escape(DeviceInfoUtil.GetMac());
            mQQCheckParamString += "&app_version=" + ConfigMgr.Instance.GameVersion;
            mQQCheckParamString += "&factory=" + HttpRequest.Escape(DeviceInfoUtil.GetFactory());
            mQQCheckParamString += "&cpu=" + HttpRequest.Escape(DeviceInfoUtil.GetCPU());
            mQQCheckParamString += "&memory=" + HttpRequest.Escape(DeviceInfoUtil.GetMemory());
            mQQCheckParamString += "&graph=" + HttpRequest.Escape(DeviceInfoUtil.GetGraph());
            mQQCheckParamString += "&board=" + HttpRequest.Escape(DeviceInfoUtil.GetBoard());
            mQQCheckParamString += "&tz=" + HttpRequest.Escape(DeviceInfoUtil.GetTz());
            mQQCheckParamString += "&lang=" + HttpRequest.Escape(DeviceInfoUtil.GetLang());
            mQQCheckParamString += "&width=" + DeviceInfoUtil.GetWidth();
            mQQCheckParamString += "&height=" + DeviceInfoUtil.GetHeight();

            return mQQCheckParamString;
        }

        /// <summary>
        /// Does not wait for or inspect the response. The dotnet flag is appended only for the
        /// DownloaderStart scene.
        /// </summary>
        public static void PostQQCheck(BRABETIXCheckSceneId sceneId, int? timeCost = null)
        {
            // The scene name is the enum member's Description attribute when present, else its
            // name. sceneId must be a named member, since GetField returns null for an unnamed
            // numeric value.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])sceneId.GetType().GetField(sceneId.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            string sceneDesc = attributes.Length > 0 ? attributes[0].Description : sceneId.ToString();

            string url = string.Format("{0}v1/qqCheck", mHost);

            if (timeCost == null)
            {
                timeCost = 0;
            }

            LogMgr.Instance.write(string.Format("上报打点类型：{0}, 附加参数：{1}, 启动时间戳：{2}", sceneDesc, timeCost, startTime), true, false);

            url = string.Format("{0}?{1}&scene={2}&times={3}&start_time={4}", url, GetQQCheckParamString(), sceneDesc, timeCost, startTime);

            if(sceneId == BRABETIXCheckSceneId.DownloaderStart)
            {
                if (ConfigMgr.Instance.NeedDownloadDotNet)
                {
                    url = url + "&dotnet="+1;
                }
                else
                {
                    url = url + "&dotnet="+0;
                }
            }

            // A new Thread is a foreground thread by default, so the process keeps running until
            // this request returns.
            Thread reqThread = new Thread(() =>
            {
                HttpGetImpl(url);
            });
            reqThread.Start();
        }
    }
}

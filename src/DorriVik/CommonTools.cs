/*
 * Checks whether the installed .NET Framework meets a minimum version. It scans the NDP setup key
 * in the local machine registry, keeps the greatest "Version" string it finds, and compares that
 * with the argument. Every version read and the final pick are logged through LogMgr.
 */
using System;
using Microsoft.Win32;

namespace DorriVik
{
    class CommonTools
    {
        //比较本地的.net版本，如果小于参数则提示安装4.5或以上版本
        public static bool GetDotNetVersion(string version) 
        {            
            string Newname = "0";
            // An empty machine name opens the local machine's hive. Starting the best value at "0"
            // lets any real version string replace it.
            using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        LogMgr.Instance.write("GetDotNetVersion, newname:" + name);
                        if (string.Compare(name, Newname) > 0)
                            Newname = name; 
                        // A version key with no Version value of its own has its child keys
                        // searched instead.
                        if (name == "")
                        {
                            foreach (string subKeyName in versionKey.GetSubKeyNames())
                            {
                                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                name = (string)subKey.GetValue("Version", "");
                                LogMgr.Instance.write("GetDotNetVersion1, newname:" + name);
                                if (string.Compare(name, Newname) > 0)
                                    Newname = name;
                                subKey.Close();
                            } 
                        }
                        versionKey.Close();
                    }

                }
            }
            LogMgr.Instance.write("GetDotNetVersion, oldname:" + Newname);
            // This is a string comparison, not a numeric one. With argument "4.5", a best value of
            // "4.8.04084" compares greater and returns true, while "4.0.30319" returns false.
            if (string.Compare(Newname, version) < 0)
                return false;
            return true;
        }
    }
}

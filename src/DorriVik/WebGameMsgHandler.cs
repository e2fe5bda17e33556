/*
 * Reads the process's launch arguments and stores each "--key=value" pair in a table. From that
 * table it takes winid, token and source, then raises the connect-success event that a subscriber
 * such as WebgameMsgMgr uses to start work. Quit turns the stored pairs plus a position value into
 * the command line of a game executable under the download folder, starts it and ends this
 * process. Success and failure are each posted through ControlServerHelper before the matching
 * event is raised with result 1 or 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace DorriVik
{
    class WebGameMsgHandler
    {
        Form1 form;
        private int _winid;
        private string _token = string.Empty;
        private string _source = string.Empty;
        public Hashtable table = new Hashtable();

        public event EventHandler<ResultEventArgs> connectFailure;
        public event EventHandler<ResultEventArgs> connectSuccess;        

        public WebGameMsgHandler(Form1 f)
        {
            form = f;
        }

        public void BeginLaunch()
        {
            LogMgr.Instance.write("开始初始化通信管理器！！！！");
            // GetCommandLineArgs includes the program path as its first element. Arguments without
            // '=', such as that path, give Parse an empty list and are skipped.
            string[] buffers = Environment.GetCommandLineArgs();
            for (int i = 0; i < buffers.Length; i++)
                LogMgr.Instance.write(string.Format("命令行参数{0}是：{1}", i, buffers[i]));

            if(buffers.Length == 0)
            {
                LogMgr.Instance.write("不经过大厅启动，没有启动参数！");
            }
            else
            {
                //预期命令第一个是winid第二个是token
                for(int i = 0; i < buffers.Length; i++)
                {
                    List<string> token = Parse(buffers[i]);
                    if(token.Count != 0)
                    {
                        // Hashtable.Add throws on a key already present, so a repeated argument
                        // such as two --winid values raises an exception here.
                        table.Add(token[0], token[1]);
                    }                    
                }
                //没有winid参数
                if (table["winid"] == null || !int.TryParse(table["winid"].ToString(), out _winid))
                {
                    // Reached when winid is missing or not an integer. TryParse then leaves _winid
                    // at 0, and launch still continues.
                    string msg = "没有winid参数！！";
                    LogMgr.Instance.write(msg);
                }                

                if (table["token"] != null && !string.IsNullOrEmpty(table["token"].ToString()))
                {
                    _token = table["token"].ToString();
                }
                if(table["source"] != null && !string.IsNullOrEmpty(table["source"].ToString()))
                {
                    _source = table["source"].ToString();
                }
            }

            LogMgr.Instance.write(string.Format("命令行参数是：windi={0}, token = {1}, source = {2}", _winid, _token, _source));
            // Raised whatever the arguments contained, including when winid was missing.
            ConnectSuccess("启动成功！！");
        }

        private List<string> Parse(string source)
        {
            List<string> strs = new List<string>();
            //形如--winid=1234
            int idx1 = source.LastIndexOf("-", Math.Max(source.IndexOf("="), 0));
            int idx2 = source.IndexOf("=");
            if(idx1 > -1 && idx2 > -1)
            {
                LogMgr.Instance.write(string.Format("source={0}, idx1={1}，idx2={2}",source, idx1, idx2));
                strs.Add(source.Substring(idx1 + 1, idx2 - idx1 - 1).TrimEnd(' '));
                strs.Add(source.Substring(idx2 +1, source.Length - idx2 - 1).TrimStart(' '));                
            }

            return strs;
        }

        #region 消息发送

        public void SendArgumentToHtml()
        {
        }

        public void Login(int winid, string token)
        {
        }

        public void Quit()
        {
            try
            {
                StringBuilder buffer = new StringBuilder();
                IDictionaryEnumerator en = table.GetEnumerator();
                while(en.MoveNext())
                    buffer.Append("--").Append(en.Key).Append("=").Append(en.Value).Append(" ");

                // Pairs come out in the Hashtable's own order, each followed by a space, and pos
                // is always last, as in "--winid=1234 --token=abc --pos=<WebPos>".
                buffer.Append("--").Append("pos").Append("=").Append(ConfigMgr.Instance.WebPos);

                System.Diagnostics.Process process = new System.Diagnostics.Process();
                string source = string.Format("{0}{1}", ConfigMgr.Instance.GetDownloadSavePath(), ConfigMgr.Instance.GetPackageName());
                // The last three characters of the combined download path are dropped before the
                // relative executable path is appended.
                string destPath = source.Substring(0, source.Length - 3) + "\\autopack\\win32\\bribedex.exe";

                process.StartInfo.FileName = destPath;
                process.StartInfo.Arguments = buffer.ToString();
                LogMgr.Instance.write(string.Format("大厅同意游戏请求新起连接，启动exe：{0}，新的参数是：{1}", destPath, buffer));
                
                try
                {
                    process.Start();
                }
                catch (Exception e)
                {
                    LogMgr.Instance.write(("启动游戏失败！ " + e.Message));
                }

                LogMgr.Instance.write("结束当前下载器进程！！！");
                // The process exits whether or not the start succeeded. An exception while
                // building the path or arguments goes to the outer handler instead, and this
                // process keeps running.
                Environment.Exit(0);

            }
            catch (Exception e)
            {
                LogMgr.Instance.write("发送信息到大厅失败 " + e.Message);
            }
        }

        public void ConnectFailure(string msg)
        {
            // With no subscriber, only the check post happens.
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.ConnectFail);
            if (connectFailure != null)
            {
                ResultEventArgs args = new ResultEventArgs();
                args.msg = msg;
                args.result = 0;
                connectFailure(this, args);
            }
        }

        /// <summary>
        /// Handlers must be attached before BeginLaunch runs, or the success event is lost.
        /// </summary>
        public void ConnectSuccess(string msg)
        {
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.ConnectSuccess);
            if (connectSuccess != null)
            {
                ResultEventArgs args = new ResultEventArgs();
                args.msg = msg;
                args.result = 1;
                connectSuccess(this, args);
            }
        }

        #endregion

        int DecimalToHexadecimal(int source)
        {
            // Formatting as hex and parsing back as hex yields the same number: 255 becomes "FF"
            // and then 255 again.
            int result = int.Parse(source.ToString("X"), System.Globalization.NumberStyles.HexNumber);
            return result;
        }

        private void OnLoginResult(int result)
        {
            LogMgr.Instance.write(string.Format("登录消息通知大厅的返回 result = {0}", result));
            string msg;
            // Only exactly 1 counts as success; every other value goes to the failure path.
            if (result == 1)
            {
                msg = "登录消息通知大厅成功！";
                ConnectSuccess(msg);
            }
            else
            {
                msg = "登录消息通知大厅失败！";
                ConnectFailure(msg);
            }
        }
    }
}

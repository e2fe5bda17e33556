/*
 * Reads the ID, Key and PROCPARA values from the second command-line argument, connects to the
 * named pipe given by PROCPARA, and then polls that pipe on a timer. Messages read by the pipe
 * come back through OnReceiveMsg, which hides, shows or raises the form, or relaunches the program
 * with a new pipe name. Outcomes are reported through ConnectSuccess and ConnectFailure, which
 * post a BRABETIXCheckSceneId value and raise the matching event. BeginConnect must run first,
 * because until then pipe is null and the other calls either do nothing or report failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using DorriVik;
namespace QQGameMsg
{
    public class MsgHandler : INamedPipeClientCallBack
    {
        /// <summary>
        /// Handlers triggered by pipe messages hide, show or raise this form, and the poll timer
        /// uses it as its SynchronizingObject.
        /// </summary>
        public Form form;
        NamedPipeClient pipe;
        string openID = "";
        string openKey = "";
        string pipeName = "";
        System.Timers.Timer aTimer;

        /// <summary>
        /// Raised with result 0 by ConnectFailure.
        /// </summary>
        public event EventHandler<ResultEventArgs> connectFailure;

        /// <summary>
        /// Raised with result 1 by ConnectSuccess.
        /// </summary>
        public event EventHandler<ResultEventArgs> connectSuccess;
        public MsgHandler(Form1 f)
        {
            form = f;
        }

        public void BeginConnect()
        {
            LogMgr.Instance.write("开始初始化通信管理器！！！！");
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                LogMgr.Instance.write(string.Format("命令行参数{0}是：{1}", i, HideKey(args[i])));
            }
            // args[0] is the program path, so the parameters must be in args[1].
            if (args.Length < 2)
            {
                MessageBox.Show(new Form { TopMost = true }, "命令行参数缺失。参数数量不对！！");
                LogMgr.Instance.write("命令行参数缺失。参数数量不对！！");
                if (args.Length > 0)
                {
                    LogMgr.Instance.write("命令行参数缺失。参数数量不对！！只有一个参数，是："+ args[0]);
                }
                else
                {
                    LogMgr.Instance.write("命令行参数缺失。参数数量不对！！没有任何参数");

                }
                Environment.Exit(0);
                return;
            }
            // For example, "ID=a,Key=b,PROCPARA=p" sets openID "a", openKey "b" and pipeName "p".
            // Pieces that do not split into exactly two parts (for example, a value containing
            // '=') are skipped, unknown names are ignored, and a repeated name keeps its last
            // value.
            string[] p = args[1].Split(',');
            foreach (string each in p)
            {
                string[] e = each.Split('=');
                if (e.Length == 2)
                {
                    if (e[0] == "ID")
                    {
                        openID = e[1];
                    }
                    else if (e[0] == "Key")
                    {
                        openKey = e[1];
                    }
                    else if (e[0] == "PROCPARA")
                    {
                        pipeName = e[1];
                    }
                }
            }

            // All three values are required; a missing one ends the process before any pipe is
            // created.
            if (openID == "" || openKey == "" || pipeName == "")
            {
                MessageBox.Show(new Form { TopMost = true }, "解析命令行参数失败！！");
                LogMgr.Instance.write("解析命令行参数失败！！！请检查2号参数："+HideKey(args[1]));
                Environment.Exit(0);

            }

            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.ConnectStart);

            pipe = new NamedPipeClient(this);
            // On failure no timer is created, so nothing ever polls the pipe.
            if (!pipe.Connect(pipeName, 5000))
            {
                String resultStr = "跟大厅建立管道连接失败，请检查管道参数：" + pipeName;
                ConnectFailure(resultStr);
                return;
            }

            // Incoming messages are polled every 50 ms on the form's thread, and only once the pipe
            // is connected.
            aTimer = new System.Timers.Timer(50);
            // Handlers reached from UpdateMsg call form methods, so Elapsed has to be marshalled
            // onto the form's thread.
            aTimer.SynchronizingObject = form;
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Update);
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
            String resultStr1 = "跟大厅建立管道连接成功";
            ConnectSuccess(resultStr1);
        }

        /// <summary>
        /// Masks any comma-separated piece that starts with exactly "Key=". For example,
        /// "ID=a,Key=b,PROCPARA=p" becomes "ID=a,Key=***,PROCPARA=p". A null or empty string is
        /// returned unchanged.
        /// </summary>
        private static string HideKey(string para)
        {
            if (string.IsNullOrEmpty(para))
            {
                return para;
            }
            string[] parts = para.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Key="))
                {
                    parts[i] = "Key=***";
                }
            }
            return string.Join(",", parts);
        }

        private void Update(object source, System.Timers.ElapsedEventArgs e)
        {
            // OnConnectionBroken can null pipe while the timer keeps firing, so this check stops
            // polling after a break.
            if (pipe != null)
            {
                pipe.UpdateMsg();
            }
        }



        // Controller 收到来自委托方的消息后调用此方法
        public void OnReceiveMsg(int cmd, Byte[] data)
        {
            // Any cmd other than 3, 4, 11 or 12 is ignored.
            if (cmd == 3)
            {
                OnBossKey(data);
            }
            else if (cmd == 4)
            {
                OnBringToTop();
            }
            else if (cmd == 11)
            {
                OnNewConnectionAccepted(data);
            }
            else if (cmd == 12)
            {
                OnNewConnectionRefused();
            }
        }

        // 管道断开时的操作
        public void OnConnectionBroken(Object obj)
        {
            // The identity check ignores break notices from any other object. Once pipe is null,
            // polling stops and RequestNewConnection reports failure.
            if (pipe == obj)
            {
                pipe = null;
                ConnectFailure("跟大厅连接中断的回调");
            }
        }

        public void RequestNewConnection()
        {
            LogMgr.Instance.write("请求连接");
            if (pipe != null)
            {
                // The reply arrives through OnReceiveMsg as cmd 11 (accepted) or cmd 12 (refused).
                pipe.SendMsg(11, new byte[0]);
            }
            else
            {
                ConnectFailure("跟大厅连接中断的回调");
            }
        }

        // 用户挂机也主动断开的时候调用此方法
        public void GameExit()
        {
            LogMgr.Instance.write("请求连接断开");
            if (pipe != null)
            {
                // Command 1 is sent before Disconnect so that it goes out while the pipe is still
                // open.
                pipe.SendMsg(1, new byte[0]);
                pipe.Disconnect();
            }
        }

        // 老板键  按下隐藏窗口 弹起显示窗口
        private void OnBossKey(Byte[] data)
        {
            // Data needs at least four bytes, which are read in machine byte order; 0 hides the
            // form and any other value shows it.
            Int32 key = BitConverter.ToInt32(data, 0);
            if (key == 0)
            {
                form.Hide();
            }
            else
            {
                form.Show();
            }
        }

        // 收到新进程拉活时，窗口置前
        private void OnBringToTop()
        {
            form.BringToFront();
        }

        private void OnNewConnectionAccepted(Byte[] data)
        {
            String name = Encoding.ASCII.GetString(data);
            // The last character of the payload is dropped, so "pipe2X" yields PROCPARA=pipe2. An
            // empty payload makes Substring throw.
            string newPara = "ID=" + openID + ",Key=" + openKey + ",PROCPARA=" + name.Substring(0, name.Length - 1);
            newPara += string.Format(",VERSION={0}", ConfigMgr.Instance.GameVersion);
            Process p = new Process();
            string downloadSavePath = string.Format("{0}{1}", ConfigMgr.Instance.GetDownloadSavePath(), ConfigMgr.Instance.GetPackageName());
            // The last three characters of the download path plus package name are cut off before
            // the executable path is appended. For example, "D:\dl\gameabc" becomes
            // "D:\dl\game\autopack\win32\bribedex.exe".
            string exePath = downloadSavePath.Substring(0, downloadSavePath.Length - 3) + "\\autopack\\win32\\bribedex.exe";
            p.StartInfo.FileName = exePath;
            p.StartInfo.Arguments = newPara;
            LogMgr.Instance.write("大厅同意游戏请求新起连接，启动exe："+exePath+"，新的参数是："+ HideKey(newPara));
            p.Start();
            LogMgr.Instance.write("结束当前下载器进程！！！");
            // The current process exits as soon as the new one has been started.
            Environment.Exit(0);
        }

        void OnNewConnectionRefused()
        {
            LogMgr.Instance.write("大厅拒绝游戏请求新进程连接");

        }

        /// <summary>
        /// Posts ConnectFail even when no handler is subscribed. It is called on a failed pipe
        /// connect, on a broken pipe and when a new connection is requested without a pipe.
        /// </summary>
        public void ConnectFailure(string msg)
        {
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.ConnectFail);

            if (connectFailure != null)
            {
                ResultEventArgs arg = new ResultEventArgs();
                arg.msg = msg;
                arg.result = 0;
                connectFailure(this, arg);
            }
        }
        

        /// <summary>
        /// Posts ConnectSuccess before raising connectSuccess.
        /// </summary>
        public void ConnectSuccess(string msg)
        {
            ControlServerHelper.PostQQCheck(BRABETIXCheckSceneId.ConnectSuccess);

            if (connectSuccess != null)
            {
                ResultEventArgs arg = new ResultEventArgs();
                arg.msg = msg;
                arg.result = 1;
                connectSuccess(this, arg);
            }
        }
    }
}

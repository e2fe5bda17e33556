/*
 * Owns a WebGameMsgHandler for the form and subscribes to both of its events in the constructor.
 * Failure shows a top-most message box and exits the process. Success logs the message and starts
 * the form's download.
 */
using System;
using System.Windows.Forms;

namespace DorriVik
{
    class WebgameMsgMgr
    {
        Form1 form;
        public WebGameMsgHandler handler;
        public WebgameMsgMgr(Form1 f)
        {
            form = f;
            handler = new WebGameMsgHandler(f);
            handler.connectFailure += ConnectFailure;
            handler.connectSuccess += ConnectSuccess;
        }

        /// <summary>
        /// 链接大厅失败
        /// </summary>
        private void ConnectFailure(object sender, EventArgs e)
        {
            // A top-most owner form keeps the box above other windows, and Exit(0) runs only once
            // the box is dismissed.
            Form msgbox = new Form();
            msgbox.TopMost = true;
            MessageBox.Show(msgbox, "跟大厅建立管道连接失败");
            Environment.Exit(0);
        }

        /// <summary>
        /// 链接大厅成功
        /// </summary>
        private void ConnectSuccess(object sender, EventArgs e)
        {
            // The cast holds because the handler raises both events with ResultEventArgs.
            ResultEventArgs args = (ResultEventArgs)e;
            LogMgr.Instance.write(args.msg);
            Console.WriteLine(args.msg);
            form.StartDownload();
        }
    }
}

/*
 * Sends a string to another window with WM_COPYDATA. The payload structure is marshalled into
 * unmanaged memory, wrapped in a COPYDATASTRUCT that is itself marshalled, and passed by pointer
 * in one synchronous SendMessage call. Msg holds codes for the payload's message id.
 */
using System;
using System.Runtime.InteropServices;

namespace DorriVik
{
    class Msg
    {
        /// <summary>
        /// 显示大厅的消息码
        /// </summary>
        public const int FCMsg_SHOWWND = 1;
        public const int FCMsg_SYNCTOKEN = 2;
    }

    class WinMsgHelper
    {
        #region 跟大厅之间的通信协议
        const int WM_COPYDATA = 0x004A;
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// 发送消息到大厅
        /// </summary>
        /// <param name="winid">大厅的句柄</param>
        public static void SendMessages(int winid, Form1 sender, uint msgId, string buffer, Action<int> callback = null)
        {
            //发送字符串的方法
            FCDATASTRUCT sendStruct = new FCDATASTRUCT {};
            sendStruct.dwMsgID = msgId;
            sendStruct.wszContent = buffer;
            // dwData records the string's length in characters, not bytes.
            sendStruct.dwData = (uint)buffer.Length;
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sendStruct));
            Marshal.StructureToPtr(sendStruct, intPtr, false);

            var cdsRcv = new COPYDATASTRUCT();
            cdsRcv.lpData = intPtr;
            // The message id travels twice, in the payload and in dwData, while cbData gives the
            // payload's size.
            cdsRcv.dwData = (IntPtr)(long)msgId;
            cdsRcv.cbData = Marshal.SizeOf(sendStruct);

            IntPtr valueCpd = Marshal.AllocHGlobal(Marshal.SizeOf(cdsRcv));
            Marshal.StructureToPtr(cdsRcv, valueCpd, false);

            // winid is used directly as the target window handle, and the sender form's handle
            // goes in wParam. SendMessage returns only after the receiver handles the message, so
            // both blocks are freed after the callback has its result.
            int result = SendMessage((IntPtr)winid, WM_COPYDATA, sender.Handle, valueCpd);
            if (callback != null)
                callback(result);
            Marshal.FreeHGlobal(valueCpd);
            Marshal.FreeHGlobal(intPtr);
        }
        #endregion
    }   
}

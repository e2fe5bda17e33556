using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using DorriVik;

namespace QQGameMsg
{
    /// <summary>
    /// Client end of the hall's named pipe. A frame is a little-endian int32 command, an int32
    /// length, then the data. Frames are read on a thread of their own and handed to the callback
    /// on UpdateMsg, which also reports, once, that the hall has closed the pipe.
    /// </summary>
    public class NamedPipeClient
    {
        private INamedPipeClientCallBack callBack;
        private NamedPipeClientStream stream;
        private Queue<KeyValuePair<int, byte[]>> msgQueue = new Queue<KeyValuePair<int, byte[]>>();
        private volatile bool closed;
        private bool closeReported;

        public NamedPipeClient(INamedPipeClientCallBack callBack)
        {
            this.callBack = callBack;
        }

        public bool Connect(string name, int timeout)
        {
            try
            {
                stream = new NamedPipeClientStream(".", name, PipeDirection.InOut);
                stream.Connect(timeout);
            }
            catch (Exception e)
            {
                LogMgr.Instance.write("连接管道失败：" + name + "，" + e.Message);
                return false;
            }
            new Thread(ReadMsg) { IsBackground = true }.Start();
            return true;
        }

        private void ReadMsg()
        {
            BinaryReader reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    int cmd = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    lock (msgQueue)
                    {
                        msgQueue.Enqueue(new KeyValuePair<int, byte[]>(cmd, data));
                    }
                }
            }
            catch (Exception e)
            {
                LogMgr.Instance.write("管道已关闭，" + e.Message);
            }
            closed = true;
        }

        public void UpdateMsg()
        {
            // Read before the queue is emptied, so every frame that came before the close is handed on first.
            bool wasClosed = closed;
            while (true)
            {
                KeyValuePair<int, byte[]> msg;
                lock (msgQueue)
                {
                    if (msgQueue.Count == 0)
                    {
                        break;
                    }
                    msg = msgQueue.Dequeue();
                }
                callBack.OnReceiveMsg(msg.Key, msg.Value);
            }
            if (wasClosed && !closeReported)
            {
                closeReported = true;
                callBack.OnConnectionBroken(this);
            }
        }

        public void SendMsg(int cmd, byte[] data)
        {
            MemoryStream frame = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(frame);
            writer.Write(cmd);
            writer.Write(data.Length);
            writer.Write(data);
            try
            {
                lock (stream)
                {
                    stream.Write(frame.ToArray(), 0, (int)frame.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                LogMgr.Instance.write("管道发送失败，" + e.Message);
            }
        }

        /// <summary>
        /// Closing our own end is not reported as a broken connection.
        /// </summary>
        public void Disconnect()
        {
            closeReported = true;
            stream.Close();
        }
    }
}

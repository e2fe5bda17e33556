/*
 * Tests NamedPipeClient against a NamedPipeServerStream acting as the hall; the test class itself
 * is the client's callback and records received messages and break reports in lists. Messages
 * reach the callback only when UpdateMsg is called, so the test pumps it in a loop. Frames in both
 * directions are a 32-bit command, a 32-bit length, then that many bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using QQGameMsg;
using Xunit;

namespace DorriVik.Tests
{
    public class NamedPipeClientTests : INamedPipeClientCallBack
    {
        /// <summary>
        /// Filled by the callbacks during UpdateMsg, in order of arrival.
        /// </summary>
        private readonly List<KeyValuePair<int, byte[]>> received = new List<KeyValuePair<int, byte[]>>();
        private readonly List<object> broken = new List<object>();

        void INamedPipeClientCallBack.OnConnectionBroken(object obj)
        {
            broken.Add(obj);
        }

        void INamedPipeClientCallBack.OnReceiveMsg(int cmd, byte[] data)
        {
            received.Add(new KeyValuePair<int, byte[]>(cmd, data));
        }

        /// <summary>
        /// Calls UpdateMsg as MsgHandler's timer does, until the condition holds.
        /// </summary>
        private static void UpdateUntil(NamedPipeClient client, Func<bool> condition)
        {
            // At most 200 rounds of 50 ms, about 10 s; if the condition never holds it returns
            // quietly and the asserts that follow fail.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
                client.UpdateMsg();
            }
        }

        [Fact]
        public void HallCommandsArriveFramesAreSentAndTheCloseIsReported()
        {
            string name = "hall-" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream hall = new NamedPipeServerStream(name, PipeDirection.InOut))
            {
                NamedPipeClient client = new NamedPipeClient(this);
                // WaitForConnection blocks, so it runs on another thread while Connect runs here;
                // the Join ensures the server is connected before anything is written.
                Thread accept = new Thread(() => hall.WaitForConnection());
                accept.Start();
                Assert.True(client.Connect(name, 5000));
                accept.Join();

                // The boss key (3) with its data, framed as the hall sends it.
                BinaryWriter toClient = new BinaryWriter(hall);
                // Command 3, length 4, then the int 1 as four data bytes.
                toClient.Write(3);
                toClient.Write(4);
                toClient.Write(1);
                toClient.Flush();
                UpdateUntil(client, () => received.Count > 0);
                Assert.Equal(3, received[0].Key);
                // BinaryWriter writes little-endian, so on a little-endian machine the data bytes
                // equal BitConverter's bytes for 1.
                Assert.Equal(BitConverter.GetBytes(1), received[0].Value);

                client.SendMsg(11, new byte[] { 9, 8 });
                BinaryReader fromClient = new BinaryReader(hall);
                // The sent frame arrives in the same layout: command 11, length 2, then the two
                // bytes.
                Assert.Equal(11, fromClient.ReadInt32());
                Assert.Equal(2, fromClient.ReadInt32());
                Assert.Equal(new byte[] { 9, 8 }, fromClient.ReadBytes(2));

                Assert.Empty(broken);
                hall.Disconnect();
                UpdateUntil(client, () => broken.Count > 0);
                // The break is reported once, with the client as argument; a further UpdateMsg
                // must not report it again.
                Assert.Equal(new object[] { client }, broken);
                client.UpdateMsg();
                Assert.Single(broken);
            }
        }
    }
}

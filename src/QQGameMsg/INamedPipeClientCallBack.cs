/*
 * Callbacks for a pipe client: a broken connection, and incoming command messages.
 */
namespace QQGameMsg
{
    public interface INamedPipeClientCallBack
    {
        void OnConnectionBroken(object obj);
        void OnReceiveMsg(int cmd, byte[] data);
    }
}

namespace SevenZip
{
    /// <summary>
    /// 压缩器，SevenZipMgr 只创建它
    /// </summary>
    public class Compressor
    {
        public Compressor()
        {
        }
    }
}

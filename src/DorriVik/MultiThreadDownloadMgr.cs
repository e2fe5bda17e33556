namespace DorriVik
{
    class MultiThreadDownloadMgr
    {
        public MultiThreadDownloadMgr(Form1 f)
        {
        }
    }
}

/*
 * Writes text to one file in the system default encoding through a FileStream that is held open
 * between start and finish. Each write is flushed at once, and writes made while no stream is open
 * are silently dropped.
 */
using System;
using System.IO;
using System.Text;

namespace DorriVik
{
    class Logger
    {
        private FileStream fs_;
        private string file_path_;
        private Encoding uniEncoding = Encoding.Default;

        public Logger(string _file_path)
        {
            file_path_ = _file_path;            
            // log文件可能还处于打开状态那么删除时会抛异常提示没删除掉，需要重启下载器才行，这里不处理
            FileOperateTools.DeleteFile(_file_path);
        }

        public void start()
        {
            if (fs_ != null) {
                finish();
            }

            fs_ = new FileStream(file_path_, FileMode.Create);
            if (fs_ == null) {
                Console.WriteLine(string.Format("open file to write failed {0}", file_path_));
            }         
        }

        public void finish()
        {
            if (fs_ == null)
            {
                return;
            }

            fs_.Flush();
            fs_.Close();
            fs_ = null;
        }

        public void write(string _s, bool _is_newline=true, bool _is_separate=false)
        {
            if (fs_ == null)
            {
                return;
            }

            // The separator goes before the newline. With both flags, "x" becomes "x", a row of
            // slashes and a line break, then a second line break.
            if (_is_separate)
            {
                _s = _s + "///////////////////////////////////////////////////////" + Environment.NewLine;
            }

            if (_is_newline)
            {
                _s = _s + Environment.NewLine;
            }

            fs_.Write(uniEncoding.GetBytes(_s), 0, uniEncoding.GetByteCount(_s));
            fs_.Flush();
        }
    }
}

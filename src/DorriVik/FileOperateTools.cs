/*
 * Shared file and directory helpers: writing and reading text in the system default encoding,
 * copying a file into a caller's byte array, deleting or renaming, and cutting names and
 * extensions out of paths. The delete and rename helpers log exceptions through LogMgr instead of
 * throwing. They return true when the target does not exist, so false means only that the
 * operation threw.
 */
using System;
using System.IO;
using System.Text;

namespace DorriVik
{
    class FileOperateTools
    {
        /// <summary>
        /// 写内容到文件
        /// </summary>
        /// <param name="content"></param>
        /// <param name="path"></param>
        public static void WriteInFile(string content, string path)
        {
            // FileMode.Create truncates an existing file, so the content replaces it rather than
            // appending.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                byte[] data = Encoding.Default.GetBytes(content);
                fs.Write(data, 0, Encoding.Default.GetByteCount(content));
            }
        }
        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns></returns>
        public static string ReadFromFile(string path)
        {
            StringBuilder sb = new StringBuilder();
            // FileShare.ReadWrite lets this read a file that another stream still has open for
            // writing.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read,FileShare.ReadWrite))
            {
                //文件读写的长度
                long sum = fs.Length;
                //定义要放置数据的bytes数组
                byte[] bytes = new byte[1024];
                //定义数组的长度
                int maxLength = bytes.Length;
                //传入文本数组和开始指针
                int validLength = 0;
                //记录游标位置
                int pointer = 0;
                //是否最后一个数组
                bool isLastIndex = false;
                //逐块解码，跨块的多字节字符由解码器接上
                Decoder decoder = Encoding.Default.GetDecoder();
                // The char buffer is sized for the most characters 1024 bytes can decode to, so
                // one chunk's output always fits.
                char[] text = new char[Encoding.Default.GetMaxCharCount(maxLength)];
                //循环读取
                while (sum > 0)
                {
                    // Each pass seeks to the running byte count, so reading resumes right after
                    // the bytes already consumed. For example, a 2500-byte file is read as 1024,
                    // then 1024, then the last 452.
                    fs.Position = pointer;
                    if (sum < maxLength)
                    {
                        isLastIndex = true;
                        validLength = fs.Read(bytes, 0, Convert.ToInt32(sum));

                    }
                    else
                    {
                        validLength = fs.Read(bytes, 0, maxLength);
                    }
                    //读取的长度是0的时候退出
                    if (validLength == 0)
                        break;
                    //游标位置加上实际位置的长度
                    pointer += validLength;	//程序执行到此，已经读取了byte长度的内容
                    sum -= validLength;
                    // Only the final short chunk is copied to an exact-size array and decoded with
                    // flush set to true, which emits any character still held by the decoder.
                    if (isLastIndex == true)
                    {
                        //构造长度为实际读取长度的数组
                        byte[] dz = new byte[validLength];
                        //循环得到数组
                        for (int i = 0; i < validLength; i++)
                        {
                            dz[i] = bytes[i];
                        }
                        //转化为字符串
                        sb.Append(text, 0, decoder.GetChars(dz, 0, dz.Length, text, 0, true));
                    }
                    else
                    {
                        //转化为字符串
                        sb.Append(text, 0, decoder.GetChars(bytes, 0, bytes.Length, text, 0, false));
                    }
                    //清除当前数组内容，这里可以不写，因为会覆盖前面的内容，但是为了保险起见，还是书写一下	
                    Array.Clear(bytes, 0, maxLength);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true when the file is absent or deleted. An exception from File.Delete is logged
        /// and turned into false.
        /// </summary>
        public static bool DeleteFile(string path)
        {
            bool result = true;
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    result = false;
                    LogMgr.Instance.write("删除文件失败，" + ex.Message);                    
                }  
            }                  
            return result;
        }

        /// <summary>
        /// Deletes the directory with all its contents because the recursive flag is true. A
        /// missing directory counts as success, and a thrown exception is logged and returns false.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            bool result = true;
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path,true);
                }
                catch (Exception ex)
                {
                    result = false;
                    LogMgr.Instance.write("删除文件夹失败，" + ex.Message);
                }
            }
            return result;
        }
        /// <summary>
        /// byte[] 的读文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static int ReadFileToBuffer(string path, ref byte[] buffer)
        {
            // The buffer must already be at least as long as the file. The return value is the
            // file's length, or -1 when the file is missing or an IOException occurs. Other
            // exception types are not caught.
            if (!File.Exists(path))
                return -1;

            try
            {
                using (System.IO.FileStream fsRead = File.OpenRead(path))
                {                    
                    fsRead.Read(buffer, 0, (int)fsRead.Length);
                    return (int)fsRead.Length;
                }
            }
            catch (System.IO.IOException ex)
            {
                LogMgr.Instance.write("拷贝文件到byte失败，" + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Returns everything from the last dot on, dot included, so "D:\dl\game.zip" gives ".zip".
        /// The path must contain a dot, or -1 reaches Substring and it throws.
        /// </summary>
        public static string GetFileSuffix(string path)
        {
            var idx = path.LastIndexOf(".");
            return path.Substring(idx, path.Length - idx);
        }

        public static string GetFileNameWithoutSuffix(string path)
        {
            // An existing file returns its name without the extension, e.g. "a".
            if (File.Exists(path))
            {
                return Path.GetFileNameWithoutExtension(new FileInfo(path).Name);
            }

            // For a path that is not an existing file, the name is cut between the last backslash
            // and the last dot. In "C:\dl\pkg.zip" these are at 5 and 9, giving Substring(6, 3) =
            // "pkg". With no backslash the slice starts at 0.
            var idx1 = path.LastIndexOf(@"\");
            var idx2 = path.LastIndexOf(".");
            return path.Substring(idx1+1, idx2 - idx1 - 1);
        }

        /// <summary>
        /// Moves originName to newName. A missing source reports success, and a thrown exception is
        /// logged and returns false.
        /// </summary>
        public static bool ReNameDirectory(string originName, string newName)
        {
            bool result = true;
            if (Directory.Exists(originName))
            {
                try
                {
                    Directory.Move(originName, newName);
                }
                catch (Exception ex)
                {
                    result = false;
                    LogMgr.Instance.write("重命名文件夹失败，" + ex.Message);
                }
            }

            return result;
        }
    }
}

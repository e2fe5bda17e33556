/*
 * Holds one lazily created logger, reached through Instance. It stamps each message with the local
 * time and sends it both to Log\log.txt under the application base folder and to the console.
 */
using System;
using System.IO;

namespace DorriVik
{
    class LogMgr
    {
        protected static LogMgr sInstance;
        private Logger logger_;

        public static LogMgr Instance
        {
            get { return GetInstance(); }
        }
        public static LogMgr GetInstance()
        {
            if (sInstance == null)
            {
                sInstance = new LogMgr();
            }
            return sInstance;
        }

        public LogMgr()
        {            
            // The Log folder is created if needed, the Logger constructor deletes any old log.txt,
            // and start opens a fresh file, so each run's log begins empty.
            string logFolderPath = string.Format(@"{0}\Log\", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
            if (!System.IO.Directory.Exists(logFolderPath))
            {
                System.IO.Directory.CreateDirectory(logFolderPath);
            }

            string file_path = string.Format("{0}log.txt",logFolderPath);
            logger_ = new Logger(file_path);
            start();

        }

        public Logger get_logger()
        {
            return logger_;
        }

        /// <summary>
        /// Closes any open stream first. The reopen uses FileMode.Create, so calling start again
        /// truncates the log.
        /// </summary>
        public void start()
        {
            logger_.finish();
            logger_.start();
        }

        /// <summary>
        /// After finish, file writes are dropped but write still prints to the console.
        /// </summary>
        public void finish()
        {
            logger_.finish();
        }

        public void write(string _s, bool _is_newline = true, bool _is_separate = false)
        {
            _s = string.Format("{0}: {1}", DateTime.Now.ToString(), _s);
            logger_.write(_s, _is_newline, _is_separate);

            Console.WriteLine(_s);
        }
    }
}

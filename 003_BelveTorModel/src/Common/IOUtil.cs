using System;
using System.IO;
using System.Threading;

namespace BelveTor.Common
{
    public static class IOUtil
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan DefaultRetryInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Opens the file, trying again while another process holds it, until the timeout (5 s by
        /// default) has passed; a missing file or folder fails at once.
        /// </summary>
        public static FileStream WaitForFile(FileInfo file, FileMode mode, FileAccess access, FileShare share,
            TimeSpan? timeout = null, TimeSpan? retryInterval = null)
        {
            DateTime giveUp = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (true)
            {
                try
                {
                    return new FileStream(file.FullName, mode, access, share);
                }
                catch (IOException e)
                {
                    if (e is FileNotFoundException || e is DirectoryNotFoundException || DateTime.UtcNow >= giveUp)
                        throw;
                }
                Thread.Sleep(retryInterval ?? DefaultRetryInterval);
            }
        }
    }
}

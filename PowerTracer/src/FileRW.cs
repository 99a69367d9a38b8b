using System.IO;

namespace PowerScope_RW
{
    /// <summary>
    /// Byte access to the logger's PSF files: a 160-byte header, then 4-byte records. The
    /// receive thread writes while the window reads, so both sides share the file.
    /// </summary>
    public static class FileRW
    {
        /// <summary>
        /// Writes the first count bytes, at the end of the file when append is true, else into a
        /// new or emptied file.
        /// </summary>
        public static void Data_buffer_Write(string path, byte[] bytes, int count, bool append)
        {
            using (FileStream fs = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.Write(bytes, 0, count);
            }
        }

        /// <summary>
        /// Overwrites count bytes at offset, leaving the rest of the file as it is.
        /// </summary>
        public static void Data_Edit(string path, long offset, byte[] bytes, int count)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                fs.Write(bytes, 0, count);
            }
        }

        /// <summary>
        /// Reads count bytes from offset into the start of buffer, or as many as the file holds.
        /// </summary>
        public static void Data_buffer_Read(string path, ref byte[] buffer, long offset, int count)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                int done = 0;
                int n;
                while (done < count && (n = fs.Read(buffer, done, count - done)) > 0)
                {
                    done += n;
                }
            }
        }

        public static long Data_length_Read(string path)
        {
            return new FileInfo(path).Length;
        }
    }
}

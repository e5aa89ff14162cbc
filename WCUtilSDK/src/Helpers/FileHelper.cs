using System;
using System.IO;
using System.IO.Compression;

namespace WCUtilSDK.Helpers
{
    /// <summary>
    /// File chores of the upload and download paths: pre-sized files written chunk by chunk at an
    /// offset, temp paths and gzip. Failures are returned as false with the message in err.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// A path under the system temp folder: &lt;temp&gt;/&lt;subDir&gt;/&lt;name&gt;.&lt;ext&gt;. Only the
        /// file name part of fileName is kept; its own extension is replaced by ext.
        /// </summary>
        public string GetTempFilePath(string subDir, string fileName, string ext)
        {
            string name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString("N");
            }
            if (!string.IsNullOrEmpty(ext))
            {
                name = name + "." + ext.TrimStart('.');
            }
            return Path.Combine(Path.GetTempPath(), subDir ?? string.Empty, name);
        }

        /// <summary>
        /// Creates the folder and a file of the given size (zero filled), replacing an existing one.
        /// </summary>
        public bool CreateFile(string path, long size, out string err)
        {
            err = null;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fs.SetLength(size);
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes data into an existing file at pos. A block longer than chunkSize is refused.
        /// </summary>
        public bool WriteFile(string path, long pos, long chunkSize, byte[] data, out string err)
        {
            err = null;
            if (data == null)
            {
                err = "No data.";
                return false;
            }
            if (data.LongLength > chunkSize)
            {
                err = "The data is longer than the chunk size.";
                return false;
            }
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    fs.Seek(pos, SeekOrigin.Begin);
                    fs.Write(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public bool GZipDecompress(byte[] src, ref byte[] dst)
        {
            try
            {
                using (MemoryStream input = new MemoryStream(src))
                using (GZipStream gz = new GZipStream(input, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    gz.CopyTo(output);
                    dst = output.ToArray();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GZipCompress(byte[] src, out byte[] dst)
        {
            dst = null;
            try
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream gz = new GZipStream(output, CompressionMode.Compress, true))
                    {
                        gz.Write(src, 0, src.Length);
                    }
                    dst = output.ToArray();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the file when it exists; a missing path is no error.
        /// </summary>
        public void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

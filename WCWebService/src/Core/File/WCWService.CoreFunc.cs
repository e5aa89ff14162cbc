/*
 * Moves files between clients and the server's event temp store in chunks, each transfer tracked
 * by a random token. For uploads, UploadBegin creates a file of the announced size under a dated
 * processing folder and caches its path and chunk size in FileJobSession. UploadFile then writes
 * each chunk at index times chunk size, first gunzipping it when GZip was chosen. UploadEnd
 * returns the path, and UploadAbort deletes the token's folder. For downloads, DownloadBegin
 * splits a file inside the event store into numbered chunk files under the token's folder,
 * DownloadFile returns one chunk (optionally gzipped), and DownloadEnd deletes the chunk folder.
 */
using System;
using System.Linq;
using System.Web;
using WCWebService.Models.Base;
using WCDatabase.Common;
using WCDatabase.Repository;
using WCUtilSDK.Helpers;
using WCWebService.Models;
using WCWebService.Models.FileUpload;
using WCWebService.Sessions;
using System.IO;
using System.IO.Compression;

namespace WCWebService.Core.File
{
    /// <summary>
    /// Upload state cached under the token by UploadBegin, and read back by UploadFile, UploadEnd
    /// and UploadAbort.
    /// </summary>
    public class TAFileInfo
    {
        public WSFileProcessType ProcessType { get; set; }
        public string FilePath { get; set; }
        public long ChunkSize { get; set; }

        public TAFileInfo()
        {
        }

        /// <summary>
        /// Get the specified position given chunk index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public long GetPosition(long index)
        {
            // index starts form 0.
            return index * ChunkSize;
        }
    }

    /// <summary>
    /// Download state needs only the process type, because chunk files are found by token and index
    /// alone.
    /// </summary>
    public class TADownloadFileInfo
    {
        public WSFileProcessType ProcessType { get; set; }

        public TADownloadFileInfo()
        {
        }
    }

    internal class WSEventFileCore
    {
        /// <summary>
        /// Set once per instance from the local date in yyyyMMdd form. Every token folder, for both
        /// uploads and downloads, sits under it, and cleanup looks under the date of the instance
        /// doing the cleanup.
        /// </summary>
        private string _ProcessingFolder = Path.Combine(ContactRepository.EventTempStorePath, string.Format("{0:yyyyMMdd}", DateTime.Now));

        /**
         * Prepare a file token for uploading/running
         */
        private WSFileToken PrepareFileToken()
        {
            var token = new WSFileToken();
            // Format N gives 32 hex digits with no hyphens, which can be used directly as a folder
            // name.
            token.Token = Guid.NewGuid().ToString("N");
            // The expiry of three days from now, in UTC, is set on the token returned to the
            // caller.
            token.ExpireTimeUTC = new WSDateTime(DateTime.UtcNow.AddDays(3)); // Current time + 3 days. 
            return token;
        }

        /// <summary>
        /// Path.GetFileName drops any directory part of the client's file name; for example,
        /// ../../a.txt becomes a.txt, so the file lands directly in the token folder. The names .
        /// and .. survive that step and are refused separately. filePath is assigned before that
        /// check because an out parameter must be set on every path.
        /// </summary>
        private bool GetUploadFilePath(WSFile fileInfo, string tokenString,
                                     out string filePath, out string errMsgCreateFile)
        {
            // Create file
            string fileName = Path.GetFileName(fileInfo.FileName);
            filePath = Path.Combine(_ProcessingFolder, tokenString, fileName);
            if (fileName == "." || fileName == "..")
            {
                errMsgCreateFile = "Invalid file name.";
                return false;
            }

            FileHelper fileHelper = new FileHelper();
            // The file is created at the announced FileSize up front, so later chunks are written
            // at their offsets.
            return fileHelper.CreateFile(filePath, fileInfo.FileSize, out errMsgCreateFile);
        }


        public void UploadBegin(WSFile fileInfo, WSBaseFileTokenResult result)
        {
            // Create token for file accessing
            var token = this.PrepareFileToken();


            string tokenString = token.Token;


            // Get file path and create a temp file by the size
            string filePath = "", errMsgCreateFile;
            if (!this.GetUploadFilePath(fileInfo, tokenString, out filePath, out errMsgCreateFile))
            {
                result.Failed(WSRetCode.FailedToCreateFileInfo, errMsgCreateFile);
                return;
            }


            // Prepare cache data
            var taFileInfo = new TAFileInfo() { 
                ProcessType = fileInfo.ProcessType, 
                FilePath = filePath, 
                ChunkSize = fileInfo.ChunkSize 
            };



            FileJobSession fileJobSession = new FileJobSession();
            // The token is cached only after the file has been created, so a failed begin leaves
            // no session entry.
            fileJobSession.SetFileJobInfo(tokenString, taFileInfo);



            // Return to caller
            result.Token = token;

            result.Done("Success");
        }



        public void UploadFile(WSChunk chunk, WSResult result)
        {
            string tokenString = chunk.Token.Token;


            var sesFileJob = new FileJobSession();
            if (!sesFileJob.IsCachedToken(tokenString))
            {
                result.Failed(WSRetCode.InvalidFileToken, "Invalid file token. Failed to find it in the table.");
                return;
            }

            var taFileInfo = sesFileJob.GetFileJobInfo<TAFileInfo>(tokenString);

            FileHelper fileHelper = new FileHelper();

            // Decompress chunk bytes if necessary. 
            byte[] bytes = chunk.Bytes;
            // Decompression happens before the size check, so the limit applies to the
            // decompressed bytes rather than to what was sent.
            if(taFileInfo.ProcessType == WSFileProcessType.GZip)
            {
                bool extractRet = fileHelper.GZipDecompress(chunk.Bytes, ref bytes);
                if (!extractRet)
                {
                    result.Failed(WSRetCode.FailedToCreateFileInfo, "Failed to decompress gzip file.");
                    return;
                }
            }


            // Verify the chunk size. 
            if (bytes.LongLength > taFileInfo.ChunkSize)
            {
                result.Failed(WSRetCode.InvalidChunkSize, "Invalid chunk size. It doesn't match the ChunkSize of `begin` request.");
                return;
            }



            string errMsgWriteFile;
            // Chunks are numbered from zero, so with ChunkSize 4096, chunk 3 starts at offset
            // 12288.
            long pos = taFileInfo.GetPosition(chunk.Index);
            bool writeRet = fileHelper.WriteFile(taFileInfo.FilePath, pos, taFileInfo.ChunkSize,
                                                    bytes, out errMsgWriteFile);
            if (!writeRet)
            {
                result.Failed(WSRetCode.FailedToCreateFileInfo, "Failed to write chunk into file. " + errMsgWriteFile);
                return;
            }

            result.Done("Success");
        }


        public void UploadEnd(WSFileToken token, WSFileUploadEndResult result)
        {

            var sesFileJob = new FileJobSession();
            var tokenString = token.Token;
            if (!sesFileJob.IsCachedToken(tokenString))
            {
                result.Failed(WSRetCode.InvalidFileToken, "Invalid file token. Failed to find it in the table.");
                return;
            }

            var taFileInfo = sesFileJob.GetFileJobInfo<TAFileInfo>(tokenString);

            // Return the uploaded file path
            result.UploadedFilePath = taFileInfo.FilePath;


            result.Done("Success");
        }


        public void UploadAbort(WSFileToken token, WSResult result)
        {
            var sesFileJob = new FileJobSession();
            var tokenString = token.Token;
            if (!sesFileJob.IsCachedToken(tokenString))
            {
                result.Failed(WSRetCode.InvalidFileToken, "Invalid file token. Failed to find it in the table.");
                return;
            }

            var taFileInfo = sesFileJob.GetFileJobInfo<TAFileInfo>(tokenString);

            // Delete all files under folder of token
            var dirPath = Path.GetDirectoryName(taFileInfo.FilePath);
            if (Directory.Exists(dirPath))
            {
                Directory.Delete(dirPath, true);
            }

            result.Done("Success");
        }

        /// <summary>
        /// Both paths pass through GetFullPath, so .. segments are resolved before comparing. The
        /// trailing separator stops a sibling folder whose name starts with the base name from
        /// matching, and the comparison ignores case. A null or empty store path falls back to the
        /// current directory, and any exception during path handling gives false.
        /// </summary>
        private static bool IsInEventStore(string path)
        {
            string basePath = ContactRepository.EventTempStorePath;
            try
            {
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }

                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetChunkFilePath(string tokenString, long index)
        {
            // Index 7 gives 000007.chunk. PadLeft never truncates, so index 1234567 gives
            // 1234567.chunk.
            string chunkFile = index.ToString().PadLeft(6, '0') + ".chunk";
            return Path.Combine(_ProcessingFolder, tokenString, chunkFile);
        }

        /// <summary>
        /// Reads the file from the start and writes each piece as its own chunk file. For example,
        /// a 10000-byte file with ChunkSize 4096 yields chunks of 4096, 4096 and 1808 bytes, so
        /// totalChunks is 3 and fileSize is 10000. An empty file gives zero chunks and true. Any
        /// exception, including a Convert.ToInt32 overflow for a ChunkSize beyond int range,
        /// deletes the token's chunk folder and returns false.
        /// </summary>
        private bool Download_PrepareChunks( WSDownloadFile fileInfo, string tokenString,
                                            out long totalChunks, out long fileSize)
        {
            totalChunks = 0;
            fileSize = 0;

            try
            {
                FileStream fs = new FileStream(fileInfo.FilePath, FileMode.Open);

                long lPos = fileSize = fs.Length;
                long lChunkSize = fileInfo.ChunkSize;
                long lIndex = 0;
                int iChunkIndex = 0;
                
                while (lPos > 0)
                {
                    fs.Position = lIndex;
                    
                    int iRead = 0;
                    byte[] buffer;

                    if (lPos < lChunkSize)
                    {
                        buffer = new byte[lPos];
                        iRead = fs.Read(buffer, 0, Convert.ToInt32(lPos));
                    }
                    else
                    {
                        buffer = new byte[lChunkSize];
                        iRead = fs.Read(buffer, 0, Convert.ToInt32(lChunkSize));
                    }

                    // A zero-length read ends the loop, which also stops a zero ChunkSize from
                    // looping forever.
                    if (iRead == 0)
                        break;

                    lIndex += iRead;
                    lPos -= iRead;


                    // Now store the chunk in the folder for accessing
                    string chunkPath = GetChunkFilePath(tokenString, iChunkIndex++);


                    FileHelper fileHelper = new FileHelper();

                    string errOut;
                    // Each chunk file is sized to the bytes actually read, so the last chunk can
                    // be shorter than the others.
                    fileHelper.CreateFile(chunkPath, iRead, out errOut);
                    fileHelper.WriteFile(chunkPath, 0, iRead, buffer, out errOut);
                }

                fs.Close();

                totalChunks = iChunkIndex;


                return true;
            }
            catch(Exception)
            {
                // Delete all chunks if failed.
                try
                {
                    Download_DeleteChunkFolder(tokenString);
                }
                catch(Exception)
                {
                    // Do nothing. 
                }

                return false;
            }
        }

        private void Download_DeleteChunkFolder(string tokenString)
        {
            string chunkPath = GetChunkFilePath(tokenString, 0);
            string dirPath = Path.GetDirectoryName(chunkPath);
            if (Directory.Exists(dirPath))
            {
                Directory.Delete(dirPath, true);
            }
        }

        /// <summary>
        /// Any failure, such as an index with no chunk file, returns null, which DownloadFile
        /// reports as a read failure. When compression is on, the returned bytes are the gzip of
        /// the chunk, so their length differs from the stored chunk's.
        /// </summary>
        private byte[] Download_GetChunk(WSChunkInfo chunk, TADownloadFileInfo taFileInfo, bool bGzCompress)
        {

            try
            {
                var tokenString = chunk.Token.Token;

                // Read and return the chunk.
                string chunkPath = GetChunkFilePath(tokenString, chunk.Index);
                FileStream fs = new FileStream(chunkPath, FileMode.Open);

                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, Convert.ToInt32(fs.Length));

                fs.Close();

                // Check if the file is required to zip.
                if(!bGzCompress)
                {
                    return buffer;
                }

                // Start compressing.

                FileHelper fileHelper = new FileHelper();

                byte[] gzip; 
                fileHelper.GZipCompress(buffer, out gzip);

                return gzip;
            }
            catch(Exception)
            {
                return null;
            }
        }


        public void DownloadBegin(WSDownloadFile fileInfo, WSDownloadFileBeginResult result)
        {
            string filePath = fileInfo.FilePath;
            // The path must be non-empty, must lie inside the event temp store after full-path
            // resolution, and must exist. All three checks fail with the same File not found
            // message.
            if(string.IsNullOrEmpty(filePath) || !IsInEventStore(filePath) || !System.IO.File.Exists(filePath))
            {
                result.Failed(WSRetCode.FailedToCreateFileInfo, "File not found.");
                return;
            }


            // Create token for file accessing
            var token = this.PrepareFileToken();


            string tokenString = token.Token;


            long totalChunk;
            long fileSize;
            // All chunks are written to disk here, so later DownloadFile calls only read files
            // that already exist.
            bool bPrepareRet = Download_PrepareChunks(fileInfo, tokenString, out totalChunk, out fileSize);
            if(!bPrepareRet)
            {
                result.Failed(WSRetCode.FailedToCreateFileInfo, "Failed to prepare chunk files.");
                return; 
            }

            // Prepare cache data
            var taFileInfo = new TADownloadFileInfo()
            {
                ProcessType = fileInfo.ProcessType,
            };

            FileJobSession fileJobSession = new FileJobSession();
            // Only ProcessType is cached; DownloadFile uses it to decide whether to gzip each
            // chunk.
            fileJobSession.SetFileJobInfo(tokenString, taFileInfo);



            // Return to caller
            result.Token = token;
            result.ChunkTotal = totalChunk;
            result.FileSize = fileSize;

            result.Done("Success");
        }


        public void DownloadFile(WSChunkInfo chunk, WSChunkResult result)
        {
            string tokenString = chunk.Token.Token;


            var sesFileJob = new FileJobSession();
            if (!sesFileJob.IsCachedToken(tokenString))
            {
                result.Failed(WSRetCode.InvalidFileToken, "Invalid file token. Failed to find it in the table.");
                return;
            }

            var taFileInfo = sesFileJob.GetFileJobInfo<TADownloadFileInfo>(tokenString);


            bool bGzipCompress = taFileInfo.ProcessType == WSFileProcessType.GZip;

            byte[] bytes = Download_GetChunk(chunk, taFileInfo, bGzipCompress);
            if (bytes == null)
            {
                result.Failed(WSRetCode.FailedToCreateFileInfo, "Failed to read chunk file.");
                return;
            }


            // The token and index are copied from the request alongside the bytes.
            WSChunk wsChunk = new WSChunk()
            {
                Token = chunk.Token, 
                Index = chunk.Index,
                Bytes = bytes
            };

            result.Chunk = wsChunk;

            result.Done("Success");
        }


        public void DownloadEnd(WSFileToken token, WSResult result)
        {
            var sesFileJob = new FileJobSession();
            var tokenString = token.Token;
            if (!sesFileJob.IsCachedToken(tokenString))
            {
                result.Failed(WSRetCode.InvalidFileToken, "Invalid file token. Failed to find it in the table.");
                return;
            }

            // The token's chunk folder is deleted, and a deletion error is returned through
            // result.Failed instead of being thrown.
            try
            {
                // Do deleting chunks
                Download_DeleteChunkFolder(tokenString);

                result.Done("Success");

            }
            catch(Exception ex)
            {
                result.Failed(ex);
            }
        }
    }
}

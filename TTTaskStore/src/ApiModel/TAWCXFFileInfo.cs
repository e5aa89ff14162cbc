/*
 * Describes a file split into fixed-size chunks, and turns a chunk index into that chunk's
 * starting position by multiplying it by the chunk size.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Spatial;

namespace TTTaskStore.ApiModel
{
    public class TAWCXFFileInfo
    {
        public long ChunkSize { set; get; }
        public long ChunkCount { set; get; }
        public TAChunkType FileType { set; get; }
        public long FileSize { set; get; }
        public long WCXFRecordCount { set; get; }
        public bool ByWCXFCategory { set; get; }

        /// <summary>
        /// For example, index 3 with ChunkSize 1024 returns 3072.
        /// </summary>
        public long GetPosition(long index)
        {
            return index * this.ChunkSize;
        }
    }
}

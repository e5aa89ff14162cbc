namespace TTTaskStore.ApiModel
{
    //上传分片的类型
    public enum TAChunkType
    {
        Native = 0,
        GZip,
        // 027 使用的名称 (names 027 uses)
        Wcxf = Native,
        WCC_GZIP = GZip,
        /// <summary>
        /// Follows the alias WCC_GZIP, so Vcf takes the value 2 and duplicates no other member.
        /// </summary>
        Vcf,
    }

    //任务状态
    public enum TATaskStatus 
    {
        Prepare = 0,
        //终止
        Abort,
        //执行
        Commit,
        // 027 使用的名称 (names 027 uses)
        Uploading = Prepare,
        Aborted = Abort,
        Done = Commit,
    }
}

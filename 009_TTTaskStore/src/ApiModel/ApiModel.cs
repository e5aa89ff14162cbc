namespace TTTaskStore.ApiModel
{
    //上传分片的类型
    public enum TAChunkType
    {
        Native = 0,
        GZip,
    }

    //任务状态
    public enum TATaskStatus 
    {
        Prepare = 0,
        //终止
        Abort,
        //执行
        Commit,
    }
}

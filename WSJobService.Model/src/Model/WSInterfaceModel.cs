/*
 * Defines the request and result shapes of the job service. Each request type implements
 * IRequestParameter. Its check only tests that required strings are non-empty, and for
 * WSJobInfoRequest it also tests that both nested parts exist and pass their own checks. Result
 * types extend WSResult with their payload. WSJobInfo can also travel as a single string, made by
 * serializing it to BSON with Json.NET and then Base64-encoding it, without encryption.
 * WSJobRetCode holds the numeric outcome codes, and some of its names are aliases that share a
 * value.
 */
using System;
using System.Linq;


namespace WSJobService.Model
{
    #region WSQueueStatusResult

    public class WSQueueStatusResult : WSResult
    {
        public int InQueueTask { get; set; }
      
        public long AllFileSize { get; set; }

        public long AllRecordCount { get; set; }

        public WSQueueStatusResult() { }

    }

    #endregion 

    #region WSJobSummary

    public class WSJobSummary : IRequestParameter
    {
        public string Token { get; set; }
        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }
        public int TotalCount { get; set; }

        public bool IsValidParameters()
        {
            // Only Token is required; the counts are not checked, so zero or negative values pass.
            return !string.IsNullOrEmpty(this.Token);
        }
    }
    #endregion

    #region WSTask
    public class WSTask
    {
        public long Id { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
    }
    #endregion

    #region WSToken

    public class WSToken : IRequestParameter
    {
        public string Token { get; set; }
        public bool IsValidParameters() => !string.IsNullOrEmpty(this.Token);

        public WSToken() { }
        public WSToken(string token)
        {
            Token = token;
        }
    }

    public class WSTokenResult : WSResult
    {
        public string Token { get; set; }

        public WSTokenResult()
        {
        }
    }

    #endregion

    #region WSServerInfo
    public class WSServerInfo : IRequestParameter
    {
        public string ServerGuid { get; set; }
        public string MainDbConnection { get; set; }
        public string SessionDbConnection { get; set; }

        public WSServerInfo() { }
        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits with no hyphens or braces;
        /// IsValidParameters still fails until both connection strings are set.
        /// </summary>
        public WSServerInfo(Guid servGuid)
        {
            this.ServerGuid = servGuid.ToString("N");
        }

        public bool IsValidParameters()
        {
            var bRet = !string.IsNullOrEmpty(this.ServerGuid) &&
                 !string.IsNullOrEmpty(this.MainDbConnection) &&
                 !string.IsNullOrEmpty(this.SessionDbConnection);

            return bRet;
        }
    }
    #endregion

    #region WSJobInfo

    public class WSJobInfoRequest : IRequestParameter
    {
        public WSToken Token { get; set; }
        public WSJobInfo JobInfo { get; set; }
        public bool IsValidParameters()
        {
            // The null checks run first, so the nested IsValidParameters calls never see a null;
            // && stops at the first check that fails.
            var bRet = this.Token != null && this.Token.IsValidParameters() &&
                       this.JobInfo != null && this.JobInfo.IsValidParameters();
            return bRet;
        }
    }

    public class WSJobInfo : IRequestParameter
    {
        public string Token { get; set; }
        public Guid AccountGuid { get; set; }
        public string MainDBConnectionString { get; set; }
        public string WCXFFilePath { get; set; }

        public bool ByWCXFCategory { get; set; }
        public long WCXFRecordCount { get; set; }

        public long FileSize { get; set; }

        public WSJobInfo() { }

        #region serialize/deserialize

        /// <summary>
        /// Unlike AESCipher.EncodeTo, this only Base64-encodes the BSON bytes and does not encrypt
        /// them; DeserializedFrom reverses exactly these two steps.
        /// </summary>
        public string SerializeTo()
        {
            using (var ms = new System.IO.MemoryStream())
            using (var writer = new Newtonsoft.Json.Bson.BsonWriter(ms))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(writer, this);

                var str = Convert.ToBase64String(ms.ToArray());
                return str;
            }
        }

        public static WSJobInfo DeserializedFrom(string str)
        {
            // A null or empty string returns null; invalid Base64 throws FormatException.
            if (string.IsNullOrEmpty(str))
                return null;

            var rawData = Convert.FromBase64String(str);
            using (var ms = new System.IO.MemoryStream(rawData))
            using (var reader = new Newtonsoft.Json.Bson.BsonReader(ms))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                var obj = serializer.Deserialize<WSJobInfo>(reader);
                return obj;
            }
        }

        #endregion

        public bool IsValidParameters()
        {
            // AccountGuid, ByWCXFCategory and the numeric fields are not checked, so Guid.Empty
            // and zero counts pass.
            var bRet = !string.IsNullOrEmpty(this.Token) &&
                       !string.IsNullOrEmpty(this.MainDBConnectionString) &&
                       !string.IsNullOrEmpty(this.WCXFFilePath);

            return bRet;
        }
    }

    #endregion

    #region RetCode

    /// <summary>
    /// Zero means success and every failure code is negative; because Error and
    /// InvalidRequestParameter alias other members' values, ToString() on -1 or -100 may return
    /// either name.
    /// </summary>
    public enum WSJobRetCode
    {
        Success = 0,
        Failed = -1,
        Error_InvalidRequestParameter = -100,
        Error_RuntimeException = -1000,

        // Names the job service uses for the codes above.
        Error = Failed,
        InvalidRequestParameter = Error_InvalidRequestParameter
    }

    #endregion
}

using System;

namespace WCException
{
    /// <summary>
    /// 서버 에러를 표시할 경우 발생 시키는 Exception(서버에서 에러 코드를 반환했을경우)
    /// </summary>
    [Serializable]
    public class WCServerException : WCBaseException
    {
        /// <summary>
        /// Represents an error code returned by the server; the caller supplies the message text
        /// itself.
        /// </summary>
        public WCServerException()
        {
        }

        public WCServerException(string message)
            : base(message)
        {
        }
        public WCServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

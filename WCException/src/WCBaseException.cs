using System;

namespace WCException
{
    /// <summary>
    /// WhereCard 프로그램에서 Exception이 발생할 경우 처리를 위한 Exception 객체입니다.
    /// </summary>
    [Serializable]
    public class WCBaseException : Exception
    {
        /// <summary>
        /// Common base for the application's exceptions, so callers can catch all of them with one
        /// handler while keeping standard constructors.
        /// </summary>
        public WCBaseException()
        {
        }

        public WCBaseException(string message)
            : base(message)
        {
        }
        public WCBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

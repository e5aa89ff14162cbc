/*
 * Defines the exception thrown for an operation that is not allowed; deriving from WCBaseException
 * lets callers catch it along with the program's other exceptions.
 */
using System;

namespace WCException
{
    /// <summary>
    /// 잘못된 연산의 경우 발생시키는 Exception 입니다.
    /// </summary>
    [Serializable]
    public class WCInvalidOperationException : WCBaseException
    {
        public WCInvalidOperationException()
        {
        }

        public WCInvalidOperationException(string message)
            : base(message)
        {
        }
        public WCInvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

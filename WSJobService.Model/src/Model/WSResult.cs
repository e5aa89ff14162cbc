/*
 * Base for service replies that sets the outcome fields. A new instance has Success false, RetCode
 * 0 (Success) and a null Description until Done or a Failed overload sets all three together.
 */
using System;

namespace WSJobService.Model
{
    public class WSResult : IResult
    {
        public bool Success { get; set; }
        public string Description { get; set; }
        public WSJobRetCode RetCode { get; set; }

        public WSResult()
        {
        }

        public void Done(string desc = "")
        {
            this.Success = true;
            this.RetCode = WSJobRetCode.Success;
            this.Description = desc;
        }

        public void Failed(WSJobRetCode retCode = WSJobRetCode.Failed, string desc = "")
        {
            this.Success = false;
            this.RetCode = retCode;
            this.Description = desc;
        }

        /// <summary>
        /// Maps any exception to Error_RuntimeException (-1000) and keeps only its Message; a null
        /// ex throws NullReferenceException.
        /// </summary>
        public void Failed(Exception ex)
        {
            this.Success = false;
            this.RetCode = WSJobRetCode.Error_RuntimeException;
            this.Description = ex.Message;
        }
    }
}

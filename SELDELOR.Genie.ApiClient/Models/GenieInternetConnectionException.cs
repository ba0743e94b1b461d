/*
 * An exception that carries a RequestStatusType with its message. BaseExceptionMessage keeps the
 * same message text that is passed to Exception's constructor.
 */
using System;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class GenieInternetConnectionException : Exception
    {
        public GenieInternetConnectionException(string message, RequestStatusType status) : base(message)
        {
            BaseExceptionMessage = message;
            Status = status;
        }

        public string BaseExceptionMessage { get; }
        public RequestStatusType Status { get; }
    }
}

/*
 * Records an error together with the user, session, email, time and location it relates to.
 * ExceptionWrapper captures an exception's message and stack trace and follows InnerException
 * recursively, which gives a chain with one wrapper per nested exception.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class ErrorLog
    {
        public ErrorLog()
        {

        }

        /// <summary>
        /// Only the exception is filled in here; the other fields are left for the caller to set.
        /// </summary>
        public ErrorLog(Exception e)
        {
            this.Exception = new ExceptionWrapper(e);
        }

        // Mongo ids — serialized as 24-char hex strings in the JSON wire format, ObjectIds in the DB.
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string UserId { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string SessionId { get; set; }
        public ExceptionWrapper Exception { get; set; }
        public string Email { get; set; }
        public DateTime Time { get; set; }
        public string ErrorLocation { get; set; }
    }

    public class ExceptionWrapper
    {
        public ExceptionWrapper()
        {

        }

        /// <summary>
        /// Recursion depth equals the length of the InnerException chain. StackTrace is null for an
        /// exception that was never thrown.
        /// </summary>
        public ExceptionWrapper(Exception e)
        {
            Stacktrace = e.StackTrace;
            Message = e.Message;

            if (e.InnerException != null)
            {
                InnerException = new ExceptionWrapper(e.InnerException);
            }
        }

        public string Stacktrace { get; set; }
        public string Message { get; set; }
        public ExceptionWrapper InnerException { get; set; }
    }
}

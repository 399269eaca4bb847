/*
 * Carries the outcome of a data-store operation as a success flag, a status code and error text,
 * and Result<T> adds a payload. The Translate methods and the Result<T>(Result, ...) constructor
 * copy those three status fields between the plain and generic forms. This lets a typed result be
 * reduced to a plain one and built back up.
 */
namespace LANTAVAN.DataStore.Core
{
    public class Result
    {
        public bool isSuccessful;
        public string statusCode;
        public string error;

        public Result() { }
        public Result(bool rIsSuccessful, string rStatusCode = "", string rError = "")
        {
            this.isSuccessful = rIsSuccessful;
            this.statusCode = rStatusCode;
            this.error = rError;
        }
        /// <summary>
        /// The payload of result is not carried over.
        /// </summary>
        public void Translate<T>(Result<T> result)
        {
            this.isSuccessful = result.isSuccessful;
            this.statusCode = result.statusCode;
            this.error = result.error;
        }
    }

    public class Result<T>
    {
        public bool isSuccessful;
        public T payload;
        public string statusCode;
        public string error;
        public Result() { }
        public Result(bool rIsSuccessful, T rPayload, string rStatusCode = "", string rError = "")
        {
            this.isSuccessful = rIsSuccessful;
            this.payload = rPayload;
            this.statusCode = rStatusCode;
            this.error = rError;
        }

        public Result(Result result, T rPayload = default(T))
        {
            this.isSuccessful = result.isSuccessful;
            this.payload = rPayload;
            this.statusCode = result.statusCode;
            this.error = result.error;
        }
        /// <summary>
        /// This also resets payload to default(T), discarding any earlier value.
        /// </summary>
        public void Translate(Result result)
        {
            this.isSuccessful = result.isSuccessful;
            this.payload = default(T);
            this.statusCode = result.statusCode;
            this.error = result.error;
        }

    }
}

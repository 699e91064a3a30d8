/*
 * Models a JSON API reply and a wrapper that adds local failure state. ApiResponse carries the
 * "result" and "resultCode" strings. Its generic subclass adds the "data" payload and the raw
 * HttpResponseMessage, which is kept out of serialization. The static Ok and Error factories fill
 * these in. ApiResult wraps an ApiResponse<TData> with an optional Exception, and callers must
 * build it through its static factories because the constructor is internal. Success is decided by
 * ApiResult<TData>.IsOk, which needs no exception and a response whose Result is exactly "OK".
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace GarlaVia
{
    public class ApiResponse
    {
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }

        [JsonProperty("resultCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ResultCode { get; set; }

        [JsonIgnore]
        public bool IsOk
        {
            // The match is exact and case-sensitive. A null or any other Result makes both IsOk
            // and IsError false, so the two are not complements.
            get { return Result == "OK"; }
        }

        [JsonIgnore]
        public bool IsError
        {
            get { return Result == "ERROR"; }
        }

        public static ApiResponse<TData> Ok<TData>(TData data)
        {
            var response = new ApiResponse<TData>
            {
                Result = "OK",
                ResultCode = null,
                Data = data,
            };
            return response;
        }

        public static ApiResponse<TData> Error<TData>(string errorCode = null, TData errorData = default(TData))
        {
            var response = new ApiResponse<TData>
            {
                Result = "ERROR",
                ResultCode = errorCode,
                Data = errorData,
            };
            return response;
        }

        /// <summary>
        /// Marks a transport-level failure. ResultCode becomes the fixed ApiErrors.ApiError code,
        /// and the HttpResponseMessage is kept in Response for inspection but is never serialized.
        /// </summary>
        public static ApiResponse<TData> Error<TData>(HttpResponseMessage message, TData errorData = default(TData))
        {
            var response = new ApiResponse<TData>
            {
                Result = "ERROR",
                ResultCode = ApiErrors.ApiError,
                Data = errorData,
                Response = message,
            };
            return response;
        }
    }

    public class ApiResponse<TData> : ApiResponse
    {
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public TData Data { get; set; }

        [JsonIgnore]
        public HttpResponseMessage Response { get; set; }
    }

    public abstract class ApiResult
    {
        protected ApiResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }

        public abstract bool IsOk { get; }

        public virtual bool IsError
        {
            get { return !IsOk; }
        }

        public abstract string ErrorCode { get; }

        public static ApiResult Success()
        {
            var response = ApiResponse.Ok<object>(null);
            return new ApiResult<object>(response, null);
        }

        public static ApiResult<TData> Success<TData>(TData data)
        {
            var response = ApiResponse.Ok<TData>(data);
            return new ApiResult<TData>(response, null);
        }

        public static ApiResult Failure()
        {
            // With no response at all, IsOk is false and ErrorCode is null, so callers get a
            // failure with no code.
            return new ApiResult<object>(null, null);
        }

        public static ApiResult Failure(string errorCode, Exception error = null)
        {
            var response = ApiResponse.Error<object>(errorCode);
            return new ApiResult<object>(response, error);
        }

        public static ApiResult<TData> Failure<TData>(string errorCode, Exception error = null)
        {
            var response = ApiResponse.Error(errorCode, default(TData));
            return new ApiResult<TData>(response, error);
        }

        /// <summary>
        /// Only ResultCode is carried over. The typed data and any HttpResponseMessage are dropped,
        /// the result is typed as object, and a null response gives a null code.
        /// </summary>
        public static ApiResult Failure<TData>(ApiResponse<TData> response)
        {
            var newResponse = ApiResponse.Error<object>(response?.ResultCode);
            return new ApiResult<object>(newResponse, null);
        }

        public static ApiResult<TData> FromResponse<TData>(ApiResponse<TData> response)
        {
            if (response == null) { throw new ArgumentNullException("response"); }
            return new ApiResult<TData>(response, null);
        }
    }

    public class ApiResult<TData> : ApiResult
    {
        internal ApiResult(ApiResponse<TData> response, Exception error) : base(error)
        {
            Response = response;
        }

        public ApiResponse<TData> Response { get; }

        public override bool IsOk
        {
            get
            {
                // An exception takes priority over the response, so a result built with an error
                // is a failure even if Response says OK.
                if (Error != null) { return false; }
                return Response?.IsOk ?? false;
            }
        }

        public override string ErrorCode
        {
            get
            {
                // A code is given only for failures. For a successful result this is null even if
                // ResultCode was set.
                if (!IsError) { return null; }
                return Response?.ResultCode;
            }
        }

        public TData Data => Response == null ? default(TData) : Response.Data;
    }
}

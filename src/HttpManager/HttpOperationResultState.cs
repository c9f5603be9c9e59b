/*
 * Lists HTTP operation outcomes whose values match their HTTP status codes, apart from None at
 * zero and NotMapped.
 */
namespace Component.Http.Services.HttpManager
{
    public enum HttpOperationResultState
    {
        None = 0,
        Success = 200,
        Created = 201,
        NoContent = 204,
        SeeOther = 303,
        BadRequest = 400,
        Unauthorized = 401,
        RequestTimeout = 408,
        Conflict = 409,
        PreconditionFailed = 412,
        InternalServerError = 500,
        ServiceUnavailable = 503,
        /// <summary>
        /// int.MaxValue sits far outside the three-digit status-code range.
        /// </summary>
        NotMapped = int.MaxValue
    }
}

namespace Lantelin.Cloud.Core.Results
{
    public enum ResultType
    {
        OK,
        Invalid,
        NotFound,
        Unexpected
    }

    /// <summary>
    /// The outcome of a service call: its kind, its data when there is any, and a message for the caller.
    /// </summary>
    public abstract class Result<T>(ResultType resultType, T data = default, string message = null)
    {
        public ResultType ResultType { get; } = resultType;
        public T Data { get; } = data;
        public string Message { get; } = message;
    }

    public class SuccessResult<T>(T data) : Result<T>(ResultType.OK, data);

    public class SuccessCommand<T>() : Result<T>(ResultType.OK);

    public class InvalidResult<T>(string message) : Result<T>(ResultType.Invalid, default, message);

    public class UnexpectedResult<T>(string message = null) : Result<T>(ResultType.Unexpected, default, message);

    public class NotFoundCommand<T>() : Result<T>(ResultType.NotFound);
}

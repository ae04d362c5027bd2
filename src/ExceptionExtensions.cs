/*
 * Unwraps reflection and task wrapper exceptions to reach the underlying error, then maps it to a
 * localized message shown through a user interaction service. ShowUserError unwraps first, so its
 * type checks see the inner exception and not a wrapper.
 */
using System;
using System.Reflection;

using Gallabex;
using Gallabex.Lab.Properties;

internal static class ExceptionExtensions {

    public static Exception UnwrapException(
        this Exception exception) {

        // Stops at the first exception that is neither wrapper type, or at a wrapper with no inner
        // exception, which is then returned itself.
        while (exception != null &&
            (exception is TargetInvocationException ||
            exception is AggregateException) &&
            exception.InnerException != null) {

            exception = exception.InnerException;
        }
        return exception;
    }

    public static void ShowUserError(
        this IUserInteractionService service,
        Exception exception) {

        string message;

        if (service == null || exception == null) {
            return;
        }

        exception = exception.UnwrapException();

        if (exception is ApplicationException) {

            message = exception.Message;

        } else if (exception is ExpiredSessionException) {

            message = Resources.NotAuthorized;

        } else if (exception is ApiCallFailedException) {

            message = Resources.NetworkError;

        } else if (exception is ServerException) {

            message = Resources.NetworkOrServerError;

        } else {
            message = string.Format(
                Resources.SystemError, exception.Message);
        }

        service.ShowErrorMessage(message, null);
    }
}

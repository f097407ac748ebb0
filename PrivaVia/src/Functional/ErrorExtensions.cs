using System;

namespace PrivaVia.Functional
{
    public static class ErrorExtensions
    {
        // Factor methods to construct Error instances for error types
        public static Error ToError(this string errorMessage) => new Error(errorMessage);

        public static Error ToError(this Exception exception) => new Error(exception);

    }
}

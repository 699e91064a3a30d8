namespace GarlaVia
{
    // all error results that are sent back when using a non 2xx code
    // in HTTP (and returned in a JSON object with key 'errors' and a list of string values)
    public static class ApiErrors
    {
        public const string NetworkError = "NETWORK-ERROR";

        public const string ApiError = "API-ERROR";
        /// <summary>
        /// The server's failed sign-in code is "UNAUTHORIZED", so match on this value rather than
        /// the constant name.
        /// </summary>
        public const string SignInFailed = "UNAUTHORIZED";
        public const string RegisterUserAlreadyExists = "USER-ALREADY-EXISTS";

        public const string TooManyClients = "TOO-MANY-CLIENTS";
        public const string WrongPin = "WRONG-PIN";
    }
}

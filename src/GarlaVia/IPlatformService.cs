/*
 * Extends IPlatform with app name and build, client id and model, Google and Facebook sign-in
 * tokens, logout, creation of an async SQLite connection, and formatted debug and error logging.
 */
using SQLite;
using System;
using System.Threading.Tasks;

namespace GarlaVia
{
    /// <summary>
    /// Abstraction for the platform services
    /// </summary>
    public interface IPlatformService : IPlatform
    {
        string ApplicationName { get; }
        int ApplicationBuild { get; }

        string GetClientId();
        string GetClientModel();
        /// <summary>
        /// The token arrives through tokenCallback, while the task itself yields an
        /// Action&lt;object&gt;; the context argument is untyped.
        /// </summary>
        Task<Action<object>> GetGoogleIdentityToken(object context, Action<string> tokenCallback);
        Task<Action<object>> GetFacebookIdentityToken(object context, Action<string> tokenCallback);
        Task Logout(object context);
        SQLiteAsyncConnection CreateDatabaseConnection();
        void Debug(string format, params object[] args);
        void Error(Exception exception, string format, params object[] args);
    }
}

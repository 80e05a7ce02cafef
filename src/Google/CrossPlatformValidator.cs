/*
 * Google sign-in status codes, plus internal interfaces for sign-in calls and for polling their
 * pending result.
 */
namespace Google
{
    public enum GoogleSignInStatusCode
    {
        /// <summary>
        /// Success is 0 and every failure code is positive; only SuccessCached is negative.
        /// </summary>
        SuccessCached = -1,
        Success = 0,
        ApiNotConnected = 1,
        Canceled = 2,
        Interrupted = 3,
        InvalidAccount = 4,
        Timeout = 5,
        DeveloperError = 6,
        InternalError = 7,
        NetworkError = 8,
        Error = 9,
    }

    internal interface ISignInImpl
    {
        Future<GoogleSignInUser> SignIn();

        Future<GoogleSignInUser> SignInSilently();

        void EnableDebugLogging(bool flag);

        void SignOut();

        void Disconnect();
    }

    internal interface FutureAPIImpl<T>
    {
        bool Pending { get; }

        GoogleSignInStatusCode Status { get; }

        T Result { get; }
    }
}

using System;

namespace Drasania.Net
{
	public class FailureSolver : Object
	{
	    public FailureSolver ()
		{
		
		}

        /// <summary>
        /// Facebook failures follow the same rules as server failures.
        /// </summary>
        public FailureAction HandleFacebookFailure(ResponseStatus status)
		{
            return HandleFailure(status);
		}

        /// <summary>
        /// Twitter status failures follow the same rules as server failures.
        /// </summary>
        public FailureAction HandleTwitterFailure(ResponseStatus status)
		{
            return HandleFailure(status);
		}

        public FailureAction HandleTwitterFailure(string error, Int32? errorCode)
		{
			// Twitter-specific error codes should be translated to failures
			bool cancel = false;
			if (errorCode.HasValue)
			{
				switch (errorCode)
				{
				case 32: // Could not authenticate you.
				case 64: // Your account is suspended and is not permitted to access this feature
				case 89: // Invalid or expired token.
				case 135: // Could not authenticate you.
				case 215: // Bad authentication data.
				case 231: // User must verify login
					cancel = true;
					break;
				}
			}
			return HandleFailure ();
		}

        /// <summary>
        /// Bad or expired credentials, an unverified or banned device, an outdated version and
        /// wrong parameters always end in LoginAgain, whatever the session state.
        /// </summary>
        public FailureAction HandleFailure(ResponseStatus status)
		{
		    bool cancel = false;
            switch (status)
            {
                case ResponseStatus.INVALID_ACCESS_TOKEN:
                    cancel = true;
                    break;
                case ResponseStatus.INVALID_CREDENTIALS:
                case ResponseStatus.DEVICE_NOT_VERIFIED:
                case ResponseStatus.DEVICE_BANNED:
                case ResponseStatus.OLD_VERSION:
                case ResponseStatus.WRONG_PARAMETERS:
                    cancel = true;
                    break;
                default:
                    break;
            }
            if (cancel)
            {
                LogOutAll();
                return FailureAction.LoginAgain;
            }
            // Any other status is decided by whether the player is still signed in.
            return HandleFailure ();
		}

		public FailureAction HandleFailure()
		{
			User user = TurboNet.instance.user;
			if (user != null) 
			{
			}
			bool authenticated =  TurboNet.instance.IsAuthenticated();

			// Retry only while the session is still authenticated; otherwise the player must sign
			// in again.
			if (authenticated)
			{
				return FailureAction.Retry;
			}
			LogOutAll();
			return FailureAction.LoginAgain;
		}

		// Logs out of just the provided type of credentials.
		private void LogOut<T>() where T : class, Credentials
		{
			TurboNet.instance.LogOut<T>();
		}

		private void LogOutAll()
		{
		}
	}
}

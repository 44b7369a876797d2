/*
 * Attaches Google Play credentials to a user by running the shared attach flow against the Google
 * Play attach servlet path.
 */
namespace Drasania.Net
{
	public class AttachGooglePlay : AttachIdProvider<GooglePlayCredentials>
	{
		public AttachGooglePlay(string game, string gameVersion, string platform, User user, GooglePlayCredentials credentials, 
		                        FinishedDelegate onFinish, FailedDelegate onFail) : 
		base(game, gameVersion, platform, "login/attach/googleplay", user, credentials, onFinish, onFail)
		{
		}
	}
}

/*
 * Hooks Google Play sign-in into the generic id-provider auto-login flow. It starts local-player
 * authentication through GameService and reports the outcome through AuthenticationFinished. It
 * builds the server login against the "login/googleplay" endpoint. It also exposes the player's
 * authenticated flag, identifier and alias for credential checks.
 */
namespace Drasania.Net {
	public class GooglePlayAutoLogin : IdProviderAutoLogin<GooglePlayCredentials, IdProviderLogin<GooglePlayCredentials>> {

		protected override string autoLoginName { get { return "Google Play"; } }

		protected override IdProviderLogin<GooglePlayCredentials> CreateLogin (string game, string gameVersion, string platform,
																				GooglePlayCredentials credentials,
																				AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish,
																				AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail) {
			return new IdProviderLogin<GooglePlayCredentials>("login/googleplay", game, gameVersion, platform, credentials, onFinish, onFail);
		}

		protected override void AuthenticateWithProvider () {
			// Each callback clears both handlers before reporting, so later events from the
			// manager no longer call back into this instance.
			GameService.Manager.playerAuthenticated = () => {
				GameService.Manager.playerAuthenticated = null;
				GameService.Manager.playerFailedToAuthenticate = null;
				this.AuthenticationFinished(loggedIn: true);
			};
			GameService.Manager.playerFailedToAuthenticate = (string str) => {
				GameService.Manager.playerAuthenticated = null;
				GameService.Manager.playerFailedToAuthenticate = null;
				this.AuthenticationFinished(loggedIn: false);
			};
			// Called only after both handlers are set, so either result has a handler waiting for
			// it.
			GameService.Binding.AuthenticateLocalPlayer();
		}

		protected override void SetTurboNetFriendManager (TurboNet turboNet, string friendsFile) {
			// Friends for Google Play are loaded from the given file for turboNet's current user.
			turboNet.googlePlayFriendManager = DummyFriendManager.Load(friendsFile, turboNet.user);
		}

		protected override CredentialsVerification VerifyCredentials () {
			// Reads the binding's current state at call time: authenticated flag, player
			// identifier and alias, in that order.
			return new CredentialsVerification(GameService.Binding.isPlayerAuthenticated, GameService.Binding.playerIdentifier, GameService.Binding.playerAlias);
		}
	}
}

/*
 * Base for login flows over a credentials type and a user type: the constructor builds a
 * TNRequestHandler from the game, version and platform, and each Poll call drives that handler.
 */
namespace Drasania.Net
{
public abstract class AbstractLogin<C,U> : Pollable where C:Credentials where U:User {
	public delegate void LoginFinishedDelegate(U user);
	public delegate void LoginFailedDelegate(ResponseStatus status, string errorMessage);

	protected  TNRequestHandler requestHandler {
		get;
		private set;
	}
	
	public AbstractLogin(string game, string gameVersion, string platform, C credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail) {
		requestHandler = new TNRequestHandler(game, gameVersion, platform, "0.6", null, null);
	}
	
	public virtual void Poll() {
		requestHandler.Poll();
	}
}

}

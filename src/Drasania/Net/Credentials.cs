namespace Drasania.Net
{
	/// <summary>
	/// What a user logs in with; a user holds at most one of each type.
	/// </summary>
	public interface Credentials
	{
	}

	/// <summary>
	/// Common base for identity-provider logins. Login and auto-login compare playerId to detect a
	/// switched account, and the alias is sent to TurboNet as the display name.
	/// </summary>
	public abstract class IdProviderCredentials : Credentials
	{
		public IdProviderCredentials(string playerId, string name)
		{
			this.playerId = playerId;
			this.alias = name;
		}
		
		public string playerId { get; set; }
		public string alias { get; set; }

		/// <summary>
		/// Used in log messages, and copied by IdProviderLogin into its own providerName.
		/// </summary>
		public abstract string providerName { get; }
	}

	public class GameCenterCredentials : IdProviderCredentials
	{
		public GameCenterCredentials(string playerId, string alias) : base(playerId, alias) {}

		public override string providerName {
			get { return "Game Center"; }
		}
	}
	
	public class GooglePlayCredentials : IdProviderCredentials
	{
		public GooglePlayCredentials(string playerId, string name) : base(playerId, name) {}

		public override string providerName {
			get { return "Google Play"; }
		}
	}
}

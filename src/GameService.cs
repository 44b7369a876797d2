/*
 * A thin static layer over the Google Play Game Services plugin. Binding forwards sign-in,
 * sign-out and local-player queries. Manager turns the plugin's authentication events into
 * settable callbacks: it removes the handler it attached before adding a new one, so at most one
 * of each is attached at a time, and setting null only removes the handler.
 */
using UnityEngine;
using System;

public static class GameService 
{   
    // Common interface that binds with native function.
    // Keeps calls from Unity to straight-API.
    public static class Binding
    {
        public static bool isPlayerAuthenticated {
            get { return PlayGameServices.isSignedIn(); }
        }
     
        public static void AuthenticateLocalPlayer()
        {
            PlayGameServices.authenticate();
        }

        public static void Logout()
        {
            PlayGameServices.signOut();
        }
        
        public static string playerIdentifier
        {
            get {
                GPGPlayerInfo playerInfo = PlayGameServices.getLocalPlayerInfo();
                // Null when the plugin has no local player info.
                return (playerInfo != null) ? playerInfo.playerId : null;
            }
        }
        
        public static string playerAlias
        {
            get {
                GPGPlayerInfo playerInfo = PlayGameServices.getLocalPlayerInfo();
                return (playerInfo != null) ? playerInfo.name : null;
            }
        }
    }

    //
    // Google Play Manager
    // Simple manager providing simple and quick authentication
    //
    public static class Manager
    {
		private static Action m_playerAuthenticated = null;
		private static Action<string> m_playerAuthenticatedWithParameter;
		private static Action<string> m_playerFailedToAuthenticate;

		/// <summary>
		/// Fits a parameterless callback to the event's string signature; the string is dropped.
		/// </summary>
		private static Action<string> GetActionWithParameter(Action actionWithoutParameter)
		{
			return (x) => actionWithoutParameter();
		}
		
		// A callback when user finished authenticating
		public static Action playerAuthenticated {
			set {
				// The earlier wrapper stored in the field has to be removed, because each
				// assignment wraps value in a new delegate that could not be unsubscribed from
				// value itself.
				if (m_playerAuthenticated != null || m_playerAuthenticatedWithParameter != null) {
					GPGManager.authenticationSucceededEvent -= m_playerAuthenticatedWithParameter;
				}
				
				Action<string> parameterAction = null;

				if (value != null) {
					parameterAction = GetActionWithParameter(value);
					GPGManager.authenticationSucceededEvent += parameterAction;
				}
				
				// Stored so that the next assignment can unsubscribe it; null after setting null.
				m_playerAuthenticatedWithParameter = parameterAction;
			}
        }

		public static Action<string> playerFailedToAuthenticate {
			set {
				// Here value is subscribed directly, so the stored delegate is the exact one to
				// remove.
				if (m_playerFailedToAuthenticate != null) { // Locally subscribed
					GPGManager.authenticationFailedEvent -= m_playerFailedToAuthenticate;
				}
				
                if (value != null) {
					GPGManager.authenticationFailedEvent += value;
				}

				m_playerFailedToAuthenticate = value;
			}
        }
    }
}

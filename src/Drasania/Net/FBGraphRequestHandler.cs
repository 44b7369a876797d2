/*
 * Sends GET requests to the Facebook Graph API through one HTTPRequestHandler and turns each reply
 * into a dictionary for the caller. SendRequest builds the URL with the stored access token and
 * passes the HTTP layer a closure. When the HTTP layer reports back, that closure runs
 * HTTPResponseHandler, which parses JSON and puts every failure's text under an "errorMessage"
 * key. Poll forwards to the same HTTP handler instance.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net {
    public class FBGraphRequestHandler : Pollable {

        #region DELEGATES
        /// <summary>
        /// success is false for transport failures, unparseable JSON or a Graph "error" key;
        /// validAccessToken is false only for a failure whose STATUS header contains 400 or 401.
        /// </summary>
        public delegate void FBResponseDelegate(IDictionary<string, object> responseData, bool success, bool validAccessToken);
        #endregion

        #region CONSTRUCTORS
        public FBGraphRequestHandler(string accessToken) {
            this.accessToken = accessToken;
            httpRequestHandler = new HTTPRequestHandler();
        }
        #endregion

        #region CONSTANTS
        static readonly string graphApiUrl = "https://graph.facebook.com"; // no slash at the end
        #endregion

        #region VARIABLES
        readonly HTTPRequestHandler httpRequestHandler;
        #endregion

        #region PROPERTIES
        public string accessToken { get; set; }
        #endregion

        #region METHODS
        public void SendRequest(string path, IDictionary<string, object> parameters, FBResponseDelegate onFinish) {
            // graphApiUrl has no trailing slash, so a leading slash is needed to join them.
            if (!path.StartsWith("/")) {
                path = "/" + path;
            }
            // Captured before the token is appended, so logged warnings show the URL without the
            // access token.
            string logUrl = graphApiUrl + path;
            // For example, "me?fields=id" becomes "/me?fields=id&access_token=T", and "me" becomes
            // "/me?access_token=T".
            path = path + (path.Contains("?") ? "&" : "?") + "access_token=" + accessToken;

            // The closure carries onFinish and logUrl, because the static handler keeps no
            // per-request state.
            httpRequestHandler.SendRequest(HTTPRequestHandler.Method.GET, graphApiUrl + path, parameters, (www, success) => HTTPResponseHandler(onFinish, www, success, logUrl), false);
        }

        // convenience method for no parameters
        public void SendRequest(string path, FBResponseDelegate onFinish) {
            SendRequest(path, null, onFinish);
        }

        static void HTTPResponseHandler(FBResponseDelegate onFinish, IWWW www, bool success, string url) {
            IDictionary<string, object> data;
            if (success == true) {
                try {
                    data = JSON.DeserializeString(www.text);
                } catch (Exception e) {
                    UnityEngine.Debug.LogError("Could not parse JSON due to \"" + e + "\": " + www.text);
                    data = null;
                }
                // A parser exception and a null result both end here, replaced by {"error":"Bad
                // JSON"} and treated as a failure below.
                if (data == null) {
                    UnityEngine.Debug.LogError("Bad JSON: " + www.text);
                    data = new Dictionary<string, object>();
                    data["error"] = "Bad JSON";
                    success = false;
                }
            } else {
                data = new Dictionary<string, object>();
                data["error"] = www.error;
            }

            bool tokenValid = true;
            if (success == false) {
                // The status is matched by substring, so any STATUS text containing "400" or "401"
                // marks the token invalid.
                if (www.responseHeaders.ContainsKey("STATUS") == true && (www.responseHeaders["STATUS"].Contains("400") == true || www.responseHeaders["STATUS"].Contains("401") == true)) {
                    // ACCESS TOKEN PROBLEM
                    if (www.responseHeaders.ContainsKey("WWW-AUTHENTICATE") == true) { // Sometimes it gives this!
                        data["errorMessage"] = www.responseHeaders["WWW-AUTHENTICATE"];
                    } else {
                        data["errorMessage"] = "Bad access token";
                    }
                    tokenValid = false;
                } else {
                    data["errorMessage"] = data.GetValue<string>("error", "MISSING ERROR MESSAGE!");
                }
            } else {
                // A transfer can succeed yet carry a Graph error object; its "message" becomes
                // errorMessage and success turns false, but tokenValid stays true.
                if (data.ContainsKey("error") == true) {
                    if (data["error"] is IDictionary<string, object>) {
                        data["errorMessage"] = (data["error"] as IDictionary<string, object>).GetValue<string>("message", "MISSING ERROR MESSAGE FROM FACEBOOK!");
                    } else {
                        data["errorMessage"] = data["error"];
                    }
                    success = false;
                }
            }

            // debug
            if (success == false) {
                UnityEngine.Debug.LogWarning(url + ": \nError message: " + data.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!") + "\nResponse Data: " + JSON.Serialize(data));
            }

            // Each response reaching this handler calls onFinish exactly once, whatever the
            // outcome.
            onFinish(data, success, tokenValid);
        }
        #endregion

        #region CALLED USUALLY FROM OUTSIDE
        public void Poll() {
            httpRequestHandler.Poll();
        }
        #endregion
    }
}

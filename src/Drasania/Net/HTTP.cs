/*
 * Sends HTTP GET and POST requests through an IWWW object and hands each finished request to its
 * callback during polling, with JSON encoding layered on top. HTTPRequestHandler builds the
 * request object by reflection from a static, swappable type. That lets RealWWW, which wraps
 * UnityEngine.WWW, be replaced by the canned responses of TestingWWW, BadResponseBodyWWW or
 * InternalServerErrorWWW. JSONRequestHandler packs parameters into one JSON field plus optional
 * binary files and sends them through its own HTTPRequestHandler. It turns each reply into a
 * dictionary, substituting one with an error key when the call failed or the body is not a JSON
 * object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Drasania.Net {

public class HTTPRequestHandler : Pollable {
	public enum Method {
		GET, POST
	}
	
	public delegate void HTTPResponseDelegate(IWWW www, bool success);

	private class RequestData {
		public RequestData(IWWW www, HTTPResponseDelegate onFinish) {
			this.www = www;
			this.onFinish = onFinish;
		}
		
		public IWWW www {
			get; private set;
		}
		public HTTPResponseDelegate onFinish {
			get; private set;
		}
	}
	
	/// <summary>
	/// Requests sent but not yet reported; Poll removes each one as it reports it.
	/// </summary>
	readonly List<RequestData> outstandingRequests = new List<RequestData>();
	
	/// <summary>
	/// Shared by all handlers and changed by SetWWWType. The type needs public constructors taking
	/// (string) and (string, WWWForm).
	/// </summary>
	static Type wwwType = typeof(RealWWW);
	
	public static IWWW latestWww {
		get;
		private set;
	}
	public static Dictionary<string, object> latestParameters {
		get;
		private set;
	}
	
	public HTTPRequestHandler() {
	}

	public void SendRequest(Method method, string url, IDictionary<string, object> parameters, HTTPResponseDelegate onFinish, bool ignoreCache=false) {
		IWWW www;
		
		string cacheBuster = null;
		string cacheBusterValue = null;
		if (ignoreCache) {
			// Random.Range with integers excludes its upper bound, so the name and the value each
			// get a number from 100 to 998, e.g. cb512=347. GET appends the pair to the URL and
			// POST adds it as a form field.
			cacheBuster = "cb" + UnityEngine.Random.Range(100, 999);
			cacheBusterValue = "" + UnityEngine.Random.Range(100, 999);
		}
		
		if (method == Method.GET) {
			try {
				if (!ignoreCache) {
					www = InstantiateWWW(AppendQueryString(url, parameters));
				} else {
					string paramFlag = "?";
					// The cache buster is joined with ? or &, depending on whether the URL already
					// has a query, before AppendQueryString adds the parameters after it.
					if (url.Contains("?")) {
						paramFlag = "&";
					}
					www = InstantiateWWW(AppendQueryString(url + paramFlag + cacheBuster + "=" + cacheBusterValue, parameters));
				}
			} catch (ArgumentException e) {
				Debug.LogError("Request not sent due to: " + e.Message);
				return;
			}
		} else {
			WWWForm wwwForm = new WWWForm();
			if (parameters!=null) {
				foreach (var keyValuePair in parameters) {
					// Null values are left out of the form; byte arrays go in as binary parts and
					// everything else as its ToString text.
					if (keyValuePair.Value==null) continue;
					
					if (keyValuePair.Value is byte[]) {
						wwwForm.AddBinaryData(keyValuePair.Key, (byte[]) keyValuePair.Value);
					} else {
						wwwForm.AddField(keyValuePair.Key, keyValuePair.Value.ToString());
					}
				}
			}
			
			if (ignoreCache) {
				wwwForm.AddField(cacheBuster, cacheBusterValue);
			}

			www = InstantiateWWW(url, wwwForm);
		}

		latestWww = www;
		outstandingRequests.Add(new RequestData(www, onFinish));
		// Parameters are copied only while a non-real type is active, so test code can inspect
		// what was last sent.
		if (wwwType!=typeof(RealWWW) && parameters!=null) {
			latestParameters = new Dictionary<string, object>(parameters);
		}
	}
	
	public void Poll() {
		// The scan runs from the newest request to the oldest and stops after the first finished
		// one. At most one callback runs per Poll, and the most recent finished request goes
		// first.
		for (int i = outstandingRequests.Count-1; i >= 0; --i) {
			RequestData requestData = outstandingRequests[i];
			IWWW www = requestData.www;
			if (!www.isDone) {
				continue;
			}

			outstandingRequests.RemoveAt(i);

			// Any non-empty error string counts as failure, whatever the body holds.
			bool success = string.IsNullOrEmpty(www.error);
			
			if (!success) {
				Debug.LogWarning(www.url + ": " + www.error);
			}

			requestData.onFinish(www, success);
			break;
		}
	}
	
	public static void SetWWWType(Type wwwType) {
		// Null resets the type to RealWWW; latestWww is cleared on every change.
		if (wwwType == null || wwwType == typeof(RealWWW)) {
			HTTPRequestHandler.wwwType = typeof(RealWWW);
		} else {
			HTTPRequestHandler.wwwType = wwwType;
		}
		
		latestWww = null;
	}
	
	static IWWW InstantiateWWW(string url) {
		return InstantiateWWW(url, null);
	}
	
	static IWWW InstantiateWWW(string url, WWWForm wwwForm) {
		// If the constructor itself changed wwwType, the type in effect before the call is
		// restored, so such a change never outlasts this call.
		Type originalType = wwwType;
		
		IWWW www;
		if (wwwForm == null) {
			// A type lacking the needed constructor makes GetConstructor return null, and the
			// Invoke call then throws.
			var constructor = wwwType.GetConstructor(new Type[] {typeof(string)});
			www = (IWWW) constructor.Invoke(new object[] {url});
		} else {
			var constructor = wwwType.GetConstructor(new Type[] {typeof(string), typeof(WWWForm)});
			www = (IWWW) constructor.Invoke(new object[] {url, wwwForm});
		};
		
		if (wwwType != originalType) {
			wwwType = originalType;
		}
		
		return www;
	}
	
	static string AppendQueryString(string url, IDictionary<string, object> dict) {
		// Only the base URL goes through EscapeUriString; keys and values use EscapeDataString,
		// which also encodes characters such as & = and ?.
		url = Uri.EscapeUriString(url);
		
		if (dict == null || dict.Count == 0) {
			return url;
		}
		
		StringBuilder sb = new StringBuilder(url);
		if (url.Contains("?")) {
			sb.Append("&");
		} else {
			sb.Append("?");
		}
		
		int i = 0;
		bool isLast = false;
		foreach (KeyValuePair<string, object> kv in dict) {
			if (i == dict.Count - 1) isLast = true;
			if (kv.Value is byte[]) {
				throw new ArgumentException("Cannot send binary data in GET request");
			}
			if (isLast) {
				sb.AppendFormat("{0}={1}", Uri.EscapeDataString(kv.Key), Uri.EscapeDataString(kv.Value.ToString()));
			} else {
				sb.AppendFormat("{0}={1}&", Uri.EscapeDataString(kv.Key), Uri.EscapeDataString(kv.Value.ToString()));
			}
			i++;
		}
		
		return sb.ToString();
	}
}

public class RealWWW : IWWW {
        UnityEngine.WWW @this;
        
        public RealWWW(string url) {
                this.@this = new UnityEngine.WWW(url);
        }
        
        public RealWWW(string url, UnityEngine.WWWForm wwwForm) {
               this.@this = new UnityEngine.WWW(url, wwwForm);
        }
        
        public string text {
                get { return this.@this.text; }
        }
        
        public string error {
                get { return this.@this.error; }
        }
        
        public string url {
                get { return this.@this.url; }
        }
        
        public bool isDone {
                get { return this.@this.isDone; }
        }
        
        public byte[] bytes {
                get { return this.@this.bytes; }
        }
        
        public Dictionary<string,string> responseHeaders {
                get { return this.@this.responseHeaders; }
        }

        public UnityEngine.WWW www {
            get { return this.@this; }
        }
}
        
/// <summary>
/// Every member is settable so a test can script a response. isDone starts false, so the request
/// stays outstanding until the test sets it, and the STATUS header reads 200 OK.
/// </summary>
public class TestingWWW : IWWW {
	private string m_text;
	private string m_error;
	private string m_url;
	private bool m_isDone;
	private byte[] m_bytes;
	private Dictionary<string,string> m_responseHeaders;

	public TestingWWW(string url, UnityEngine.WWWForm wwwForm) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "200 OK";
	}
	public TestingWWW(string url) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "200 OK";
	}

	public string text {
		get {
			return m_text;
		}
		set {
			m_text = value;
		}
	}
	
	public string error {
		get {
			return m_error;
		}
		set {
			m_error = value;
		}
	}
	
	public string url {
		get {
			return m_url;
		}
		set {
			m_url = value;
		}
	}

	public bool isDone {
		get {
			return m_isDone;
		}
		set {
			m_isDone = value;
		}
	}
	
	public byte[] bytes {
		get {
			return m_bytes;
		}
		set {
			m_bytes = value;
		}
	}
	
	public Dictionary<string,string> responseHeaders {
		get {
			return m_responseHeaders;
		}
		set {
			m_responseHeaders = value;
		}
	}

	public UnityEngine.WWW www {
		get {
			return null;
		}
	}
}

/// <summary>
/// Reports a request that is already finished, with no error and a 200 OK status, whose body is an
/// HTML page rather than JSON. JSONRequestHandler therefore takes its Bad JSON path while the call
/// still counts as a success.
/// </summary>
public class BadResponseBodyWWW : IWWW {
	private string response = "<html xmlns=\"http://www.w3.org/1999/xhtml\">\\n<head><title>vecka.nu</title>\\n<meta name=\"keywords\" content=\"vecka,vecka.nu,veckonummer,veckor,paregos,kalender\" /><meta name=\"distribution\" content=\"global\" /><meta name=\"robots\" content=\"follow,index\" /><meta name=\"verify-v1\" content=\"SITE_VERIFICATION_TOKEN\" /><meta http-equiv=\"Content-Language\" content=\"sv\" /><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><link href=\"/favicon-1.ico\" rel=\"icon\" type=\"image/ico\" /><style type=\"text/css\">body {margin-left: 0px;margin-top: 0px;margin-right: 0px;margin-bottom: 0px;}</style><style>html {height:100%}html,body {margin:0;padding:0;}body{text-align: center;min-width:650px;background-color: #90C0DE;}#vertical{position:absolute;top:50%;margin-top:-130px;/* half flash height*/left:0;width:100%;}#hoz {width:624px;/* flash width*/margin-left:auto;margin-right:auto;height:395px;/* flash height*/}h1 {color:#fff;margin:0;padding:0}#left{text-align:left; /* reset text alignment */padding-left: 11px;padding-top: 6px;}img{border: 0;}</style></head><body bgcolor=\"#ffffff\"><div id=\"left\"><a href=\"http://www.paregos.com\"><img src=\"love.gif\" alt=\"Loved by Paregos\" /></a></div><div id=\"vertical\"><div id=\"hoz\"><div style=\"color: #066EB0; font-family: Arial; font-size: 220pt; line-height: 220pt; font-weight: bold;\">02</div></div></div></div><script type=\"text/javascript\">var _gaq = _gaq || [];_gaq.push(['_setAccount', 'UA-00000000-0']);_gaq.push(['_trackPageview']);(function() {var ga = document.createElement('script'); ga.type = 'text/javascript'; ga.async = true;ga.src = ('https:' == document.location.protocol ? 'https://ssl' : 'http://www') + '.google-analytics.com/ga.js';var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(ga, s);})();</script></body></html>\\n";
	private string m_error;
	private string m_url;
	private byte[] m_bytes;
	private Dictionary<string,string> m_responseHeaders;

	public BadResponseBodyWWW(string url, UnityEngine.WWWForm wwwForm) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "200 OK";
	}
	
	public BadResponseBodyWWW(string url) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "200 OK";
	}

	public string text {
		get {
			return response;
		}
		set {
			
		}
	}
	
	public string error {
		get {
			return m_error;
		}
		set {
			m_error = value;
		}
	}
	
	public string url {
		get {
			return m_url;
		}
		set {
			m_url = value;
		}
	}
	
	public bool isDone {
		get {
			return true;
		}
		set {
			
		}
	}
	
	public byte[] bytes {
		get {
			// Copies the UTF-16 code units of the body, two bytes per character, so bytes is twice
			// as long as text.
			var b = new byte[response.Length * sizeof(char)];
			System.Buffer.BlockCopy(response.ToCharArray(), 0, b, 0, b.Length);
			return b;
		}
		set {
			
		}
	}
	
	public Dictionary<string,string> responseHeaders {
		get {
			return m_responseHeaders;
		}
		set {
			m_responseHeaders = value;
		}
	}

	public UnityEngine.WWW www {
		get {
			return null;
		}
	}
}

/// <summary>
/// Always finished with a non-empty error, so HTTPRequestHandler reports failure and
/// JSONRequestHandler puts this error text under the error key; the setters are ignored.
/// </summary>
public class InternalServerErrorWWW : IWWW {
	private string response = "500";
	private string m_url;
	private byte[] m_bytes;
	private Dictionary<string,string> m_responseHeaders;

	public InternalServerErrorWWW(string url, UnityEngine.WWWForm wwwForm) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "500 Internal server error";
	}
	
	public InternalServerErrorWWW(string url) {
		this.url = url;
		responseHeaders = new Dictionary<string,string>();
		responseHeaders["STATUS"] = "500 Internal server error";
	}

	public string text {
		get {
			return response;
		}
		set {
			
		}
	}
	
	public string error {
		get {
			return "500 Internal server error";
		}
		set {
			
		}
	}
	
	public string url {
		get {
			return m_url;
		}
		set {
			m_url = value;
		}
	}

	public bool isDone {
		get {
			return true;
		}
		set {
			
		}
	}
	
	public byte[] bytes {
		get {
			var b = new byte[response.Length * sizeof(char)];
			System.Buffer.BlockCopy(response.ToCharArray(), 0, b, 0, b.Length);
			return b;
		}
		set {
			
		}
	}
	
	public Dictionary<string,string> responseHeaders {
		get {
			return m_responseHeaders;
		}
		set {
			m_responseHeaders = value;
		}
	}

	public UnityEngine.WWW www {
		get {
			return null;
		}
	}
}

public class JSONRequestHandler : Pollable {
	public delegate void JSONResponseDelegate(IDictionary<string, object> responseData, bool success);
	
	/// <summary>
	/// Name of the single form or query field that carries all parameters as one JSON string; when
	/// it is null, parameters cannot be sent.
	/// </summary>
	readonly string jsonFieldName;
	/// <summary>
	/// Reused for every send. HTTPRequestHandler builds the URL or form from it before returning,
	/// so clearing it for the next call leaves earlier requests intact.
	/// </summary>
	readonly Dictionary<string, object> jsonInput;
	
	readonly HTTPRequestHandler httpRequestHandler = new HTTPRequestHandler();
		
	public JSONRequestHandler(string jsonFieldName=null) {
		this.jsonFieldName = jsonFieldName;
		jsonInput = new Dictionary<string, object>();
	}

	public void SendRequest(HTTPRequestHandler.Method method, string url, IDictionary<string, object> parameters, JSONResponseDelegate onFinish) {
		SendRequestWithFiles(method, url, parameters, onFinish, new KeyValuePair<string, byte[]>[0]);
	}

	public void SendRequestWithFiles(HTTPRequestHandler.Method method, string url, IDictionary<string, object> parameters, JSONResponseDelegate onFinish, params KeyValuePair<string, byte[]>[] files) {
		jsonInput.Clear();
		foreach (var file in files) {
			// Files become byte[] entries, which HTTPRequestHandler accepts only for POST; a GET
			// carrying files is not sent.
			jsonInput[file.Key] = file.Value;
		}
		
		if (jsonFieldName != null) {
			jsonInput[jsonFieldName] = MiniJSON.Json.Serialize(parameters);
		} else if (parameters !=null) {
			Debug.LogError("JsonFieldName is not specified, this JSONRequestHandler can only be used for requests without parameters");
		}
		
		httpRequestHandler.SendRequest(method, url, jsonInput, (www, success) => HTTPResponseHandler(onFinish, www, success));
	}
	
	public void Poll() {
		httpRequestHandler.Poll();
	}
	

	static void HTTPResponseHandler(JSONResponseDelegate jsonHandler, IWWW www, bool success) {
		IDictionary<string, object> responseData;
		
		// A successful response whose body throws on parsing or is not a JSON object becomes a
		// dictionary holding error = Bad JSON. Success stays true, so callers must check for the
		// error key.
		if (success) {
			try {
				responseData = (MiniJSON.Json.Deserialize(www.text) as IDictionary<string, object>);
			} catch (Exception e) {
				Debug.LogError("Could not parse JSON due to \"" + e + "\": " + www.text);
				responseData = null;
			}
			if (responseData == null) {
				Debug.LogError("Bad JSON: " + www.text);
				responseData = new Dictionary<string, object>();
				responseData["error"] = "Bad JSON";
			}
		} else {
			// On failure the dictionary carries only the transport error text under error.
			responseData = new Dictionary<string, object>();
			responseData["error"] = www.error;
		}
		
		jsonHandler(responseData, success);
	}
}

}

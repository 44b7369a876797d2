/*
 * Fetches a player's rivals from the server through an authenticated client's "getrivals" request
 * and turns each returned dictionary into a read-only Rival. The GetRivals overloads all lead to
 * the one taking a board id and a limit. Its response callback parses the "rivals" list with the
 * dictionary helpers below, stores the result in a shared static cache and passes it to the
 * success callback. The helpers read typed values from loosely typed response dictionaries,
 * falling back to defaults or throwing BadResponseException, which carries the offending key.
 */
using System;
using System.Collections.Generic;


namespace Drasania.Net
{
    public class Rival
    {
        /// <summary>
        /// Shared by all callers and replaced wholesale by each successful response; it stays an
        /// empty list until one arrives.
        /// </summary>
        private static List<Rival> cachedRivals = new List<Rival>();

        public string userId { get; private set; }
        public long rivalryPoints { get; private set; }

        public string firstName { get; private set; }
        public string lastName { get; private set; }
        public string name { get; private set; }
    
        public string facebookId { get; private set; }
    
        public string twitterId { get; private set; }
        public string twitterHandle { get; private set; }

        public static IList<Rival> GetRivals(AuthenticatedClient client,
                                             Action<IList<Rival>> onSuccess)
        {
            return GetRivals(client, onSuccess, null);
        }

        public static IList<Rival> GetRivals(AuthenticatedClient client,
                                             Action<IList<Rival>> onSuccess,
                                             Action<ResponseStatus, string> onFailed)
        {
            return GetRivals(client, null, onSuccess, onFailed);
        }

        public static IList<Rival> GetRivals(AuthenticatedClient client, string boardId,
                                             Action<IList<Rival>> onSuccess,
                                             Action<ResponseStatus, string> onFailed)
        {
            // Defaults: no board id (null is sent as is) and a limit of 5.
            return GetRivals(client, boardId, 5, onSuccess, onFailed);
        }

        /// <summary>
        /// Returns whatever cachedRivals holds when SendRequest returns, so the fresh list is only
        /// certain inside onSuccess; onFailed may be null.
        /// </summary>
        public static IList<Rival> GetRivals(AuthenticatedClient client, string boardId, int limit,
                                             Action<IList<Rival>> onSuccess,
                                             Action<ResponseStatus, string> onFailed)
        {
        
            IDictionary<string, object> requestArgs = new Dictionary<string, object>();
            requestArgs["boardId"] = boardId;
            requestArgs["limit"] = limit;

            client.SendRequest("getrivals", requestArgs, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
                if (!success) {
                    // A missing errorMessage is reported with placeholder text instead of null.
                    if(onFailed != null)
                        onFailed(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
                } else {
                    // A missing or null rivals entry yields an empty list, so onSuccess receives
                    // zero rivals; each element must be a dictionary or the foreach cast fails.
                    var rivals = responseData.GetValue<IList<object>>("rivals", new List<object>());
                    var ret = new List<Rival>(rivals.Count);
                    
                    foreach(IDictionary<string, object> rivalData in rivals) {
                        // rivalryPoints must be a boxed long: a boxed int fails the type check and
                        // throws BadResponseException, while an absent key gives 0.
                        var rival = new Rival {
                            userId = rivalData.GetValue<string>("userId", null),
                            rivalryPoints = rivalData.GetValue<long>("rivalryPoints", 0),
                            firstName = rivalData.GetValue<string>("firstName", null),
                            lastName = rivalData.GetValue<string>("lastName", null),
                            name = rivalData.GetValue<string>("name", null),
                            facebookId = rivalData.GetValue<string>("facebookId", null),
                            twitterId = rivalData.GetValue<string>("twitterId", null),
                            twitterHandle = rivalData.GetValue<string>("twitterHandle", null),
                        };
                        ret.Add(rival);
                    }
                    // The cache is set before onSuccess runs, so the callback sees the same list
                    // that later GetRivals calls return.
                    cachedRivals = ret;
                    onSuccess(ret);
                }
            });

            return cachedRivals;
        }
    }

    static class DictionaryExtensions
    {
        /// <summary>
        /// Unlike GetValue, a missing key or a null value is an error here; for key "score" holding
        /// a string with T as int, the message names System.Int32, score and String.
        /// </summary>
        internal static T GetRequiredValue<T>(this IDictionary<string, object> dictionary, string key)
        {
            object tmp = null;
            if (dictionary.TryGetValue(key, out tmp))
            {
                if (tmp == null)
                {
                    throw new BadResponseException("Key '" + key + "' is not allowed to be null", key);
                }
                if (tmp is T)
                {
                    return (T)tmp;
                }
                var typeName = tmp.GetType().Name;
                throw new BadResponseException("Expected '" + typeof(T) + "' in '" + key + "' , was '" + typeName + "' in the response", key);
            }
            throw new BadResponseException("Key '" + key + "' is required in the response", key);
        }

        /// <summary>
        /// For value types, a missing key or a null value yields defaultValue (null unless given),
        /// so callers can tell absence from zero.
        /// </summary>
        internal static T? GetValue<T>(this IDictionary<string, object> dictionary, string key, T? defaultValue = default(T?))
            where T : struct
        {
            object tmp = null;
            if (dictionary.TryGetValue(key, out tmp))
            {
                if (tmp == null)
                {
                    return defaultValue;
                }
                if (tmp is T)
                {
                    return (T)tmp;
                }
                var typeName = tmp.GetType().Name;
                throw new BadResponseException("Expected '" + typeof(T) + "' in '" + key + "' , was '" + typeName + "' in the response", key);
            }
            return defaultValue;
        }

        /// <summary>
        /// For strings and dictionaries: a missing or null entry returns null.
        /// </summary>
        internal static T GetValue<T>(this IDictionary<string, object> dictionary, string key)
            where T : class
        {
            // Passing null selects the three-argument overload below.
            return dictionary.GetValue<T>(key, null);
        }

        //same as above except can be used with strings and dictionaries
        internal static T GetValue<T>(this IDictionary<string, object> dictionary, string key, T defaultValue)
        {
            // With an explicit value type and a plain default, as for rivalryPoints, this overload
            // is chosen and returns T rather than T?.
            object tmp = null;
            if (dictionary.TryGetValue(key, out tmp))
            {
                if (tmp == null)
                {
                    return defaultValue;
                }
                if (tmp is T)
                {
                    return (T)tmp;
                }
                var typeName = tmp.GetType().Name;
                throw new BadResponseException("Expected '" + typeof(T) + "' in '" + key + "' , was '" + typeName + "' in the response", key);
            }
            return defaultValue;
        }
    }

    public class BadResponseException : Exception
    {
        public BadResponseException(string message, string key) : base(message)
        {
            this.key = key;
        }
    
        /// <summary>
        /// Name of the response key whose value was missing, null or of the wrong type.
        /// </summary>
        public string key { get; private set; }
    }
}

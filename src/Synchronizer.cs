/*
 * Keeps registered Synchronizable objects in step with per-key user data on the server. A sync
 * fetches the server value of every registered key, merges it into the local object, and uploads
 * the objects the merge flags, the ones missing on the server and the ones whose server data
 * failed to merge. Syncs run on login, when Update finds the 300-second interval has run out while
 * authenticated and not in low-resource mode, and on demand through ForceSynchronization. Logout
 * wipes and saves every object, and the client of the latest sync is polled in Update.
 */
using System;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

public class Synchronizer : MonoSingleton<Synchronizer>
{
    public delegate void OnSyncFailure(ResponseStatus status, string errorMessage);
    public delegate void OnSyncSuccess();

    private const float secondsBetweenSynchronizations = 300f;

    private AuthenticatedClient client;
    private DateTime lastSynchronization;
    /// <summary>
    /// Keyed by identifier; adding an object with an identifier already present replaces the old
    /// one.
    /// </summary>
    private Dictionary<string, Synchronizable> synchronizeables = new Dictionary<string, Synchronizable>();
    
    public bool isSynchronized { get; private set; }

    /// <summary>
    /// Uses the given client or a new authenticated one; when not logged in it reports
    /// INVALID_CREDENTIALS and returns a ForcedSynchronization holding no client, without syncing.
    /// </summary>
    public ForcedSynchronization ForceSynchronization(bool saveToDisk, OnSyncSuccess onSuccess = null, OnSyncFailure onFailure = null, AuthenticatedClient client = null)
    {
        if(client == null)
        {
            if (MonoSingleton<TurboNet>.instance.IsAuthenticated())
            {
                client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
            }
            else
            {
                if (onFailure != null)
                {
                    onFailure(ResponseStatus.INVALID_CREDENTIALS, "You are not logged in.");
                }

                return new ForcedSynchronization(null);
            }
        }

        Synchronize(saveToDisk, client, onSuccess, onFailure);
        return new ForcedSynchronization(client);
    }

    public void AddSynchronizeable(Synchronizable synchronizeable)
    {
        synchronizeables[synchronizeable.identifier] = synchronizeable;
    }

    public void RemoveSynchronizeable(Synchronizable synchronizeable)
    {
        Debug.Log("Removing \"" + synchronizeable.identifier + "\" from list of synchronizables");
        this.RemoveSynchronizeable(synchronizeable.identifier);
    }

    public void RemoveSynchronizeable(string identifier)
    {
        synchronizeables.Remove(identifier);
    }

    protected override void Init()
    {
        TurboNet turbonet = MonoSingleton<TurboNet>.instance;
        lastSynchronization = DateTime.UtcNow.AddSeconds(-secondsBetweenSynchronizations);
        turbonet.userLoggedInListener += () =>
        {
            Synchronize();
        };
        turbonet.userLoggedOutListener += () =>
        {
            WipeAll();
        };
        // Survives scene loads, so the login listeners and the sync timer keep running.
        DontDestroyOnLoad(this);
    }

    private void Update()
    {
        TurboNet network = MonoSingleton<TurboNet>.instance;
        if (!network.useLowResources && network.IsAuthenticated())
        {
            if (client != null)
            {
                client.Poll();
            }
            if (!TimeUtil.IsUpToDate(DateTime.UtcNow, lastSynchronization, secondsBetweenSynchronizations))
            {
                Synchronize();
            }
        }
    }

    private void Synchronize()
    {
        // Each timed or login sync makes a fresh client, replacing the one Update polls.
        this.client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
        bool saveToDisk = true;
        Synchronize(saveToDisk, this.client);
    }

    private void Synchronize(bool saveToDisk, AuthenticatedClient client, OnSyncSuccess successCallback=null, OnSyncFailure failureCallback=null)
    {
        // Stamped at the start as well, so Update does not start another sync while this one waits
        // for a response.
        lastSynchronization = DateTime.UtcNow;

        AuthenticatedClient.RequestSucceededDelegate onSuccess = delegate ()
        {
            isSynchronized = true;

            if(successCallback != null)
            {
                successCallback();
            }
        };        

        Client.RequestFailedDelegate onFailure = delegate (ResponseStatus status, string errorMessage)
        {
            Debug.LogWarning("Synchronization failed: " + errorMessage);
            if(failureCallback != null)
            {
                failureCallback(status, errorMessage);
            }
        };
        
        AuthenticatedClient.UserDataResponseDelegate onDataResponse
            = delegate(System.Collections.Generic.Dictionary<string, string> data)
        {
            Debug.Log("Synchronizing user data.");
            // A null response counts as empty, so every registered key is uploaded.
            if (data == null) data = new Dictionary<string, string>();

            var newData = new Dictionary<string, string>();
            var newDataIsPublic = new Dictionary<string, bool>();

            foreach (var pair in this.synchronizeables)
            {
                var key = pair.Key;
                bool upload = false;

                if (data.ContainsKey(key))
                {
                    Dictionary<string, object> serverData = null;
                    try
                    {
                        // A parse failure leaves serverData null and upload false, so that key is
                        // neither merged nor uploaded this time.
                        serverData = JSON.DeserializeString(data[key]);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to deserialize json for synchronizable " + key);
                        Debug.LogException(e);
                    }

                    if (serverData != null)
                    {
                        try
                        {
                            // Merge reports whether the local state should be uploaded; the object
                            // is saved after a successful merge either way.
                            upload = pair.Value.Merge(serverData);
                            pair.Value.Save();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to merge synchronizable " + key);
                            Debug.LogException(e);

                            // If the data from server does not allow to initialize the synchronizable, let's overwrite the existing data.
                            upload = true;
                        }
                    }
                }
                else
                {
                    upload = true;
                }

                if (upload)
                {
                    newData[key] = JSON.Serialize(pair.Value.AsDictionary());
                    newDataIsPublic[key] = pair.Value.isPublic;
                }
            }

            // Stamped again after the response, so the next interval counts from here.
            lastSynchronization = DateTime.UtcNow;

            if (newData.Count > 0)
            {
                Debug.Log("Uploading user data.");
                client.SetUserData(newData, newDataIsPublic, onSuccess, onFailure);
            }
            else
            {
                // Nothing to upload still counts as a successful sync.
                onSuccess();
            }
        };

        this.client = client;
        // Stays false until the success callback of this request runs.
        isSynchronized = false;
        client.GetUserData(new List<string>(this.synchronizeables.Keys), onDataResponse, onFailure);
    }

    private void WipeAll()
    {
        foreach (var pair in this.synchronizeables)
        {
            // Each object is wiped and then saved, so the stored state matches.
            pair.Value.Wipe();
            pair.Value.Save();
        }
    }
}

/*
 * Tracks groups of asynchronous requests. A RequestMakerListener registers with one or more
 * RequestMakers through Refresh, which records it as Requesting. A subclass's RefreshInternal
 * later calls CallSuccess or CallFailure, which write that outcome to every registered listener
 * and then drop them. Poll fires onSuccess once all tracked makers succeeded, or onFailure as soon
 * as any failed.
 */
using System;
using System.Collections.Generic;
using Drasania.Net;

public abstract class RequestMaker
{
  protected abstract void RefreshInternal();

  List<RequestMakerListener> listeners = new List<RequestMakerListener>();

  protected RequestMaker()
  {
  }

  public void Refresh(RequestMakerListener listener)
  {
    // A listener already waiting on this maker is neither added twice nor reset to Requesting, but
    // RefreshInternal still runs.
    if (listener != null && !this.listeners.Contains(listener))
    {
      this.listeners.Add(listener);
      listener.SetState(this, RequestState.Requesting);
    }

    this.RefreshInternal();
  }

  protected void CallSuccess()
  {
    this.listeners.ForEach(listener =>
    {
      listener.SetState(this, RequestState.Success);
    });

    this.listeners.Clear();
  }

  protected void CallFailure()
  {
    this.listeners.ForEach(listener =>
    {
      listener.SetState(this, RequestState.Failure);
    });

    this.listeners.Clear();
  }

  public void RemoveListener(RequestMakerListener listener)
  {
    this.listeners.Remove(listener);
  }
}

public class RequestMakerListener : Pollable
{
  Action onSuccess;
  Action onFailure;

  Dictionary<RequestMaker, RequestState> requestMakers = new Dictionary<RequestMaker, RequestState>();

  RequestMakerListener()
  {
  }

  public RequestMakerListener(Action onSuccess, Action onFailure): this()
  {
    this.onSuccess = onSuccess;
    this.onFailure = onFailure;
  }

  public void SetState(RequestMaker sender, RequestState state)
  {
    this.requestMakers[sender] = state;
  }

  public void Poll()
  {
    if (this.requestMakers.Count > 0)
    {
      bool success = true;
      bool failure = false;

      foreach (KeyValuePair<RequestMaker, RequestState> requestMaker in this.requestMakers)
      {
        // E.g. states Success and Requesting give neither outcome, while Success and Failure give
        // failure.
        if (requestMaker.Value != RequestState.Success)
        {
          success = false;
          if (requestMaker.Value == RequestState.Failure)
          {
            failure = true;
            break;
          }
        }
      }

      if (success)
      {
        // Unregisters before the callback, so the callback can start a new Refresh with this
        // listener from an empty state.
        this.StopListening();
        this.onSuccess();
      }
      else if (failure)
      {
        this.StopListening();
        this.onFailure();
      }
    }
  }

  void StopListening()
  {
    foreach (KeyValuePair<RequestMaker, RequestState> requestMaker in this.requestMakers)
    {
      requestMaker.Key.RemoveListener(this);
    }

    this.requestMakers.Clear();
  }
}

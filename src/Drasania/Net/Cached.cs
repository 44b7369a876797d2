/*
 * Holds one value of type T that a subclass replaces through UpdateFinished or marks failed
 * through UpdateFailed, and reports each outcome to one callback per kind. A callback assigned
 * after its outcome has already happened is invoked at once, so a late subscriber still hears
 * about it.
 */
using UnityEngine;

namespace Drasania.Net {
public class Cached<T> : Pollable {
		
	T item;
	ResponseStatus status;

	public Cached(T item) {
		this.item	= item;
		updated		= false;
		failed		= false;
		onUpdate	= null;
		onFail		= null;

		status = ResponseStatus.SUCCESS;
	}

	public bool updated {
		get;
		private set;
	}
	
	public bool failed {
		get;
		private set;
	}

	UpdateFailedDelegate m_onFail;
	public UpdateFailedDelegate onFail {
		private get { return m_onFail; }
		set {
			m_onFail = value;
			if (failed && m_onFail!=null) {
				m_onFail(status);
			}
		}
	}

	CachedItemUpdatedDelegate m_onUpdate;
	public CachedItemUpdatedDelegate onUpdate {
		private get { return m_onUpdate; }
		set {
			m_onUpdate = value;
			// Replays a success already recorded. A null item still sets updated but never reaches
			// the callback, here or in UpdateFinished.
			if (updated && m_onUpdate!=null && item!=null) {
				m_onUpdate(item);
			}
		}
	}
	
	public T Get() {
		return item;
	}
	
	protected void UpdateFinished(T item) {
		this.item = item;
		updated = true;
		
		if (onUpdate!=null && item!=null) {
			onUpdate(item);
		}
	}

	protected void UpdateFailed(ResponseStatus status, string errorMessage) {
		Debug.LogWarning("Failed to update cached item of type " + typeof(T) + " due to: " + errorMessage);

		this.status = status;
		failed = true;

		if (onFail != null) {
			onFail(status);
		}
	}

	public delegate void CachedItemUpdatedDelegate(T item);
	public delegate void UpdateFailedDelegate(ResponseStatus status);

	public virtual void Poll() {}
}

}

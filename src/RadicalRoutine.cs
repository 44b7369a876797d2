/*
 * Drives an enumerator as a Unity coroutine: plain yielded values pass through, while a yielded
 * CoroutineReturn is polled each end of frame until it finishes or cancels. Cancellation stops the
 * loop, then Cancelled and Finished fire in that order.
 */
using System.Collections;
using UnityEngine;
using System;

public class RadicalRoutine{

	private bool cancel = false;
	public event Action Cancelled;
	public event Action Finished;

	public IEnumerator enumerator;

	public void Cancel() {
		cancel = true;
	}

	// Static class methods
	public static IEnumerator Run(IEnumerator extendedCoRoutine) {
		
		return new RadicalRoutine().Execute(extendedCoRoutine);
	}
	
	public static RadicalRoutine Create(IEnumerator extendedCoRoutine) {
		RadicalRoutine self = new RadicalRoutine();
		// Execute is lazy, so nothing runs until this enumerator is stepped.
		self.enumerator = self.Execute(extendedCoRoutine);
		return self;
	}
	
	// Execute an enumerator with support for extended coroutines
	private IEnumerator Execute(IEnumerator extendedCoRoutine) {
		while(!cancel && extendedCoRoutine != null && extendedCoRoutine.MoveNext()) {
			var v = extendedCoRoutine.Current;
			var cr = v as CoroutineReturn;
			if(cr != null) {
				
				if(cr.cancel) {
					cancel = true;
					break;
				}
				
				// Only cr.cancel is checked here; Cancel() takes effect at the next outer
				// MoveNext.
				while(!cr.finished) {
				
					// Always return back to the parent if cancelled
					if(cr.cancel) {
						cancel = true;
						break;
					}
				
					// Wait till we're finished waiting
					yield return new WaitForEndOfFrame();
				}
			} else {
				yield return v;
			}
		}

		if (cancel && Cancelled != null) {
			Cancelled();
		}

		// Fires even after cancellation.
		if (Finished != null) {
			Finished();
		}
	}
}

/*
 * Wait objects whose finished property is read repeatedly to decide when a coroutine continues.
 * The timed ones compare Time.time against a deadline fixed at construction, and the default
 * float.MaxValue effectively means no timeout. Setting finished to true ends the wait early by
 * zeroing the deadline or frame count, while setting false does nothing.
 */
using UnityEngine;
using System;

public class WaitWhile : CoroutineReturn {
	float timeout;
	Func<bool> _while;
	public override bool finished {
		get {
			// The predicate is evaluated on every read, and the wait ends once it turns false or
			// time runs out.
			return Time.time > timeout || !_while();
		}
		set {
			if (value) {
				timeout = 0;
			}
		}
	}
	public WaitWhile(Func<bool> _while, float timeoutSecs = float.MaxValue) {
		this.timeout = Time.time + timeoutSecs;
		this._while = _while;
	}
}

public class WaitUntil : CoroutineReturn {
	float timeout;
	Func<bool> until;
	public override bool finished {
		get {
			return Time.time > timeout || until();
		}
		set {
			if (value) {
				timeout = 0;
			}
		}
	}
	public WaitUntil(Func<bool> until, float timeoutSecs = float.MaxValue) {
		this.timeout = Time.time + timeoutSecs;
		this.until = until;
	}
}

public class Wait : CoroutineReturn {
	float timeout;
	public override bool finished {
		get {
			return Time.time > timeout;
		}
		set {
			if (value) {
				timeout = 0;
			}
		}
	}
	public Wait(float timeoutSecs) {
		this.timeout = Time.time + timeoutSecs;
	}
}

public class WaitForFrames : CoroutineReturn {
	int frameCount;
	public override bool finished {
		get {
			// Each read decrements, so reading is a side effect. With frameCount 3, the third read
			// returns true.
			return --frameCount <= 0;
		}
		set {
			if (value) {
				frameCount = 0;
			}
		}
	}
	public WaitForFrames(int frameCount=1) {
		this.frameCount = frameCount;
	}
}

public class DoWhile : CoroutineReturn {
	float timeout;
	Func<bool> _while;
	Action _do;
	public override bool finished {
		get {
			// The action runs on every read, including the read that ends the wait.
			_do();
			return Time.time > timeout || !_while();
		}
		set {
			if (value) {
				timeout = 0;
			}
		}
	}
	public DoWhile(Action _do, Func<bool> _while, float timeoutSecs = float.MaxValue) {
		this.timeout = Time.time + timeoutSecs;
		this._while = _while;
		this._do = _do;
	}
}

public class DoUntil : CoroutineReturn {
	float timeout;
	Func<bool> until;
	Action _do;
	public override bool finished {
		get {
			_do();
			return Time.time > timeout || until();
		}
		set {
			if (value) {
				timeout = 0;
			}
		}
	}
	public DoUntil(Action _do, Func<bool> until, float timeoutSecs = float.MaxValue) {
		this.timeout = Time.time + timeoutSecs;
		this.until = until;
		this._do = _do;
	}
}

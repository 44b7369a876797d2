/*
 * Holds settable finished and cancel flags for subclasses to override.
 */
using UnityEngine;

public class CoroutineReturn {
	virtual public bool finished { get; set; }
	virtual public bool cancel { get; set; }
}

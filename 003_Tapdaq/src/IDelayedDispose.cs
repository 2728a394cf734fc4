/*
 * Marks an object whose disposal is deferred to a single DelayedDispose call.
 */
using UnityEngine;

public interface IDelayedDispose {
	void DelayedDispose();
}

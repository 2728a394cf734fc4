/*
 * Lets a coroutine yield until an action queued on FUnityServices.WorkQueue finishes and its
 * completion callback clears the flag.
 */
using System;
using UnityEngine;

public class FWaitForWorkQueueItem : CustomYieldInstruction
{	
	public bool ShouldKeepWaiting = true;

	public FWaitForWorkQueueItem(Action workAction){

		FUnityServices.WorkQueue.DoWork(
			workAction,
			()=>
			{
				ShouldKeepWaiting = false;
			});
	}

	public override bool keepWaiting {
		get {
			return ShouldKeepWaiting;
		}
	}
}

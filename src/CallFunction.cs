/*
 * One-shot action that calls a callback with a stored GameObject, which is null for the
 * single-argument create, and then removes itself through IAction.remove.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CallFunction : IAction {
	private GameObject arg;
	private Action<GameObject> func;

	/// <summary>
	/// The iterator body only runs on the first MoveNext, so the fields set later in create are
	/// already in place by then.
	/// </summary>
	private CallFunction(){
		coroutine = execute();
	}

	public static CallFunction create(GameObject arg, Action<GameObject> func){
		CallFunction action = new CallFunction();
		action.tag = -1;
		action.arg = arg;
		action.func = func;
		return action;
	}

	public static CallFunction create(Action<GameObject> func){
		CallFunction action = new CallFunction();
		action.tag = -1;
		action.arg = null;
		action.func = func;
		return action;
	}

	public override IEnumerator execute(){
		if (func != null) {
			func(arg);
		}
		remove();
		yield return null;
	}
}

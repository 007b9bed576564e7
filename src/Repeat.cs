/*
 * Wraps another action and steps its coroutine, passing on each value it yields until it ends,
 * then removes itself; setTarget passes the target down to the wrapped action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class Repeat : IAction {
	IAction action;

	Repeat(){
		coroutine = execute();
	}

	public static Repeat create(IAction action){
		Repeat act = new Repeat();
		act.tag = -1;
		act.action = action;
		return act;
	}

	public override IEnumerator execute()
	{
		while (action.coroutine.MoveNext ()) {
			yield return action.coroutine.Current;
		}
		remove ();
	}

	public override void setTarget(GameObject go){
		target = go;
		action.setTarget(go);
	}
}

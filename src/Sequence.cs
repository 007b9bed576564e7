/*
 * Runs a list of actions one after another inside one coroutine, running each child's coroutine to
 * its end before starting the next, then removes itself. setTarget gives every child the same
 * target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sequence : IAction {
	List<IAction> sequence;

	Sequence(){
		coroutine = execute();
	}

	public static Sequence create(List<IAction> sequence){
		Sequence tmp = new Sequence();
		tmp.tag = -1;
		tmp.sequence = sequence;
		return tmp;
	}

	public override IEnumerator execute(){
		for (int i = 0; i < sequence.Count; i++)
		{
			while (sequence[i].coroutine.MoveNext ()) {
					yield return sequence[i].coroutine.Current;
			}
		}

		remove();
	}

	public override void setTarget(GameObject go){
		target = go;
		foreach(IAction action in sequence)
		{
			action.setTarget(go);
		}
	}
}

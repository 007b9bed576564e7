/*
 * Base for frame-driven actions: subclasses store their execute() iterator in coroutine when built
 * and get a target GameObject; remove passes the instance to actionManager.removeAction.
 */
using UnityEngine;
using System.Collections;

public class IAction{
	public int tag;
	public IEnumerator coroutine;
	public Coroutine c;

	protected GameObject target;

	public IAction(){
	}

	public virtual IEnumerator execute(){
		yield return null;
	}
	public virtual void setTarget(GameObject go){
		target = go;
	}

	public void remove(){
		actionManager.removeAction(this);
	}

	public GameObject getTarget(){return target;}
}

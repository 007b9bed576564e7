/*
 * Changes the target's localScale toward a goal at a constant rate so that it arrives after the
 * given time, then removes itself.
 */
using UnityEngine;
using System.Collections;

public class ScaleTo : IAction {
	protected Vector3 scale;
	protected float time;
	protected float speed;
	
	ScaleTo(){
		coroutine = execute();
	}
	
	public static ScaleTo create(Vector3 scale, float time){
		ScaleTo tmp = new ScaleTo();
		tmp.tag = -1;
		tmp.scale = scale;
		tmp.time = time;
		tmp.speed = 0;
		return tmp;
	}
	
	public override IEnumerator execute(){
		while (target != null && target.transform.localScale != scale) {
			// The rate is distance over time, taken once: going from (1,1,1) to (3,1,1) over 0.5s
			// changes the scale by 4 per second.
			if (speed == 0) {
				speed = Vector3.Distance(target.transform.localScale, scale) / time;	
			}
			
			float step = Time.deltaTime * speed;
			target.transform.localScale = Vector3.MoveTowards (target.transform.localScale, scale, step);
			
			yield return null;
		}
		remove ();
	}
}

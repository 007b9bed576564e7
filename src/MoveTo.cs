/*
 * Moves the target in a straight line to a destination within a given time at constant speed,
 * stepping once per frame, then removes itself.
 */
using UnityEngine;
using System.Collections;
public class MoveTo : IAction {
	protected Vector3 destination;
	protected float time;
	protected float speed;

	MoveTo(){
		coroutine = execute();
	}

	public static MoveTo create(Vector3 destination, float time){
		MoveTo tmp = new MoveTo();
		tmp.tag = -1;
		tmp.destination = destination;
		tmp.time = time;
		tmp.speed = 0;
		return tmp;
	}

	public override IEnumerator execute(){
		while (target != null && target.transform.position != destination) {
			// Speed is fixed on the first frame: a target 10 units away with time 2 moves 5 units
			// per second. MoveTowards never overshoots, so the loop ends on exact arrival.
			if (speed == 0) {
				speed = Vector3.Distance(target.transform.position, destination) / time;	
			}

			float step = Time.deltaTime * speed;
			target.transform.position = Vector3.MoveTowards (target.transform.position, destination, step);

			yield return null;
		}
		remove ();
	}
}

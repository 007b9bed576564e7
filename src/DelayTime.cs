/*
 * Waits out the given seconds by yielding once per frame and subtracting Time.deltaTime each time;
 * zero or negative time ends at once.
 */
using UnityEngine;
using System.Collections;

public class DelayTime : IAction {
	float time;

	DelayTime(){
		coroutine = execute();
	}

	
	public static DelayTime create(float time){
		DelayTime tmp = new DelayTime();
		tmp.tag = -1;
		tmp.time = time;
		return tmp;
	}
	
	public override IEnumerator execute()
	{
		while (true) {
			if(time <= 0){
				break;
			}
			time -= Time.deltaTime;
			yield return null;
		}
	}
}

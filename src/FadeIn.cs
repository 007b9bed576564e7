/*
 * Fades the alpha of the target Renderer's material color from a start value to an end value over
 * a duration, one step per frame.
 */
using UnityEngine;
using System.Collections;

public class FadeIn : IAction {
	float current_alpha;
	float dest_alpha;
	float time;
	float all_time;
	
	FadeIn(){
		coroutine = execute();
	}
	
	public static FadeIn create(float current_alpha, float dest_alpha, float time){
		FadeIn tmp = new FadeIn();
		tmp.tag = -1;
		tmp.current_alpha = current_alpha;
		tmp.dest_alpha = dest_alpha;
		tmp.all_time = tmp.time = time;
		return tmp;
	}
	
	public override IEnumerator execute(){
		while (time > 0) {
			Color col = target.GetComponent<Renderer> ().material.color;
			// When less than one frame is left, alpha snaps to dest_alpha and the loop ends.
			if(time < Time.deltaTime){
				col.a = Mathf.Lerp(current_alpha, dest_alpha, 1);
				target.GetComponent<Renderer>().material.color = col;
				break;
			}
			time -= Time.deltaTime;
			// Alpha follows elapsed time over total time: fading 0 to 1 over 2s, after 0.5s time
			// is 1.5 and alpha is 0.25.
			col.a = Mathf.Lerp(current_alpha, dest_alpha, 1 - (time / all_time));
			target.GetComponent<Renderer>().material.color = col;
			
			yield return null;
		}
	}
}

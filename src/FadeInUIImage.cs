/*
 * Fades the alpha of the UI Images on the target and its children from a start value to an end
 * value over a duration. It updates once per frame and stops early if the target becomes null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
public class FadeInUIImage : IAction {
	float current_alpha;
	float dest_alpha;
	float time;
	float all_time;
	
	FadeInUIImage(){
		coroutine = execute();
	}
	
	public static FadeInUIImage create(float current_alpha, float dest_alpha, float time){
		FadeInUIImage tmp = new FadeInUIImage();
		tmp.tag = -1;
		tmp.current_alpha = current_alpha;
		tmp.dest_alpha = dest_alpha;
		tmp.all_time = tmp.time = time;
		return tmp;
	}
	
	public override IEnumerator execute()
	{
		while (time > 0 && target!=null) {
			// Images are gathered again each frame, so ones added during the fade are included.
			Image[] imgs = target.GetComponentsInChildren<Image> ();
			// When less than one frame is left, every Image is set to dest_alpha and the fade
			// ends, so the final alpha is exact.
			if(time < Time.deltaTime)
			{
				float newAlpha = Mathf.Lerp(current_alpha, dest_alpha, 1);
				Image mainImg = target.GetComponent<Image>();
				if(mainImg != null)
				{
					Color col = mainImg.color;
					col.a = newAlpha;
					mainImg.color = col;
				}
				foreach (Image img in imgs) {
					Color col = img.color;
					col.a = newAlpha;
					img.color = col;
				}
				break;
			}
			time -= Time.deltaTime;
			// Uses the same ratio as FadeIn: fading 1 to 0 over 1s, after 0.25s time is 0.75 and
			// alpha is 0.75.
			float newAplha2 = Mathf.Lerp(current_alpha, dest_alpha, 1 - (time / all_time));
			Image mainImg2 = target.GetComponent<Image>();
			if(mainImg2 != null)
			{
				Color col = mainImg2.color;
				col.a = newAplha2;
				mainImg2.color = col;
			}
			foreach (Image img in imgs) {
				Color col = img.color;
				col.a = newAplha2;
				img.color = col;
			}
			yield return null;
		}
		
	}
}

/*
 * Singleton that runs each IAction as a coroutine on itself, keeps a list of them, and stops them
 * by tag and target, by target, or all at once.
 */
using UnityEngine;
using System.Collections.Generic;
	
public class actionManager : Singleton<actionManager> {
	private List<IAction> m_actions;
	
	protected actionManager() {
		m_actions = new List<IAction>();

	}


	public static void removeAction(IAction action) {
		if (Singleton<actionManager>.Instance.m_actions.Contains(action))  {
			Singleton<actionManager>.Instance.m_actions.Remove(action);

		}
	}

	
	/// <summary>
	/// Only the first action matching both tag and target is stopped.
	/// </summary>
	public static void stopAction(int actionTag, GameObject target) {

		foreach (var act in Singleton<actionManager>.Instance.m_actions)  {
			
			if (act.tag == actionTag && target == act.getTarget()) {
                Debug.Log ("removed tag: " + actionTag.ToString());

                Singleton<actionManager>.Instance.StopCoroutine(act.c);
                act.remove();
				break;

			}
		}
	}


	/// <summary>
	/// Stops every action on the target.
	/// </summary>
	public static void stopAllActions(GameObject target) {
		// Loops over a copy, so the list can change while actions are removed.
		foreach (var act in Singleton<actionManager>.Instance.m_actions.ToArray()) {
			
			if (target == act.getTarget()) {
                
                Singleton<actionManager>.Instance.StopCoroutine(act.c);
                act.remove();
			}
		}
	}
	
	public static void stopAllActionsForAllObjects() {
        // StopAllCoroutines ends every coroutine on this singleton, then the list is emptied.
        Singleton<actionManager>.Instance.StopAllCoroutines();

        Singleton<actionManager>.Instance.m_actions.Clear();
	}

	public static void runAction(GameObject target, IAction action) {
		action.setTarget(target);
		Singleton<actionManager>.Instance.m_actions.Add(action);
		
		// The handle is kept in action.c so the stop methods can end it.
		action.c = Singleton<actionManager>.Instance.StartCoroutine(action.execute());
	}
}

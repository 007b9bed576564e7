/*
 * Pairs a WWW request, started on construction with or without form data, with a timer that starts
 * at zero.
 */
using UnityEngine;

public class NetRequest {
	public WWW client;
	public float timer;

	public NetRequest(string url, WWWForm form){
		client = new WWW (url, form);
		timer = 0;
	}

	public NetRequest(string url){
		client = new WWW (url);
		timer = 0;
	}
}

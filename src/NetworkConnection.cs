/*
 * Talks to the quest server. connect fetches the quest list and speed settings, downloads each
 * quest's text.json into a freshly emptied quest folder, and calls its completion once every
 * counted download has finished. numQuestsForLoad counts the outstanding downloads,
 * questDownloaded counts them down, and downloadedFiles stops one URL from being fetched twice per
 * connect. A request error or a 5-second timeout opens an alert whose button retries, while file
 * loads for the current quest report only success.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine;

public class NetworkConnection : Singleton<NetworkConnection> 
{
	public string server_url = "http://quests.example/TextQuest/";
	int numQuestsForLoad;
	List<NetRequest> workedRequests = new List<NetRequest>();
	List<string> downloadedFiles;
	Action complitionHandler;

	protected NetworkConnection()
	{
		downloadedFiles = new List<string>();
	}


	#region Requests Queue

	/// <summary>
	/// Accepts only a bare file name, so a quest id cannot point outside its quest folder:
	/// "quest_1" passes, while "..", "a/b" or an empty id fail.
	/// </summary>
	private static bool isPlainName(string name)
	{
		return !string.IsNullOrEmpty(name)
			&& name != "." && name != ".."
			&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
			&& name.IndexOf('/') < 0 && name.IndexOf('\\') < 0;
	}

	private void stopAllRequests()
	{
		for(int i = 0; i<workedRequests.Count;i++)
		{
			if(workedRequests[i] != null)
			{
				workedRequests[i].client.Dispose();
			}
		}
		workedRequests.Clear();
	}

	#endregion

	#region SpecificMethods

	public void connect(Action completion)
	{
		WWWForm form = new WWWForm();
		form.AddField("app_key", "YOUR_APP_KEY");

		if(CoreGameController.IS_TEST_VERSION)
			form.AddField("request_type", "quests_list_test");
		else
			form.AddField("request_type", "quests_list");

		// Reset before the request so that a new connect counts only its own quests.
		numQuestsForLoad = 0;
		// Each quest directory is deleted and fetched again, so no earlier download counts.
		downloadedFiles.Clear();
		complitionHandler = completion;
			
		NetRequest myReq = new NetRequest(server_url + "mainScript.php",form);
		StartCoroutine(
			WaitForRequest(
				myReq,
				(request) =>
				{
					Json data = new Json(request.text);
					CoreGameController.Instance.speed = data["speed"].n;
					CoreGameController.Instance.speed_offline = data["offline_speed"].n;
					Json quests = data["quests"];
					for(int i = 0; i<quests.Count;i++)
					{
						Json quest = quests[i];

						string quest_id = quest["quest_id"].str;
						if(!isPlainName(quest_id))
							continue;
						numQuestsForLoad++;
						// Any earlier copy of the quest folder is deleted with its contents, so
						// the quest is rebuilt from the fresh download.
						if(Directory.Exists(CoreGameController.Instance.questPath(quest_id)))
							Directory.Delete(CoreGameController.Instance.questPath(quest_id),true);
						Directory.CreateDirectory(CoreGameController.Instance.questPath(quest_id));
						string saveTo = CoreGameController.Instance.questPath(quest_id) + "text.json";
						string url = quest["url"].str.Replace("\\", string.Empty);
						url += "text.json";

						Json serverQuestData = new Json();
						serverQuestData.AddField("quest_id", quest_id);
						serverQuestData.AddField("data_hash", quest["data_hash"].str);

						startDownload(url, saveTo, serverQuestData,questDownloaded);
					}

					// With no valid quests, no download will call questDownloaded, so completion
					// runs here directly.
					if(numQuestsForLoad == 0)
					{
						completion();
					}
				}, 
				(request) => {
					CoreGameController.Instance.view.openAlertPanel(CoreGameController.Instance.texts["alert_connection"].str, CoreGameController.Instance.startConnection );
				})
		);
	}

	public void getServerTime(Action<DateTime> completion){
		NetRequest myReq = new NetRequest(server_url + "serverTime.php");
		StartCoroutine(
			WaitForRequest(
				myReq,
				(request) =>
				{
					Json data = new Json(request.text);
					// DateTime.Parse uses the current culture, so a time string that culture
					// rejects throws inside this callback.
					var date = DateTime.Parse(data["time"].str);
					if(completion != null) completion(date);
				}, 
				(request) => {
					// The retry makes a new request with the same completion, so the caller is
					// answered only after a success.
					CoreGameController.Instance.view.openAlertPanel(CoreGameController.Instance.texts["alert_connection"].str, () => { this.getServerTime(completion); });
				})
		);
	}

	#endregion

	#region Actions

	/// <summary>
	/// Returns false and starts nothing when this URL was already requested since the last connect.
	/// </summary>
	public bool startDownload(string url, string saveTo, Json data, Action<Json> complition)
	{
		if(downloadedFiles.Contains(url))
			return false;
		else
		{
			downloadedFiles.Add(url);
	    	StartCoroutine(TestDownload(url, saveTo, data, complition));
	    	return true;
		}
	}

	IEnumerator TestDownload(string url, string saveTo, Json data, Action<Json> complition)
	{
        WWW www = new WWW(url );

        while (!www.isDone)
        {
			yield return null;
		}
		// On failure the completion is not called, so questDownloaded does not run for this quest
		// and the alert offers startConnection instead.
		if (www.error != null)
		{
			www.Dispose();
			CoreGameController.Instance.view.openAlertPanel(CoreGameController.Instance.texts["alert_connection"].str, CoreGameController.Instance.startConnection );
			yield break;
		}
		File.WriteAllBytes(saveTo, www.bytes);
		www.Dispose();
		if(complition != null) complition(data);
	}

	public void questDownloaded(Json data)
	{
		numQuestsForLoad--;
		CoreGameController.Instance.saveQuestData(data["quest_id"].str,data["data_hash"].str);
		if(numQuestsForLoad == 0 && complitionHandler != null)
			complitionHandler();
	}

	public void LoadAudioClip(string filePath, Action<AudioClip> complition)
	{
		Debug.Log("LoadAudioClip start: " + filePath + ";");
		string url = CoreGameController.Instance.current_quest.getFileUrl(filePath);
		Debug.Log("url: " + url);
		WWW www = new WWW(url);
		StartCoroutine(
			FileRequest(
				www,
				(request) =>
				{
					Debug.Log("LoadAudioClip - end: " + filePath + "; bytes: " + request.bytesDownloaded);
					// GetAudioClip(false, true) asks for a 2D, streamed clip.
					if(complition != null) complition(request.GetAudioClip(false, true));
				}, 
				null)
		);
	}

	public void LoadTexture(string filePath, Action<Texture2D> complition)
	{
		Debug.Log("LoadTexture start: " + filePath + ";");
		string url = CoreGameController.Instance.current_quest.getFileUrl(filePath);
		Debug.Log("url: " + url);
		WWW www = new WWW(url);
		StartCoroutine(
			FileRequest(
				www,
				(request) =>
				{
					Debug.Log("LoadTexture - end: " + filePath + "; bytes: " + request.bytesDownloaded);
					if(complition != null) complition(request.texture);
				}, 
				null)
		);
	}

	#endregion


	#region Coroutines

	/// <summary>
	/// Polls once per frame, and request.timer adds up the frame time. A request not done after
	/// more than 5 seconds, about 300 frames at 60 fps, is disposed and reported as an error.
	/// onSuccess runs before Dispose because it reads the response, and onError always gets null.
	/// </summary>
	IEnumerator WaitForRequest(NetRequest request, Action<WWW> onSuccess,Action<WWW> onError)
	{
		while (true)
		{
			request.timer+=Time.deltaTime;
			if(request.client.isDone)
			{
				if (request.client.error != null)
				{
					request.client.Dispose();
					if(onError != null) onError(null);
				}
				else
				{
					if(onSuccess != null) onSuccess(request.client);
					request.client.Dispose();
				}
				break;
			}
			if(request.timer > 5)
			{
				request.client.Dispose();
				if(onError != null) onError(null);
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Waits for the load, then calls onSuccess or onError; the WWW is not disposed here.
	/// </summary>
	IEnumerator FileRequest(WWW www,Action<WWW> onSuccess,Action<WWW> onError)
	{
		yield return www;
		if (www.error == null)
		{
			if(onSuccess != null) onSuccess(www);
		}
		else
		{
			if(onError != null) onError(www);
		}
	}

	#endregion
}

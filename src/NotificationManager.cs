/*
 * Holds notifications in memory while the app runs and schedules them with LocalNotification only
 * when the app is paused; on resume it cancels the ones it scheduled. Ids are the list position at
 * add time (0, 1, 2, ...). The list is never emptied, so each pause reschedules every entry still
 * in the future.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine;

public class NotificationManager : Singleton<NotificationManager> 
{
	class androidNotification{
		public int id;
		public DateTime fireDate;
		public long timeout;
		public string text;
		public androidNotification(int _id, DateTime _fireDate, long _timeout, string _text){
			id = _id;
			fireDate = _fireDate;
			timeout = _timeout;
			text = _text;
		}
	}

	List<androidNotification> notifications = new List<androidNotification>();
	List<int> sendedNotifications = new List<int>();
	

	protected NotificationManager()
	{
	}

	public void sendNotification(DateTime fireDate, string text){	
		notifications.Add(new androidNotification(notifications.Count, fireDate, 0, text));
	}

	public void sendRepeatNotification(DateTime fireDate, string text){
		// 86400 seconds, one day, becomes the repeat interval, while a timeout of 0 marks a
		// one-shot.
		notifications.Add(new androidNotification(notifications.Count, fireDate, 86400, text));
	}

	public void clearAllNotifications(){
	}

	void OnApplicationPause(bool pauseStatus)
	{ 
		if (pauseStatus)
		{
			DateTime now = DateTime.Now;
			for(int i = 0; i<notifications.Count;i++){
				var notif = notifications[i];
				// Past entries are skipped. The delay is whole seconds from now, so a fire time
				// 90.7 s ahead is scheduled at 90.
				if(DateTime.Compare(notif.fireDate, now) > 0){
					sendedNotifications.Add(notif.id);
					TimeSpan seconds = notif.fireDate.Subtract(now);
					if(notif.timeout == 0){
						LocalNotification.SendNotification(notif.id, (long)seconds.TotalSeconds, CoreGameController.Instance.texts["game_name"].str, notif.text, Color.black, true, true, true, "app_icon", LocalNotification.NotificationExecuteMode.Inexact);
					}else{
						LocalNotification.SendRepeatingNotification(notif.id, (long)seconds.TotalSeconds, notif.timeout, CoreGameController.Instance.texts["game_name"].str, notif.text, Color.black, true, true, true, "app_icon");
					}
				}
			}
		}
		else
		{
			// Only the ids scheduled at the last pause are cancelled and cleared.
			for(int i =0; i<sendedNotifications.Count; i++){
					LocalNotification.CancelNotification(sendedNotifications[i]);
					LocalNotification.ClearNotification(sendedNotifications[i]);
			}
			sendedNotifications.Clear();
		}
	}
}

// Stand-in for the device's local notifications plug-in (outside code): it keeps the pending
// notifications until they are cancelled or cleared, and prints each one it is given or removes.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification {
	public enum NotificationExecuteMode { Inexact, Exact, ExactAndAllowWhileIdle }

	public class Pending {
		public int id;
		public long seconds;
		public string title, text;
	}

	public static List<Pending> pending = new List<Pending>();

	public static void SendNotification(int id, long delay, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode) {
		add(new Pending { id = id, seconds = delay, title = title, text = message });
	}

	public static void SendRepeatingNotification(int id, long delay, long timeout, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon) {
		add(new Pending { id = id, seconds = delay, title = title, text = message });
	}

	public static void CancelNotification(int id) {
		remove(id);
	}

	public static void ClearNotification(int id) {
		remove(id);
	}

	static void add(Pending notification) {
		pending.Add(notification);
		Console.WriteLine("[notification] in " + notification.seconds + " s: " + notification.title + ": " + notification.text);
	}

	static void remove(int id) {
		if (pending.RemoveAll(p => p.id == id) > 0) {
			Console.WriteLine("[notification] cancelled " + id);
		}
	}
}

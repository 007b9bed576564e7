// Stand-in for the device's local notifications plug-in (outside code): it keeps the pending
// notifications until they are cancelled or cleared.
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
		pending.Add(new Pending { id = id, seconds = delay, title = title, text = message });
	}

	public static void SendRepeatingNotification(int id, long delay, long timeout, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon) {
		pending.Add(new Pending { id = id, seconds = delay, title = title, text = message });
	}

	public static void CancelNotification(int id) {
		pending.RemoveAll(p => p.id == id);
	}

	public static void ClearNotification(int id) {
		pending.RemoveAll(p => p.id == id);
	}
}

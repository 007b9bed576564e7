// Stand-in for the app store's purchase SDK (outside code). It answers unpaid: a purchase goes
// through only for an item that a test has marked paid; nothing in the game or the example can.
using System;
using System.Collections.Generic;

namespace Soomla.Store {
	public static class StoreEvents {
		/// <summary>
		/// Reports the id of each item bought or restored.
		/// </summary>
		public static event Action<string> OnItemPurchased;

		internal static void report(string itemId) {
			if (OnItemPurchased != null) {
				OnItemPurchased(itemId);
			}
		}

		internal static void reset() {
			OnItemPurchased = null;
		}
	}

	public static class StoreInventory {
		static HashSet<string> paid = new HashSet<string>();
		internal static List<string> bought = new List<string>();

		public static void BuyItem(string itemId) {
			if (!paid.Contains(itemId)) {
				Console.WriteLine("[store] " + itemId + ": not paid");
				return;
			}
			bought.Add(itemId);
			StoreEvents.report(itemId);
		}

		/// <summary>
		/// For tests only: lets the next purchase of itemId go through.
		/// </summary>
		public static void MarkPaidForTest(string itemId) {
			paid.Add(itemId);
		}

		internal static void reset() {
			paid.Clear();
			bought.Clear();
			StoreEvents.reset();
		}
	}

	public static class SoomlaStore {
		/// <summary>
		/// Reports again each item bought in this run.
		/// </summary>
		public static void RestoreTransactions() {
			foreach (string itemId in StoreInventory.bought.ToArray()) {
				StoreEvents.report(itemId);
			}
		}
	}
}

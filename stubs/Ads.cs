// Stand-in for the ad SDKs (outside code): nothing is shown; what would be shown or hidden is
// recorded for the host to read.
using System;
using System.Collections.Generic;

namespace ChartboostSDK {
	public class CBLocation {
		public static readonly CBLocation HomeScreen = new CBLocation("Home Screen");
		string location;

		CBLocation(string location) {
			this.location = location;
		}

		public override string ToString() {
			return location;
		}
	}

	public static class Chartboost {
		public static int interstitialsShown;

		public static void showInterstitial(CBLocation location) {
			interstitialsShown++;
			Console.WriteLine("[ad] interstitial at " + location);
		}
	}
}

namespace GoogleMobileAds.Api {
	public class AdSize {
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public enum AdPosition { Top, Bottom }

	public class AdRequest {
		public class Builder {
			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class BannerView {
		/// <summary>
		/// Every banner loaded, in order.
		/// </summary>
		public static List<BannerView> loaded = new List<BannerView>();
		public bool isShowing;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
		}

		public void LoadAd(AdRequest request) {
			isShowing = true;
			loaded.Add(this);
			Console.WriteLine("[ad] banner shown");
		}

		public void Hide() {
			isShowing = false;
			Console.WriteLine("[ad] banner hidden");
		}
	}
}

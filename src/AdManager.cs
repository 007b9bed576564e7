using UnityEngine;
using ChartboostSDK;
#if UNITY_ANDROID
using GoogleMobileAds.Api;
#endif

public class AdManager : MonoBehaviour {
	bool is_initialized = false;
	BannerView bannerView;
	float timer = 0;
	float time = 3 * 60;
	void Start () {
		timer = time;
	}
	
	void Update () {
		timer -= Time.deltaTime;
		if (timer <= 0) {
			timer = time;
			showInterstitial ();
		}
	}



	public void initializeAD(){
		if (!is_initialized) {
			if(Singleton<CoreGameController>.Instance.progress.HasField("ad_flag")
			   && Singleton<CoreGameController>.Instance.progress["ad_flag"].b){
				is_initialized = true;
				timer = time;		
				
				Singleton<CoreGameController>.Instance.view.setActiveFlagForBanner(true);
			}
		}
	}

	public void hideAD(){
		is_initialized = false;

		Singleton<CoreGameController>.Instance.view.setActiveFlagForBanner(false);
	}

	public void hideBanner(){
		if (bannerView != null) {
			bannerView.Hide ();
		}
	}

	public void showBaner(){
		if (is_initialized) {
			string adUnitId = string.Empty;

#if UNITY_ANDROID
			adUnitId = "YOUR_BANNER_AD_UNIT_ID";
#elif UNITY_IPHONE
		
#endif

			bannerView = new BannerView(adUnitId, AdSize.SmartBanner, AdPosition.Top);
			AdRequest request = new AdRequest.Builder().Build();
			
			// Load the banner with the request.
			bannerView.LoadAd(request);
		}
	}

	public void showInterstitial() {
		if (is_initialized) {
			Debug.Log ("_____________________");
			Chartboost.showInterstitial (CBLocation.HomeScreen);
		}
	}
}

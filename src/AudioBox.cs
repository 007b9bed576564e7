/*
 * A chat cell that plays a voice message through one audio source shared by every cell via the
 * controller. initFromData shows the message time and starts loading the clip, and the clip's
 * length becomes the slider's range once it arrives. playCallback toggles the shared source
 * between play and pause with this cell's clip. Dragging the slider seeks: it loads the clip into
 * the source paused, and Update resumes it after a half-second countdown. Update also keeps the
 * slider and elapsed time following the source, and resets the button once another cell has taken
 * the source.
 */
using DL;
using UnityEngine;
using UnityEngine.UI;

public class AudioBox : TableViewCell
{
    public ExtSlider slider;
    public UnityEngine.UI.Button button;
    public Text timeText;
    public Text timeAudioText;
    /// <summary>
    /// Seconds left before a paused seek resumes playback. sliderCallback sets it to 0.5 and Update
    /// counts it down; 0 means no resume is pending.
    /// </summary>
    private float timeToPlay;
    /// <summary>
    /// True while this cell treats itself as the owner of the playing shared source.
    /// </summary>
    private bool isPlay;
    private AudioClip audioClip;
    /// <summary>
    /// Json of the message whose clip is loading. The load callback compares it by reference.
    /// </summary>
    private Json loadingData;

    void Start ()
    {
        slider.onDragged.AddListener(sliderCallback);
        button.image.sprite = CoreGameController.Instance.view.playImage.sprite;
    }
	
	void Update ()
    {
        // The countdown runs in frame time and is clamped to zero when it crosses it; then the
        // source resumes from the sought position. At 60 fps, 0.5 s runs out after about 30
        // frames.
        if (timeToPlay > 0)
        {
            timeToPlay -= Time.deltaTime;
            if (timeToPlay <= 0)
            {
                timeToPlay = 0;
                CoreGameController.Instance.message_audiosource.UnPause();
                isPlay = true;
                button.image.sprite = CoreGameController.Instance.view.pauseImage.sprite;
            }
        }

        // Another cell's play swapped the shared source's clip, so this cell shows as stopped.
        if (isPlay && CoreGameController.Instance.message_audiosource.clip != audioClip)
        {
            isPlay = false;
            button.image.sprite = CoreGameController.Instance.view.playImage.sprite;
        }

        // Checking isPlaying as well stops the slider being pulled back to the source's time while
        // it is paused.
        if (isPlay && CoreGameController.Instance.message_audiosource.isPlaying)
        {
            slider.value = CoreGameController.Instance.message_audiosource.time;
            timeAudioText.text = audioTimeStr(CoreGameController.Instance.message_audiosource.time);
        }
    }

    /// <summary>
    /// The hour is unpadded while minute and second are padded to two digits, so 9h 5m 7s gives
    /// 9:05:07.
    /// </summary>
    static string timeTextStr(System.DateTime date)
    {
        string m = date.Minute > 9 ? date.Minute.ToString() : "0" + date.Minute.ToString();
        string s = date.Second > 9 ? date.Second.ToString() : "0" + date.Second.ToString();

        return date.Hour.ToString() + ":" + m + ":" + s;
    }

    /// <summary>
    /// Hours are not shown because TimeSpan.Minutes stays within 0-59. 75.4 s gives 01:15, and 3725
    /// s gives 02:05.
    /// </summary>
    static string audioTimeStr(float timeValue)
    {
        System.TimeSpan t = System.TimeSpan.FromSeconds(timeValue);
        string m = t.Minutes > 9 ? t.Minutes.ToString() : "0" + t.Minutes.ToString();
        string s = t.Seconds > 9 ? t.Seconds.ToString() : "0" + t.Seconds.ToString();
        
        return m + ":" + s;
    }

    public void initFromData(Json data)
    {
        timeText.text = data["time_text"].str;
        timeAudioText.text = audioTimeStr(0);
        // Cleared so sliderCallback ignores drags on a reused cell until the new message's clip
        // arrives.
        audioClip = null;

        loadingData = data;
        NetworkConnection.Instance.LoadAudioClip(data["audio_path"].str,
            (AudioClip clip) =>
            {
                // A reused cell ignores a load that was started for its previous message.
                if (loadingData != data)
                    return;
                this.audioClip = clip;
                // The range is the clip length in seconds, so slider.value maps directly onto the
                // source's time.
                this.slider.minValue = 0;
                this.slider.maxValue = clip.length;
            });
    }

    public static Json buildData(System.DateTime time, System.TimeSpan span, string filePath, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "AudioBox");
        // Time is stored as Windows file time (100-ns ticks since 1601) written as a string.
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("audio_path", filePath);
        // The displayed time is time plus span, formatted once when the data is built.
        result.AddField("time_text", timeTextStr(time.Add(span)));

        return result;
    }
    
    public void playCallback()
    {
        isPlay = !isPlay;
        // The sprite shows play when stopped and pause when playing.
        button.image.sprite = !isPlay ? CoreGameController.Instance.view.playImage.sprite : CoreGameController.Instance.view.pauseImage.sprite;
        // The clip is assigned before Play or Pause so the shared source holds this cell's clip.
        // Update's clip comparison then shows every other cell as stopped.
        CoreGameController.Instance.message_audiosource.clip = this.audioClip;
        if (isPlay)
            CoreGameController.Instance.message_audiosource.Play();
        else
            CoreGameController.Instance.message_audiosource.Pause();
    }

    public void sliderCallback()
    {
        if (audioClip == null)
            return;
        // The seek is paused for half a second, and Update resumes playback when this runs out.
        timeToPlay = 0.5f;
        isPlay = false;
        button.image.sprite = CoreGameController.Instance.view.pauseImage.sprite;   
        // The shared source may hold another cell's clip or none, so this cell's clip is put in
        // and started, then paused for the seek.
        CoreGameController.Instance.message_audiosource.clip = this.audioClip;
        CoreGameController.Instance.message_audiosource.Play();
        CoreGameController.Instance.message_audiosource.Pause();
        // Clamped to 0.1 s before the end, so a 12.0 s clip dragged to 12.0 seeks to 11.9.
        CoreGameController.Instance.message_audiosource.time = System.Math.Min(slider.value, audioClip.length - 0.1f);
        timeAudioText.text = audioTimeStr(CoreGameController.Instance.message_audiosource.time);
    }
}

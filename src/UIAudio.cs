/*
 * Holds the UI sound sources and plays or stops them on request; setVolume reads the progress
 * "sound" flag.
 */
using UnityEngine;

public class UIAudio : MonoBehaviour {


    public AudioSource btnSound;
    public AudioSource msgSound;
    public AudioSource triggersSound;
    public AudioSource callSound;
    public AudioSource gudkiSound;

    void Start() {

    }
    
    // Update is called once per frame
    void Update() {

    }

    public void playButtonClick() {
        btnSound.Play();
    }

    public void playCall() {
        callSound.Play();
    }

    public void stopCall() {
        callSound.Stop();
    }

    public void playPushMessage() {
        msgSound.Play();
    }


    public void playTriggers() {
        triggersSound.Play();
    }

    public void playGudki() {
        // The call sound is stopped first so it does not play over gudki.
        callSound.Stop();
        gudkiSound.Play();
    }

    public void setVolume() {

        // Sound on: button, message and trigger sounds at 0.1, call and gudki at 1; sound off
        // mutes all five.
        btnSound.volume = Singleton<CoreGameController>.Instance.progress["sound"].b ? 0.1f : 0f;
        msgSound.volume = Singleton<CoreGameController>.Instance.progress["sound"].b ? 0.1f : 0f;
        triggersSound.volume = Singleton<CoreGameController>.Instance.progress["sound"].b ? 0.1f : 0f;

        callSound.volume = Singleton<CoreGameController>.Instance.progress["sound"].b ? 1f : 0f;
        gudkiSound.volume = Singleton<CoreGameController>.Instance.progress["sound"].b ? 1f : 0f;

    }
}

/*
 * Keeps the volume of an ambient AudioSource saved as one float in ambient_data.bin under the
 * persistent data path. Start reads the file, or sets a default of 0.1 and writes it when the file
 * is missing. setVolume and pausing write the volume back.
 */
using UnityEngine;
using System.IO;

[RequireComponent(typeof(AudioSource))]
public class AmbientSound : MonoBehaviour {
	[SerializeField]
	protected AudioSource ambient_audiosource;
	
	void Start()
	{
		if(File.Exists(Application.persistentDataPath + "/ambient_data.bin"))
		{
			FileStream f = File.Open(Application.persistentDataPath + "/ambient_data.bin", FileMode.Open);
			BinaryReader _playerDataReader = new BinaryReader(f);
			
			audio.volume = _playerDataReader.ReadSingle();
			_playerDataReader.Close();
			f.Close();
		}
		else
		{
			audio.volume = 0.1f;
			save();
		}
	}
	/// <summary>
	/// Fetches the AudioSource on first use and caches it; RequireComponent makes sure one exists
	/// on this object.
	/// </summary>
	protected AudioSource audio {
		get {
			if (ambient_audiosource == null) {
				
				ambient_audiosource = GetComponent<AudioSource>();
			}
			return ambient_audiosource;
		}
	}

	void save()
	{
		FileStream f = File.Create(Application.persistentDataPath + "/ambient_data.bin");
		BinaryWriter _playerDataWriter = new BinaryWriter(f);
		
		_playerDataWriter.Write(audio.volume);
		
		_playerDataWriter.Close();
		f.Close();
	}
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {    
			save();
		}
	}
	public void setVolume(float volume)
	{
		audio.volume = volume;
		save();
	}

	public void Stop()
	{
		// The isPlaying checks keep Play from restarting a clip that is already playing, and keep
		// Stop from acting when nothing plays.
		if(audio.isPlaying)
			audio.Stop();
	}
	public void Play()
	{
		if(!audio.isPlaying)
			audio.Play();
	}
}

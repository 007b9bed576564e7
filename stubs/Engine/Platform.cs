// Stand-in for the game engine (outside code): the device (application, screen, movie player),
// resources, textures, sprites and audio, plain, with only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class Application {
		/// <summary>
		/// Every url opened, in order; the host reads it.
		/// </summary>
		public static List<string> openedUrls = new List<string>();

		/// <summary>
		/// The folder the game saves to; the host sets it.
		/// </summary>
		public static string persistentDataPath { get; set; }

		public static void OpenURL(string url) {
			Console.WriteLine("[open url] " + url);
			openedUrls.Add(url);
		}
	}

	public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen {
		public static ScreenOrientation orientation { get; set; }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public static class Handheld {
		public static List<string> playedMovies = new List<string>();

		/// <summary>
		/// The engine plays the movie to its end before returning; here it is only printed.
		/// </summary>
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) {
			Console.WriteLine("[play movie] " + path);
			playedMovies.Add(path);
		}
	}

	/// <summary>
	/// Loads name.* from the Resources folder beside the program: a TextAsset or a Sprite.
	/// </summary>
	public static class Resources {
		public static T Load<T>(string name) where T : Object {
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*") : new string[0];
			if (files.Length == 0) {
				return null;
			}
			byte[] bytes = File.ReadAllBytes(files[0]);
			Object result = null;
			if (typeof(T) == typeof(TextAsset)) {
				result = new TextAsset(Encoding.UTF8.GetString(bytes));
			} else if (typeof(T) == typeof(Sprite)) {
				Texture2D texture = Texture2D.fromPng(bytes);
				result = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
			}
			if (result != null) {
				result.name = name;
			}
			return (T)result;
		}
	}

	public class TextAsset : Object {
		public TextAsset(string text) {
			this.text = text;
		}

		public string text { get; private set; }
	}

	public class Texture2D : Object {
		public int width, height;

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// The size comes from the PNG header (width and height at bytes 16 and 20).
		/// </summary>
		internal static Texture2D fromPng(byte[] bytes) {
			if (bytes.Length < 24) {
				return new Texture2D(0, 0);
			}
			return new Texture2D(bigEndian(bytes, 16), bigEndian(bytes, 20));
		}

		static int bigEndian(byte[] b, int at) {
			return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
		}
	}

	public class Sprite : Object {
		public Texture2D texture;
		public Rect rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			return s;
		}
	}

	public class AudioClip : Object {
		public float length;

		/// <summary>
		/// The length is the data chunk's size over the fmt chunk's byte rate; other data gives 0.
		/// </summary>
		internal static AudioClip fromWav(byte[] bytes) {
			AudioClip clip = new AudioClip();
			int byteRate = 0;
			for (int at = 12; at + 8 <= bytes.Length; ) {
				string id = Encoding.ASCII.GetString(bytes, at, 4);
				int size = BitConverter.ToInt32(bytes, at + 4);
				if (id == "fmt " && at + 16 <= bytes.Length) {
					byteRate = BitConverter.ToInt32(bytes, at + 16);
				} else if (id == "data" && byteRate > 0) {
					clip.length = (float)size / byteRate;
				}
				at += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	/// <summary>
	/// While playing, time advances with each frame and playing stops at the clip's end; with no
	/// clip nothing plays.
	/// </summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public float time;
		bool playing, paused;

		public bool isPlaying { get { return playing; } }

		public void Play() {
			if (clip != null) {
				time = 0;
				playing = true;
				paused = false;
			}
		}

		public void Stop() {
			playing = paused = false;
			time = 0;
		}

		public void Pause() {
			if (playing) {
				playing = false;
				paused = true;
			}
		}

		public void UnPause() {
			if (paused && clip != null) {
				playing = true;
				paused = false;
			}
		}

		internal void advance(float deltaTime) {
			if (playing) {
				time += deltaTime;
				if (time >= clip.length) {
					Stop();
				}
			}
		}
	}

	public class Material {
		public Color color = Color.white;
	}

	public class Renderer : Component {
		public Material material = new Material();
	}
}

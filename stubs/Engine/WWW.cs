// Stand-in for the game engine (outside code): WWW, a real HTTP request made with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	/// <summary>
	/// Starts when built: a GET, or a POST of the form's fields. error is null on success and a
	/// text on failure or a status of 400 and over.
	/// </summary>
	public class WWW : IDisposable {
		static HttpClient client = new HttpClient();
		CancellationTokenSource cancel = new CancellationTokenSource();
		Task request;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url) : this(url, null) {
		}

		public WWW(string url, WWWForm form) {
			request = fetch(url, form);
		}

		async Task fetch(string url, WWWForm form) {
			try {
				HttpResponseMessage response = form == null
					? await client.GetAsync(url, cancel.Token)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields), cancel.Token);
				m_Bytes = await response.Content.ReadAsByteArrayAsync();
				if ((int)response.StatusCode >= 400) {
					m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				m_Error = e.Message;
			}
		}

		public bool isDone { get { return request.IsCompleted; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return Texture2D.fromPng(bytes); } }

		public AudioClip GetAudioClip(bool threeD, bool stream) {
			return AudioClip.fromWav(bytes);
		}

		public void Dispose() {
			cancel.Cancel();
		}
	}
}

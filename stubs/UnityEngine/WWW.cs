// Stand-in for Unity's WWW and WWWForm. Every request goes to the GAME_SERVER address (default
// http://127.0.0.1:8642/), keeping only the path of the address the code names, so no outside host is called.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly List<Task> pending = new List<Task>();
		readonly Task task;

		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }

		public WWW(string url, WWWForm form = null)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8642/";
			Uri target = new Uri(new Uri(server), new Uri(url).AbsolutePath);
			text = string.Empty;
			task = Send(target, form);
			lock (pending) pending.Add(task);
		}

		async Task Send(Uri target, WWWForm form)
		{
			try
			{
				HttpResponseMessage response = form == null ? await client.GetAsync(target) : await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>The frame loop waits here for requests in flight, so game time does not outrun the network.</summary>
		internal static void WaitPending()
		{
			Task[] tasks;
			lock (pending) { tasks = pending.ToArray(); pending.Clear(); }
			Task.WaitAll(tasks);
		}

		public void Dispose() { }
	}
}

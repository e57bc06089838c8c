// Stand-in for the game's web server (hidden100/api/*.php) and the ad-order config host (adorder/<SKU><flag>.txt).
// Answers in the JSON form MyWebRequest/AppManager parse; purchase verification never finds a paid receipt.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public static class Server {
	private const string KeyForHashHead = "HASH_KEY_HEAD";
	private const string KeyForHashTail = "HASH_KEY_TAIL";
	private const string ApiBase = "/hidden100/api/";

	private static long lastUserID = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

	public static void Main() {
		string prefix = Environment.GetEnvironmentVariable("GAME_SERVER");
		if(string.IsNullOrEmpty(prefix)) {
			prefix = "http://127.0.0.1:8642/";
		}
		Start(prefix);
		Console.WriteLine("server listening on " + prefix);
		Thread.Sleep(Timeout.Infinite);
	}

	public static HttpListener Start(string prefix) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		Task.Run(() => {
			while(listener.IsListening) {
				HttpListenerContext ctx;
				try {
					ctx = listener.GetContext();
				} catch(HttpListenerException) {
					return;
				} catch(ObjectDisposedException) {
					return;
				}
				Serve(ctx);
			}
		});
		return listener;
	}

	private static void Serve(HttpListenerContext ctx) {
		string body;
		using(StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) {
			body = reader.ReadToEnd();
		}
		string path = ctx.Request.Url.AbsolutePath;
		string answer = Handle(path, ParseForm(body));
		HttpListenerResponse res = ctx.Response;
		if(answer == null) {
			res.StatusCode = 404;
			res.Close();
			return;
		}
		res.ContentType = path.StartsWith("/adorder/") ? "text/plain; charset=utf-8" : "application/json";
		byte[] buf = Encoding.UTF8.GetBytes(answer);
		res.ContentLength64 = buf.Length;
		res.OutputStream.Write(buf, 0, buf.Length);
		res.Close();
	}

	private static List<KeyValuePair<string, string>> ParseForm(string body) {
		List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
		foreach(string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
			form.Add(new KeyValuePair<string, string>(WebUtility.UrlDecode(key), WebUtility.UrlDecode(value)));
		}
		return form;
	}

	public static string Handle(string path, List<KeyValuePair<string, string>> form) {
		if(path == "/adorder/7021.txt" || path == "/adorder/7021A.txt") {
			return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "adorder.json"));
		}
		if(!path.StartsWith(ApiBase) || !path.EndsWith(".php")) {
			return null;
		}
		string name = path.Substring(ApiBase.Length, path.Length - ApiBase.Length - ".php".Length);
		if(name != "newuid" && name != "loginlog" && name != "checkalive" && name != "iosverify"
			&& name != "androidverify" && name != "received") {
			return null;
		}
		if(!CheckHash(form)) {
			return "{\"errcd\":1}";
		}
		switch(name) {
		case "newuid":
			return "{\"errcd\":0,\"userid\":\"" + Interlocked.Increment(ref lastUserID) + "\"}";
		case "iosverify":
		case "androidverify":
			// retcode 0: the receipt is not a paid one.
			return "{\"errcd\":0,\"statuscd\":0,\"retcode\":0,\"tranid\":" + JsonSerializer.Serialize(Field(form, "tranid")) + "}";
		default:
			return "{\"errcd\":0}";
		}
	}

	private static string Field(List<KeyValuePair<string, string>> form, string key) {
		foreach(KeyValuePair<string, string> kv in form) {
			if(kv.Key == key) {
				return kv.Value;
			}
		}
		return string.Empty;
	}

	// Same hash as MyWebRequest.HashStringForRequestParam: head + every value but ck in posted order + tail.
	private static bool CheckHash(List<KeyValuePair<string, string>> form) {
		StringBuilder sb = new StringBuilder();
		sb.Append(KeyForHashHead);
		foreach(KeyValuePair<string, string> kv in form) {
			if(kv.Key != "ck") {
				sb.Append(kv.Value);
			}
		}
		sb.Append(KeyForHashTail);
		string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString()))).ToLower();
		return hash == Field(form, "ck");
	}
}

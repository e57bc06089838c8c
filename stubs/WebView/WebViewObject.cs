// Stand-in for the web view plugin (WebViewObject): prints what a device would show, in lines starting "[webview] ".
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	bool visible;
	string margins = string.Empty;

	public void Init() { Console.WriteLine("[webview] created"); }

	public void SetMargins(int left, int top, int right, int bottom)
	{
		margins = left + "," + top + "," + right + "," + bottom;
	}

	public void LoadURL(string url) { Console.WriteLine("[webview] load " + url); }

	public void SetVisibility(bool v)
	{
		if (visible == v) return;
		visible = v;
		Console.WriteLine("[webview] " + (v ? "shown (margins " + margins + ")" : "hidden"));
	}
}

// Stand-in for the sharing plugin (UM_ShareUtility): prints the text a device would offer to share.
using System;

public static class UM_ShareUtility
{
	public static void ShareMedia(string caption, string message)
	{
		Console.WriteLine("[share] " + (caption + " " + message).Trim());
	}
}

// Starts the game as the device would and reads commands from standard input.
using System;

public static class Program
{
	public static void Main()
	{
		Host.Launch();
		UnityEngine.Engine.Run(1f);
		Console.WriteLine("ready: tap PATH, touch X Y, slide PATH VALUE, wait SECONDS, show, quit");
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			Console.WriteLine(Host.Execute(line));
		}
	}
}

// The typed commands of the start: tap, touch, slide, wait, show. Each command but wait and show runs one frame after it.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	/// <summary>Registers the scenes and loads Title, as the app's launch does.</summary>
	public static void Launch()
	{
		Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
		Engine.Step();
	}

	/// <summary>Runs one command line; returns what it prints.</summary>
	public static string Execute(string line)
	{
		string[] args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (args.Length == 0) return string.Empty;
		string result = Run(args);
		if (args[0] != "wait" && args[0] != "show") Engine.Step();
		return result;
	}

	static string Run(string[] args)
	{
		switch (args[0])
		{
			case "tap":
				Button button = Component<Button>(args[1]);
				if (button == null) return "no button at " + args[1];
				string refused = Engine.Click(button, button.transform.position);
				return refused == null ? "tapped " + args[1] : "refused: " + refused;
			case "touch":
				Input.Touch(new Vector2(Number(args[1]), Number(args[2])));
				return "touched " + args[1] + " " + args[2];
			case "slide":
				Slider slider = Component<Slider>(args[1]);
				if (slider == null || !slider.gameObject.activeInHierarchy || !slider.interactable) return "no active slider at " + args[1];
				slider.value = Number(args[2]);
				return "slid " + args[1] + " to " + slider.value.ToString(CultureInfo.InvariantCulture);
			case "wait":
				Engine.Run(Number(args[1]));
				return "waited " + args[1] + "s";
			case "show":
				return Show();
			default:
				return "unknown command: " + args[0] + " (tap PATH, touch X Y, slide PATH VALUE, wait SECONDS, show, quit)";
		}
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static T Component<T>(string path)
	{
		GameObject go = Engine.Find(path);
		return go == null ? default(T) : go.GetComponent<T>();
	}

	static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

	/// <summary>Not faded out by a CanvasGroup above it.</summary>
	static bool Visible(Component c)
	{
		for (Transform t = c.transform; t != null; t = t.parent) if (t.GetComponents<CanvasGroup>().Any(g => g.alpha <= 0f)) return false;
		return true;
	}

	/// <summary>Active Texts with their strings, active buttons, and the targets left in the shown area.</summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in Engine.Roots)
		{
			foreach (Text text in root.GetComponentsInChildren<Text>().Where(x => x.text != string.Empty && Visible(x))) sb.AppendLine("text   " + Path(text.transform) + " = " + text.text.Replace("\n", " "));
			foreach (Button button in root.GetComponentsInChildren<Button>().Where(Visible)) sb.AppendLine("button " + Path(button.transform));
			foreach (SearchAreaSprite area in root.GetComponentsInChildren<SearchAreaSprite>().Where(a => a.GetComponent<SpriteRenderer>().enabled))
			{
				foreach (TargetObject target in area.GetComponentsInChildren<TargetObject>().Where(x => x.IsTarget()))
				{
					Vector3 p = target.transform.position;
					sb.AppendLine("target " + target.name + " at " + p.x + " " + p.y);
				}
			}
		}
		return sb.ToString().TrimEnd();
	}
}

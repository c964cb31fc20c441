// Stand-in for the UniPasteBoard clipboard plugin: keeps the text the game copies.
using UnityEngine;

public static class UniPasteBoard
{
	public static string Text;

	public static void SetClipBoardString(string text)
	{
		Text = text;
		Debug.Log("UniPasteBoard: copied " + text);
	}
}

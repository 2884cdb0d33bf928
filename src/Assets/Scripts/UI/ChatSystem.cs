using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
	/// <summary>
	/// The chat feed: system and player messages, printed and shown in the chat text when the scene has one.
	/// </summary>
	public class ChatSystem : MonoBehaviour
	{
		private static ChatSystem instance;

		[SerializeField]
		private Text chatText;

		[SerializeField]
		private int maxLines = 6;

		private readonly List<string> lines = new List<string>();

		private void Awake()
		{
			instance = this;
		}

		public static void ShowSystemMessage(string message)
		{
			AddLine(message);
		}

		public static void ShowChatMessage(GameObject sender, string message)
		{
			AddLine(sender.name + ": " + message);
		}

		private static void AddLine(string line)
		{
			Debug.Log("Chat: " + line);
			if (instance == null)
			{
				return;
			}
			instance.lines.Add(line);
			if (instance.lines.Count > instance.maxLines)
			{
				instance.lines.RemoveAt(0);
			}
			instance.chatText.text = string.Join("\n", instance.lines);
		}
	}
}

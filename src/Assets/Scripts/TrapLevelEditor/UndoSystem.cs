using System.Collections.Generic;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// The level editor's undo history: groups of actions that have already run, one group per gesture.
	/// </summary>
	public class UndoSystem
	{
		private Stack<List<IReversibleAction>> undoGroups = new Stack<List<IReversibleAction>>();
		private Stack<List<IReversibleAction>> redoGroups = new Stack<List<IReversibleAction>>();
		private List<IReversibleAction> currentGroup = new List<IReversibleAction>();

		public bool CanUndo()
		{
			return undoGroups.Count > 0 || currentGroup.Count > 0;
		}

		public bool CanRedo()
		{
			return redoGroups.Count > 0;
		}

		/// <summary>
		/// A group left open (a stroke cut short) is closed here too.
		/// </summary>
		public void StartGroup()
		{
			EndGroup();
		}

		public void EndGroup()
		{
			if (currentGroup.Count > 0)
			{
				undoGroups.Push(currentGroup);
				currentGroup = new List<IReversibleAction>();
			}
		}

		public void RecordAction(IReversibleAction action)
		{
			currentGroup.Add(action);
			redoGroups.Clear();
		}

		public void UndoAction()
		{
			EndGroup();
			if (undoGroups.Count == 0)
			{
				return;
			}
			List<IReversibleAction> group = undoGroups.Pop();
			for (int i = group.Count - 1; i >= 0; i--)
			{
				group[i].OnReverseAction();
			}
			redoGroups.Push(group);
		}

		public void RedoAction()
		{
			if (redoGroups.Count == 0)
			{
				return;
			}
			List<IReversibleAction> group = redoGroups.Pop();
			foreach (IReversibleAction action in group)
			{
				action.OnAction();
			}
			undoGroups.Push(group);
		}

		public void ClearUndoHistory()
		{
			undoGroups.Clear();
			redoGroups.Clear();
			currentGroup.Clear();
		}
	}
}

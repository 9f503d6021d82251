// Stand-in for the host's FTM.Data.Commands library: named command scopes that group tree changes (the host's undo list), kept on a stack.
using System;
using System.Collections.Generic;
using System.Linq;
using FTM.Data.Commands.Merge;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data.Commands
{
	/// <summary>A command scope: open from creation until disposed or cancelled; its title says what it did.</summary>
	public abstract class DataCommand : IDisposable
	{
		public string Title { get; set; }
		public object[] Arguments { get; internal set; }
		public bool IsOpen { get; private set; } = true;
		public bool IsCancelled { get; private set; }
		/// <summary>Ends the scope without keeping it in the command history.</summary>
		public void CancelCommand() { IsCancelled = true; Close(); }
		public void Dispose() => Close();
		void Close()
		{
			if (!IsOpen) return;
			IsOpen = false;
			CommandBoundary.Pop(this);
		}
	}

	/// <summary>The stack of open command scopes and the history of the last finished ones.</summary>
	public static class CommandBoundary
	{
		static readonly List<DataCommand> _open = new List<DataCommand>();
		public static List<DataCommand> History { get; } = new List<DataCommand>();
		internal static void Push(DataCommand c) { lock (_open) _open.Add(c); }
		internal static void Pop(DataCommand c)
		{
			lock (_open) _open.Remove(c);
			if (!c.IsCancelled) lock (History) { History.Add(c); if (History.Count > 100) History.RemoveAt(0); }
		}
		/// <summary>The innermost open command of the type, or null.</summary>
		public static T FindLastOfInStack<T>() where T : DataCommand { lock (_open) return _open.OfType<T>().LastOrDefault(); }
	}

	/// <summary>Creates a command of the type with its arguments and opens it.</summary>
	public static class DataCommandCreator
	{
		public static T Create<T>(params object[] args) where T : DataCommand, new()
		{
			var c = new T { Arguments = args };
			c.Title = CommandDescription.DefaultCommandOwnerTitleScope.CurrentTitle ?? typeof(T).Name + (args.Length > 0 ? " " + string.Join(" ", args) : "");
			CommandBoundary.Push(c);
			return c;
		}
	}
}

namespace FTM.Data.Commands.Merge
{
	/// <summary>A merge command whose title is set once the merged people are known.</summary>
	public interface IMergeCommandPostUpdate : IDisposable
	{
		void UpdateCommand(PersonID? id, string keptText, string mergedText);
		void UpdateCommand(int? id, string keptText, string mergedText);
		bool IsUpdated { get; }
		void CancelCommand();
	}
	public interface IMergeCommandPostUpdateTitle { void UpdateCommand(string title); }

	public abstract class MergeCommand : DataCommand, IMergeCommandPostUpdate, IMergeCommandPostUpdateTitle
	{
		public PersonID? PersonId { get; private set; }
		/// <summary>Whether UpdateCommand has named the merged people.</summary>
		public bool IsUpdated { get; private set; }
		public void UpdateCommand(PersonID? id, string keptText, string mergedText)
		{
			PersonId = id; IsUpdated = true;
			Title = string.IsNullOrEmpty(mergedText) ? keptText : mergedText + " > " + keptText;
		}
		public void UpdateCommand(int? id, string keptText, string mergedText) => UpdateCommand(id.HasValue ? (PersonID?)id.Value : null, keptText, mergedText);
		public void UpdateCommand(string title) => Title = title;
	}

	/// <summary>The command creators as MergeManager reaches them (CommandCreators.MergeCommandCreator).</summary>
	public static class CommandCreators
	{
		public static class MergeCommandCreator
		{
			public static T Create<T>(params object[] args) where T : MergeCommand, new() => FTM.Data.Commands.CommandCreators.MergeCommandCreator.Create<T>(args);
		}
	}

	public class CommandWebMerge : MergeCommand { }
	public class CommandMergeFactTypes : MergeCommand { }
	public class CommandMergeRelationship : MergeCommand { }
	public class CommandMergeTasks : MergeCommand { }
	public class CommandMergeRepositories : MergeCommand { }
	public class CommandMergeSources : MergeCommand { }
	public class CommandMergeCitations : MergeCommand { }
	public class CommandMergeMedia : MergeCommand { }
}

namespace FTM.Data.Commands.Person
{
	public class CommandMergePerson : MergeCommand { }
	/// <summary>Merge of a whole file (argument: its name).</summary>
	public class CommandMerge : MergeCommand { }
	public class CommandSetHomePerson : DataCommand { }
}

namespace FTM.Data.Commands.CommandCreators
{
	public static class MergeCommandCreator
	{
		public static T Create<T>(params object[] args) where T : MergeCommand, new() => DataCommandCreator.Create<T>(args);
	}
	public static class PersonCommandCreator
	{
		public static T Create<T>(params object[] args) where T : DataCommand, new() => DataCommandCreator.Create<T>(args);
	}
}

namespace FTM.Data.CommandDescription
{
	/// <summary>Scopes that give the commands opened inside them a title naming the object being changed.</summary>
	public sealed class DefaultCommandOwnerTitleScope : IDisposable
	{
		[ThreadStatic] static Stack<string> _titles;
		public static string CurrentTitle => _titles != null && _titles.Count > 0 ? _titles.Peek() : null;
		DefaultCommandOwnerTitleScope(string title) { (_titles ?? (_titles = new Stack<string>())).Push(title); }
		public void Dispose() { if (_titles?.Count > 0) _titles.Pop(); }
		public static DefaultCommandOwnerTitleScope OpenPersonScope(object name) => new DefaultCommandOwnerTitleScope(name?.ToString());
		public static DefaultCommandOwnerTitleScope OpenCitationScope(object citation, object masterSource, bool isNew) => new DefaultCommandOwnerTitleScope(masterSource?.ToString() ?? citation?.ToString());
		public static DefaultCommandOwnerTitleScope OpenCitationScopeFromDbSource(DB.IDbSource source, DB.IDbMasterSource masterSource, bool isNew) =>
			new DefaultCommandOwnerTitleScope(masterSource?.Title ?? source?.MasterSource?.Title ?? source?.PageNumber);
		public static DefaultCommandOwnerTitleScope OpenMediaScopeFromDbMediaFile(DB.IDbMediaFile media, string fileName) => new DefaultCommandOwnerTitleScope(media?.Caption ?? fileName);
	}
}

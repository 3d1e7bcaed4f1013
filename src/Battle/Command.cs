/*
 * A Command pairs a predicate with its argument, and CommandManager runs queued commands one at a
 * time. A command whose predicate returns true stays current until something calls ended(). One
 * that returns false counts as finished at once. tryExecuteNextCmd must be polled; it starts the
 * next queued command only after ended() has been signalled and while AnimationPlayer reports no
 * playing animations.
 */
using System;
using Common.Logger;


namespace Battle
{
	public class Command
	{
		private static readonly Logger _log = Logger.get(typeof(Command));

		public Predicate<object> action;
		public object data;

		public bool exec()
		{
			// Throws if action is null. The result tells the manager whether the command keeps
			// running (true) or is already done (false).
			bool res = action.Invoke(data);
			return res;
		}

		private static Logger _logger { get { return _log; } }

		public static string stackTrace()
		{
			string callStack = string.Empty;
			System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(1, true);
			for (int i = 0; i< trace.FrameCount; i++)
			{
				var frame = trace.GetFrame(i);
				callStack += string.Format("{0}[{1}]:{2}()\n", System.IO.Path.GetFileName(frame.GetFileName()), frame.GetFileLineNumber(), frame.GetMethod().Name);
			}

			return callStack;
		}
	}

	public class CommandManager
	{
		private static readonly Logger _log = Logger.get(typeof(CommandManager));
		/// <summary>
		/// True only when nothing is queued and no command is current.
		/// </summary>
		public bool isNotCmd { get { return _queueCommand.Count == 0 && null == _currCommand; } }

		private Command _currCommand;
		private System.Collections.Generic.LinkedList<Command> _queueCommand = new System.Collections.Generic.LinkedList<Command>();
		private bool needExecNext = true;

		public CommandManager()
		{
			needExecNext = true;
		}

		public void clearQueue()
		{
			_queueCommand.Clear();
		}

		public void add(Command cmd, CmdExecType type = CmdExecType.InQueue)
		{
			if (cmd == null)
			{
				return;
			}
			switch (type)
			{
				case CmdExecType.Force:
					// Force is only logged; the command is not queued, but the ended() check below
					// still runs.
					_log.ErrorA("CmdExecType.Force while not support");
					break;
				case CmdExecType.AfterCurr:
					// AfterCurr jumps ahead of all earlier queued commands, so it runs right after
					// the current one.
					_queueCommand.AddFirst(cmd);
					break;
				case CmdExecType.InQueue:
					_queueCommand.AddLast(cmd);
					break;
				default:
					_log.ErrorA("Unknown commant type = {0}", type);
					return;
			}

			// This only raises the flag; the command actually starts on the next tryExecuteNextCmd
			// poll.
			if (_currCommand == null) // если это первая команда
			{
				ended();
			}
		}

		public void execNextCommand()
		{
			var nextCmdEntry = _queueCommand.First;
			if (nextCmdEntry != null)
			{
				_currCommand = nextCmdEntry.Value;
				_queueCommand.RemoveFirst();
				// A false result calls ended() at once, so the following poll moves straight on to
				// the next command.
				if (_currCommand.exec() == false)
				{
					ended();
				}
			}
			else
			{
				// An empty queue clears the current command, which makes isNotCmd true.
				_currCommand = null;
			}
		}

		public void ended()
		{
			needExecNext = true;
		}

		public void tryExecuteNextCmd()
		{
			if (needExecNext && !AnimationPlayer.isPlayedAnims())
			{
				// The flag is cleared before running, so a command that returns false can raise it
				// again through ended().
				needExecNext = false;
				execNextCommand();
			}
		}
	} // class CommandManager
}

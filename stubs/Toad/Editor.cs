// Stand-in for Toad's SQL editor, query builder, formatter, confirmations, clipboard ring, edition check, help and background tasks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Quest.Toad.Db;
using Quest.Toad.Doe.Base;
using Quest.Toad.Gui;
using Quest.Toad.Parsing;
using Quest.Toad.Util;

namespace Quest.Toad.Editor
{
	public class EditorControl : UserControl
	{
		public EditorControl() => this.Controls.Add(this.Editor);

		public SyntaxEditor Editor { get; } = new SyntaxEditor { Dock = DockStyle.Fill };
		public IConnection Connection { get; set; }
		public string SelectedDatabase { get; set; }
		public string FileName { get; set; }
		public bool IsModified { get; set; }

		public bool EditorHasText() => this.Editor.TextLength > 0;

		public void LoadString(string text) => this.Editor.Text = text;

		public void DoFileOpen(string file)
		{
			this.LoadString(File.ReadAllText(file));
			this.FileName = file;
		}

		public void DoFileSaveAs(string file)
		{
			File.WriteAllText(file, this.Editor.Text);
			this.FileName = file;
			this.IsModified = false;
		}
	}

	public class EditorForm : ActionDocument, ISqlDocument
	{
		public EditorForm() => this.Controls.Add(this.Editor);

		public SyntaxEditor Editor { get; } = new SyntaxEditor { Dock = DockStyle.Fill };
		public string SelectedDatabase { get; set; }
		public bool DatabaseScript { get; set; }

		public string CurrentStatement
		{
			get
			{
				string text = this.Editor.Text;
				int offset = Math.Min(this.Editor.Caret.Offset, text.Length);
				int start = offset == 0 ? 0 : text.LastIndexOf(';', offset - 1) + 1;
				int end = text.IndexOf(';', offset);
				return text.Substring(start, (end < 0 ? text.Length : end) - start).Trim();
			}
		}

		public void SetConnection(IConnection connection) => this.Connection = connection;

		public void ReceiveSqlResetCursor(string sql)
		{
			this.Editor.Text = sql;
			this.Editor.Caret.Offset = 0;
		}
	}

	public static class SelectEditorForm
	{
		public static EditorForm SelectEditor(IConnection connection, bool allowNew)
		{
			EditorForm editor = Global.MainForm.Documents.OfType<EditorForm>().FirstOrDefault(form => form.Connection == connection && !form.DatabaseScript);
			if (editor == null && allowNew)
			{
				editor = new EditorForm { Connection = connection };
				Global.MainForm.AddDocument(editor);
			}
			return editor;
		}
	}
}

namespace Quest.Toad.Controls
{
	public class ScriptEditorControl : Editor.EditorControl
	{
	}
}

namespace Quest.Toad.Doe.Base
{
	public interface ISqlDocument
	{
		void SetConnection(IConnection connection);
		void ReceiveSqlResetCursor(string sql);
	}

	public static class SqlDocument
	{
		public static ISqlDocument NewSqlDocument()
		{
			Editor.EditorForm editor = new Editor.EditorForm();
			Global.MainForm.AddDocument(editor);
			return editor;
		}
	}
}

namespace Quest.Toad.QueryBuilder
{
	public class QueryBuilder : ActionDocument
	{
		public QueryBuilder()
		{
			this.Controls.Add(this.Columns);
			this.Controls.Add(this.Tables);
		}

		public TextBox Tables { get; } = new TextBox { Dock = DockStyle.Top };
		public TextBox Columns { get; } = new TextBox { Dock = DockStyle.Top };
		public string SelectedDatabase { get; set; }

		public string SendSql() => string.IsNullOrWhiteSpace(this.Tables.Text) ? null : "SELECT " + (string.IsNullOrWhiteSpace(this.Columns.Text) ? "*" : this.Columns.Text) + " FROM " + this.Tables.Text;
	}
}

namespace Quest.Toad.Parsing
{
	public class Parser
	{
		public HashSet<string> Keywords { get; } = new HashSet<string> { "SELECT", "DISTINCT", "FROM", "JOIN", "LEFT", "INNER", "ON", "WHERE", "AND", "OR", "NOT", "NULL", "IS", "IN", "LIKE", "AS", "GROUP", "ORDER", "BY", "ASC", "DESC", "HAVING", "LIMIT", "UNION", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE" };
		public HashSet<string> Clauses { get; } = new HashSet<string> { "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "LIMIT", "UNION", "VALUES", "SET" };
	}
}

namespace Quest.Toad.Formatting
{
	public static class SqlFormatter
	{
		public static string FormatText(Parser parser, string text)
		{
			StringBuilder result = new StringBuilder();
			string previous = null;
			foreach (Match token in Regex.Matches(text, @"'(?:[^']|'')*'|`[^`]*`|\w+|\S"))
			{
				string word = token.Value.ToUpperInvariant();
				bool keyword = parser.Keywords.Contains(word);
				if (previous != null)
				{
					result.Append(keyword && parser.Clauses.Contains(word) ? Environment.NewLine : (previous == "(" || previous == "." || ",;.)".Contains(word)) ? "" : " ");
				}
				result.Append(previous = keyword ? word : token.Value);
			}
			return result.ToString();
		}
	}
}

namespace Quest.Toad.Gui.Confirmations
{
	public enum Confirmations { InformationClipboarded }

	public enum ConfirmationButtons { OK }

	public static class ConfirmationForm
	{
		public static HashSet<Confirmations> SwitchedOff { get; } = new HashSet<Confirmations>();

		/// <summary>
		/// The buttons argument is ignored and only an OK box is shown, and a switched-off
		/// confirmation returns OK without showing anything.
		/// </summary>
		public static DialogResult Show(Confirmations confirmation, ConfirmationButtons buttons, string caption, string text) => SwitchedOff.Contains(confirmation) ? DialogResult.OK : MessageBox.Show(Global.MainForm, text, caption, MessageBoxButtons.OK);
	}
}

namespace Quest.Toad.ClipboardRing
{
	public static class ClipboardRing
	{
		public static List<string> Texts { get; } = new List<string>();

		public static void AddClipboardText()
		{
			Texts.Insert(0, Clipboard.GetText());
			if (Texts.Count > 20)
			{
				Texts.RemoveAt(20);
			}
		}
	}
}

namespace Quest.Toad.Map
{
	public static class MapValidation
	{
		public static bool Freeware { get; set; } = true;

		public static bool IsAppFreeware() => Freeware;

		public static string GenerateAppTitleFromInstalledPlugins(bool withEdition) => (withEdition && IsAppFreeware()) ? Global.ApplicationTitle + " Freeware" : Global.ApplicationTitle;
	}
}

namespace Quest.Toad.Exceptions
{
	public class InformationException : Exception
	{
		public InformationException(string message) : base(message)
		{
		}
	}
}

namespace Quest.Toad.Help
{
	public static class HelpSystem
	{
		public static string Topic { get; private set; }

		/// <summary>
		/// Only records the topic, and no help is shown in this stub.
		/// </summary>
		public static void ShowTopic(string topic) => Topic = topic;
	}
}

namespace Quest.Toad.Processing
{
	public class SimpleBackgroundTask
	{
		public SimpleBackgroundTask(string description, int totalSteps)
		{
			this.Description = description;
			this.TotalSteps = totalSteps;
		}

		public string Description { get; set; }
		public bool CanCancel { get; set; }
		public int TotalSteps { get; set; }
		public bool Processing { get; set; }
		public int FinishedSteps { get; set; }

		public event EventHandler CancelInvoked;

		public void Cancel() => this.CancelInvoked?.Invoke(this, EventArgs.Empty);
	}

	public class BackgroundProcess : IDisposable
	{
		public BackgroundProcess(SimpleBackgroundTask task)
		{
			this.Task = task;
			Running.Add(this);
		}

		public static List<BackgroundProcess> Running { get; } = new List<BackgroundProcess>();

		public SimpleBackgroundTask Task { get; }

		public void Dispose() => Running.Remove(this);
	}
}

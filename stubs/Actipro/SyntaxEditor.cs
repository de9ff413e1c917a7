// Stand-in for Actipro SyntaxEditor: a multi-line text box with its document and caret.
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public enum DocumentModificationType { FormatDocument }

	public class SyntaxEditor : TextBox
	{
		public SyntaxEditor()
		{
			this.Multiline = true;
			this.Document = new Document(this);
			this.Caret = new Caret(this);
		}

		public Document Document { get; }
		public Caret Caret { get; }

		public void SuspendPainting() => this.SuspendLayout();
		public void ResumePainting() => this.ResumeLayout();
	}

	public class Document
	{
		private readonly TextBox box;

		public Document(TextBox box) => this.box = box;

		public string Text
		{
			get => this.box.Text;
			set => this.box.Text = value;
		}

		public int Length => this.box.TextLength;

		public void AppendText(string text) => this.box.AppendText(text);

		/// <summary>
		/// Ignores the modification type and reassigns the whole text, where Actipro replaces only
		/// the given range.
		/// </summary>
		public void ReplaceText(DocumentModificationType type, int offset, int length, string text) => this.Text = this.Text.Remove(offset, length).Insert(offset, text);
	}

	public class Caret
	{
		private readonly TextBox box;

		public Caret(TextBox box) => this.box = box;

		public int Offset
		{
			get => this.box.SelectionStart;
			set => this.box.SelectionStart = value;
		}
	}
}

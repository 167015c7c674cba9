using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MatchINT.WebUI.UserControls
{
	/// <summary>
	/// The host application's date picker: a text box (posted as &lt;ID&gt;$txtDate) taking a date
	/// as dd/MM/yyyy, with the browser's date picker opened from its button.
	/// </summary>
	public class Calendar : WebControl, INamingContainer
	{
		private readonly TextBox textBox = new TextBox();

		public Calendar() : base(HtmlTextWriterTag.Span)
		{
			textBox.ID = "txtDate";
			Controls.Add(textBox);
		}

		public TextBox TextBox
		{
			get { return textBox; }
		}

		public string Text
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		/// <summary>An empty box shows today's date.</summary>
		public bool ShowCurrentDate { get; set; }

		public override Unit Width
		{
			get { return textBox.Width; }
			set { textBox.Width = value; }
		}

		public override bool Enabled
		{
			get { return textBox.Enabled; }
			set { textBox.Enabled = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (ShowCurrentDate && string.IsNullOrEmpty(textBox.Text))
				textBox.Text = DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
			textBox.Attributes["onfocus"] = "calendarPick(this)";
			base.OnPreRender(e);
		}
	}
}

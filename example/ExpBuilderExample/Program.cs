/*
 * Builds seven fields, one for each kind of value, and hands them to the expression builder
 * control, which fills a window. Clicking the button reads the builder's expression and shows it
 * as VB and as JavaScript, both in a read-only text box and on the console. Each field's
 * constructor call sets the text accessors. It also sets the accessor pair for that field's own
 * kind, plus the matching Is...Safe flag, and leaves every other accessor empty.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TalroVel.MiForms.Validation;

namespace ExpBuilderExample
{
	/// <summary>
	/// Example host: hands the control one field of each kind and shows the code of what is built.
	/// Start with --then to build assignments only.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// The builder's constructor takes a non-generic ArrayList, and it receives the fields
			// in the order they are added here.
			ArrayList xFields = new ArrayList();
			// Arguments in order: name, text VB/JS, number VB/JS, number writable, date VB/JS,
			// date writable, then ink, image, attachment and recording VB/JS pairs, and display
			// text. This field sets no Is...Safe flag.
			Field xfield = new Field("Name", "Form.Name.Text", "form.name.value", "", "", false,
				"", "", false, "", "", "", "", "", "", "", "", "Name");
			xFields.Add(xfield);
			// The number write flag is true here. The tests show that a numeric assignment to such
			// a field writes its number accessor instead of its text.
			xfield = new Field("Age", "Form.Age.Text", "form.age.value", "Form.Age.Value", "form.age.valueAsNumber", true,
				"", "", false, "", "", "", "", "", "", "", "", "Age");
			xfield.IsNumericSafe = true;
			xFields.Add(xfield);
			xfield = new Field("Birthday", "Form.Birthday.Text", "form.birthday.value", "", "", false,
				"Form.Birthday.Value", "form.birthday.valueAsDate", true, "", "", "", "", "", "", "", "", "Birthday");
			xfield.IsDateSafe = true;
			xFields.Add(xfield);
			xfield = new Field("Signature", "Form.Signature.Text", "form.signature.value", "", "", false,
				"", "", false, "Form.Signature.HasInk", "form.signature.hasInk", "", "", "", "", "", "", "Signature");
			xfield.IsInkSafe = true;
			xFields.Add(xfield);
			xfield = new Field("Photo", "Form.Photo.Text", "form.photo.value", "", "", false,
				"", "", false, "", "", "Form.Photo.HasImage", "form.photo.hasImage", "", "", "", "", "Photo");
			xfield.IsImageSafe = true;
			xFields.Add(xfield);
			xfield = new Field("Contract", "Form.Contract.Text", "form.contract.value", "", "", false,
				"", "", false, "", "", "", "", "Form.Contract.HasFile", "form.contract.hasFile", "", "", "Contract");
			xfield.IsFileAttachmentSafe = true;
			xFields.Add(xfield);
			// Display text may differ from the name, and the combos show Display.
			xfield = new Field("VoiceMemo", "Form.VoiceMemo.Text", "form.voiceMemo.value", "", "", false,
				"", "", false, "", "", "", "", "", "", "Form.VoiceMemo.HasRecording", "form.voiceMemo.hasRecording", "Voice memo");
			xfield.IsRecordingSafe = true;
			xFields.Add(xfield);

			Form xform = new Form();
			xform.Text = "ExpBuilder example";
			xform.Width = 840;
			xform.Height = 480;

			ExpBuilder.ExpBuilder xbuilder = new ExpBuilder.ExpBuilder(xFields);
			xbuilder.Dock = DockStyle.Fill;
			// ThenMode is set only when one argument equals exactly "--then". The tests show that
			// in this mode a row offers assignments only.
			xbuilder.ThenMode = Array.IndexOf(args, "--then") >= 0;

			TextBox xtbCode = new TextBox();
			xtbCode.Multiline = true;
			xtbCode.ReadOnly = true;
			xtbCode.ScrollBars = ScrollBars.Vertical;
			xtbCode.Height = 120;
			xtbCode.Dock = DockStyle.Bottom;

			Button xbtnShow = new Button();
			xbtnShow.Text = "Show code";
			xbtnShow.Dock = DockStyle.Bottom;
			// The handler reads the builder on every click, so it reflects the rows as they stand
			// at that moment.
			xbtnShow.Click += delegate(object sender, EventArgs e)
			{
				string strCode = "The expression is incomplete.";
				// An incomplete expression is not converted, and the fixed message is shown in its
				// place.
				if (xbuilder.IsValid())
				{
					Expression xexp = xbuilder.GetExpression();
					// Both converters get the same Expression object, with the VB output first and
					// the JavaScript after it.
					strCode = "VB:\r\n" + new ExpBuilder.VBBuilder().BuildVBForExpression(xexp) +
						"\r\nJavaScript:\r\n" + new ExpBuilder.JSBuilder().BuildJSForExpression(xexp);
				}
				xtbCode.Text = strCode;
				Console.WriteLine(strCode);
			};

			// WinForms docks the last-added control first. So the text box takes the bottom edge,
			// the button sits above it, and the builder fills what is left.
			xform.Controls.Add(xbuilder);
			xform.Controls.Add(xbtnShow);
			xform.Controls.Add(xtbCode);
			// Added once the builder has its docked width, which the row takes.
			xbuilder.AddSubExpPanel(null);
			// Blocks until the window is closed.
			Application.Run(xform);
		}
	}
}

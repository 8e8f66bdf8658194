using System;

namespace TalroVel.MiForms.Validation
{
	/// <summary>
	/// A form field the host offers to the expression builder, with the VB and JavaScript code
	/// that reads (and, where allowed, writes) it in each of its kinds.
	/// </summary>
	[Serializable]
	public class Field
	{
		public string Name;
		public string Display;
		public string StringAccessor;
		public string StringAccessorJS;
		public string NumericAccessor;
		public string NumericAccessorJS;
		public bool WriteNumericAccessor;
		public string DateAccessor;
		public string DateAccessorJS;
		public bool WriteDateAccessor;
		public string InkAccessor;
		public string InkAccessorJS;
		public string ImageAccessor;
		public string ImageAccessorJS;
		public string FileAttachmentAccessor;
		public string FileAttachmentAccessorJS;
		public string RecordingAccessor;
		public string RecordingAccessorJS;

		// Set by the host for each kind of comparison the field supports.
		public bool IsNumericSafe;
		public bool IsDateSafe;
		public bool IsInkSafe;
		public bool IsImageSafe;
		public bool IsFileAttachmentSafe;
		public bool IsRecordingSafe;
		// Pseudo-fields the builder adds itself (Now, Today, the empty string).
		public bool IsInternalField;

		public Field(string strName, string strStringAccessor, string strStringAccessorJS,
			string strNumericAccessor, string strNumericAccessorJS, bool bWriteNumericAccessor,
			string strDateAccessor, string strDateAccessorJS, bool bWriteDateAccessor,
			string strInkAccessor, string strInkAccessorJS, string strImageAccessor, string strImageAccessorJS,
			string strFileAttachmentAccessor, string strFileAttachmentAccessorJS,
			string strRecordingAccessor, string strRecordingAccessorJS, string strDisplay)
		{
			Name = strName;
			StringAccessor = strStringAccessor;
			StringAccessorJS = strStringAccessorJS;
			NumericAccessor = strNumericAccessor;
			NumericAccessorJS = strNumericAccessorJS;
			WriteNumericAccessor = bWriteNumericAccessor;
			DateAccessor = strDateAccessor;
			DateAccessorJS = strDateAccessorJS;
			WriteDateAccessor = bWriteDateAccessor;
			InkAccessor = strInkAccessor;
			InkAccessorJS = strInkAccessorJS;
			ImageAccessor = strImageAccessor;
			ImageAccessorJS = strImageAccessorJS;
			FileAttachmentAccessor = strFileAttachmentAccessor;
			FileAttachmentAccessorJS = strFileAttachmentAccessorJS;
			RecordingAccessor = strRecordingAccessor;
			RecordingAccessorJS = strRecordingAccessorJS;
			Display = strDisplay;
		}

		/// <summary>
		/// The combos show fields by their display text, and typed text is matched against it.
		/// </summary>
		public override string ToString()
		{
			return Display;
		}
	}
}

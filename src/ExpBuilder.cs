using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using TalroVel.MiForms.Validation;
using System.Reflection;
using System.IO;

namespace ExpBuilder
{
	/// <summary>
	/// Control for building an expression out of subexpressions.
	/// </summary>
	public class ExpBuilder : System.Windows.Forms.UserControl
	{
		internal static Image _xDeleteImage;
		internal static Image _xAddImage;
		internal static Image _xUpImage;
		internal static Image _xDownImage;
		internal static Image _xCopyImage;
	
		private bool _bThenMode;

		private static Color _xHoverColor = Color.FromArgb((int)(SystemColors.Control.R * 0.9), (int)(SystemColors.Control.G * 0.9), (int)(SystemColors.Control.B * 0.9));

		public bool ThenMode
		{
			get { return _bThenMode; }
			set { _bThenMode = value; }
		}

		public bool AllowAssignment
		{
			get { return _bAllowAssignment; }
			set { _bAllowAssignment = value; }
		}

		internal static Color HoverColor
		{
			get { return _xHoverColor; }
		}

		private void LoadImages()
		{
			Assembly viewassembly = null;

			if (_xDeleteImage == null)
			{
				if (viewassembly == null) viewassembly = Assembly.GetExecutingAssembly();
				Stream imageStream = viewassembly.GetManifestResourceStream("ExpBuilder.images.delete.png");
				if (imageStream != null)
				{
					_xDeleteImage = new Bitmap(imageStream);
				}
			}

			if (_xAddImage == null)
			{
				if (viewassembly == null) viewassembly = Assembly.GetExecutingAssembly();
				Stream imageStream = viewassembly.GetManifestResourceStream("ExpBuilder.images.add.png");
				if (imageStream != null)
				{
					_xAddImage = new Bitmap(imageStream);
				}
			}

			if (_xUpImage == null)
			{
				if (viewassembly == null) viewassembly = Assembly.GetExecutingAssembly();
				Stream imageStream = viewassembly.GetManifestResourceStream("ExpBuilder.images.arrow_up_blue.png");
				if (imageStream != null)
				{
					_xUpImage = new Bitmap(imageStream);
				}
			}

			if (_xDownImage == null)
			{
				if (viewassembly == null) viewassembly = Assembly.GetExecutingAssembly();
				Stream imageStream = viewassembly.GetManifestResourceStream("ExpBuilder.images.arrow_down_blue.png");
				if (imageStream != null)
				{
					_xDownImage = new Bitmap(imageStream);
				}
			}

			if (_xCopyImage == null)
			{
				if (viewassembly == null) viewassembly = Assembly.GetExecutingAssembly();
				Stream imageStream = viewassembly.GetManifestResourceStream("ExpBuilder.images.copy.png");
				if (imageStream != null)
				{
					_xCopyImage = new Bitmap(imageStream);
				}
			}

		}

		internal static ArrayList FieldList = new ArrayList();
		private ArrayList _xSubExpPanels = new ArrayList();
		private bool _bFreezeScroll;
		private bool _bAllowAssignment = true;

		private Panel _pnSubExps;
		private Panel _pnAddSubExp;
		private Button _btnAddSubExp;
		private ToolTip toolTip1;
		private ContextMenu contextMenu1;
		private System.ComponentModel.IContainer components;

		public ExpBuilder(ArrayList xFieldList)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			LoadImages();

			//check to make sure all of the fields have string accessors
			foreach (Field xField in xFieldList)
			{
				//make sure the field has a name
				if (xField.Name == "")
				{
					throw new InvalidFieldException("Field missing a name", null);
				}
				if(xField.StringAccessor == "")
				{
					throw new InvalidFieldException(xField.Name + " has no string accessor", null);
				}
			}

			FieldList = xFieldList;

			//set up extra images
			_btnAddSubExp.Image = _xAddImage;
			_btnAddSubExp.Enabled = CanHaveMoreSubExps();

			//place the add subexp button
			RepositionAddSubExpButton();
		}

		private void ClearSubExpPanels()
		{
			_pnSubExps.SuspendLayout();

			//destroy any subexp panels that exist
			foreach (SubExpPanel xSubExpPanel in _xSubExpPanels)
			{
				_pnSubExps.Controls.Remove(xSubExpPanel);
				xSubExpPanel.Dispose();
			}
			_pnSubExps.ResumeLayout();
			_xSubExpPanels.Clear();

			//don't allow adding of subexps
			_btnAddSubExp.Enabled = false;
		}

		internal void DeleteSubExpPanel(SubExpPanel xdelpanel)
		{
			this.SuspendLayout();
			_pnSubExps.SuspendLayout();

			//find the panel after the one being deleted
			bool bFound = false;
			SubExpPanel xpanelafter = null;
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				if (bFound)
				{
					//get the first panel after the one being deleted
					if (xpanelafter == null) xpanelafter = xPanel;
					xPanel.Top -= xdelpanel.Height + 1;
				}
				else if (xPanel == xdelpanel)
				{
					bFound = true;
				}
			}
			if (xpanelafter == null) xpanelafter = (SubExpPanel) _xSubExpPanels[0];
			xpanelafter.SetFocus();

			//get rid of the panel
			_xSubExpPanels.Remove(xdelpanel);
			_pnSubExps.Height -= (xdelpanel.Height + 1);
			_pnSubExps.Controls.Remove(xdelpanel);
			xdelpanel.Dispose();

			RepositionAddSubExpButton();
			_btnAddSubExp.Enabled = CanHaveMoreSubExps();

			ResetSubExpCombos();
			xpanelafter.SetFocus();

			this.ResumeLayout();
			_pnSubExps.ResumeLayout();
		}

		private void ResetSubExpCombos()
		{
			//reset comboboxes
			int nCount = 0;
			foreach(SubExpPanel xPanel in _xSubExpPanels)
			{
				if (nCount == 0)
				{
					if(_xSubExpPanels.Count > 1)
						xPanel.ResetCombos(false, false);
					else
						xPanel.ResetCombos(false, true);
						
				}
				else
				{
					xPanel.ResetCombos(true, false);
				}
				nCount++;
			}
		}

		internal void MoveUp(SubExpPanel xactivePanel)
		{
			this.SuspendLayout();
			_pnSubExps.SuspendLayout();

			SubExpPanel xPanelBefore = null;
			int nCount = 0;
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				if (xPanel == xactivePanel)
				{
					// active panel is now here, old panel is now below
					xPanel.Top = xPanelBefore.Top;
					xPanelBefore.Top = xPanel.Bottom + 1;
					break;
				}
				xPanelBefore = xPanel;
				nCount++;
			}
			_xSubExpPanels[nCount - 1] = xactivePanel;
			_xSubExpPanels[nCount] = xPanelBefore;

			//reset comboboxes
			if (nCount == 1)
			{
				xPanelBefore.ResetCombos(true, false);
				xactivePanel.ResetCombos(false, false);
			}

			this.ResumeLayout();		
			_pnSubExps.ResumeLayout();
			ToggleDynamicButtons(null);
		}

		internal void MoveDown(SubExpPanel xactivePanel)
		{
			this.SuspendLayout();
			_pnSubExps.SuspendLayout();

			SubExpPanel xPanelAfter= null;
			int nCount = 0;
			bool bFirst = false;
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				if (bFirst)
				{
					xPanelAfter = xPanel;
					xPanelAfter.Top = xactivePanel.Top;
					xactivePanel.Top = xPanelAfter.Bottom + 1;
					break;
				}
				
				if (xPanel == xactivePanel)
				{
					bFirst = true;
				}
				
				nCount++;
			}
			_xSubExpPanels[nCount - 1] = xPanelAfter;
			_xSubExpPanels[nCount] = xactivePanel;

			//reset comboboxes
			if (nCount == 1)
			{
				xactivePanel.ResetCombos(true, false);
				xPanelAfter.ResetCombos(false, false);
			}

			this.ResumeLayout();		
			_pnSubExps.ResumeLayout();
			ToggleDynamicButtons(null);
		}

		internal void ToggleDynamicButtons(SubExpPanel xactivePanel)
		{
			int nCount = 0;
			bool bHighlight;
			bool bPaste;
			bool bCopy;
			bool bDelete;
			bool bMove;
			bool bUp;
			bool bDown;
			
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				bHighlight = false;
				bDelete = false;
				bMove = false;
				bPaste = false;
				bCopy = false;

				//see if this is the active panel for highlight purposes and default paste/copy/delete
				if (xPanel == xactivePanel)
				{
					bHighlight = true;
					bCopy = true;
					bMove = true;
					bPaste = true;
					if (_xSubExpPanels.Count == 1)
					{
						bDelete = false;
					}
					else
					{
						bDelete = true;
					}
				}
				//only allow paste on the active panel
				else
				{
					bPaste = false;
				}

				//figure out if we turn up or down on
				bUp = (nCount > 0) & bMove;
				bDown = (nCount < (_xSubExpPanels.Count - 1)) & bMove;

				//flip those guys
				xPanel.ShowDynamicButtons(bHighlight, bCopy, bDelete, bMove, bUp, bDown, bPaste);

				nCount++;
			}
		}

		public void AddSubExpPanel(SubExp xsubexp)
		{
			AddSubExpPanel(xsubexp, true);
		}

		internal void AddSubExpPanel(SubExp xsubexp, bool bVisualCleanup)
		{
			//create the sub exp panel
			SubExpPanel xPanel = new SubExpPanel(this, (_xSubExpPanels.Count > 0));

			//If they have disabled assignment, don't allow assignment, otherwise allow it
			xPanel.AllowAssignment = _bAllowAssignment;
			
			//bfreeze prevents the scrollbar from being autoset
			//to the bottom every time a subexp gets added to
			//the form (comes in handy when adding many subexps
			//while you're loading existing subexps)
		
			int nAddTop = 0;
			if (_xSubExpPanels.Count > 0)
			{
				SubExpPanel xOldPanel = (SubExpPanel) _xSubExpPanels[_xSubExpPanels.Count - 1];
				nAddTop = xOldPanel.Bottom + 1;
			}
			xPanel.Location = new Point(0, nAddTop);
			_xSubExpPanels.Add(xPanel);
			xPanel.Width = this.Width;

			//Load panel w/ existing subexp if exists
			if(xsubexp != null)
			{
				xPanel.LoadExpression(xsubexp);
			}
  
			//Add event stuff
			//add control to panel
			_pnSubExps.Controls.Add(xPanel);
			xPanel.SizeChanged += new System.EventHandler(xPanel_SizeChanged);
			xPanel.ExpressionChanged += new System.EventHandler(xPanel_ExpressionChanged);
			if(bVisualCleanup)
			{
				_pnAddSubExp.Top = xPanel.Bottom + 1;
				_pnSubExps.Height = _pnAddSubExp.Bottom;
                _btnAddSubExp.Enabled = false; 
                
                ResetSubExpCombos();
			
				//scroll to the bottom or the windows display spacing doesn't change
				//don't scroll if we're loading existing subexps because
				//it's too slow, and we don't need feedback telling the user
				//that subexps are being added
				if(this.VScroll && !_bFreezeScroll)
				{
					this.AutoScrollPosition = new Point(this.AutoScrollPosition.X, _pnSubExps.Height - this.Height);
				}
			}
		}

		private void RepositionAddSubExpButton()
		{
			int nBottom = 0;
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				nBottom = Math.Max(nBottom, xPanel.Bottom);
			}
			_pnAddSubExp.Top = nBottom + 1;
		}

		#region designer stuff

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._pnSubExps = new System.Windows.Forms.Panel();
			this._pnAddSubExp = new System.Windows.Forms.Panel();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this._miPaste = new System.Windows.Forms.MenuItem();
			this._btnAddSubExp = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this._pnSubExps.SuspendLayout();
			this._pnAddSubExp.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pnSubExps
			// 
			this._pnSubExps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pnSubExps.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this._pnSubExps.Controls.Add(this._pnAddSubExp);
			this._pnSubExps.Location = new System.Drawing.Point(0, 0);
			this._pnSubExps.Name = "_pnSubExps";
			this._pnSubExps.Size = new System.Drawing.Size(660, 280);
			this._pnSubExps.TabIndex = 1;
			// 
			// _pnAddSubExp
			// 
			this._pnAddSubExp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pnAddSubExp.BackColor = System.Drawing.SystemColors.Control;
			this._pnAddSubExp.ContextMenu = this.contextMenu1;
			this._pnAddSubExp.Controls.Add(this._btnAddSubExp);
			this._pnAddSubExp.Location = new System.Drawing.Point(0, 240);
			this._pnAddSubExp.Name = "_pnAddSubExp";
			this._pnAddSubExp.Size = new System.Drawing.Size(660, 40);
			this._pnAddSubExp.TabIndex = 1;
			this._pnAddSubExp.MouseEnter += new System.EventHandler(this._pnAddSubExp_MouseEnter);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this._miPaste});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// _miPaste
			// 
			this._miPaste.Index = 0;
			this._miPaste.Text = "Paste";
			this._miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// _btnAddSubExp
			// 
			this._btnAddSubExp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnAddSubExp.ForeColor = System.Drawing.SystemColors.Control;
			this._btnAddSubExp.Location = new System.Drawing.Point(8, 8);
			this._btnAddSubExp.Name = "_btnAddSubExp";
			this._btnAddSubExp.Size = new System.Drawing.Size(24, 24);
			this._btnAddSubExp.TabIndex = 0;
			this._btnAddSubExp.Text = "...";
			this.toolTip1.SetToolTip(this._btnAddSubExp, "Add subexpression");
			this._btnAddSubExp.Click += new System.EventHandler(this._btnAddSubExp_Click);
			// 
			// ExpBuilder
			// 
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.Controls.Add(this._pnSubExps);
			this.Name = "ExpBuilder";
			this.Size = new System.Drawing.Size(660, 280);
			this._pnSubExps.ResumeLayout(false);
			this._pnAddSubExp.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		//----------------------------------------------------------------

		/// <summary>
		/// Load an expression for the designer to use
		/// </summary>
		public void LoadExpression(Expression xexp)
		{
			//freeze the scroll window so it doesn't rewind
			_bFreezeScroll = true;

			//suspend layout of subexp panel until we're done adding
			_pnSubExps.SuspendLayout();
			ClearSubExpPanels();
			
			foreach (SubExp xSubExp in xexp.SubExps)
			{
				AddSubExpPanel(xSubExp, false);
			}

				if (_xSubExpPanels.Count > 0)
				{
					SubExpPanel xSubExpPanel = (SubExpPanel) _xSubExpPanels[_xSubExpPanels.Count - 1];
					_pnAddSubExp.Top = xSubExpPanel.Bottom + 1;
				}
				else
				{
					RepositionAddSubExpButton();
				}

				//now that we're done adding existing subexps, resume layout and final cleanup
				_pnSubExps.Height = _pnAddSubExp.Bottom;
				ResetSubExpCombos();
				_pnSubExps.ResumeLayout();

				//make sure add sub exp isn't drawing funny
				_btnAddSubExp.Enabled = CanHaveMoreSubExps();
			
				//unfreeze!
				_bFreezeScroll = false;

		}
		//----------------------------------------------------------------

		/// <summary>
		/// Return expression for the other controls to use
		/// </summary>
		public Expression GetExpression()
		{
			Expression xExp = new Expression();

			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				xExp.SubExps.Add(xPanel.GetExpression());
			}
			return xExp;
		}

		//----------------------------------------------------------------

		/// <summary>
		/// Removes any existing subexpressions
		/// </summary>
		public void ClearExpression()
		{
			//drop any existing subexp panels
			ClearSubExpPanels();

			//put the add button in the correct place
			RepositionAddSubExpButton();
			_btnAddSubExp.Enabled = CanHaveMoreSubExps();
		}

		//----------------------------------------------------------------

		/// <summary>
		/// Cell grows/shrinks when subexps are added/removed
		/// </summary>
		private void xPanel_SizeChanged(object sender, System.EventArgs e)
		{
			bool bFound = false;
			int nBottom = 0;
			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				if (bFound)
				{
					xPanel.Top = nBottom + 1;
				}
				nBottom = xPanel.Bottom;
				if (sender == xPanel) bFound = true;
			}
			_pnSubExps.Height = nBottom + _pnAddSubExp.Height;

			//add sub exp button should come after the last panel
			RepositionAddSubExpButton();
		}

		/// <summary>
		/// A new subexpression is needed
		/// </summary>
		private void _btnAddSubExp_Click(object sender, System.EventArgs e)
		{
			AddSubExpPanel(null);
		}


		/// <summary>
		/// Check to see if validate subexps so far, and if comparisonop not set
		/// </summary>	
		internal bool CanHaveMoreSubExps()
		{
			//if there are no subexps, answer is always YES
			if (_xSubExpPanels.Count < 1) return true;

			//check to see if any are invalid
			if(!IsValid()) return false;

			//check comp op of last subexp
			SubExpPanel xPanel = (SubExpPanel) _xSubExpPanels[_xSubExpPanels.Count - 1];
			SubExp xSubExp = xPanel.GetExpression();
			if(xSubExp.CompOp.Comparison == ComparisonEnum.Assignment) 
			{
				return false;
			}
			return true;
		}

		public bool IsValid()
		{
			//need at least one subexp in order to be valid
			if (_xSubExpPanels.Count == 0) return false;

			foreach (SubExpPanel xPanel in _xSubExpPanels)
			{
				if (!xPanel.IsValid()) return false;
			}
			return true;
		}
		

		/// <summary>
		/// Empty if there are no subexps, or if the only subexp is empty
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			if (_xSubExpPanels.Count == 0) return true;
			if (_xSubExpPanels.Count == 1)
			{
				SubExpPanel xPanel = (SubExpPanel)_xSubExpPanels[0];
				if (xPanel.IsEmpty()) return true;
			}
			return false;
		}
		
		private void xPanel_ExpressionChanged(object sender, System.EventArgs e)
		{
			_btnAddSubExp.Enabled = CanHaveMoreSubExps();
		}

		private void _pnAddSubExp_MouseEnter(object sender, System.EventArgs e)
		{
			ToggleDynamicButtons(null);
		}

		/// <summary>
		/// Adds a subexp from the clipboard
		/// </summary>
		private void miPaste_Click(object sender, System.EventArgs e)
		{
			IDataObject iData = Globals.SafeGetClipboardObject();
			if (iData == null) return;
			if (! iData.GetDataPresent("ExpBuilder.SubExp")) return;
			SubExp xSubExp = (SubExp) iData.GetData("ExpBuilder.SubExp");
			if (xSubExp == null) return;
			AddSubExpPanel(xSubExp);
		}

		private MenuItem _miPaste;

		/// <summary>
		/// Before we pop the context menu up, we need to see if the clipboard has a subexp to paste
		/// </summary>
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			IDataObject iData = Globals.SafeGetClipboardObject();
			if (iData == null)
			{
				_miPaste.Enabled = false;
				return;
			}
			if (iData.GetDataPresent("ExpBuilder.SubExp"))
			{
				_miPaste.Enabled = true; 	
				return;
			}
			_miPaste.Enabled = false; 
			return;
		}
	}

	public class InvalidFieldException : Exception
	{
		internal InvalidFieldException() { }

		internal InvalidFieldException(string msg, Exception inner): base(msg, inner) { }

	}
}

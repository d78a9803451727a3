/*
 * Floating menu that switches between a real-point pick mode and an arbitrary-position mode, and
 * picks one AutoCAD object snap by writing the OSMODE system variable. ShowCursorMenu creates the
 * form, shows it modeless and topmost, then hands focus back to AutoCAD. Button clicks go through
 * SetOsmode or SetRealPoint, which update the checkmark, write OSMODE, reposition and fade the
 * form, and refocus AutoCAD. With the dynamic option on, Move keeps the form borderless, collapsed
 * and half-transparent beside the cursor, while mouse enter and leave switch its opacity. Position
 * and the dynamic flag are read from stored settings on load and saved on close.
 */
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.Properties;
using braraVia.StadtCAD;
using System;
using System.ComponentModel;

using System.Windows.Forms;


namespace braraVia.Forms
{
	public class ScPlineFollowMethod : StdModal
	{
		private IContainer components = null;

		/// <summary>
		/// True while the real-point button holds the checkmark. Change it through GetRealPoint so
		/// the two button images stay in step.
		/// </summary>
		private bool _GetRealPoint = false;
		/// <summary>
		/// Holds the last snap value above zero, seeded by ShowCursorMenu. SetOsmode(-1) writes it
		/// back to OSMODE.
		/// </summary>
		private int _Osmode = 0;

		private const double TransparencyValue = 0.5;
		/// <summary>
		/// Client heights. At 60 only the two top buttons show (at y 4 and 30, each 24 high, ending
		/// at 54). At 138 both snap rows and the checkbox at y 114 show as well.
		/// </summary>
		private const int DialogHeightMinimum = 60;
		private const int DialogHeightMaximum = 138;

		/// <summary>
		/// Static, so one image object is shared by every instance of the form.
		/// </summary>
		private static System.Drawing.Image _CheckMark = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoCheckMark);

		private Button pbPoints;
		private Button pbArbitrary;
		private Button pbOsmNone;
		private Button pbOsmEnd;
		private Button pbOsmMid;
		private Button pbOsmPer;
		private Button pbOsmAin;
		private Button pbOsmInt;
		private Button pbOsmNea;
		private Button pbOsmPnt;
		private Button pbOsmIns;
		private Button pbOsmTan;
		private Button pbOsmQua;
		private Button pbOsmCen;
		private ToolTip tpTooltip;
		private CheckBox chbDynamic;

        public bool GetRealPoint
        {
            set
            {
                _GetRealPoint = value;
                // Exactly one of the two top buttons shows the checkmark: pbPoints when true,
                // pbArbitrary when false.
                pbArbitrary.Image = (value == true) ? null : _CheckMark;
                pbPoints.Image = (value == true) ? _CheckMark : null;
            }
            get
            {
                return _GetRealPoint;
            }
        }

        /// <summary>
        /// Only stores the value; OSMODE is not touched until SetOsmode(-1) restores it.
        /// </summary>
        public int Osmode
        {
            set
            {
                _Osmode = value;
            }
            get
            {
                return _Osmode;
            }
        }

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Dispose

        #region Konstruktoren

        /// <summary>
        /// Private, so instances come only from ShowCursorMenu. Icons are assigned after
        /// InitializeComponent because the buttons do not exist before it runs.
        /// </summary>
        private ScPlineFollowMethod()
		{
			InitializeComponent();

			pbOsmNone.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeNone);
			pbOsmEnd.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeEnd);
			pbOsmMid.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeMid);
			pbOsmInt.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeInt);
			pbOsmAin.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeAin);
			pbOsmPer.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodePer);
			pbOsmCen.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeCen);
			pbOsmQua.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeQua);
			pbOsmTan.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeTan);
			pbOsmIns.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeIns);
			pbOsmPnt.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodePnt);
			pbOsmNea.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoOsmodeNea);
		}

        /// <summary>
        /// Uses Show rather than ShowDialog, so the form stays open after this returns while
        /// AutoCAD gets focus back. For example, ShowCursorMenu(false, 33) checks the arbitrary
        /// button, and a later arbitrary click writes 33 to OSMODE.
        /// </summary>
        public static ScPlineFollowMethod ShowCursorMenu(bool doGetRealPoint=false, int nOldOsmode=0)
        {
            ScPlineFollowMethod frmCursorMenu = new ScPlineFollowMethod();
            frmCursorMenu.GetRealPoint = doGetRealPoint;
            frmCursorMenu.Osmode = nOldOsmode;
            frmCursorMenu.TopMost = true;
            frmCursorMenu.Show();

            AcadApp.SetFocusToAutoCAD();

            return frmCursorMenu;
        }

		#endregion Konstruktoren

		#region Buttoninit

		/// <summary>
		/// Buttons auf-/zuklappen
		/// </summary>
		/// <param name="isExpand">true falls aufklappen sonst zuklappen</param>
		private void Expand(bool isExpand)
		{
			// Height and snap-button visibility change together. The checkbox is not hidden, but
			// when collapsed it falls outside the 60-pixel client area.
			ClientSize = new System.Drawing.Size(ClientSize.Width, isExpand == true ? DialogHeightMaximum : DialogHeightMinimum);
			SetVisible(isExpand);
		}

		/// <summary>
		/// Tests a screen point against the form's outer bounds. A point exactly on the right or
		/// bottom edge still counts as inside.
		/// </summary>
		private bool IsOuterDlg(System.Drawing.Point ptScreenPoint)
		{
			return
				ptScreenPoint.X < Location.X ||
				ptScreenPoint.X > Location.X + Size.Width ||
				ptScreenPoint.Y < Location.Y ||
				ptScreenPoint.Y > Location.Y + Size.Height;
		}

		/// <summary>
		/// Does nothing unless the dynamic checkbox is checked. Otherwise it moves the form only
		/// when forced or when the cursor is outside it, placing it 4 pixels right of the cursor
		/// with its bottom 4 pixels above: cursor (500, 400) and height 60 give (504, 336). Fading
		/// and collapsing happen whether or not the form moved.
		/// </summary>
		public void Move(bool doForce=false)
		{
			if (chbDynamic.Checked == true)
			{
				System.Drawing.Point currentScreenPosition;
				string strErr;

				try
				{
                    currentScreenPosition = Cursor.Position;
                    if (doForce == true || IsOuterDlg(currentScreenPosition))
                        this.Location = new System.Drawing.Point(currentScreenPosition.X + 4, currentScreenPosition.Y - Size.Height - 4);

					this.Opacity = TransparencyValue;
					Expand(false);
				}
				catch (System.Exception exception)
				{
					// The exception is caught and not rethrown, so a failed move leaves the menu
					// usable; the message goes no further.
					strErr = exception.Message;
				}
			}
		}

		/// <summary>
		/// Values above zero are remembered, 0 turns snapping off without forgetting the remembered
		/// value, and a negative value restores it. Trace: End (1) stores 1 and sets OSMODE to 1;
		/// None (0) sets 0 but keeps 1; Arbitrary (-1) sets OSMODE back to 1. Every call moves the
		/// checkmark to pbArbitrary.
		/// </summary>
		private void SetOsmode(int nOsnap)
		{
			// Zuletzt gewählte Osnap-Variante merken
			if (nOsnap > 0)
				_Osmode = nOsnap;

			// Checkmark löschen
			if (_GetRealPoint == true)
				GetRealPoint = false;
			// The single flag value replaces OSMODE as a whole, so after each click only the
			// chosen snap is active.
			SysVar.Set("OSMODE", nOsnap >= 0 ? nOsnap : _Osmode);

			Move(true);		// Ausbleichen

			AcadApp.SetFocusToAutoCAD();
		}

		/// <summary>
		/// Turns all snapping off for real-point mode. _Osmode is left unchanged so a later
		/// arbitrary click can restore it.
		/// </summary>
		private void SetRealPoint()
		{
			// Checkmark setzen
			if (_GetRealPoint == false)
				GetRealPoint = true;
			SysVar.Set("OSMODE", 0);

			AcadApp.SetFocusToAutoCAD();

			Move(true);		// Ausbleichen
		}

		private void SetVisible(bool isVis)
		{
			pbOsmNone.Visible = isVis;
			pbOsmEnd.Visible = isVis;
			pbOsmMid.Visible = isVis;
			pbOsmInt.Visible = isVis;
			pbOsmAin.Visible = isVis;
			pbOsmPer.Visible = isVis;
			pbOsmCen.Visible = isVis;
			pbOsmQua.Visible = isVis;
			pbOsmTan.Visible = isVis;
			pbOsmIns.Visible = isVis;
			pbOsmPnt.Visible = isVis;
			pbOsmNea.Visible = isVis;
		}

		#endregion Buttoninit

		#region Component Designer generated code

		/// <summary>
		/// Two mode buttons fill the top, twelve 24-pixel snap buttons sit in two rows of six at y
		/// 58 and 84, and the dynamic checkbox sits at y 114. The initial client size is the
		/// expanded 192 by 138.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pbPoints = new System.Windows.Forms.Button();
            this.pbArbitrary = new System.Windows.Forms.Button();
            this.pbOsmNone = new System.Windows.Forms.Button();
            this.pbOsmEnd = new System.Windows.Forms.Button();
            this.pbOsmMid = new System.Windows.Forms.Button();
            this.pbOsmPer = new System.Windows.Forms.Button();
            this.pbOsmAin = new System.Windows.Forms.Button();
            this.pbOsmInt = new System.Windows.Forms.Button();
            this.pbOsmNea = new System.Windows.Forms.Button();
            this.pbOsmPnt = new System.Windows.Forms.Button();
            this.pbOsmIns = new System.Windows.Forms.Button();
            this.pbOsmTan = new System.Windows.Forms.Button();
            this.pbOsmQua = new System.Windows.Forms.Button();
            this.pbOsmCen = new System.Windows.Forms.Button();
            this.tpTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.chbDynamic = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pbPoints
            // 
            this.pbPoints.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbPoints.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbPoints.Location = new System.Drawing.Point(4, 4);
            this.pbPoints.Name = "pbPoints";
            this.pbPoints.Size = new System.Drawing.Size(184, 24);
            this.pbPoints.TabIndex = 0;
            this.pbPoints.Text = "Punkt auf Polylinie";
            this.pbPoints.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pbPoints.Click += new System.EventHandler(this.pbPoints_Click);
            this.pbPoints.MouseEnter += new System.EventHandler(this.pbPoints_MouseEnter);
            // 
            // pbArbitrary
            // 
            this.pbArbitrary.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbArbitrary.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbArbitrary.Location = new System.Drawing.Point(4, 30);
            this.pbArbitrary.Name = "pbArbitrary";
            this.pbArbitrary.Size = new System.Drawing.Size(184, 24);
            this.pbArbitrary.TabIndex = 1;
            this.pbArbitrary.Text = "Beliebige Position auf Polylinie";
            this.pbArbitrary.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pbArbitrary.Click += new System.EventHandler(this.pbArbitrary_Click);
            this.pbArbitrary.MouseEnter += new System.EventHandler(this.pbArbitrary_MouseEnter);
            // 
            // pbOsmNone
            // 
            this.pbOsmNone.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmNone.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmNone.Location = new System.Drawing.Point(8, 58);
            this.pbOsmNone.Name = "pbOsmNone";
            this.pbOsmNone.Size = new System.Drawing.Size(24, 24);
            this.pbOsmNone.TabIndex = 2;
            this.pbOsmNone.UseVisualStyleBackColor = true;
            this.pbOsmNone.Click += new System.EventHandler(this.pbOsmNone_Click);
            // 
            // pbOsmEnd
            // 
            this.pbOsmEnd.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmEnd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmEnd.Location = new System.Drawing.Point(38, 58);
            this.pbOsmEnd.Name = "pbOsmEnd";
            this.pbOsmEnd.Size = new System.Drawing.Size(24, 24);
            this.pbOsmEnd.TabIndex = 3;
            this.pbOsmEnd.UseVisualStyleBackColor = true;
            this.pbOsmEnd.Click += new System.EventHandler(this.pbOsmEnd_Click);
            // 
            // pbOsmMid
            // 
            this.pbOsmMid.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmMid.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmMid.Location = new System.Drawing.Point(68, 58);
            this.pbOsmMid.Name = "pbOsmMid";
            this.pbOsmMid.Size = new System.Drawing.Size(24, 24);
            this.pbOsmMid.TabIndex = 4;
            this.pbOsmMid.UseVisualStyleBackColor = true;
            this.pbOsmMid.Click += new System.EventHandler(this.pbOsmMid_Click);
            // 
            // pbOsmPer
            // 
            this.pbOsmPer.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmPer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmPer.Location = new System.Drawing.Point(158, 58);
            this.pbOsmPer.Name = "pbOsmPer";
            this.pbOsmPer.Size = new System.Drawing.Size(24, 24);
            this.pbOsmPer.TabIndex = 7;
            this.pbOsmPer.UseVisualStyleBackColor = true;
            this.pbOsmPer.Click += new System.EventHandler(this.pbOsmPer_Click);
            // 
            // pbOsmAin
            // 
            this.pbOsmAin.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmAin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmAin.Location = new System.Drawing.Point(128, 58);
            this.pbOsmAin.Name = "pbOsmAin";
            this.pbOsmAin.Size = new System.Drawing.Size(24, 24);
            this.pbOsmAin.TabIndex = 6;
            this.pbOsmAin.UseVisualStyleBackColor = true;
            this.pbOsmAin.Click += new System.EventHandler(this.pbOsmAin_Click);
            // 
            // pbOsmInt
            // 
            this.pbOsmInt.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmInt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmInt.Location = new System.Drawing.Point(98, 58);
            this.pbOsmInt.Name = "pbOsmInt";
            this.pbOsmInt.Size = new System.Drawing.Size(24, 24);
            this.pbOsmInt.TabIndex = 5;
            this.pbOsmInt.UseVisualStyleBackColor = true;
            this.pbOsmInt.Click += new System.EventHandler(this.pbOsmInt_Click);
            // 
            // pbOsmNea
            // 
            this.pbOsmNea.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmNea.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmNea.Location = new System.Drawing.Point(158, 84);
            this.pbOsmNea.Name = "pbOsmNea";
            this.pbOsmNea.Size = new System.Drawing.Size(24, 24);
            this.pbOsmNea.TabIndex = 13;
            this.pbOsmNea.UseVisualStyleBackColor = true;
            this.pbOsmNea.Click += new System.EventHandler(this.pbOsmNea_Click);
            // 
            // pbOsmPnt
            // 
            this.pbOsmPnt.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmPnt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmPnt.Location = new System.Drawing.Point(128, 84);
            this.pbOsmPnt.Name = "pbOsmPnt";
            this.pbOsmPnt.Size = new System.Drawing.Size(24, 24);
            this.pbOsmPnt.TabIndex = 12;
            this.pbOsmPnt.UseVisualStyleBackColor = true;
            this.pbOsmPnt.Click += new System.EventHandler(this.pbOsmPnt_Click);
            // 
            // pbOsmIns
            // 
            this.pbOsmIns.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmIns.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmIns.Location = new System.Drawing.Point(98, 84);
            this.pbOsmIns.Name = "pbOsmIns";
            this.pbOsmIns.Size = new System.Drawing.Size(24, 24);
            this.pbOsmIns.TabIndex = 11;
            this.pbOsmIns.UseVisualStyleBackColor = true;
            this.pbOsmIns.Click += new System.EventHandler(this.pbOsmIns_Click);
            // 
            // pbOsmTan
            // 
            this.pbOsmTan.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmTan.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmTan.Location = new System.Drawing.Point(68, 84);
            this.pbOsmTan.Name = "pbOsmTan";
            this.pbOsmTan.Size = new System.Drawing.Size(24, 24);
            this.pbOsmTan.TabIndex = 10;
            this.pbOsmTan.UseVisualStyleBackColor = true;
            this.pbOsmTan.Click += new System.EventHandler(this.pbOsmTan_Click);
            // 
            // pbOsmQua
            // 
            this.pbOsmQua.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmQua.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmQua.Location = new System.Drawing.Point(38, 84);
            this.pbOsmQua.Name = "pbOsmQua";
            this.pbOsmQua.Size = new System.Drawing.Size(24, 24);
            this.pbOsmQua.TabIndex = 9;
            this.pbOsmQua.UseVisualStyleBackColor = true;
            this.pbOsmQua.Click += new System.EventHandler(this.pbOsmQua_Click);
            // 
            // pbOsmCen
            // 
            this.pbOsmCen.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.pbOsmCen.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pbOsmCen.Location = new System.Drawing.Point(8, 84);
            this.pbOsmCen.Name = "pbOsmCen";
            this.pbOsmCen.Size = new System.Drawing.Size(24, 24);
            this.pbOsmCen.TabIndex = 8;
            this.pbOsmCen.UseVisualStyleBackColor = true;
            this.pbOsmCen.Click += new System.EventHandler(this.pbOsmCen_Click);
            // 
            // chbDynamic
            // 
            this.chbDynamic.AutoSize = true;
            this.chbDynamic.Location = new System.Drawing.Point(4, 114);
            this.chbDynamic.Name = "chbDynamic";
            this.chbDynamic.Size = new System.Drawing.Size(175, 17);
            this.chbDynamic.TabIndex = 14;
            this.chbDynamic.Text = "Menü am Fadenkreuz führen";
            this.chbDynamic.UseVisualStyleBackColor = true;
            this.chbDynamic.CheckedChanged += new System.EventHandler(this.ScPlineFollowMethod_CheckedChanged);
            // 
            // ScPlineFollowMethod
            // 
            this.AcceptButton = null;
            this.CancelButton = null;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(192, 138);
            this.ControlBox = false;
            this.Controls.Add(this.chbDynamic);
            this.Controls.Add(this.pbOsmNea);
            this.Controls.Add(this.pbOsmPnt);
            this.Controls.Add(this.pbOsmIns);
            this.Controls.Add(this.pbOsmTan);
            this.Controls.Add(this.pbOsmQua);
            this.Controls.Add(this.pbOsmCen);
            this.Controls.Add(this.pbOsmPer);
            this.Controls.Add(this.pbOsmAin);
            this.Controls.Add(this.pbOsmInt);
            this.Controls.Add(this.pbOsmMid);
            this.Controls.Add(this.pbOsmEnd);
            this.Controls.Add(this.pbOsmNone);
            this.Controls.Add(this.pbArbitrary);
            this.Controls.Add(this.pbPoints);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ScPlineFollowMethod";
            this.Text = "Art der Punktwahl";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ScPlineFollowMethod_OnClosed);
            this.Load += new System.EventHandler(this.ScPlineFollowMethod_Load);
            this.MouseEnter += new System.EventHandler(this.ScPlineFollowMethod_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.ScPlineFollowMethod_MouseLeave);
            this.Controls.SetChildIndex(this.pbPoints, 0);
            this.Controls.SetChildIndex(this.pbArbitrary, 0);
            this.Controls.SetChildIndex(this.pbOsmNone, 0);
            this.Controls.SetChildIndex(this.pbOsmEnd, 0);
            this.Controls.SetChildIndex(this.pbOsmMid, 0);
            this.Controls.SetChildIndex(this.pbOsmInt, 0);
            this.Controls.SetChildIndex(this.pbOsmAin, 0);
            this.Controls.SetChildIndex(this.pbOsmPer, 0);
            this.Controls.SetChildIndex(this.pbOsmCen, 0);
            this.Controls.SetChildIndex(this.pbOsmQua, 0);
            this.Controls.SetChildIndex(this.pbOsmTan, 0);
            this.Controls.SetChildIndex(this.pbOsmIns, 0);
            this.Controls.SetChildIndex(this.pbOsmPnt, 0);
            this.Controls.SetChildIndex(this.pbOsmNea, 0);
            this.Controls.SetChildIndex(this.chbDynamic, 0);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion Component Designer generated code

		/// <summary>
		/// Restores each saved coordinate only when the stored value is an int; a coordinate that
		/// is missing or too large falls back to 100. With a 1920-pixel primary screen and a
		/// 200-pixel form, a saved X of 1800 is rejected because it is not below 1720. Only an
		/// upper bound is checked, and Y is tested against the expanded height.
		/// </summary>
		private void ScPlineFollowMethod_Load(object sender, EventArgs e)
		{
			bool doMoving = false;
			int newPosX = 100, newPosY = 100;

			// letzte Position restaurieren
			int myValue = 0;
			object oRegValue = null;

			oRegValue = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowPosX");
			if (oRegValue != null && oRegValue.GetType() == typeof(int))
			{
				myValue = braraVia.Common.Convert.ToInt(oRegValue);
				if (myValue < SystemInformation.PrimaryMonitorSize.Width - Width)
					newPosX = myValue;
			}
			oRegValue = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowPosY");
			if (oRegValue != null && oRegValue.GetType() == typeof(int))
			{
				myValue = braraVia.Common.Convert.ToInt(oRegValue);
				if (myValue < SystemInformation.PrimaryMonitorSize.Height - DialogHeightMaximum)
					newPosY = myValue;
			}

			Location = new System.Drawing.Point(newPosX, newPosY);

			// Sichtbarkeit des Dialoges
			oRegValue = ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowDynamicDialog");
			if (oRegValue != null && oRegValue.GetType() == typeof(int))
				doMoving = braraVia.Common.Convert.ToInt(oRegValue) == 1;
			// Setting Checked raises CheckedChanged when the value changes. A stored flag of 1
			// therefore makes the form borderless, collapsed and placed at the cursor right away.
			chbDynamic.Checked = doMoving;

			// Tooltip
			tpTooltip.SetToolTip(this.pbOsmNone, "Kein Objektfang");
			tpTooltip.SetToolTip(this.pbOsmEnd, "Objektfang Endpunkt");
			tpTooltip.SetToolTip(this.pbOsmMid, "Objektfang Mittelpunkt");
			tpTooltip.SetToolTip(this.pbOsmInt, "Objektfang Schnittpunkt");
			tpTooltip.SetToolTip(this.pbOsmAin, "Objektfang Angenommener Schnittpunkt");
			tpTooltip.SetToolTip(this.pbOsmPer, "Objektfang Lot");
			tpTooltip.SetToolTip(this.pbOsmCen, "Objektfang Zentrum");
			tpTooltip.SetToolTip(this.pbOsmQua, "Objektfang Quadrant");
			tpTooltip.SetToolTip(this.pbOsmTan, "Objektfang Tangential");
			tpTooltip.SetToolTip(this.pbOsmIns, "Objektfang Basispunkt");
			tpTooltip.SetToolTip(this.pbOsmPnt, "Objektfang Punkt");
			tpTooltip.SetToolTip(this.pbOsmNea, "Objektfang Nächster");
		}

		/// <summary>
		/// Writes the flag as 1 or 0 and the coordinates as ints, matching the int type checks in
		/// the load handler.
		/// </summary>
		private void ScPlineFollowMethod_OnClosed(object sender, FormClosedEventArgs e)
		{
			// letzte Position speichern
			ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowDynamicDialog", chbDynamic.Checked == true ? 1 : 0);
			ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowPosX", Location.X);
			ScProduct.ScSubKeyValueSet("DrawLeadPolygon", "PlineFollowPosY", Location.Y);
		}

		private void ScPlineFollowMethod_MouseEnter(object sender, EventArgs e)
		{
			if (Opacity < 1.0)
				Opacity = 1.0;
			Focus();
		}

		/// <summary>
		/// The form's MouseLeave also fires when the pointer moves onto a child button. The bounds
		/// check keeps the form opaque until the cursor has really left it.
		/// </summary>
		private void ScPlineFollowMethod_MouseLeave(object sender, EventArgs e)
		{
			if (IsOuterDlg(Cursor.Position) == true)
			{
				if (Opacity == 1.0)
					Opacity = TransparencyValue;
				AcadApp.SetFocusToAutoCAD();
			}
		}

		/// <summary>
		/// Unchecking restores the border and full opacity but does not re-expand; the snap rows
		/// stay hidden until pbArbitrary is hovered.
		/// </summary>
		private void ScPlineFollowMethod_CheckedChanged(object sender, EventArgs e)
		{
			if (chbDynamic.Checked == true)
			{
				this.FormBorderStyle = FormBorderStyle.None;
				Expand(false);
				Move(true);
			}
			else
			{
				this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				if (Opacity < 1.0)
					Opacity = 1.0;
			}
		}

		private void pbPoints_Click(object sender, EventArgs e)
		{
			SetRealPoint();
			Move(true);    // Ausbleichen

			AcadApp.SetFocusToAutoCAD();
		}

		private void pbArbitrary_Click(object sender, EventArgs e)
		{
			// -1 restores the remembered snap mode instead of turning snapping off.
			SetOsmode(-1);
			Move(true);    // Ausbleichen

			AcadApp.SetFocusToAutoCAD();
		}

		private void pbOsmNone_Click(object sender, EventArgs e)
		{
			SetOsmode(0);
		}

		private void pbOsmEnd_Click(object sender, EventArgs e)
		{
			// Each snap button passes a single OSMODE bit value; the tooltips set in the load
			// handler name the mode for each button.
			SetOsmode(1);
		}

		private void pbOsmMid_Click(object sender, EventArgs e)
		{
			SetOsmode(2);
		}

		private void pbOsmInt_Click(object sender, EventArgs e)
		{
			SetOsmode(32);
		}

		private void pbOsmAin_Click(object sender, EventArgs e)
		{
			SetOsmode(2048);
		}

		private void pbOsmPer_Click(object sender, EventArgs e)
		{
			SetOsmode(128);
		}

		private void pbOsmCen_Click(object sender, EventArgs e)
		{
			SetOsmode(4);
		}

		private void pbOsmQua_Click(object sender, EventArgs e)
		{
			SetOsmode(16);
		}

		private void pbOsmTan_Click(object sender, EventArgs e)
		{
			SetOsmode(256);
		}

		private void pbOsmIns_Click(object sender, EventArgs e)
		{
			SetOsmode(64);
		}

		private void pbOsmPnt_Click(object sender, EventArgs e)
		{
			SetOsmode(8);
		}

		private void pbOsmNea_Click(object sender, EventArgs e)
		{
			SetOsmode(512);
		}

		private void pbPoints_MouseEnter(object sender, EventArgs e)
		{
			// Paired with pbArbitrary_MouseEnter: hovering this button collapses the snap rows,
			// and hovering that one expands them.
			Expand(false);
		}

		private void pbArbitrary_MouseEnter(object sender, EventArgs e)
		{
			Expand(true);
		}
	}
}

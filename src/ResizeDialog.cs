/*
 * Lets a user pick a new image width, height and resolution, with sizes in pixels, inches,
 * centimeters or points and resolution in pixels per inch or per centimeter. The constructor fills
 * the boxes from the original size. Key-press filters, key-up handlers and Validating handlers
 * then check the text as it is typed, and the two combo handlers rewrite the text whenever a unit
 * is switched. Two fields, _DimUnit and _ResUnit, record which units the text is currently in, and
 * every size conversion passes through inches. After the dialog closes, callers read PixelWidth,
 * PixelHeight and NewResolution, which convert the text back to pixels and pixels per inch.
 */
namespace App {
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Windows.Forms;

    public class ResizeDialog : Form {
        private Button btnCancel;
        private Button btnOk;
        private GroupBox grpBox1;
        private TextBox txtResolution;
        private TextBox txtHeight;
        private TextBox txtWidth;
        private ComboBox cmbResolution;
        private ComboBox cmbUnit;
        private Label lblResolution;
        private Label lblHeight;
        private Label lblWidth;
        private Label lblUnit;
        private CheckBox chkAspect;

        /// <summary>
        /// Dimension Unit
        /// </summary>
        private enum DimensionUnit {
            Pixel,
            Inch,
            Centimeter,
            Point
        }

        /// <summary>
        /// Unit the width and height text is currently written in. It changes only after
        /// OnUnitChanged has rewritten both boxes, so a failed conversion leaves it matching the
        /// text.
        /// </summary>
        private DimensionUnit _DimUnit;
        /// <summary>
        /// Unit of the resolution text. It is compared by string literal against the two combo
        /// items, so those literals and the strings added in the constructor must stay identical.
        /// </summary>
        private string _ResUnit = null;
        private const float CmPerInch= 2.54f;      //2.54 cm/inch
        private const float InchPerCm= 0.393701f;  //0.393701 inch/cm
        private const float InchPerPoint= 0.013888889f;   //0.013888889 inch/point
        /// <summary>
        /// Despite the trailing note, every assignment stores width divided by height. The key-up
        /// handlers divide or multiply by it to keep the other box in step.
        /// </summary>
        private float _Ratio = 1.0f;        //image height/width ratio

        private const float PointPerInch= 72.0f;       //72.0 point/inch
        private const float PointPerCm= 28.346457f;  //28.346457 point/cm
        private const float CmPerPoint= 0.0352778f;  //0.0352778 cm/point

        /// <summary>
        /// Size limits are in pixels only. Validation converts typed values to pixels first, and
        /// OnUnitChanged turns these limits into the tooltip range for other units.
        /// </summary>
        private const float MinPixels= 4.0f;
        private const float MaxPixels= 30000.0f;    //max width or height allowed in pixel

        private const float MinResolution= 1.0f;
        private const float MaxResolution= 3000.0f;   //max resolution allowed in pixel/inch 

        private System.Windows.Forms.ToolTip MyToolTip = new ToolTip();


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The Container is created after InitializeComponent and holds the tooltip, so Dispose
        /// releases it. Because the division is done in float, a zero orgHeight gives an infinite
        /// or NaN ratio rather than an exception.
        /// </summary>
        public ResizeDialog(int orgWidth, int orgHeight, float fOrgres) {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            components = new System.ComponentModel.Container();
            components.Add(MyToolTip);

            //Initialize combo box data
            cmbUnit.Items.Add(DimensionUnit.Pixel);
            cmbUnit.Items.Add(DimensionUnit.Inch);
            cmbUnit.Items.Add(DimensionUnit.Centimeter);
            cmbUnit.Items.Add(DimensionUnit.Point);
            // Setting SelectedItem from code does not raise SelectionChangeCommitted, so _DimUnit
            // must be set by hand to match.
            cmbUnit.SelectedItem = DimensionUnit.Pixel;
            _DimUnit = DimensionUnit.Pixel;

            cmbResolution.Items.AddRange(new Object[] {"pixels/inch", "pixels/cm"});
            cmbResolution.SelectedIndex = 0;
            _ResUnit = "pixels/inch";

            MyToolTip.SetToolTip(this.txtWidth,"Range: [" + MinPixels + " to " + MaxPixels + " ]");
            MyToolTip.SetToolTip(this.txtHeight,"Range: [" + MinPixels + " to " + MaxPixels + " ]");
            MyToolTip.SetToolTip(this.txtResolution, "Range: [" + MinResolution + " to " + MaxResolution + " ]");

            //Initialize tools
            _Ratio=(float)orgWidth/orgHeight;

            // These assignments replace the designer's placeholder text. Values are always shown
            // in pixels and pixels per inch at first, matching the initial unit fields.
            txtWidth.Text=orgWidth.ToString();
            txtHeight.Text=orgHeight.ToString();
            txtResolution.Text=fOrgres.ToString();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.grpBox1 = new System.Windows.Forms.GroupBox();
            this.chkAspect = new System.Windows.Forms.CheckBox();
            this.txtResolution = new System.Windows.Forms.TextBox();
            this.txtHeight = new System.Windows.Forms.TextBox();
            this.txtWidth = new System.Windows.Forms.TextBox();
            this.cmbResolution = new System.Windows.Forms.ComboBox();
            this.cmbUnit = new System.Windows.Forms.ComboBox();
            this.lblResolution = new System.Windows.Forms.Label();
            this.lblHeight = new System.Windows.Forms.Label();
            this.lblWidth = new System.Windows.Forms.Label();
            this.lblUnit = new System.Windows.Forms.Label();
            this.grpBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(304, 41);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOk.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOk.Location = new System.Drawing.Point(304, 9);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(64, 24);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "Ok";
            // 
            // grpBox1
            // 
            this.grpBox1.Controls.Add(this.chkAspect);
            this.grpBox1.Controls.Add(this.txtResolution);
            this.grpBox1.Controls.Add(this.txtHeight);
            this.grpBox1.Controls.Add(this.txtWidth);
            this.grpBox1.Controls.Add(this.cmbResolution);
            this.grpBox1.Controls.Add(this.cmbUnit);
            this.grpBox1.Controls.Add(this.lblResolution);
            this.grpBox1.Controls.Add(this.lblHeight);
            this.grpBox1.Controls.Add(this.lblWidth);
            this.grpBox1.Controls.Add(this.lblUnit);
            this.grpBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpBox1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.grpBox1.Location = new System.Drawing.Point(8, 0);
            this.grpBox1.Name = "grpBox1";
            this.grpBox1.Size = new System.Drawing.Size(280, 216);
            this.grpBox1.TabIndex = 11;
            this.grpBox1.TabStop = false;
            this.grpBox1.Text = "Image Size";
            // 
            // chkAspect
            // 
            this.chkAspect.Checked = true;
            this.chkAspect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAspect.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkAspect.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkAspect.Location = new System.Drawing.Point(16, 176);
            this.chkAspect.Name = "chkAspect";
            this.chkAspect.Size = new System.Drawing.Size(160, 24);
            this.chkAspect.TabIndex = 8;
            this.chkAspect.Text = "Maintain aspect ratio";
            this.chkAspect.CheckedChanged += new System.EventHandler(this.OnAspectCheckedChanged);
            // 
            // txtResolution
            // 
            this.txtResolution.AutoSize = false;
            this.txtResolution.Location = new System.Drawing.Point(83, 128);
            this.txtResolution.Name = "txtResolution";
            this.txtResolution.Size = new System.Drawing.Size(77, 24);
            this.txtResolution.TabIndex = 6;
            this.txtResolution.Text = "72";
            this.txtResolution.WordWrap = false;
            this.txtResolution.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnResolutionKeyPress);
            this.txtResolution.Validating += new System.ComponentModel.CancelEventHandler(this.OnResolutionValidating);
            // 
            // txtHeight
            // 
            this.txtHeight.AutoSize = false;
            this.txtHeight.Location = new System.Drawing.Point(83, 96);
            this.txtHeight.Name = "txtHeight";
            this.txtHeight.Size = new System.Drawing.Size(77, 24);
            this.txtHeight.TabIndex = 5;
            this.txtHeight.Text = "768";
            this.txtHeight.WordWrap = false;
            this.txtHeight.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnHeightKeyPress);
            this.txtHeight.Validating += new System.ComponentModel.CancelEventHandler(this.OnHeightValidating);
            this.txtHeight.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnHeightKeyUp);
            // 
            // txtWidth
            // 
            this.txtWidth.AutoSize = false;
            this.txtWidth.Location = new System.Drawing.Point(83, 64);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(77, 24);
            this.txtWidth.TabIndex = 4;
            this.txtWidth.Text = "1024";
            this.txtWidth.WordWrap = false;
            this.txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnWidthKeyPress);
            this.txtWidth.Validating += new System.ComponentModel.CancelEventHandler(this.OnWidthValidating);
            this.txtWidth.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnWidthKeyUp);
            // 
            // cmbResolution
            // 
            this.cmbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbResolution.Location = new System.Drawing.Point(168, 128);
            this.cmbResolution.Name = "cmbResolution";
            this.cmbResolution.Size = new System.Drawing.Size(101, 24);
            this.cmbResolution.TabIndex = 7;
            this.cmbResolution.SelectionChangeCommitted += new System.EventHandler(this.OnResolutionUnitChanged);
            // 
            // cmbUnit
            // 
            this.cmbUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbUnit.Location = new System.Drawing.Point(83, 24);
            this.cmbUnit.Name = "cmbUnit";
            this.cmbUnit.Size = new System.Drawing.Size(93, 24);
            this.cmbUnit.TabIndex = 3;
            this.cmbUnit.SelectionChangeCommitted += new System.EventHandler(this.OnUnitChanged);
            // 
            // lblResolution
            // 
            this.lblResolution.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblResolution.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblResolution.Location = new System.Drawing.Point(8, 131);
            this.lblResolution.Name = "lblResolution";
            this.lblResolution.Size = new System.Drawing.Size(72, 24);
            this.lblResolution.TabIndex = 3;
            this.lblResolution.Text = "Resolution:";
            // 
            // lblHeight
            // 
            this.lblHeight.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblHeight.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblHeight.Location = new System.Drawing.Point(33, 99);
            this.lblHeight.Name = "lblHeight";
            this.lblHeight.Size = new System.Drawing.Size(47, 24);
            this.lblHeight.TabIndex = 2;
            this.lblHeight.Text = "Height:";
            // 
            // lblWidth
            // 
            this.lblWidth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblWidth.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblWidth.Location = new System.Drawing.Point(39, 68);
            this.lblWidth.Name = "lblWidth";
            this.lblWidth.Size = new System.Drawing.Size(43, 24);
            this.lblWidth.TabIndex = 1;
            this.lblWidth.Text = "Width:";
            // 
            // lblUnit
            // 
            this.lblUnit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblUnit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblUnit.Location = new System.Drawing.Point(49, 28);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(32, 24);
            this.lblUnit.TabIndex = 0;
            this.lblUnit.Text = "Unit:";
            // 
            // FormResize
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(386, 225);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.grpBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormResize";
            this.ShowInTaskbar = false;
            this.Text = "Resize";
            this.grpBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Digits and backspace (char 8) always pass. A '.' passes only while the size unit is not
        /// Pixel, and anything else is swallowed by setting Handled. The decimal point in this
        /// resolution box therefore depends on _DimUnit, not on the resolution unit.
        /// </summary>
        private void OnResolutionKeyPress(object sender, KeyPressEventArgs e) {
            char c=e.KeyChar;
            if ((Char.IsDigit(c)==false) && (c!=(char)8)) {
                if ((c!='.') || (_DimUnit==DimensionUnit.Pixel))
                    e.Handled=true;
            }
        }

        private void OnHeightKeyPress(object sender, KeyPressEventArgs e) {
            char c=e.KeyChar;
            if ((Char.IsDigit(c)==false) && (c!=(char)8)) {
                if ((c!='.') || (_DimUnit==DimensionUnit.Pixel))
                    e.Handled=true;
            }
        }

        private void OnWidthKeyPress(object sender, KeyPressEventArgs e) {
            char c=e.KeyChar;
            if ((Char.IsDigit(c)==false) && (c!=(char)8)) {
                if ((c!='.') || (_DimUnit==DimensionUnit.Pixel))
                    e.Handled=true;
            }
        }
    
        /// <summary>
        /// Reads both sizes and the resolution, converts the sizes from the old unit to inches and
        /// then to the new unit, writes them back, and updates the range tooltips. Example at 72
        /// pixels/inch: 1024 px to Inch gives 1024/72 = 14.222. Switching on to Centimeter gives
        /// 14.2222 × 2.54 = 36.124, with a tooltip range of 0.141 to 1058.333.
        /// </summary>
        private void OnUnitChanged(object sender, System.EventArgs e) {
            float nWidth=0;         // width before checking extra digit
            float nHeight=0;        // height before checking extra digit
            float nResolution=0;
            float nMaxDimensionConv = 0;
            float nMinDimensionConv = 0;   
            // The old unit comes from the field, while the new one comes from the combo, which has
            // already moved to the user's choice.
            DimensionUnit nUnitOld = _DimUnit;
            string strResUnitOld = null;

            try {
                nWidth = RoundToThreeDecimals(float.Parse(txtWidth.Text));
                nHeight = RoundToThreeDecimals(float.Parse(txtHeight.Text));
                strResUnitOld = (string)cmbResolution.SelectedItem;
                DimensionUnit nUnitNew = (DimensionUnit)cmbUnit.SelectedItem;

                // The resolution unit is taken from the combo here rather than from _ResUnit. A
                // pixels/cm figure is scaled by 2.54 so that the steps below always work in pixels
                // per inch.
                if (strResUnitOld == "pixels/inch")
                    nResolution = RoundToThreeDecimals(float.Parse(txtResolution.Text));
                else if (strResUnitOld == "pixels/cm")
                    nResolution = RoundToThreeDecimals(float.Parse(txtResolution.Text)) * CmPerInch;
                else
                    throw new Exception("Invalid resolution unit");                

                //Convert whatever it was into inches
                if (nUnitOld == DimensionUnit.Pixel) {
                    // Pixels divided by pixels per inch gives inches. A zero resolution makes this
                    // infinite, not an exception.
                    nWidth = nWidth / nResolution;
                    nHeight = nHeight / nResolution;
                } else if (nUnitOld == DimensionUnit.Inch) {
                    //do nothing
                } else if (nUnitOld == DimensionUnit.Centimeter) {
                    nWidth = nWidth * InchPerCm;    //converted to inches
                    nHeight = nHeight * InchPerCm;
                } else if (nUnitOld == DimensionUnit.Point) {
                    nWidth = nWidth * InchPerPoint; //converted to inches
                    nHeight = nHeight * InchPerPoint;
                } else
                    throw new Exception("Invalid dimention unit");

                //Convert inches into the new unit (if any) and move the decimal back, if any
                if (nUnitNew == DimensionUnit.Pixel) {
                    // Returning to pixels multiplies the inch value back by the resolution. The
                    // fixed pixel limits apply again.
                    nWidth = nWidth * nResolution;
                    nHeight = nHeight * nResolution;

                    MyToolTip.SetToolTip(this.txtWidth,"Range: [" + MinPixels + " to " + MaxPixels + "]");
                    MyToolTip.SetToolTip(this.txtHeight,"Range: [" + MinPixels + " to " + MaxPixels + "]");
                } else if (nUnitNew == DimensionUnit.Inch) {
                    // The pixel limits are expressed in inches for the tooltip, e.g. 4/72 = 0.056
                    // and 30000/72 = 416.667 at 72 pixels/inch.
                    nMinDimensionConv = RoundToThreeDecimals(MinPixels/nResolution); //pixel minimum to inch conversion
                    nMaxDimensionConv = RoundToThreeDecimals(MaxPixels/nResolution);//pixel maximum to inch conversion

                    MyToolTip.SetToolTip(this.txtWidth,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                    MyToolTip.SetToolTip(this.txtHeight,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                //nothing to do here, converted to inches earlier
                } else if (nUnitNew == DimensionUnit.Centimeter) {
                    nWidth = nWidth * CmPerInch;    //convert to cm
                    nHeight = nHeight * CmPerInch;  //convert to cm

                    nMinDimensionConv = RoundToThreeDecimals(MinPixels/nResolution*CmPerInch); //pixel minimum to cm conversion
                    nMaxDimensionConv = RoundToThreeDecimals(MaxPixels/nResolution*CmPerInch);//pixel maximum to cm conversion

                    MyToolTip.SetToolTip(this.txtWidth,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                    MyToolTip.SetToolTip(this.txtHeight,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                } else if (nUnitNew == DimensionUnit.Point) {
                    nWidth = nWidth * PointPerInch;    //convert to points
                    nHeight = nHeight * PointPerInch;  //convert to points

                    nMinDimensionConv = RoundToThreeDecimals(MinPixels/nResolution*PointPerInch); //pixel minimum to point conversion
                    nMaxDimensionConv = RoundToThreeDecimals(MaxPixels/nResolution*PointPerInch);//pixel maximum to point conversion

                    MyToolTip.SetToolTip(this.txtWidth,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                    MyToolTip.SetToolTip(this.txtHeight,"Range: [" + nMinDimensionConv + " to " + nMaxDimensionConv + "]");
                } else
                    throw new Exception("Invalid dimention unit");

                // convert to last entered unit, else to the nearest integer
                if (nUnitNew != DimensionUnit.Pixel) {
                    // Non-pixel units keep three decimals. Pixels are rounded to whole numbers,
                    // since the key-press filters block '.' in pixel mode.
                    txtWidth.Text = RoundToThreeDecimals(nWidth).ToString();
                    txtHeight.Text = RoundToThreeDecimals(nHeight).ToString();
                } else {
                    txtWidth.Text = ((int)(Math.Round(nWidth))).ToString();
                    txtHeight.Text = ((int)(Math.Round(nHeight))).ToString();
                }

                // The ratio is recomputed from the rounded text just written, so later key-up
                // updates use what is displayed.
                _DimUnit=nUnitNew;

                /* verify this after new values come in */
                // need this to verify new width and height
                _Ratio = float.Parse(txtWidth.Text) / float.Parse(txtHeight.Text);
            } catch(Exception ex) {
                // Code-set selections do not raise SelectionChangeCommitted, so this puts the
                // combo back on the unit of the text without re-entering the handler.
                cmbUnit.SelectedItem=_DimUnit;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Setting Cancel keeps focus in the box until the value converts to between 4 and 30000
        /// pixels. The Cancel button has CausesValidation off, so it still closes the dialog. A
        /// conversion failure inside ConvertDimToPixel returns 0, which fails the range check.
        /// </summary>
        private void OnWidthValidating(object sender, System.ComponentModel.CancelEventArgs e) {
            /* Values must be in pixel before assigning to width */
            try {
                float nWidth = RoundToThreeDecimals(float.Parse(txtWidth.Text));
                nWidth = ConvertDimToPixel(nWidth);

                // Text that cannot be parsed never reaches this check. float.Parse throws, and
                // that exception's message is shown instead.
                if (nWidth<MinPixels || nWidth>MaxPixels)
                    throw new System.Exception("Ivalid Range");
            } catch (System.Exception ex) {
                MessageBox.Show(ex.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Error);
                txtWidth.Select(0, txtWidth.Text.Length);
                e.Cancel=true;
            }
        }

        private void OnHeightValidating(object sender, System.ComponentModel.CancelEventArgs e) {
            /* Values must be in pixel before assigning */
            try {
                // Same rules as the width check: parse, convert to pixels, then reject anything
                // outside the pixel limits.
                float fHeight=RoundToThreeDecimals(float.Parse(txtHeight.Text));
                fHeight=ConvertDimToPixel(fHeight);                

                if (fHeight<MinPixels || fHeight>MaxPixels)
                    throw new System.Exception("Invalid Range");
            } catch (System.Exception ex) {
                MessageBox.Show(ex.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Error);
                txtHeight.Select(0, txtHeight.Text.Length);
                e.Cancel=true;
            }
        }

        /// <summary>
        /// Checks the resolution against limits that depend on the current resolution unit. If
        /// _ResUnit matches neither literal, nothing is checked.
        /// </summary>
        private void OnResolutionValidating (object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                float nRes = RoundToThreeDecimals(float.Parse(txtResolution.Text));
                
                if (_ResUnit == "pixels/inch") {
                    if (nRes < MinResolution || nRes > MaxResolution)
                        throw new System.Exception("Range: [" + MinResolution + " to " + MaxResolution + " ]");
                } else if (_ResUnit == "pixels/cm") {
                    // In pixels/cm mode the bounds are these two rounded figures rather than the
                    // pixels/inch constants.
                    float nMaxRes = RoundToThreeDecimals(1181.1029f);    //1181.1029 pixels/cm equivalent in pixels/inch
                    float nMinRes = RoundToThreeDecimals(InchPerCm); //0.393701 pixels/cm equivalent in pixels/inch
                    if (nRes < nMinRes || nRes > nMaxRes)
                        throw new Exception("Range: [" + nMinRes + " to " + nMaxRes + " ]");
                }
            } catch (System.Exception ex) {
                MessageBox.Show(ex.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Error);
                txtResolution.Select(0, txtResolution.Text.Length);
                e.Cancel=true;
            }
        }

        /// <summary>
        /// Rescales the resolution text when its unit changes and keeps _ResUnit in step. Example:
        /// 72 pixels/inch becomes 72 × 0.393701 = 28.346 pixels/cm, and switching back gives 28.346
        /// × 2.54 = 71.999. Picking the unit already in use skips both branches and only re-rounds
        /// the text.
        /// </summary>
        private void OnResolutionUnitChanged(object sender, System.EventArgs e) {
            try {
                string strUnitNew = (string)cmbResolution.SelectedItem;
                float nResNew = RoundToThreeDecimals(float.Parse(txtResolution.Text));

                if (_ResUnit == "pixels/inch" && strUnitNew == "pixels/cm") {
                    //multiply by 1inch/2.54cm
                    nResNew = nResNew * InchPerCm;  //change unit to pixels/cm

                    float nMaxRes = RoundToThreeDecimals(1181.1029f);    //1181.1029 pixels/cm equivalent in pixels/inch
                    float nMinRes = RoundToThreeDecimals(InchPerCm); //0.393701 pixels/cm equivalent in pixels/inch
                    MyToolTip.SetToolTip(this.txtResolution,"Range: [" + nMinRes + " to " + nMaxRes + "]");
                } else if (_ResUnit == "pixels/cm" && strUnitNew == "pixels/inch") {
                    //convert number to inch res before verifying new res conversion can be too high
                    nResNew = RoundToThreeDecimals(nResNew * CmPerInch);

                    // Only the pixels/inch direction is range-checked here. A failure restores the
                    // combo in the catch, leaving both the text and _ResUnit unchanged.
                    if (nResNew < MinResolution || nResNew > MaxResolution)
                        throw new System.Exception("Resolution out of range");

                    MyToolTip.SetToolTip(this.txtResolution,"Range: [" + MinResolution + " to " + MaxResolution + "]");
                }

                txtResolution.Text= RoundToThreeDecimals(nResNew).ToString(); 
                _ResUnit=strUnitNew;
            } catch(System.Exception ex) {
                // A code-set selection does not raise SelectionChangeCommitted, so restoring the
                // old unit does not re-enter this handler.
                cmbResolution.SelectedItem=_ResUnit;
                MessageBox.Show(ex.Message);
            }
        }

        /* can't be higher/lower than allowed pixel */
        /* final result in pixels */
        private float ConvertDimToPixel(float nDimension) {
            // Converts a size in the current unit to whole pixels, using the resolution text
            // converted to pixels per inch. Example: 10 cm at 72 pixels/inch gives round(10 ×
            // 0.393701 × 72) = round(283.46) = 283. Any exception, including an unparseable
            // resolution, yields 0.
            try {
                float nResolution = RoundToThreeDecimals(float.Parse(txtResolution.Text));
                if (_ResUnit == "pixels/inch") {
                    //do nothing
                } else if (_ResUnit == "pixels/cm") {
                    nResolution = RoundToThreeDecimals(nResolution * CmPerInch); //convert to inch resolution
                } else
                    throw new System.Exception("Invalid resolution unit");

                // Pixel values pass through unrounded. The other units are rounded to the nearest
                // whole pixel.
                if (_DimUnit == DimensionUnit.Pixel) {
                    //do nothing, already in pixels
                } else if (_DimUnit == DimensionUnit.Inch) {
                    nDimension = (float)System.Math.Round(nDimension * nResolution);
                } else if (_DimUnit == DimensionUnit.Centimeter) {
                    nDimension = (float)System.Math.Round(nDimension * InchPerCm * nResolution);
                } else if (_DimUnit == DimensionUnit.Point) {
                    nDimension = (float)System.Math.Round(nDimension * InchPerPoint * nResolution);
                } else
                    throw new Exception("Invalid dimention unit");
                return nDimension;
            } catch {
                return 0;
            }
        }

        private float RoundToThreeDecimals(float value) {
            // Scales by 1000, rounds, then scales back, e.g. 1.23456 → 1234.56 → 1235 → 1.235.
            // Math.Round by default sends exact halves to the even neighbour.
            return (float)System.Math.Round(value*1000.0f)/1000.0f;
        }

        private void OnAspectCheckedChanged(object sender, System.EventArgs e) {
            // Resets the ratio to the current text whenever the box is toggled, so re-checking it
            // locks in the proportions shown now.
            _Ratio=float.Parse(txtWidth.Text)/float.Parse(txtHeight.Text);
        }

        /// <summary>
        /// With the ratio locked, each key-up recomputes height as width / ratio. At 1024 × 768
        /// (ratio 1.3333), typing 800 gives 600. Otherwise the ratio follows the two boxes.
        /// </summary>
        private void OnWidthKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            try {
                if (chkAspect.Checked==true) {
                    float f=RoundToThreeDecimals(float.Parse(txtWidth.Text) / _Ratio);
                    DimensionUnit dimUnit=(DimensionUnit)cmbUnit.SelectedItem;
                    if (dimUnit==DimensionUnit.Pixel) {
                        txtHeight.Text=((int)(Math.Round(f))).ToString();
                    } else {
                        txtHeight.Text=f.ToString();
                    }
                } else {
                    try {
                        _Ratio=float.Parse(txtWidth.Text)/float.Parse(txtHeight.Text);
                    } catch {
                        // When the ratio cannot be computed while unlocked, this handler clears
                        // its own box.
                        txtWidth.Text="";
                    }
                }
            } catch {
                // Unparseable width text, such as an empty box, clears the height box.
                txtHeight.Text="";
            }
        }

        /// <summary>
        /// Mirror of OnWidthKeyUp: width becomes height × ratio when locked. Otherwise the ratio is
        /// refreshed, and parse failures clear a box.
        /// </summary>
        private void OnHeightKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            try {
                if (chkAspect.Checked==true) {
                    float f=RoundToThreeDecimals(float.Parse(txtHeight.Text) * _Ratio);
                    DimensionUnit dimUnit=(DimensionUnit)cmbUnit.SelectedItem;
                    if (dimUnit==DimensionUnit.Pixel) {
                        txtWidth.Text=((int)(Math.Round(f))).ToString();
                    } else {
                        txtWidth.Text=f.ToString();
                    }
                } else {
                    try {
                        _Ratio=float.Parse(txtWidth.Text)/float.Parse(txtHeight.Text);
                    } catch {
                        txtHeight.Text="";
                    }
                }
            } catch {
                txtWidth.Text="";
            }
        }

        #region Getter functions
        public int PixelWidth {
            // The value is cast to int after ConvertDimToPixel. In pixel mode the value is not
            // rounded, so any fraction is truncated. Text that fails to parse throws here, not
            // inside the conversion.
            get { return (int)ConvertDimToPixel(float.Parse(txtWidth.Text)); }
        }

        public int PixelHeight {
            get { return (int)ConvertDimToPixel(float.Parse(txtHeight.Text)); }
        }

        /// <summary>
        /// Always returns pixels per inch as a whole number. A pixels/cm value is scaled by 2.54
        /// first, so 28.346 becomes round(71.999) = 72.
        /// </summary>
        public float	NewResolution {
            get {
                float nRes = RoundToThreeDecimals(float.Parse(txtResolution.Text));
                if (_ResUnit == "pixels/inch") return (float)System.Math.Round(nRes);
                else if (_ResUnit == "pixels/cm") return (float)System.Math.Round(nRes*CmPerInch);
                else throw new Exception("Invalid resolution unit");
            }
        }
        #endregion
    }
}

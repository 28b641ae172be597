/*
 * Runs an HSL color-balance dialog for a bitmap. The constructor fits a scaled copy of the image
 * into the preview box and shrinks the form to match. Each change to the hue, saturation or
 * luminosity controls redraws the preview through ImageProcessor.ColorBalanceHSV. Track bars and
 * up-down boxes mirror each other, and the up-down ValueChanged event is the single path that
 * stores the values, which the caller reads through the getters.
 */
namespace App 
{
 using System;
 using System.Drawing;
 using System.ComponentModel;
 using System.Windows.Forms;
 using System.Drawing.Imaging;

 public class ColorBalanceForm : System.Windows.Forms.Form
 {
  private System.Windows.Forms.Button btnCancel;
  private System.Windows.Forms.Button btnOK;
  private System.Windows.Forms.PictureBox picboxAfter;
  private System.Windows.Forms.Label lblLuminosity;
  private System.Windows.Forms.Label lblSaturation;
  private System.Windows.Forms.Label lblHue;
  private System.Windows.Forms.NumericUpDown updnHue;
  private System.Windows.Forms.TrackBar trckHue;
  private System.Windows.Forms.NumericUpDown updnLuminosity;
  private System.Windows.Forms.TrackBar trckLuminosity;
  private System.Windows.Forms.NumericUpDown updnSaturation;
  private System.Windows.Forms.TrackBar trckSaturation;

  /// <summary>
  /// Scaled working copy that every preview is rebuilt from, while BMPafter is the adjusted copy
  /// shown in the picture box.
  /// </summary>
  private System.Drawing.Bitmap BMPimage = null;
  private System.Drawing.Bitmap BMPafter = null;
  /// <summary>
  /// The caller's bitmap, kept only as a reference and not disposed by this form.
  /// </summary>
  private System.Drawing.Bitmap BMPbefore = null;

  /// <summary>
  /// Last values read from the up-down boxes, in the track bars' -100..100 range, where 0 means no
  /// change.
  /// </summary>
  int hue = 0;
  int saturation = 0;
  int luminosity = 0;

  /// <summary> 
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.Container components = null;

  public ColorBalanceForm(System.Drawing.Bitmap BMP)
  {
   InitializeComponent();

   this.SuspendLayout();
   int prev_picbox_height=picboxAfter.Height;
   BMPbefore=BMP;
   int new_picbox_height=0;
   int new_picbox_width=0;
   // Fits the longer side to the box and scales the other by the aspect ratio, so an 800x600 image
   // in a box 420 wide becomes 420x315.
   if (BMP.Width >= BMP.Height)
   {//рисунок горизонтально расположен, больше в ширину, меньше в высоту
    new_picbox_width=picboxAfter.ClientSize.Width;
    new_picbox_height=(int)Math.Round(new_picbox_width*((float)BMP.Height/BMP.Width));
   }
   else
   {//рисунок вертикально расположен, больше в высоту, меньше в ширину
    new_picbox_height=picboxAfter.ClientSize.Height;
    new_picbox_width=(int)Math.Round(new_picbox_height*((float)BMP.Width/BMP.Height));
   }
   picboxAfter.ClientSize=new Size(new_picbox_width,new_picbox_height);
   BMPimage=new Bitmap(BMP,new_picbox_width,new_picbox_height);
   BMPafter=new Bitmap(BMP,new_picbox_width,new_picbox_height);
   picboxAfter.Image=BMPafter;
   // The box shrinks only in height for landscape images, so the form loses that freed height; for
   // portrait images the difference is 0.
   int height_difference=prev_picbox_height-picboxAfter.Height;
   this.SetClientSizeCore(this.ClientSize.Width, 
                    this.ClientSize.Height - height_difference);
   this.ResumeLayout();

  }
  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
   if( disposing )
   {
    if (components != null) 
    {
     components.Dispose();
    }
    // BMPbefore is left alone because the caller owns it.
    if (BMPimage != null)
     BMPimage.Dispose();
    if (BMPafter != null)
     BMPafter.Dispose();
   }
   base.Dispose( disposing );
  }
        


  protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
  {
   base.OnPaint(e);
   Pen pen=new Pen(SystemColors.ControlText);
   pen.EndCap=System.Drawing.Drawing2D.LineCap.ArrowAnchor;
   pen.Width=5;
   // x is each track bar's horizontal middle, which marks value 0 on the -100..100 range, and each
   // arrow ends one pixel above its bar.
   int x=trckHue.Width/2+trckHue.Location.X;
   e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
   e.Graphics.DrawLine(pen,x,trckHue.Location.Y-12,x,trckHue.Location.Y-1);
   e.Graphics.DrawLine(pen,x,trckSaturation.Location.Y-12,x,trckSaturation.Location.Y-1);
   e.Graphics.DrawLine(pen,x,trckLuminosity.Location.Y-12,x,trckLuminosity.Location.Y-1);
   pen.Dispose();
  }   


        

  private void trckLuminosity_Scroll(object sender, System.EventArgs e)
  {
   // Setting the up-down raises its ValueChanged, so AnyValueChanged does the actual update.
   updnLuminosity.Value=trckLuminosity.Value;
  }


  private void trckSaturation_Scroll(object sender, System.EventArgs e)
  {
   updnSaturation.Value=trckSaturation.Value;
  }


  private void trckHue_Scroll(object sender, System.EventArgs e)
  {
   updnHue.Value=trckHue.Value;
  }


  private void AnyValueChanged(object sender, System.EventArgs e)
  {
   hue=(int)updnHue.Value;
   saturation=(int)updnSaturation.Value;
   luminosity=(int)updnLuminosity.Value;
   trckHue.Value=hue;
   trckSaturation.Value=saturation;
   trckLuminosity.Value=luminosity;

   // Detaches the image before disposing it so the picture box never paints a disposed bitmap, and
   // each preview starts from BMPimage so adjustments do not stack.
   picboxAfter.Image=null;
   if (BMPafter != null)
	   BMPafter.Dispose();
   BMPafter=new Bitmap(BMPimage);
   ImageProcessor.ColorBalanceHSV(BMPafter,hue,saturation,luminosity);
   picboxAfter.Image=BMPafter;
  }



  /// <summary>
  /// Returns 0 if the hue was never changed.
  /// </summary>
  public int GetHue()
  {
   return hue;
  }
  public int GetSaturation()
  {
   return saturation;
  }
  public int GetLuminosity()
  {
   return luminosity;
  }
  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   this.lblLuminosity = new System.Windows.Forms.Label();
   this.lblSaturation = new System.Windows.Forms.Label();
   this.lblHue = new System.Windows.Forms.Label();
   this.updnHue = new System.Windows.Forms.NumericUpDown();
   this.trckHue = new System.Windows.Forms.TrackBar();
   this.btnCancel = new System.Windows.Forms.Button();
   this.btnOK = new System.Windows.Forms.Button();
   this.updnLuminosity = new System.Windows.Forms.NumericUpDown();
   this.trckLuminosity = new System.Windows.Forms.TrackBar();
   this.updnSaturation = new System.Windows.Forms.NumericUpDown();
   this.trckSaturation = new System.Windows.Forms.TrackBar();
   this.picboxAfter = new System.Windows.Forms.PictureBox();
   ((System.ComponentModel.ISupportInitialize)(this.updnHue)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckHue)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.updnLuminosity)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckLuminosity)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.updnSaturation)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckSaturation)).BeginInit();
   this.SuspendLayout();
   // 
   // lblLuminosity
   // 
   this.lblLuminosity.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.lblLuminosity.AutoSize = true;
   this.lblLuminosity.Location = new System.Drawing.Point(16, 519);
   this.lblLuminosity.Name = "lblLuminosity";
   this.lblLuminosity.Size = new System.Drawing.Size(58, 16);
   this.lblLuminosity.TabIndex = 41;
   this.lblLuminosity.Text = "Luminosity";
   // 
   // lblSaturation
   // 
   this.lblSaturation.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.lblSaturation.AutoSize = true;
   this.lblSaturation.Location = new System.Drawing.Point(16, 479);
   this.lblSaturation.Name = "lblSaturation";
   this.lblSaturation.Size = new System.Drawing.Size(56, 16);
   this.lblSaturation.TabIndex = 40;
   this.lblSaturation.Text = "Saturation";
   // 
   // lblHue
   // 
   this.lblHue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.lblHue.AutoSize = true;
   this.lblHue.Location = new System.Drawing.Point(16, 439);
   this.lblHue.Name = "lblHue";
   this.lblHue.Size = new System.Drawing.Size(25, 16);
   this.lblHue.TabIndex = 39;
   this.lblHue.Text = "Hue";
   // 
   // updnHue
   // 
   this.updnHue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.updnHue.Location = new System.Drawing.Point(384, 448);
   this.updnHue.Minimum = new System.Decimal(new int[] {
									   100,
									   0,
									   0,
									   -2147483648});
   this.updnHue.Name = "updnHue";
   this.updnHue.Size = new System.Drawing.Size(48, 20);
   this.updnHue.TabIndex = 37;
   this.updnHue.ValueChanged += new System.EventHandler(this.AnyValueChanged);
   // 
   // trckHue
   // 
   this.trckHue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.trckHue.AutoSize = false;
   this.trckHue.Location = new System.Drawing.Point(2, 448);
   this.trckHue.Maximum = 100;
   this.trckHue.Minimum = -100;
   this.trckHue.Name = "trckHue";
   this.trckHue.Size = new System.Drawing.Size(384, 24);
   this.trckHue.TabIndex = 36;
   this.trckHue.TickStyle = System.Windows.Forms.TickStyle.None;
   this.trckHue.Scroll += new System.EventHandler(this.trckHue_Scroll);
   // 
   // btnCancel
   // 
   this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
   this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
   this.btnCancel.Location = new System.Drawing.Point(280, 562);
   this.btnCancel.Name = "btnCancel";
   this.btnCancel.TabIndex = 35;
   this.btnCancel.Text = "Cancel";
   // 
   // btnOK
   // 
   this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
   this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
   this.btnOK.Location = new System.Drawing.Point(360, 562);
   this.btnOK.Name = "btnOK";
   this.btnOK.TabIndex = 34;
   this.btnOK.Text = "OK";
   // 
   // updnLuminosity
   // 
   this.updnLuminosity.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.updnLuminosity.Location = new System.Drawing.Point(384, 528);
   this.updnLuminosity.Minimum = new System.Decimal(new int[] {
										 100,
										 0,
										 0,
										 -2147483648});
   this.updnLuminosity.Name = "updnLuminosity";
   this.updnLuminosity.Size = new System.Drawing.Size(48, 20);
   this.updnLuminosity.TabIndex = 32;
   this.updnLuminosity.ValueChanged += new System.EventHandler(this.AnyValueChanged);
   // 
   // trckLuminosity
   // 
   this.trckLuminosity.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.trckLuminosity.AutoSize = false;
   this.trckLuminosity.Location = new System.Drawing.Point(2, 528);
   this.trckLuminosity.Maximum = 100;
   this.trckLuminosity.Minimum = -100;
   this.trckLuminosity.Name = "trckLuminosity";
   this.trckLuminosity.Size = new System.Drawing.Size(384, 24);
   this.trckLuminosity.TabIndex = 31;
   this.trckLuminosity.TickStyle = System.Windows.Forms.TickStyle.None;
   this.trckLuminosity.Scroll += new System.EventHandler(this.trckLuminosity_Scroll);
   // 
   // updnSaturation
   // 
   this.updnSaturation.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.updnSaturation.Location = new System.Drawing.Point(384, 488);
   this.updnSaturation.Minimum = new System.Decimal(new int[] {
									    100,
									    0,
									    0,
									    -2147483648});
   this.updnSaturation.Name = "updnSaturation";
   this.updnSaturation.Size = new System.Drawing.Size(48, 20);
   this.updnSaturation.TabIndex = 29;
   this.updnSaturation.ValueChanged += new System.EventHandler(this.AnyValueChanged);
   // 
   // trckSaturation
   // 
   this.trckSaturation.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
   this.trckSaturation.AutoSize = false;
   this.trckSaturation.Location = new System.Drawing.Point(2, 488);
   this.trckSaturation.Maximum = 100;
   this.trckSaturation.Minimum = -100;
   this.trckSaturation.Name = "trckSaturation";
   this.trckSaturation.Size = new System.Drawing.Size(384, 24);
   this.trckSaturation.TabIndex = 28;
   this.trckSaturation.TickStyle = System.Windows.Forms.TickStyle.None;
   this.trckSaturation.Scroll += new System.EventHandler(this.trckSaturation_Scroll);
   // 
   // picboxAfter
   // 
   this.picboxAfter.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
   this.picboxAfter.Location = new System.Drawing.Point(8, 8);
   this.picboxAfter.Name = "picboxAfter";
   this.picboxAfter.Size = new System.Drawing.Size(424, 424);
   this.picboxAfter.TabIndex = 27;
   this.picboxAfter.TabStop = false;
   // 
   // ColorBalanceHSV
   // 
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.BackColor = System.Drawing.SystemColors.ControlLight;
   this.ClientSize = new System.Drawing.Size(442, 593);
   this.Controls.Add(this.lblLuminosity);
   this.Controls.Add(this.lblSaturation);
   this.Controls.Add(this.lblHue);
   this.Controls.Add(this.updnHue);
   this.Controls.Add(this.trckHue);
   this.Controls.Add(this.btnCancel);
   this.Controls.Add(this.btnOK);
   this.Controls.Add(this.updnLuminosity);
   this.Controls.Add(this.trckLuminosity);
   this.Controls.Add(this.updnSaturation);
   this.Controls.Add(this.trckSaturation);
   this.Controls.Add(this.picboxAfter);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "ColorBalanceHSV";
   this.ShowInTaskbar = false;
   this.Text = "(Hue Saturation Luminosity) Color Balance";
   ((System.ComponentModel.ISupportInitialize)(this.updnHue)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckHue)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.updnLuminosity)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckLuminosity)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.updnSaturation)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.trckSaturation)).EndInit();
   this.ResumeLayout(false);

  }
  #endregion
 }
}

/*
 * xUnit tests that drive the three dialogs without showing them, finding child controls by name
 * and setting their values. Handlers that only a user's action would raise are invoked through
 * reflection, and the checks then read the dialogs' public results and the text they leave in
 * their boxes. One test depends on a handler that shows a message box, which a timer closes so the
 * test does not block.
 */
namespace App.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    public class FormTests
    {
        [Fact]
        public void TiffSaveOptionsFollowTheRadioButtons()
        {
            using (TiffSaveOptionsForm form = new TiffSaveOptionsForm())
            {
                // LZW is the form's default before any radio button is touched.
                Assert.Equal(EncoderValue.CompressionLZW, form.Compression);
                ((RadioButton)form.Controls.Find("radioNone", true)[0]).Checked = true;
                Assert.Equal(EncoderValue.CompressionNone, form.Compression);
            }
        }

        [Fact]
        public void ResizeDialogConvertsUnitsAndKeepsAspect()
        {
            // 1024x768 at 72 dpi makes the unit conversions come out as whole ratios.
            using (ResizeDialog dialog = new ResizeDialog(1024, 768, 72))
            {
                Assert.Equal(1024, dialog.PixelWidth);
                Assert.Equal(768, dialog.PixelHeight);
                Assert.Equal(72, dialog.NewResolution);

                Find<ComboBox>(dialog, "cmbUnit").SelectedIndex = 1;
                Raise(dialog, "OnUnitChanged");
                // Unit index 1 divides pixels by the resolution: 1024 / 72 = 14.2222 and 768 / 72
                // = 10.6667, shown to three places, while PixelWidth stays 1024.
                Assert.Equal("14.222", Find<TextBox>(dialog, "txtWidth").Text);
                Assert.Equal("10.667", Find<TextBox>(dialog, "txtHeight").Text);
                Assert.Equal(1024, dialog.PixelWidth);

                Find<ComboBox>(dialog, "cmbUnit").SelectedIndex = 0;
                Raise(dialog, "OnUnitChanged");
                Find<TextBox>(dialog, "txtWidth").Text = "800";
                Raise(dialog, "OnWidthKeyUp");
                // Aspect is kept from the original size: 800 × 768 / 1024 = 600.
                Assert.Equal("600", Find<TextBox>(dialog, "txtHeight").Text);
                Assert.Equal(600, dialog.PixelHeight);

                // A failed conversion puts the combo back on the unit of the text, so rounding
                // stays in pixels.
                Find<TextBox>(dialog, "txtWidth").Text = "";
                Find<ComboBox>(dialog, "cmbUnit").SelectedIndex = 1;
                // The empty width makes the conversion fail, which shows a message box, so the
                // handler is raised through the helper that closes it.
                RaiseAndCloseMessage(dialog, "OnUnitChanged");
                Assert.Equal(0, Find<ComboBox>(dialog, "cmbUnit").SelectedIndex);
                Find<TextBox>(dialog, "txtWidth").Text = "801";
                Raise(dialog, "OnWidthKeyUp");
                // 801 × 768 / 1024 = 600.75, and the text shows 601, so the height is rounded to
                // the nearest pixel.
                Assert.Equal("601", Find<TextBox>(dialog, "txtHeight").Text);
            }
        }

        [Fact]
        public void ColorBalancePreviewFollowsLuminosity()
        {
            Bitmap red = TestImages.Filled(8, 6, PixelFormat.Format32bppArgb, Color.Red);
            using (ColorBalanceForm form = new ColorBalanceForm(red))
            {
                // Luminosity 100 shifts luminance by the whole scale, so every pixel clamps to the
                // top and the preview should be white, with a small allowance for rounding.
                Find<NumericUpDown>(form, "updnLuminosity").Value = 100;
                Assert.Equal(100, form.GetLuminosity());
                Bitmap preview = (Bitmap)Find<PictureBox>(form, "picboxAfter").Image;
                // Sampling every seventh pixel checks across the preview whatever size the form
                // gives it.
                for (int y = 0; y < preview.Height; y += 7)
                {
                    for (int x = 0; x < preview.Width; x += 7)
                    {
                        Color pixel = preview.GetPixel(x, y);
                        Assert.True(pixel.R >= 250 && pixel.G >= 250 && pixel.B >= 250, pixel.ToString());
                    }
                }
            }
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Invokes a handler that only a user's action raises, as the form wires it.
        /// </summary>
        private static void Raise(Form form, string handler)
        {
            // The handler gets the form as sender and null event arguments, matching the usual
            // event handler signature.
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { form, null });
        }

        /// <summary>
        /// Raises a handler that shows a message box, and closes the box once it is up.
        /// </summary>
        private static void RaiseAndCloseMessage(Form form, string handler)
        {
            // A Windows Forms timer ticks through the message loop, which the modal message box
            // keeps running while Raise is blocked; disposing the timer afterwards stops further
            // ticks.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The first open form other than the tested one is closed, and the loop stops
                    // after it.
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open != form)
                        {
                            open.Close();
                            break;
                        }
                    }
                };
                // The timer must start before Raise, because Raise does not return until the box
                // is closed.
                timer.Start();
                Raise(form, handler);
            }
        }
    }
}

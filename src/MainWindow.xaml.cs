/*
 * Drives a photo-effects window. It loads a photo and keeps a working copy capped at 800x600, plus
 * fourteen 48-pixel thumbnails, and redraws the preview whenever the filter, the border checkbox
 * or the rotate button changes. The chosen filter, the border flag, the rotation and the server
 * picture id sit in shared fields that ApplyFilter and the upload code read, so saves and uploads
 * rebuild the image from the file on disk with the same rotation and filter. Saving, posting to
 * Facebook, Twitter or Flickr, and emailing run on background workers, and each post first checks
 * its token with a blocking web request. Workers report 0 or 100 through ReportProgress, and
 * UI-thread handlers end the busy state that StartProgress began by calling StopProgress.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using AForge;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Drawing;
using System.ComponentModel;
using System.Net;

using System.Collections.Specialized;
using System.IO;

namespace Talrerex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The number of each value is also sent to the web service as the f parameter of every
        /// post and email URL, so renumbering changes what the server receives. ApplyFilter returns
        /// the input bitmap untouched for None.
        /// </summary>
        private enum Filter
        {
            None = 0,
            Bubblegum = 1,
            Delhi = 2,
            Earth = 3,
            Evening = 4,
            Lumina = 5,
            Matrix = 6,
            OldTV = 7,
            Paris = 8,
            Rome = 9,
            Rounded = 10,
            Vintage = 11,
            KeyHole=12,
            Haze=13
        }

        /// <summary>
        /// Per-install id that Window_Loaded_1 reads from the registry or creates. It goes into the
        /// guid parameter of every web service request and into the authentication page addresses.
        /// </summary>
        private string UserGuid = null;

        /// <summary>
        /// Message sent with every post. txtMessage_TextChanged overwrites it whenever the message
        /// box text changes, including when ShowPostMessageBox fills in its default text, so this
        /// initial value is replaced before any post.
        /// </summary>
        private string PostMessage = "Here is a pic i have enhanced with Talrerex";
        /// <summary>
        /// Title sent only with Flickr posts. LoadPhoto sets it to the file name without extension,
        /// the Facebook and Twitter message boxes clear it, and txtTitle_TextChanged copies each
        /// non-empty title into it.
        /// </summary>
        private string FlickrTitle = "";
        /// <summary>
        /// Full path of the loaded photo. Saving and uploading reload the image from this path at a
        /// larger size instead of using the capped working copy.
        /// </summary>
        private string LoadedImage;
        /// <summary>
        /// Link to the posted item, set by the SetFBURL, SetTwitterURL or SetFlickrURL parsers.
        /// StopProgress shows the hyperlink only when this is non-empty, so the save, post and
        /// email actions clear it before they start.
        /// </summary>
        private string StatusURL = "";
        /// <summary>
        /// Text for the status hyperlink. StopProgress replaces the link text only when this is
        /// non-empty.
        /// </summary>
        private string URLText = "";

        /// <summary>
        /// Working copy of the loaded photo, capped to 800x600 by LoadPhoto, used for the on-screen
        /// preview and the thumbnails. It is null until a photo loads, and the effect click
        /// handlers check for that before rendering.
        /// </summary>
        private System.Drawing.Bitmap OriginalBitmap = null;
        /// <summary>
        /// Filter that the one-argument ApplyFilter uses. It holds the on-screen choice, but the
        /// three-argument overload also overwrites it, and LoadPhoto calls that overload for each
        /// thumbnail.
        /// </summary>
        private Filter SelectedFilter = Filter.None;
        /// <summary>
        /// Whether filters that support it add their border or rounded corners. It follows
        /// chkAddBorder through the Checked and Unchecked handlers.
        /// </summary>
        private bool AddBorder = true;
        
        /// <summary>
        /// Clockwise rotation in degrees: 0, 90, 180 or 270. LoadPhoto takes it from the EXIF
        /// orientation and the rotate button adds 90 with wraparound. GetBitmapSource applies it to
        /// every preview, and the save and upload paths rotate the image by it before filtering.
        /// </summary>
        private int Rotate = 0;
        /// <summary>
        /// Server-side id of the last uploaded picture. 0 means the next post must upload the image
        /// file. Any other value means the server already holds it, so only form values are sent.
        /// Loading a photo, rotating it and every call to ApplyFilter set it back to 0.
        /// </summary>
        private int PicID = 0;
        /// <summary>
        /// Target of the last share button: 1 Facebook, 2 Twitter, 3 Flickr. ShowPostMessageBox
        /// sets up the message box for it and btnPostMessage_Click dispatches on it. While it is 0,
        /// the post button does nothing.
        /// </summary>
        private int PostWebsite=0;
        /// <summary>
        /// Counters that the Twitter and Flickr auth checks raise on each call and send as the s
        /// parameter, so no two checks in one run use the same URL.
        /// </summary>
        private int TwitterSession = 0;
        private int FlickrSession = 0;

        /// <summary>
        /// Five workers run the save, the three posts and the email off the UI thread. No
        /// completion handler is attached: each one reports its outcome through ReportProgress, 0
        /// for failure and 100 for success, and the matching ProgressChanged handler ends the busy
        /// state on the UI thread.
        /// </summary>
        private BackgroundWorker bwSave = new BackgroundWorker();
        private BackgroundWorker bwFacebook = new BackgroundWorker();
        private BackgroundWorker bwTwitter = new BackgroundWorker();

        /// <summary>
        /// One-shot timer that hides the status label and link after its interval. StopProgress
        /// starts it; StartProgress and its own tick stop it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private BackgroundWorker bwEmailWorker = new BackgroundWorker();
        private BackgroundWorker bwFlickr = new BackgroundWorker();
        /// <summary>
        /// Natural width of the effects panel, measured once when the window loads.
        /// SetScrollerWidth compares it with the window width to decide whether scroll arrows are
        /// needed.
        /// </summary>
        private double EffectsWidth;
        /// <summary>
        /// Width of the effects list that does not fit in the scroller. The arrow handlers use it
        /// as the largest single scroll step.
        /// </summary>
        private double HiddenWidth;

        /// <summary>
        /// Count of successful operations in this window's lifetime. StopProgress opens the
        /// DialogWindow only when the count reaches 1.
        /// </summary>
        private int Session = 0;

        public MainWindow()
        {
            InitializeComponent();

            // Progress reporting must be enabled, because every worker signals success or failure
            // only by calling ReportProgress; without it those calls throw.
            this.bwSave.DoWork += new DoWorkEventHandler(bwSave_DoWork);
            this.bwSave.ProgressChanged += new ProgressChangedEventHandler(bwSave_ProgressChanged);
            this.bwSave.WorkerReportsProgress = true;

            this.bwFacebook.DoWork += new DoWorkEventHandler(bwFacebook_DoWork);
            this.bwFacebook.ProgressChanged += new ProgressChangedEventHandler(bwFacebook_ProgressChanged);
            this.bwFacebook.WorkerReportsProgress = true;

            this.bwTwitter.DoWork += new DoWorkEventHandler(bwTwitter_DoWork);
            this.bwTwitter.ProgressChanged += new ProgressChangedEventHandler(bwTwitter_ProgressChanged);
            this.bwTwitter.WorkerReportsProgress = true;

            this.bwEmailWorker.DoWork += new DoWorkEventHandler(bwEmailWorker_DoWork);
            this.bwEmailWorker.ProgressChanged += new ProgressChangedEventHandler(bwEmailWorker_ProgressChanged);
            this.bwEmailWorker.WorkerReportsProgress = true;

            this.bwFlickr.ProgressChanged += new ProgressChangedEventHandler(bwFlickr_ProgressChanged);
            this.bwFlickr.DoWork += new DoWorkEventHandler(bwFlickr_DoWork);
            this.bwFlickr.WorkerReportsProgress = true;

            timer.Tick += new EventHandler(timer_Tick);
            // The status text stays for ten seconds after each StopProgress before timer_Tick
            // hides it.
            timer.Interval = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Runs on the UI thread. On failure the message box stays open with the typed text; on
        /// success it is collapsed before the result is shown.
        /// </summary>
        private void bwFacebook_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
                this.StopProgress("Failed to post photo to Facebook");
            else if (e.ProgressPercentage == 100)
            {
                this.HideMessageBox();
                this.StopProgress("Photo posted to Facebook", true);
            }
        }

        /// <summary>
        /// Runs on the UI thread. As with Facebook, the message box is collapsed only on success.
        /// </summary>
        private void bwTwitter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
                this.StopProgress("Failed to post photo to Twitter");
            else if (e.ProgressPercentage == 100)
            {
                this.HideMessageBox();
                this.StopProgress("Photo posted to Twitter", true);
            }
        }

        /// <summary>
        /// Runs on a pool thread. PostToFB reads the filter, rotation and PicID fields as they are
        /// when it runs.
        /// </summary>
        private void bwFacebook_DoWork(object sender, DoWorkEventArgs e)
        {
            this.PostToFB();
        }

        /// <summary>
        /// Fires once per StopProgress: it hides the status and link and stops itself, so each
        /// later StopProgress starts a fresh interval.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            this.lblProgress.Visibility = System.Windows.Visibility.Hidden;
            this.StatusURLLink.Visibility = System.Windows.Visibility.Hidden;

            timer.Stop();
        }

        private void btnSelectPhoto_Click(object sender, RoutedEventArgs e)
        {
            SelectPhoto();
        }

        /// <summary>
        /// Only a confirmed choice loads a photo; cancelling keeps the current one.
        /// </summary>
        private void SelectPhoto()
        {
            System.Windows.Forms.OpenFileDialog dlgOpen = new System.Windows.Forms.OpenFileDialog();

            dlgOpen.Title = "Select a photo";
            dlgOpen.Filter = "Images|*.jpg; *.jpeg; *.png; *.bmp; *.gif; *.tif; *.tiff";
            System.Windows.Forms.DialogResult result = dlgOpen.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
                this.LoadPhoto(dlgOpen.FileName);

        }

        /// <summary>
        /// Replaces the working photo. It loads the file, caps it to 800x600, reads the EXIF
        /// orientation, shows the photo, rebuilds the plain thumbnail and one thumbnail per filter,
        /// resets the filter and border state, and fades in the effect and output panels the first
        /// time.
        /// </summary>
        private void LoadPhoto(string PhotoPath)
        {
            
            System.Drawing.Image SourceImage;
            try
            {
                SourceImage = System.Drawing.Image.FromFile(PhotoPath);
            }
            catch (Exception)
            {
                // A corrupt or unreadable file leaves the current photo as it is.
                System.Windows.MessageBox.Show("Photo could not be opened!", "Talrerex", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Disposing the loaded image at the end of this block releases the file, which
            // Image.FromFile keeps open while the image lives. The resized copy made inside the
            // block does not depend on it.
            using (System.Drawing.Image bmp = SourceImage)
            {

                int NewWidth = 0; int NewHeight = 0;
                // Only images wider than 800 or taller than 600 are scaled; smaller ones keep
                // their size.
                if (bmp.Width > 800 || bmp.Height > 600)
                {
                    // The side that overshoots 800x600 by the larger ratio is the one capped.
                    if (bmp.Width * 600 > bmp.Height * 800)
                    {
                        // Example: 1600x900 gives 960000 > 720000, so the width becomes 800 and
                        // the height 800*900/1600 = 450. Integer division truncates any fraction.
                        NewWidth = 800;
                        NewHeight = (NewWidth * bmp.Height) / bmp.Width;
                    }
                    else
                    {
                        // Example: 1000x1000 gives 600000 < 800000, so the height becomes 600 and
                        // the width 600. An exact tie between the two products also lands here.
                        NewHeight = 600;
                        NewWidth = (NewHeight * bmp.Width) / bmp.Height;
                    }
                }
                else
                {
                    NewWidth = bmp.Width;
                    NewHeight = bmp.Height;
                }

                
                this.OriginalBitmap = new Bitmap(bmp, new System.Drawing.Size(NewWidth, NewHeight));

                this.PicID = 0;
                // 274 is the EXIF Orientation tag. GetEXIFValue returns an empty string for
                // non-JPEG files or when the tag can't be read, and that leads to no rotation.
                string OrientationStr = this.GetEXIFValue(274,PhotoPath);
                if (!string.IsNullOrEmpty(OrientationStr))
                {
                    
                    // Rotate must be set before any GetBitmapSource call below, because that
                    // method rotates the preview and every thumbnail by it.
                    this.Rotate = this.GetRotationFromOrientation(Convert.ToInt32(OrientationStr));
                }
                else
                    this.Rotate = 0;
            }

                // The preview first shows the unfiltered working copy, rotated by the EXIF
                // orientation.
                this.imgPreview.Source = this.GetBitmapSource(this.OriginalBitmap);
                this.LoadedImage = PhotoPath;
                this.FlickrTitle = System.IO.Path.GetFileNameWithoutExtension(this.LoadedImage);


            //Creating preview images
            int ThumbWidth; int ThumbHeight;
            // The shorter side is scaled to 48 so the picture covers the whole 48x48 square and
            // the longer side overflows. Example: 800x450 is landscape, so the height is 48 and
            // the width 48*800/450 = 85. A square image takes the else branch and gets 48x48.
            if (this.OriginalBitmap.Width < this.OriginalBitmap.Height)
            {
                ThumbWidth = 48;
                ThumbHeight = (ThumbWidth * this.OriginalBitmap.Height) / this.OriginalBitmap.Width;
            }
            else
            {
                ThumbHeight = 48;
                ThumbWidth = (ThumbHeight * this.OriginalBitmap.Width) / this.OriginalBitmap.Height;
            }
            //Center the images left to right, top to bottom
            int xPos = -((ThumbWidth - 48) / 2); int yPos = -((ThumbHeight - 48) / 2);

            // Continuing the example, xPos = -((85-48)/2) = -18 and yPos = 0, so 18 pixels are cut
            // from the left and 19 from the right.
            Bitmap ThumbBitmap = new Bitmap(48, 48);
            using (Graphics gfx = Graphics.FromImage(ThumbBitmap))
            {

                // Draws the scaled photo onto the square; whatever falls outside the 48x48 bitmap
                // is cut off.
                gfx.DrawImage(this.OriginalBitmap, xPos, yPos, ThumbWidth, ThumbHeight);

                this.imgEffectNone.Source = this.GetBitmapSource(ThumbBitmap);
                // The three-argument ApplyFilter passes Border as false so the thumbnails show the
                // bare effect. It also overwrites SelectedFilter and AddBorder and resets PicID,
                // which is why the shared state is reset after these calls.
                this.imgEffectBubblegum.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Bubblegum, false));
                this.imgEffectDelhi.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Delhi, false));
                this.imgEffectEarth.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Earth, false));
                this.imgEffectEvening.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Evening, false));
                this.imgEffectLumina.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Lumina, false));
                this.imgEffectMatrix.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Matrix, false));
                this.imgEffectOldTV.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.OldTV, false));
                this.imgEffectParis.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Paris, false));
                this.imgEffectRome.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Rome, false));
                this.imgEffectRounded.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Rounded, false));
                this.imgEffectVintage.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Vintage, false));
                this.imgEffectKeyhole.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.KeyHole, false));
                this.imgEffectHaze.Source = this.GetBitmapSource(this.ApplyFilter(ThumbBitmap, Filter.Haze, false));

            }

            // The last thumbnail call left SelectedFilter on Haze and AddBorder false, so both go
            // back to their state for a freshly loaded photo.
            this.SelectedFilter = Filter.None;

            this.AddBorder = true;

            // Uniform shrinks a preview that is larger than the container to fit. None shows a
            // smaller photo at its own size instead of enlarging it. The source size already
            // includes any EXIF rotation, so a 90-degree turn compares the swapped width and
            // height.
            if(imgPreview.Source.Width > gridContainer.ActualWidth || imgPreview.Source.Height > gridContainer.ActualHeight)
                this.imgPreview.Stretch = System.Windows.Media.Stretch.Uniform;
            else
                this.imgPreview.Stretch = System.Windows.Media.Stretch.None;
                this.btnSelectPhoto.Visibility = System.Windows.Visibility.Hidden;
                this.imgPreview.Visibility = System.Windows.Visibility.Visible;


                // Fades the effect and output panels in only for the first photo; afterwards their
                // opacity is 1 and they are left alone. ShowPostMessageBox relies on pnlOutput no
                // longer being fully transparent.
                if (this.pnlEffects.Opacity != 1)
                {
                    DoubleAnimation anim = new DoubleAnimation();
                    anim.From = 0D;
                    anim.To = 1D;
                    anim.Duration = new Duration(TimeSpan.FromSeconds(1));
                    this.pnlEffects.BeginAnimation(Window.OpacityProperty, anim);
                    this.pnlOutput.BeginAnimation(Window.OpacityProperty, anim);
                }

            

        }

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// Turns a GDI+ bitmap into a WPF image for display and, when Rotate is nonzero, rotates it
        /// clockwise by that many degrees. The rotation is added on every conversion, so callers
        /// pass the unrotated bitmap.
        /// </summary>
        private BitmapSource GetBitmapSource(System.Drawing.Bitmap bmp)
        {
            // GetHbitmap creates a GDI handle for each call. The WPF source copies its pixels, so
            // the handle is released at once.
            System.IntPtr hbitmap = bmp.GetHbitmap();
            BitmapSource bitmapSource =
                System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, System.IntPtr.Zero,
                Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
            DeleteObject(hbitmap);

            // Rotate is 0, 90, 180 or 270. A 90 or 270 turn swaps the width and height of the
            // result, which the stretch checks in LoadPhoto and the rotate handler see.
            if (this.Rotate > 0)
            {
                TransformedBitmap trebmp = new TransformedBitmap();
                trebmp.BeginInit();
                trebmp.Source = bitmapSource;
                trebmp.Transform = new RotateTransform(this.Rotate);
                trebmp.EndInit();

                return trebmp;
            }
            else
                return bitmapSource;
        }

        /// <summary>
        /// Every effect handler follows the same order. It records the filter, then lets
        /// ShowBorderCheckBox show or hide the border box, whose change of IsChecked can itself
        /// redraw through the checkbox handlers. Finally it renders the working copy with the
        /// filter.
        /// </summary>
        private void brdEffectParis_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Paris;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        //Filter application functions
        private System.Drawing.Bitmap ApplyFilter(System.Drawing.Bitmap bmp, Filter FilterToApply, bool Border)
        {
            this.SelectedFilter = FilterToApply;
            this.AddBorder = Border;
            return ApplyFilter(bmp);
        }

        /// <summary>
        /// Renders bmp with SelectedFilter and AddBorder and returns the result. The same code
        /// serves the 48-pixel thumbnails, the preview of up to 800x600, uploads of up to 1200
        /// pixels and full-size saves, so corner and border sizes scale with the width.
        /// </summary>
        private System.Drawing.Bitmap ApplyFilter(System.Drawing.Bitmap bmp)
        {
            // The corner radius is 2.5% of the width, at least 10. Example: width 4000 gives
            // round(100.0) = 100 and width 800 gives 20; a 48-pixel thumbnail gives round(1.2) =
            // 1, which is raised to 10.
            int RoundCorners = Convert.ToInt32(Math.Round(2.5 * bmp.Width / 100, 0));
            RoundCorners = Math.Max(RoundCorners, 10);

            // The border width is 1% of the width by integer division, at least 10. Example: width
            // 4000 gives 40; width 800 gives 8, which is raised to 10.
            int BorderWidth = bmp.Width / 100;
            BorderWidth = Math.Max(BorderWidth, 10);

            PicID = 0;
            switch (this.SelectedFilter)
            {
                case Filter.Paris:
                    bmp = Effects.Grayscale(bmp);
                    return bmp;

                case Filter.Vintage:
                    bmp = Effects.Sepia(bmp);
                    // A contrast factor of 10 raises contrast slightly after the sepia step.
                    AForge.Imaging.Filters.ContrastCorrection cnt = new AForge.Imaging.Filters.ContrastCorrection(10);
                    bmp = cnt.Apply(bmp);
                    cnt = null;
                    if(this.AddBorder)
                        bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.Transparent);
                    return bmp;
                    
                case Filter.Matrix:
                    bmp = Effects.Sepia(bmp);
                    // HueModifier sets the hue of every pixel to 115 degrees, a green, so the
                    // sepia image becomes green-tinted before the contrast step. The optional
                    // border uses a matching dark green.
                    AForge.Imaging.Filters.HueModifier mdf = new AForge.Imaging.Filters.HueModifier(115);
                    bmp = mdf.Apply(bmp);
                    AForge.Imaging.Filters.ContrastCorrection cnt1 = new AForge.Imaging.Filters.ContrastCorrection(10);
                    bmp = cnt1.Apply(bmp);
                    mdf = null;
                    cnt1 = null;
                    if (this.AddBorder)
                        bmp = Effects.Border(bmp, BorderWidth, System.Drawing.Color.FromArgb(255, 0, 63, 0));
                    return bmp;

                case Filter.Lumina:
                    // LevelsLinear stretches input 0..191 onto the full 0..255 output on each
                    // channel. Values at or above 191 become 255, and the mid value 96 becomes
                    // about 128, so the whole image brightens.
                    AForge.Imaging.Filters.LevelsLinear lvl = new AForge.Imaging.Filters.LevelsLinear();
                    lvl.InRed = new AForge.IntRange(0, 191);
                    lvl.InGreen = new AForge.IntRange(0, 191);
                    lvl.InBlue = new AForge.IntRange(0, 191);

                    bmp = lvl.Apply(bmp);
                    lvl = null;
                    return bmp;

                case Filter.Rome:
                    AForge.Imaging.Filters.ContrastCorrection cnt3 = new AForge.Imaging.Filters.ContrastCorrection(20);
                    bmp = cnt3.Apply(bmp);
                    cnt3 = null;
                    bmp = Effects.ColorVignette(bmp, System.Drawing.Color.White);
                    if (this.AddBorder)
                    {
                        // Rome uses BorderWidth, not RoundCorners, as its corner radius, and fills
                        // the corners with white to match the border.
                        bmp = Effects.RoundCorners(bmp, BorderWidth, System.Drawing.Color.White);
                        bmp = Effects.Border(bmp, BorderWidth, System.Drawing.Color.White);
                    }
                    return bmp;

                case Filter.Delhi:
                    // Contrast and saturation are raised before the levels step, so that step then
                    // stretches the already vivid colours.
                    AForge.Imaging.Filters.ContrastCorrection cnt5 = new AForge.Imaging.Filters.ContrastCorrection(10);
                    bmp = cnt5.Apply(bmp);
                    cnt5 = null;
                    bmp = Effects.Saturation(bmp, 2.0F);

                    AForge.Imaging.Filters.LevelsLinear lvl2 = new AForge.Imaging.Filters.LevelsLinear();
                    // Each channel is stretched from a different top value, so blue gains most: a
                    // mid value of 120 becomes about 160 in red, 179 in green and 203 in blue.
                    lvl2.InRed = new AForge.IntRange(0, 191);
                    lvl2.InGreen = new AForge.IntRange(0, 171);
                    lvl2.InBlue = new AForge.IntRange(0, 151);

                    bmp = lvl2.Apply(bmp);
                    lvl2 = null;
                    if (this.AddBorder)
                        bmp = Effects.Border(bmp, 10, System.Drawing.Color.Black);
                    return bmp;

                case Filter.Bubblegum:
                    AForge.Imaging.Filters.LevelsLinear lvl3 = new AForge.Imaging.Filters.LevelsLinear();
                    // Only red and blue are stretched from 0..143; green keeps its full input
                    // range, so the picture shifts toward magenta.
                    lvl3.InRed = new AForge.IntRange(0, 143);
                    lvl3.InBlue = new AForge.IntRange(0, 143);

                    bmp = lvl3.Apply(bmp);
                    lvl3 = null;
                    if (this.AddBorder)
                        bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.Transparent);
                    return bmp;

                case Filter.Rounded:
                    // Rounds the corners whatever AddBorder says, which is why ShowBorderCheckBox
                    // shows no border box for Rounded.
                    bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.Transparent);
                    return bmp;

                case Filter.Earth:
                    AForge.Imaging.Filters.LevelsLinear lvl4 = new AForge.Imaging.Filters.LevelsLinear();
                    // These levels run before grayscale, so here they only change how bright each
                    // colour ends up in the gray result.
                    lvl4.InRed = new AForge.IntRange(0, 191);
                    lvl4.InGreen = new AForge.IntRange(0, 171);
                    lvl4.InBlue = new AForge.IntRange(0, 151);
                    bmp = lvl4.Apply(bmp);
                    lvl4 = null;

                    bmp = Effects.Grayscale(bmp);
                    bmp = Effects.Vignette(bmp);
                    if (this.AddBorder)
                        bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.Transparent);
                    return bmp;

                case Filter.OldTV:
                    AForge.Imaging.Filters.LevelsLinear lvl5 = new AForge.Imaging.Filters.LevelsLinear();
                    // Stretching 0..127 roughly doubles each value and clips the upper half to
                    // white; 100 becomes about 200. The black vignette and grayscale come after.
                    lvl5.InRed = new AForge.IntRange(0, 127);
                    lvl5.InGreen = new AForge.IntRange(0, 127);
                    lvl5.InBlue = new AForge.IntRange(0, 127);
                    bmp = lvl5.Apply(bmp);
                    lvl5 = null;
                    bmp = Effects.ColorVignette(bmp, System.Drawing.Color.Black);
                    bmp = Effects.Grayscale(bmp);
                    if (this.AddBorder)
                    {
                        bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.Black);
                        bmp = Effects.Border(bmp, BorderWidth, System.Drawing.Color.Black);
                    }
                    return bmp;

                case Filter.Evening:
                    // Brightness goes up by 40, then contrast drops by 20, giving a lighter,
                    // flatter image.
                    AForge.Imaging.Filters.BrightnessCorrection brt = new AForge.Imaging.Filters.BrightnessCorrection(40);
                    bmp = brt.Apply(bmp);
                    brt = null;
                    AForge.Imaging.Filters.ContrastCorrection cnt7 = new AForge.Imaging.Filters.ContrastCorrection(-20);
                    bmp = cnt7.Apply(bmp);
                    cnt7 = null;
                    if (this.AddBorder)
                    {
                        bmp = Effects.RoundCorners(bmp, RoundCorners, System.Drawing.Color.White);
                        bmp = Effects.Border(bmp, BorderWidth, System.Drawing.Color.White);
                    }
                    return bmp;

                case Filter.Haze:
                    // Haze and KeyHole have no border step, so ShowBorderCheckBox hides the border
                    // box for them.
                    bmp = Effects.ColorVignette(bmp, System.Drawing.Color.White);
                    return bmp;
                case Filter.KeyHole:
                    bmp = Effects.ColorVignette(bmp, System.Drawing.Color.Black);
                    return bmp;
                // None, and any value not listed, returns the very bitmap that was passed in.
                default:
                    return bmp;

            }
        }

        /// <summary>
        /// Shows the working copy without calling ApplyFilter, so PicID is reset here by hand.
        /// ShowBorderCheckBox hides the border box for None.
        /// </summary>
        private void brdEffectNone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.None;
                this.PicID = 0;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = this.GetBitmapSource(this.OriginalBitmap);
            }
        }

        private void brdEffectVintage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Vintage;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectMatrix_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Matrix;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectLumina_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Lumina;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdRotate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The button can be clicked while still transparent, before any photo is loaded.
            if (this.OriginalBitmap == null)
                return;

            // The angle cycles 0, 90, 180, 270 and back to 0, so the rotation code only ever sees
            // those four values.
            this.Rotate = this.Rotate + 90;

            if (this.Rotate == 360)
                this.Rotate = 0;
            // The server's copy keeps the old rotation, so the next post uploads the image again.
            this.PicID = 0;

            // Turns what is already on screen by one more 90-degree step instead of re-rendering,
            // so the filter shown stays as it is. The thumbnails are not redrawn by this handler.
            TransformedBitmap trebmp = new TransformedBitmap();
            trebmp.BeginInit();
            trebmp.Source = this.imgPreview.Source as BitmapSource;
            trebmp.Transform = new RotateTransform(90);
            trebmp.EndInit();

            this.imgPreview.Source = trebmp;

            // Same stretch rule as LoadPhoto, applied to the turned image's swapped width and
            // height.
            if (this.imgPreview.Source.Width > gridContainer.ActualWidth || this.imgPreview.Source.Height > gridContainer.ActualHeight)
                this.imgPreview.Stretch = System.Windows.Media.Stretch.Uniform;
            else
                this.imgPreview.Stretch = System.Windows.Media.Stretch.None;
        }

        /// <summary>
        /// Puts the window in a busy state. It disables the effect, message, output and border
        /// panels, dims the preview, shows the spinner, and stops the hide timer so an earlier
        /// interval can't clear the new status. A null status leaves the label untouched.
        /// </summary>
        private void StartProgress(string Status = null)
        {
            this.pnlEffects.IsEnabled= false;
            this.pnlMessage.IsEnabled= false;
            this.StatusURLLink.Visibility = System.Windows.Visibility.Hidden;
            this.pnlOutput.IsEnabled = false;
            this.imgPreview.Opacity = 0.5;
            this.imgProgress.Visibility = System.Windows.Visibility.Visible;
            this.pnlBorder.IsEnabled = false;
            this.timer.Stop();
            if (Status != null)
            {
                this.lblProgress.Content = Status;
                this.lblProgress.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Ends the busy state. With a status, it sets the label text and shows the link when
        /// StatusURL is set; without one, it hides the label. The label is not made visible here,
        /// so it relies on StartProgress having shown it. A success also counts toward Session.
        /// </summary>
        private void StopProgress(string Status = null, bool Success = false)
        {
            this.pnlEffects.IsEnabled = true;
            this.pnlMessage.IsEnabled = true;
            this.pnlOutput.IsEnabled = true;
            this.imgPreview.Opacity = 1;
            this.imgProgress.Visibility = System.Windows.Visibility.Hidden;
            this.pnlBorder.IsEnabled = true;
            if (Status != null)
            {
                this.lblProgress.Content = Status;
                if (!string.IsNullOrEmpty(this.StatusURL))
                {
                    this.hplNavigate.NavigateUri = new Uri(this.StatusURL);
                    this.StatusURLLink.Visibility = System.Windows.Visibility.Visible;
                    
                }
                if (!string.IsNullOrEmpty(this.URLText))
                    this.StatusURLLink.Text = this.URLText;

            }
            else
                this.lblProgress.Visibility = System.Windows.Visibility.Hidden;

            if (Success)
            {
                // Only the first success in the window's lifetime opens the modal DialogWindow;
                // later successes show just the status line.
                Session = Session + 1;

                if (Session == 1)
                {
                    DialogWindow w = new DialogWindow();
                    w.lblMessage.Content = Status;
                    w.ShowDialog();
                }
            }

            // The status and its link stay for the timer's interval, counted after the dialog.
            this.timer.Start();


        }

        //Save on my computer

        private void brdSaveToFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saving collapses any open post box and clears the link, so the status after a save
            // shows no link.
            this.HideMessageBox();
            this.StatusURL = "";
            this.URLText = "";

            // Nothing happens without a photo or while no filter is chosen.
            if (OriginalBitmap != null && this.SelectedFilter != Filter.None)
            {
                //Open a  save dialog to save
                System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                dlg.AddExtension = true;
                // Suggests the loaded file's name with _better appended; AddExtension adds the
                // extension of the chosen filter entry.
                dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(this.LoadedImage) + "_better";
                dlg.Filter = "PNG Image|*.png|JPG Image|*.jpg";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.StartProgress("Saving to Folder");
                    // The chosen path becomes the worker argument that bwSave_DoWork reads.
                    this.bwSave.RunWorkerAsync(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// On failure the busy state ends without a status line and an error box opens instead.
        /// </summary>
        void bwSave_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                this.StopProgress();
                System.Windows.MessageBox.Show("Photo could not be saved!", "Talrerex", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (e.ProgressPercentage == 100)
                this.StopProgress("Photo saved successfully",true);
        }

        /// <summary>
        /// Builds the saved image from the original file at full resolution, not from the capped
        /// preview. It rotates first and filters second, so borders and corners land on the rotated
        /// frame. ApplyFilter also resets PicID here, so after a save the next post uploads the
        /// image again. Any exception reports 0.
        /// </summary>
        void bwSave_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                System.Drawing.Bitmap SaveBmp = new System.Drawing.Bitmap(this.LoadedImage);
                if (this.Rotate > 0)
                    SaveBmp = Effects.Rotate(SaveBmp, this.Rotate);
                SaveBmp = this.ApplyFilter(SaveBmp);


                // Only a .jpg extension writes JPEG; any other name, .jpeg included, is written as
                // PNG.
                if (System.IO.Path.GetExtension(e.Argument.ToString()).ToLower() == ".jpg")
                    SaveBmp.Save(e.Argument.ToString(), System.Drawing.Imaging.ImageFormat.Jpeg);
                else
                    SaveBmp.Save(e.Argument.ToString(), System.Drawing.Imaging.ImageFormat.Png);

                SaveBmp.Dispose();
                SaveBmp = null;

                this.bwSave.ReportProgress(100);
            }
            catch
            {
                this.bwSave.ReportProgress(0);
            }
        }

        private void brdEffectRome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Rome;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectDelhi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Delhi;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectBubblegum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Bubblegum;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectRounded_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Rounded;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectEarth_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Earth;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectOldTV_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.OldTV;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }

        }

        private void brdEffectEvening_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Evening;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        //Navigation
        private void brdSelect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectPhoto();
        }

        /// <summary>
        /// Fits the effects strip to the window. When the measured effects width exceeds the
        /// window, the scroller gets a fixed width, the scroll arrows appear and HiddenWidth
        /// records how much of the list is out of view. Otherwise the scroller sizes itself and the
        /// arrows hide.
        /// </summary>
        private void SetScrollerWidth()
        {
            if (this.EffectsWidth > this.ActualWidth)
            {
                // Example: a window 1000 wide with an input panel 200 wide gives a scroller 750
                // wide; a list 1100 wide then has a HiddenWidth of 350.
                this.pnlScroller.Width = this.ActualWidth - this.pnlInput.ActualWidth - 50;
                this.HiddenWidth = this.pnlEffectsList.ActualWidth - this.pnlScroller.Width;

                this.brdRightNav.Visibility = System.Windows.Visibility.Visible;
                this.brdLeftNav.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // NaN means auto width, so the scroller sizes to its content.
                this.pnlScroller.Width = double.NaN;
                this.brdRightNav.Visibility = System.Windows.Visibility.Hidden;
                this.brdLeftNav.Visibility = System.Windows.Visibility.Hidden;
            }

            // If the list had been scrolled, it slides back to the start, and ShowBorderCheckBox
            // places the border box again for the selected filter.
            if (this.pnlEffectsList.Margin.Left != 0)
            {
                ThicknessAnimation thkAnim = new ThicknessAnimation();
                thkAnim.From = this.pnlEffectsList.Margin;
                thkAnim.To = new Thickness(0);
                thkAnim.Duration = new Duration(TimeSpan.FromSeconds(1));

                this.pnlEffectsList.BeginAnimation(Window.MarginProperty, thkAnim);
                this.ShowBorderCheckBox();

            }

        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The id is created once per install: a new GUID in uppercase hex with the hyphens
            // removed, 32 characters, stored under 'guid' and reused on later starts.
            this.UserGuid = RegistryHelper.Read("guid");
                if (string.IsNullOrEmpty(this.UserGuid))
                {
                    this.UserGuid = System.Guid.NewGuid().ToString().ToUpper().Replace("-","");
                    RegistryHelper.Write("guid", this.UserGuid);
                }

            // ActualWidth is zero until layout has run, so the panel is measured here rather than
            // in the constructor.
            this.EffectsWidth = this.pnlEffects.ActualWidth;
            this.SetScrollerWidth();

        }

        //Post on facebook
        private void brdFacebook_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.PostWebsite = 1; //Facebook
            // Only opens the message box; posting starts from btnPostMessage_Click.
            this.ShowPostMessageBox();

        }

        /// <summary>
        /// Runs on the UI thread, and the token check is a blocking web request. With no valid
        /// token, the user signs in through a modal BrowserWindow and the status is checked again.
        /// Only a status of 1 starts the worker, whose progress handler ends the busy state; every
        /// other path ends it here.
        /// </summary>
        private void PostMessageToFB()
        {
            this.StartProgress("Posting to Facebook");
            this.StatusURL = "";
            this.URLText = "";

            // 0 means no valid token and 1 a valid one. The -1 from a failed request, or any other
            // number, counts as failure.
            int CheckStatus = this.CheckFBAuthStatus();

            switch (CheckStatus)
            {
                case 0: //No token exists or token expired
                    {
                        BrowserWindow bw = new BrowserWindow();
                        bw.Website = 1;
                        bw.Title = "Facebook Authentication";
                        bw.lblConnecting.Content = "Connecting to Facebook";
                        // UserGuid is sent as the state value; it is the same id the status check
                        // sends.
                        bw.URL = "https://www.facebook.com/dialog/oauth/?client_id=YOUR_FACEBOOK_APP_ID&redirect_uri=http%3a%2f%2fphotoshare.example%2ffb.aspx&display=popup&scope=email,publish_stream&state=" + this.UserGuid;
                        if (bw.ShowDialog() == true)
                        {
                            // If the recheck does not return 1, no worker starts, so the busy
                            // state ends here.
                            int NewCheckStatus = this.CheckFBAuthStatus();
                            if (NewCheckStatus == 1)
                                this.bwFacebook.RunWorkerAsync(); //Post now
                            else
                                this.StopProgress("Failed to post photo to Facebook");
                        }
                        else
                        {
                            this.StopProgress("Posting cancelled by User");
                        }
                        break;
                    }
                // Returns instead of breaking because the worker now owns the busy state.
                case 1: //Auth Status is valid post to Facebook
                    {
                        this.bwFacebook.RunWorkerAsync();
                        return;
                    }
                default:
                    {
                        this.StopProgress("Failed to post photo to Facebook");
                        break;
                    }

            }
        }

        /// <summary>
        /// Asks the web service for this install's Facebook token status and parses the reply as an
        /// integer. A network error and a non-numeric reply both give -1.
        /// </summary>
        private int CheckFBAuthStatus()
        {

            using (WebClient wc = new WebClient())
            {

                try
                {
                    string AuthURL = "http://photoshare.example/fb.ashx?a=check&guid=" + this.UserGuid;
                    string CheckResp = wc.DownloadString(AuthURL);
                    return Convert.ToInt32(CheckResp);
                }
                catch
                {
                    return -1; //Its an error
                }
            }
        }

        /// <summary>
        /// Same as the Facebook check, but the counter is raised before the request, so it advances
        /// even when the request fails.
        /// </summary>
        private int CheckTwitterAuthStatus()
        {
            using (WebClient wc = new WebClient())
            {

                try
                {
                    this.TwitterSession = this.TwitterSession + 1;
                    string AuthURL = "http://photoshare.example/twitter.ashx?a=check&guid=" + this.UserGuid + "&s="+this.TwitterSession;
                    string CheckResp = wc.DownloadString(AuthURL);
                    return Convert.ToInt32(CheckResp);
                }
                catch
                {
                    return -1; //Its an error
                }
            }
        }

        /// <summary>
        /// Same as the Twitter check, against the Flickr endpoint and with its own counter.
        /// </summary>
        private int CheckFlickrAuthStatus()
        {
            using (WebClient wc = new WebClient())
            {

                try
                {
                    this.FlickrSession = this.FlickrSession + 1;
                    string AuthURL = "http://www.photoshare.example/Flickr.ashx?a=check&guid=" + this.UserGuid + "&s=" + this.FlickrSession;
                    string CheckResp = wc.DownloadString(AuthURL);
                    return Convert.ToInt32(CheckResp);
                }
                catch
                {
                    return -1; //Its an error
                }
            }
        }

        /// <summary>
        /// Posts to url on a worker thread and returns the raw reply, or an empty string on
        /// failure. When PicID is 0, it renders a fresh image, writes it to a temporary JPEG and
        /// sends it with the form fields as a multipart upload. Otherwise it sends only the fields.
        /// PicID is shared by all services, so after one upload the next post to any service skips
        /// the upload until something resets the id.
        /// </summary>
        private string PostImage(string url)
        {
            string ResultPage = "";
            NameValueCollection QueryString = new NameValueCollection();
            // The message is always sent; a title goes only to Flickr, and only when one exists.
            QueryString.Add("Message", this.PostMessage);
            if (!string.IsNullOrEmpty(this.FlickrTitle) && this.PostWebsite == 3)
                QueryString.Add("FlickrTitle", this.FlickrTitle);

            if (this.PicID == 0)
            {
                string TempFile = null;
                try
                {
                    // The render reads Rotate, SelectedFilter and AddBorder as they are at this
                    // moment.
                    System.Drawing.Bitmap UploadBitmap = this.GetImageForUpload();
                    if (UploadBitmap != null)
                    {
                        // GetTempFileName creates an empty .tmp file, removed at once. The .jpg path
                        // is a different file, written by Save.
                        TempFile = System.IO.Path.GetTempFileName();
                        System.IO.File.Delete(TempFile);
                        TempFile = TempFile.Replace(".tmp", ".jpg");

                        UploadBitmap.Save(TempFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                        UploadBitmap.Dispose();

                        //TempFile points to a saved temp file, upload this file to the server

                        if (System.IO.File.Exists(TempFile))
                        {

                            using (System.IO.Stream fs = System.IO.File.Open(TempFile, System.IO.FileMode.Open))
                            {

                                // The file part is named source and carries the fixed name
                                // upload.jpg, whatever the photo file was called.
                                UploadFile img = new UploadFile();
                                img.Name = "source";
                                img.Filename = "upload.jpg";
                                img.ContentType = "image/jpeg";
                                img.Stream = fs;

                                UploadFile[] uploadFiles = new UploadFile[] { img };

                                byte[] result = Common.UploadFiles(url, uploadFiles, QueryString);

                                // The reply bytes are decoded with the system's default code page.
                                ResultPage = Encoding.Default.GetString(result);
                                img.Stream.Close();
                            }

                            // The temporary JPEG is deleted after the using block has closed its
                            // stream.
                            System.IO.File.Delete(TempFile);
                        }

                    }
                }
                catch
                {
                    // A failed render, write or upload counts as no reply, and the .jpg is removed.
                    ResultPage = "";
                    if (TempFile != null)
                        System.IO.File.Delete(TempFile);
                }
            }
            else
            {
                using (System.Net.WebClient wc = new WebClient())
                {
                    try
                    {
                        // UploadValues posts the fields form-encoded; no image is sent, because
                        // the server already holds it under the PicID in url.
                        byte[] Resp = wc.UploadValues(url, QueryString);
                        ResultPage = Encoding.Default.GetString(Resp);
                    }
                    catch
                    {
                        ResultPage = "";
                    }


                }
            }
           return ResultPage;
           
        }

        /// <summary>
        /// Builds the post URL from the install id, the current PicID and the filter number. An
        /// empty reply reports failure; any other reply goes to SetFBURL, which reports the result.
        /// </summary>
        private void PostToFB()
        {
            string PostURL = String.Format("http://photoshare.example/fb.ashx?a=post&guid={0}&p={1}&f={2}", this.UserGuid, this.PicID, (int)this.SelectedFilter);
            string ResultPage = this.PostImage(PostURL);

            if (string.IsNullOrEmpty(ResultPage))
                this.bwFacebook.ReportProgress(0);
            else
                this.SetFBURL(ResultPage);
            
        }

        /// <summary>
        /// Expects exactly two slash-separated parts: the server picture id and the Facebook photo
        /// id. Example: '57/9876' sets PicID to 57 and links to fbid 9876. Because of
        /// RemoveEmptyEntries, a trailing or doubled slash doesn't add a part. Any other shape
        /// reports failure and leaves PicID unchanged.
        /// </summary>
        private void SetFBURL(string resp)
        {
            if (!string.IsNullOrEmpty(resp))
            {
                string[] sParts = resp.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                //0 = Pic ID
                //1 = PhotoID

                if (sParts.Length == 2)
                {
                    // Storing the id lets the next post, to any service, send only form values.
                    this.PicID = Convert.ToInt32(sParts[0]);
                    this.StatusURL = "https://www.facebook.com/photo.php?fbid=" + sParts[1];
                    this.URLText = "View on Facebook";

                    this.bwFacebook.ReportProgress(100);
                    return;
                }
            }

            this.bwFacebook.ReportProgress(0);
            

        }

        //Post to twitter
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.PostWebsite = 2; //Twitter
            this.ShowPostMessageBox();
        }

        /// <summary>
        /// Same check, sign-in, recheck flow as PostMessageToFB, against the Twitter endpoints and
        /// its worker.
        /// </summary>
        private void PostMessageToTwitter()
        {
            this.StartProgress("Posting to Twitter");
            this.StatusURL = "";
            this.URLText = "";

            int CheckStatus = this.CheckTwitterAuthStatus();

            switch (CheckStatus)
            {
                case 0: //No token exists or token expired
                    {
                        BrowserWindow bw = new BrowserWindow();
                        bw.Website = 2;
                        bw.Title = "Twitter Authentication";
                        bw.lblConnecting.Content = "Connecting to Twitter";
                        bw.URL = "http://photoshare.example/Twitter.aspx?u=" + this.UserGuid;
                        if (bw.ShowDialog() == true)
                        {
                            int NewCheckStatus = this.CheckTwitterAuthStatus();
                            if (NewCheckStatus == 1)
                                this.bwTwitter.RunWorkerAsync(); //Post now
                            else
                                this.StopProgress("Failed to post photo to Twitter");
                        }
                        else
                        {
                            this.StopProgress("Posting cancelled by User");
                        }
                        break;
                    }
                case 1: //Auth Status is valid post to Twitter
                    {
                        this.bwTwitter.RunWorkerAsync();
                        return;
                    }
                default:
                    {
                        this.StopProgress("Failed to post photo to Twitter");
                        break;
                    }

            }
        }

        private void bwTwitter_DoWork(object sender, DoWorkEventArgs e)
        {
            this.PostToTwitter();
        }

        /// <summary>
        /// Same as PostToFB against the Twitter endpoint; a non-empty reply goes to SetTwitterURL.
        /// </summary>
        private void PostToTwitter()
        {
            string PostURL = String.Format("http://photoshare.example/Twitter.ashx?a=post&guid={0}&p={1}&f={2}", this.UserGuid, this.PicID, (int)this.SelectedFilter);
            string ResultPage = this.PostImage(PostURL);

            if (string.IsNullOrEmpty(ResultPage))
                this.bwTwitter.ReportProgress(0);
            else
                this.SetTwitterURL(ResultPage);
            
            
        }

        /// <summary>
        /// Expects exactly three parts: picture id, status id and account name. Example:
        /// '42/777/name' sets PicID to 42 and links to status 777 of that account. Any other shape
        /// reports failure.
        /// </summary>
        private void SetTwitterURL(string resp)
        {
            if (!string.IsNullOrEmpty(resp))
            {
                string[] sParts = resp.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                //0 = Pic ID
                //1 = Twitter ID
                //2 = Username

                if (sParts.Length == 3)
                {
                    this.PicID = Convert.ToInt32(sParts[0]);
                    this.StatusURL = "https://twitter.com/" + sParts[2] + "/status/" + sParts[1];
                    this.URLText = "View on Twitter";

                    this.bwTwitter.ReportProgress(100);
                    return;
                }
            }

            this.bwTwitter.ReportProgress(0);
        }

        /// <summary>
        /// Also three parts, but in a different order: picture id, account name, then photo id.
        /// Example: '42/name/555' sets PicID to 42 and links to photo 555 under that account.
        /// </summary>
        private void SetFlickrURL(string resp)
        {
            if (!string.IsNullOrEmpty(resp))
            {
                string[] sParts = resp.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                //0 = Pic ID
                //1 = Username
                //2 = PhotoID

                if (sParts.Length == 3)
                {
                    this.PicID = Convert.ToInt32(sParts[0]);
                    this.StatusURL = "https://www.flickr.com/photos/" + sParts[1] + "/"+ sParts[2];
                    this.URLText = "View on Flickr";

                    this.bwFlickr.ReportProgress(100);
                    return;
                }
            }

            this.bwFlickr.ReportProgress(0);


        }

        /// <summary>
        /// Opens the link with the shell, which hands a web address to the default browser.
        /// </summary>
        private void hplNavigate_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink linkClicked = sender as Hyperlink;
            if (linkClicked != null)
                System.Diagnostics.Process.Start(linkClicked.NavigateUri.ToString());
        }

        /// <summary>
        /// The Flickr button goes through this helper, which also clears StatusURL before the box
        /// opens.
        /// </summary>
        private void ShowFlickrMessageBox()
        {
            this.PostWebsite = 3; //Flickr
            this.StatusURL = "";
            this.ShowPostMessageBox();
        }

        /// <summary>
        /// Same check, sign-in, recheck flow as PostMessageToFB, against the Flickr endpoints and
        /// its worker.
        /// </summary>
        private void PostMessageToFlickr()
        {
            this.StartProgress("Posting to Flickr");

            int CheckStatus = this.CheckFlickrAuthStatus();

            switch (CheckStatus)
            {
                case 0: //No token exists or token expired
                    {
                        BrowserWindow bw = new BrowserWindow();
                        bw.Website = 3;
                        bw.Title = "Flickr Authentication";
                        bw.lblConnecting.Content = "Connecting to Flickr";
                        bw.URL = "http://photoshare.example/Flickr.aspx?u=" + this.UserGuid;
                        if (bw.ShowDialog() == true)
                        {
                            int NewCheckStatus = this.CheckFlickrAuthStatus();
                            if (NewCheckStatus == 1)
                                this.bwFlickr.RunWorkerAsync(); //Post now
                            else
                                this.StopProgress("Failed to post photo to Flickr");
                        }
                        else
                        {
                            this.StopProgress("Posting cancelled by User");
                        }
                        break;
                    }
                case 1: //Auth Status is valid post to Flickr
                    {
                        this.bwFlickr.RunWorkerAsync();
                        return;
                    }
                default:
                    {
                        this.StopProgress("Failed to post photo to Flickr");
                        break;
                    }

            }
        }

        private void Border_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.ShowFlickrMessageBox();
        }

        /// <summary>
        /// Opens the message box only once a photo is loaded and no work is running: pnlOutput
        /// starts transparent and StartProgress disables it. Each target gets its own default text,
        /// length limit and title field. NewWidth holds the target height: 160, or 190 for Flickr,
        /// whose box also shows the title field.
        /// </summary>
        private void ShowPostMessageBox()
        {
            if (this.pnlOutput.IsEnabled && this.pnlOutput.Opacity != 0)
            {
                double NewWidth = 160;
                if (this.PostWebsite == 1) //Facebook
                {
                    this.FlickrTitle = "";
                    // Setting the text raises txtMessage_TextChanged, which copies it into
                    // PostMessage, so this default text is what gets sent unless the user edits
                    // it.
                    this.txtMessage.Text = "Here is a pic I have enhanced with Talrerex";
                    this.txtTitle.Visibility = System.Windows.Visibility.Hidden;
                    this.lblPostMessage.Content = "Post to Facebook";
                    // MaxLength 0 means no limit; Twitter gets 90, the same figure
                    // txtMessage_TextChanged counts down from.
                    this.txtMessage.MaxLength = 0;
                    this.lblCharsLeft.Visibility = System.Windows.Visibility.Hidden;
                    // Re-enabled because txtTitle_TextChanged may have disabled the post button
                    // while the title box was empty.
                    this.brdPostMessage.IsEnabled = true;
                }
                else if (this.PostWebsite == 2) //Twitter
                {
                    this.FlickrTitle = "";
                    // PostWebsite is already 2 when this text is set, so the change handler also
                    // fills in the characters-left label.
                    this.txtMessage.Text = "Here is a pic I have enhanced with @Talrerex";
                    this.txtTitle.Visibility = System.Windows.Visibility.Hidden;
                    this.lblPostMessage.Content = "Post to Twitter";
                    this.txtMessage.MaxLength = 90;
                    this.lblCharsLeft.Visibility = System.Windows.Visibility.Visible;
                    this.brdPostMessage.IsEnabled = true;
                }
                else if (this.PostWebsite == 3) //Flickr
                {
                    this.txtMessage.Text = "Here is a pic I have enhanced with Talrerex";
                    this.txtTitle.Visibility = System.Windows.Visibility.Visible;
                    this.lblPostMessage.Content = "Post to Flickr";
                    this.txtMessage.MaxLength = 0;
                    this.lblCharsLeft.Visibility = System.Windows.Visibility.Hidden;
                    NewWidth = 190;

                    // The box shows the title that is sent: the one kept for this photo, or its
                    // file name when the Facebook or Twitter box has cleared it.
                    if (string.IsNullOrEmpty(this.FlickrTitle))
                        this.FlickrTitle = System.IO.Path.GetFileNameWithoutExtension(this.LoadedImage);
                    // Setting the title raises txtTitle_TextChanged, which enables the post button
                    // when the title is non-empty.
                    this.txtTitle.Text = this.FlickrTitle;

                    this.txtTitle.Focus();
                }
               

                // The box grows from height 0 each time it opens, whatever height it had.
                DoubleAnimation anim = new DoubleAnimation();
                anim.From = 0;
                anim.To = NewWidth;
                anim.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                this.pnlMessage.BeginAnimation(Window.HeightProperty, anim);
            }
        }

        /// <summary>
        /// Collapses the message box from its current height, including a height still being
        /// animated, down to 0. Calling it when the box is already closed animates from 0 to 0.
        /// </summary>
        private void HideMessageBox()
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.From = this.pnlMessage.Height;
            anim.To = 0;
            anim.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            this.pnlMessage.BeginAnimation(Window.HeightProperty, anim);
        }

        private void bwEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The button can be clicked while still transparent, before any photo is loaded.
            if (this.OriginalBitmap == null)
                return;

            this.HideMessageBox();

            //Ask email and name
            MessageWindow mw = new MessageWindow();

            // The dialog shows the preview exactly as it is on screen, filter and rotation
            // included.
            ImageSource source = this.imgPreview.Source;
            mw.imgPreview.Source = source;
            this.StatusURL = "";
            // Larger images are shrunk to fit; smaller ones keep their own size.
            if (source.Width > 200 || source.Height > 200)
                mw.imgPreview.Stretch = Stretch.Uniform;
            else
                mw.imgPreview.Stretch = Stretch.None;
            // The longer side is fixed at 200 and the other side is left on auto (NaN), so the
            // aspect ratio is kept.
            if (source.Width > source.Height)
            {
                mw.imgPreview.Width = 200;
                mw.imgPreview.Height = double.NaN;
            }
            else
            {
                mw.imgPreview.Width = double.NaN;
                mw.imgPreview.Height = 200;
            }

            if (mw.ShowDialog() == true)
            {
                // The three fields go to the worker as a form collection, and the subject is built
                // from the sender's name.
                this.StartProgress("Sending Email");
                string message = mw.txtMessage.Text;
                string email = mw.txtRecipient.Text;
                string Subject = mw.txtName.Text + " has shared a photo with you";
                NameValueCollection nameValue = new NameValueCollection();
                nameValue.Add("ToEmail", email);
                nameValue.Add("Subject", Subject);
                nameValue.Add("Message", message);

                this.bwEmailWorker.RunWorkerAsync(nameValue);

            }
        }

        /// <summary>
        /// Builds the image to upload from the file on disk, not from the working copy. It caps the
        /// longer side at 1200, rotates by Rotate, then applies the filter. Callers run it on
        /// worker threads, and through ApplyFilter it resets PicID to 0.
        /// </summary>
        private System.Drawing.Bitmap GetImageForUpload()
        {
            System.Drawing.Bitmap UploadBitmap = null;
            using (System.Drawing.Image OriginalImage = System.Drawing.Image.FromFile(this.LoadedImage))
            {
                //Get an Image


                //Resize it to maximum size of 1200 x 1200

                int NewWidth = 0; int NewHeight = 0;
                if (OriginalImage.Width > 1200 || OriginalImage.Height > 1200)
                {
                    // Example: 4000x3000 becomes 1200x900. A 2000x2000 square takes the else
                    // branch and becomes 1200x1200. A 900x600 image keeps its size.
                    if (OriginalImage.Width > OriginalImage.Height)
                    {
                        NewWidth = 1200;
                        NewHeight = (NewWidth * OriginalImage.Height) / OriginalImage.Width;
                    }
                    else
                    {
                        NewHeight = 1200;
                        NewWidth = (NewHeight * OriginalImage.Width) / OriginalImage.Height;
                    }
                }
                else
                {
                    NewWidth = OriginalImage.Width;
                    NewHeight = OriginalImage.Height;
                }

                // The new Bitmap is a separate copy, so it outlives the using block that disposes
                // the file image.
                UploadBitmap = new Bitmap(OriginalImage, new System.Drawing.Size(NewWidth, NewHeight));

                //Rotate it

                if (this.Rotate > 0)
                    UploadBitmap = Effects.Rotate(UploadBitmap, this.Rotate);

                //Apply the effect
                UploadBitmap = this.ApplyFilter(UploadBitmap);
            }

            return UploadBitmap;

        }

        /// <summary>
        /// Sends the email from the worker thread. With PicID 0, it renders and uploads the image
        /// as PostImage does, using the email fields as the form, and the reply is the new picture
        /// id. Otherwise it sends only the fields and the reply is a status. In both cases a reply
        /// above 0 reports 100 and anything else reports 0.
        /// </summary>
        private void PostByEmail(object EmailInput)
        {
            // The URL is built before any rendering, so on the upload path it carries the PicID of
            // 0.
            string PostURL = String.Format("http://photoshare.example/Email.ashx?a=post&guid={0}&p={1}&f={2}", this.UserGuid, this.PicID, (int)this.SelectedFilter);

            NameValueCollection nameValue = (NameValueCollection)EmailInput;



            if (this.PicID == 0)
            {
                System.Drawing.Bitmap UploadBitmap = this.GetImageForUpload();
                if (UploadBitmap != null)
                {
                    string TempFile = System.IO.Path.GetTempFileName();
                    System.IO.File.Delete(TempFile);
                    TempFile = TempFile.Replace(".tmp", ".jpg");

                    UploadBitmap.Save(TempFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                    UploadBitmap.Dispose();

                    //TempFile points to a saved temp file, upload this file to the server

                    if (System.IO.File.Exists(TempFile))
                    {
                        string ResultPage = "";
                        using (WebClient wc = new WebClient())
                        {
                            try
                            {
                                using (System.IO.Stream fs = System.IO.File.Open(TempFile, System.IO.FileMode.Open))
                                {

                                    UploadFile img = new UploadFile();
                                    img.Name = "source";
                                    img.Filename = "upload.jpg";
                                    img.ContentType = "image/jpeg";
                                    img.Stream = fs;

                                    UploadFile[] uploadFiles = new UploadFile[] { img };

                                    byte[] result = Common.UploadFiles(PostURL, uploadFiles, nameValue);

                                    ResultPage = Encoding.Default.GetString(result);
                                    // A non-numeric reply throws into the catch below and reports
                                    // 0.
                                    PicID = Convert.ToInt32(ResultPage);

                                    img.Stream.Close();

                                    if (PicID > 0)
                                        this.bwEmailWorker.ReportProgress(100);
                                    else
                                        this.bwEmailWorker.ReportProgress(0);
                                }
                            }
                            catch (Exception)
                            {
                                this.bwEmailWorker.ReportProgress(0);
                            }

                        }

                        // The temporary JPEG is deleted after the upload has closed its stream.
                        System.IO.File.Delete(TempFile);
                    }
                    
                }
            }
            else
            {
                using (System.Net.WebClient wc = new WebClient())
                {

                    try
                    {
                        // The server already holds the image under PicID, so only the recipient,
                        // subject and message are sent.
                        byte[] Resp = wc.UploadValues(PostURL, nameValue);
                        string ResultPage = Encoding.Default.GetString(Resp);
                        int Status = Convert.ToInt32(ResultPage);
                        if (Status > 0)
                            bwEmailWorker.ReportProgress(100);
                        else
                            bwEmailWorker.ReportProgress(0);
                    }
                    catch
                    {
                        bwEmailWorker.ReportProgress(0);

                    }

                }
            }
        }

        private void bwEmailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.PostByEmail(e.Argument);
            }
            catch
            {
                // A failed render or write of the image reports failure, as a failed upload does.
                this.bwEmailWorker.ReportProgress(0);
            }
        }

        private void bwEmailWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
                this.StopProgress("Failed to send photo by Email");
            else if (e.ProgressPercentage == 100)
                this.StopProgress("Photo sent by Email",true);
        }

        /// <summary>
        /// Same as the Facebook handler: the message box collapses only on success.
        /// </summary>
        private void bwFlickr_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
                this.StopProgress("Failed to post photo to Flickr");
            else if (e.ProgressPercentage == 100)
            {
                this.HideMessageBox();
                this.StopProgress("Photo posted to Flickr", true);
            }
        }

        /// <summary>
        /// The Flickr post is built inline here rather than in a separate method; a non-empty reply
        /// goes to SetFlickrURL.
        /// </summary>
        void bwFlickr_DoWork(object sender, DoWorkEventArgs e)
        {
            string PostURL = String.Format("http://photoshare.example/Flickr.ashx?a=post&guid={0}&p={1}&f={2}", this.UserGuid, this.PicID, (int)this.SelectedFilter);
            string ResultPage = this.PostImage(PostURL);
            if (string.IsNullOrEmpty(ResultPage))
                this.bwFlickr.ReportProgress(0);
            else
                this.SetFlickrURL(ResultPage);

        }

        /// <summary>
        /// Any other PostWebsite value, such as the initial 0, does nothing.
        /// </summary>
        private void btnPostMessage_Click(object sender, RoutedEventArgs e)
        {
            if (this.PostWebsite == 1) //Facebook
                this.PostMessageToFB();
            else if (this.PostWebsite == 2) //Twitter
                this.PostMessageToTwitter();
            else if (this.PostWebsite == 3) //Flickr
                this.PostMessageToFlickr();
        }

        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.PostMessage = this.txtMessage.Text;
            if (this.PostWebsite == 2) //Twitter
            {
                // Example: 30 characters typed show 'Chars Left:60'. The MaxLength of 90 that
                // ShowPostMessageBox sets stops typing from pushing the count below zero.
                int CharsLeft = 90 - this.txtMessage.Text.Length;
                this.lblCharsLeft.Content = "Chars Left:" + CharsLeft;
            }

        }

        /// <summary>
        /// Reads one EXIF tag from a JPEG file with WPF's decoder and returns it as text. Tag
        /// numbers below 1000 are read from the main image directory, and larger ones from the EXIF
        /// sub-directory. Non-JPEG files and any failure, including a missing tag whose query gives
        /// null, return an empty string.
        /// </summary>
        private string GetEXIFValue(int ExifTagID, string ImageName)
        {
            string ExifData = "";

            try
            {
                string Extension = System.IO.Path.GetExtension(ImageName).ToLower();
                if (Extension == ".jpg" || Extension==".jpeg")
                {
                    using (FileStream sourceStream = new FileStream(ImageName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                    {
                        System.Windows.Media.Imaging.BitmapDecoder source = BitmapDecoder.Create(sourceStream,
                        BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

                        BitmapMetadata BitmapMetadataSource = (BitmapMetadata)source.Frames[0].Metadata.Clone();

                        string queryString = "";
                        if (ExifTagID < 1000)
                            queryString = "/app1/ifd/exif:{uint=" + ExifTagID + "}";
                        else
                            queryString = "/app1/ifd/exif/subifd:{uint=" + ExifTagID + "}";

                        object Value = BitmapMetadataSource.GetQuery(queryString);
                        ExifData = Value.ToString();
                    }

                    

                }
                else
                    return "";
            }
            catch (Exception)
            {
                return "";
            }
            return ExifData;

        }

        /// <summary>
        /// Maps EXIF orientation values to clockwise degrees: 3 gives 180, 6 gives 90 and 8 gives
        /// 270. The value 1, the mirrored values 2, 4, 5 and 7, and anything else give 0, so
        /// mirroring is not undone.
        /// </summary>
        private int GetRotationFromOrientation(int orientation)
        {
            switch (orientation)
            { 
                case 3: return 180;
                case 6: return 90;
                case 8: return 270;
                default: return 0;
            }
        }

        private void txtTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes made before the window has loaded are ignored. After that, an empty title
            // disables the post button and leaves FlickrTitle at its last non-empty value.
            if (this.IsLoaded)
            {
                if (string.IsNullOrEmpty(this.txtTitle.Text))
                {
                    this.brdPostMessage.IsEnabled = false;
                    return;
                }
                else
                {
                    this.brdPostMessage.IsEnabled = true;
                    this.FlickrTitle = this.txtTitle.Text;
                }
            }
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the message box without posting.
            this.HideMessageBox();
        }

        private void brdEffectHaze_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.Haze;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void brdEffectKeyhole_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OriginalBitmap != null)
            {
                this.SelectedFilter = Filter.KeyHole;
                this.ShowBorderCheckBox();
                this.imgPreview.Source = GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Calls made before the window has loaded are skipped, because EffectsWidth is only
            // measured in Window_Loaded_1.
            if(this.IsLoaded)
                this.SetScrollerWidth();
        }

        /// <summary>
        /// Scrolls the effects list back toward its start by shifting its left margin. A negative
        /// margin means it has been scrolled right. Each step is one scroller width, or HiddenWidth
        /// when that is smaller, clamped so the margin never goes above 0. Example: margin -350,
        /// scroller 750 and HiddenWidth 350 give -350 + 350 = 0.
        /// </summary>
        private void brdLeftNav_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Thickness endMargin = this.pnlEffectsList.Margin;
            if (endMargin.Left < 0)
            {
                double newMargin=0;
                //Scroll left
                if (this.HiddenWidth > this.pnlScroller.Width)
                    newMargin = this.pnlEffectsList.Margin.Left + this.pnlScroller.Width;
                else
                    newMargin = this.pnlEffectsList.Margin.Left + this.HiddenWidth;

                if (newMargin > 0)
                    newMargin = 0;

                ThicknessAnimation thkAnim = new ThicknessAnimation();
                thkAnim.From = this.pnlEffectsList.Margin;
                thkAnim.To = new Thickness(newMargin,0,0,0);
                thkAnim.Duration = new Duration(TimeSpan.FromSeconds(1));

                this.pnlEffectsList.BeginAnimation(Window.MarginProperty, thkAnim);
            }
        }

        /// <summary>
        /// Shows the border checkbox only for the eight filters whose border depends on AddBorder:
        /// Delhi, Rome, Evening, OldTV, Matrix, Bubblegum, Earth and Vintage. It centres the box
        /// under the selected thumbnail. Setting IsChecked raises the Checked or Unchecked handler
        /// only when the value changes, and that handler updates AddBorder and redraws the preview.
        /// </summary>
        private void ShowBorderCheckBox()
        {
            Border SelectedBorder = null;
            if (this.SelectedFilter == Filter.Delhi)
                SelectedBorder = this.brdEffectDelhi;
            else if (this.SelectedFilter == Filter.Rome)
                SelectedBorder = this.brdEffectRome;
            else if (this.SelectedFilter == Filter.Evening)
                SelectedBorder = this.brdEffectEvening;
            else if (this.SelectedFilter == Filter.OldTV)
                SelectedBorder = this.brdEffectOldTV;
            else if (this.SelectedFilter == Filter.Matrix)
                SelectedBorder = this.brdEffectMatrix;
            else if (this.SelectedFilter == Filter.Bubblegum)
                SelectedBorder = this.brdEffectBubblegum;
            else if (this.SelectedFilter == Filter.Earth)
                SelectedBorder = this.brdEffectEarth;
            else if (this.SelectedFilter == Filter.Vintage)
                SelectedBorder = this.brdEffectVintage;

            if (SelectedBorder != null)
            {
                // The thumbnail's parent must be a StackPanel; its top-left corner is converted
                // into pnlEffects coordinates, which include any current scroll margin.
                System.Windows.Point translatePoint = ((StackPanel)SelectedBorder.Parent).TransformToAncestor(this.pnlEffects).Transform(new System.Windows.Point(0, 0));
                this.chkAddBorder.IsChecked = true;
                // Example: a border panel 100 wide under a thumbnail panel 60 wide gives an offset
                // of 20, so a thumbnail at x 300 puts the box at 280.
                double NewLeft = (this.pnlBorder.ActualWidth - ((StackPanel)SelectedBorder.Parent).ActualWidth) / 2;
                this.pnlBorder.Margin = new Thickness(translatePoint.X-NewLeft, 0, 0, 0);
                this.pnlBorder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.chkAddBorder.IsChecked = false;
                this.pnlBorder.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Scrolls the effects list toward its end. maxMargin is the most negative margin, the
        /// scroller width minus the list width. Each step is one scroller width, or HiddenWidth
        /// when that is smaller, clamped at maxMargin. Example: a scroller 750 wide and a list 1100
        /// wide give -350, so from margin 0 one step reaches -350. While the scroller width is NaN,
        /// maxMargin is NaN, the comparison is false and nothing moves.
        /// </summary>
        private void Border_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            double maxMargin = this.pnlScroller.Width - this.pnlEffectsList.ActualWidth;
            if (this.pnlEffectsList.Margin.Left >= maxMargin)
            {
                //Scroll right
                double newMargin = 0;

                if (this.HiddenWidth > this.pnlScroller.Width)
                    newMargin = this.pnlEffectsList.Margin.Left - this.pnlScroller.Width;
                else
                    newMargin = this.pnlEffectsList.Margin.Left - this.HiddenWidth;

                if (newMargin <= maxMargin)
                    newMargin = maxMargin;

                ThicknessAnimation thkAnim = new ThicknessAnimation();
                thkAnim.From = this.pnlEffectsList.Margin;
                thkAnim.To = new Thickness(newMargin, 0, 0, 0);
                thkAnim.Duration = new Duration(TimeSpan.FromSeconds(1));

                this.pnlEffectsList.BeginAnimation(Window.MarginProperty, thkAnim);

            }
        }

        /// <summary>
        /// Raised by the user or by ShowBorderCheckBox setting IsChecked; it redraws the preview
        /// with the border. Events raised before the window has loaded are ignored.
        /// </summary>
        private void chkAddBorder_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                this.AddBorder = true;
                this.imgPreview.Source = this.GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        /// <summary>
        /// Same as the Checked handler, but redraws without the border.
        /// </summary>
        private void chkAddBorder_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                this.AddBorder = false;
                this.imgPreview.Source = this.GetBitmapSource(ApplyFilter(this.OriginalBitmap));
            }
        }

        /// <summary>
        /// Only the first dropped file is used, and only when its extension is one the open dialog
        /// also accepts. Other drops, and drops that carry no files, are ignored.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop,false);
            if (files != null && files.Length > 0)
            {
                string[] extensions = { ".jpg", ".jpeg", ".bmp", ".png",".gif",".tif",".tiff" };
                int i = Array.IndexOf(extensions, System.IO.Path.GetExtension(files[0]).ToLower());
                if (i >= 0)
                    this.LoadPhoto(files[0]);
            }

        }

        
    }
}

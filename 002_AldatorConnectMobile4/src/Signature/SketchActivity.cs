/*
 * Runs a drawing screen where the user sketches on a SketchView, optionally over an existing
 * sketch or photo, and saves the result as a PNG whose path is returned to the calling activity.
 * OnCreate reads the intent extras and sets the orientation, then waits 200 ms before
 * OnCreatePart2 sizes and adds the SketchView, loads any existing image after a further delay and
 * restores the brush settings saved by OnPause. Options-menu items are matched by their title
 * text, and drawing-mode items carry a tick prefix on the current mode. The brush width and colour
 * panels are overlaid on the layout while the menu and sketch are locked. Choosing OK saves the
 * sketch and finishes with Ok or Canceled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;

using Aldator.ConnectMobile4.Support;


namespace Aldator.ConnectMobile4.Signature
{
    [Activity (Label = "Sketch")]
    public class SketchActivity : BaseActivity, ISketchUndo

    {
        /// <summary>
        /// Brush width in pixels. The default of 5 matches the default RestoreWidthAndColour uses,
        /// and the value is written back to preferences in OnPause.
        /// </summary>
        private int m_currentBrushWidth = 5;
        /// <summary>
        /// The colour is kept as a name rather than a Color so it can be stored as a preference
        /// string; GetColourFromString maps it back, so every name must be one that method
        /// recognises.
        /// </summary>
        private string m_currentBrushColourName = "Black";
        /// <summary>
        /// Decoded image for the sketch being edited. For photos it is replaced by a scaled copy
        /// before it becomes the SketchView background.
        /// </summary>
        private Bitmap m_existingBitmap;
        private RelativeLayout m_relativeLayout;
        private SketchView m_SketchView;
        private SeekBar m_widthSeekBar;
        private LinearLayout m_widthSeekBarLayout;
        private LinearLayout m_colourPickerLayout;
        /// <summary>
        /// While true, OnMenuItemSelected ignores every item. It is set by DisableControls while
        /// the width or colour panel is showing and cleared when that panel's choice is made.
        /// </summary>
        private bool m_controlDisabled;

        /// <summary>
        /// When true, the existing image is scaled to fit the SketchView and the save goes to a new
        /// file instead of overwriting the photo.
        /// </summary>
        private bool m_isPhoto;
        private string m_filename;
        /// <summary>
        /// Stays -1 when the caller passes no "jobid" extra. It is only used to build a unique file
        /// name for a new sketch.
        /// </summary>
        private int m_jobId = -1;

        //Resolution of the original photo
        private int m_originalWidth;

        /// <summary>
        /// Zero when the caller passed no dimensions. Together with the width, it decides the
        /// orientation in SetOrientation and the output resolution in SaveSketch.
        /// </summary>
        private int m_originalHeight;

        public Bitmap Bitmap { get { return m_Bitmap; } set { m_Bitmap = value; } }

        /// <summary>
        /// Current drawing mode. The SetUp methods compare against it to skip redundant changes,
        /// and TickModeMenuItem uses it to decide which item gets the tick.
        /// </summary>
        public SketchMode Mode { get { return m_mode; } set { m_mode = value; } }

        private Bitmap m_Bitmap;

        private SketchMode m_mode;

        /// <summary>
        /// Limits LoadExistingImage to a single delayed retry. It is set before the retry is
        /// scheduled and never reset, so a second failure does not schedule another.
        /// </summary>
        private bool m_hasImageLoadingBeenRerun;

        /// <summary>
        /// The lock item's title switches between "Lock" and "Unlock" to route the next tap. The
        /// undo item's visibility is driven by UndoStatusChanged.
        /// </summary>
        private IMenuItem m_lockMenuItem, m_undoMenuItem;
        /// <summary>
        /// Pairs each drawing mode with its menu item so TickModeMenuItem can add or remove the
        /// tick. It is rebuilt each time the options menu is created.
        /// </summary>
        private List<ModeMenuItemContainer> m_modeMenuItems;

        public SketchActivity()
        {
            this.IsJobDataLoaded = true;
        }

        #region button

        /// <summary>
        /// Pressing back only shows a confirmation dialog. The activity closes only through
        /// UserChoseToGoBack, the callback handed to the dialog.
        /// </summary>
        public override void OnBackPressed()
        {
            AndroidDialogBox.ShowDialogBox(this, "Exit?", "Are you sure you want to exit? Any data you have entered will be lost.", "Yes", "No", UserChoseToGoBack);
        }

        private void UserChoseToGoBack(object sender, DialogClickEventArgs e)
        {
            // Calls the base implementation directly. Calling this class's override would show the
            // confirmation dialog again instead of leaving.
            base.OnBackPressed();
        }

        #endregion button

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            // Both extras default to 0 when absent, which SetOrientation and SaveSketch treat as
            // "no dimensions supplied".
            this.m_originalWidth = this.Intent.GetIntExtra("width", 0);
            this.m_originalHeight = this.Intent.GetIntExtra("height", 0);

            // The orientation is requested before SetContentView, so the layout is inflated for
            // the chosen orientation.
            SetOrientation();

            SetContentView (Resource.Layout.SketchView);
          
            this.m_jobId = Intent.GetIntExtra("jobid", -1);

            // May be null or empty for a new sketch. OnCreatePart2 loads an existing image only
            // when it is neither.
            this.m_filename = this.Intent.GetStringExtra("filename");
            this.m_isPhoto = this.Intent.GetBooleanExtra("isphoto", false);

            this.m_relativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.relativelayoutSketch);
     
            //Run using a delay as, otherwise, the dimensions of the relative layout are 0
            new Common.Pause(200, OnCreatePart2 , this).PauseOnAnotherThread();

        }

        /// <summary>
        /// Picks portrait or landscape from the supplied image dimensions. For example, 1200 x 1600
        /// gives portrait, while 1600 x 1200 or an equal 1000 x 1000 gives landscape, because only
        /// width &lt; height selects portrait. Without dimensions, the orientation comes from
        /// ViewSupport.GetOrientation.
        /// </summary>
        private void SetOrientation()
        {
            //If Screen dimensions were passed, use these to set the view
            if(m_originalWidth != 0 && m_originalHeight != 0)
            {
                if(m_originalWidth < m_originalHeight)
                {
                    this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                }
                else
                {
                    this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                }
            } 
            else
            {
                this.RequestedOrientation = ViewSupport.GetOrientation(this);
            }
        }

        /// <summary>
        /// Must run after the relative layout has been measured, because the SketchView size is
        /// derived from the layout's current Width and Height.
        /// </summary>
        private void OnCreatePart2 ()
        {
            Display display = this.WindowManager.DefaultDisplay;

            // The SketchView takes 90% of each dimension and is centred. For example, a 1000 x 800
            // layout gives a 900 x 720 view, leaving a margin around the border.
            int height = (int)(this.m_relativeLayout.Height * 0.9);
            int width = (int)(this.m_relativeLayout.Width * 0.9);

            this.m_SketchView = new SketchView (this, null, this.m_relativeLayout);
            this.m_SketchView.SetBackgroundColor (Color.White);
            RelativeLayout.LayoutParams layoutParms = new RelativeLayout.LayoutParams (width, height); 
                        
            layoutParms.AddRule (LayoutRules.CenterInParent);
            this.m_SketchView.LayoutParameters = layoutParms;
           
            this.m_relativeLayout.AddView (this.m_SketchView);

            ViewSupport.AddBorderToView(m_SketchView, this);

            // The existing image is loaded after another 200 ms delay. LoadExistingImage scales
            // against the SketchView's Width and Height, which are read from the view just added
            // here.
            if(this.m_filename != null && this.m_filename != "")
            {
                new Common.Pause(200, this.LoadExistingImage, this).PauseOnAnotherThread();
            }

            // Must come after the SketchView is created, because restoring the brush settings
            // calls into it.
            this.RestoreWidthAndColour();


        }




        /// <summary>
        /// Decodes the file named in the intent and sets it as the SketchView background. Photos
        /// are first scaled to fit the view while keeping their aspect ratio. A missing file shows
        /// a toast and raises alert 6128, and any exception is reported as alert 6169.
        /// </summary>
        private void LoadExistingImage()
        {
            try
            {
                if (File.Exists(this.m_filename))
                {
                    this.m_existingBitmap = BitmapFactory.DecodeFile(this.m_filename);

                    if(this.m_isPhoto)
                    {
                        //only used for photo, as on other sketches the image is already the same size as the sketch layout

                        if (this.m_existingBitmap == null && !m_hasImageLoadingBeenRerun)
                        {
                            // The flag is set before the retry is scheduled, so if the second
                            // attempt also decodes to null it skips this branch. Reading Height on
                            // the null bitmap then throws, and the catch below reports it.
                            m_hasImageLoadingBeenRerun = true;
                            //Load the image again in 0.5 seconds
                            new Common.Pause(500, LoadExistingImage, this).PauseOnAnotherThread();
                            return;
                        }

                        int desiredWidth = m_SketchView.Width;

                        //Scale the bit map down to the same size the SketchView
                        float desiredHeightRatio = (float)this.m_SketchView.Height / (float)this.m_existingBitmap.Height;
                        float desiredWidthRatio = (float)desiredWidth / (float)this.m_existingBitmap.Width;

                        // Taking the smaller ratio makes the image fit inside the view in both
                        // directions. For example, a 3000 x 4000 photo in a 900 x 720 view gives
                        // ratios 0.3 and 0.18; 0.18 is used, so the result is 540 x 720.
                        float ratios = Math.Min(desiredHeightRatio, desiredWidthRatio);

                        int newWidth = (int)(this.m_existingBitmap.Width * ratios);
                        int newHeight = (int)(this.m_existingBitmap.Height * ratios );

                        //Bug - IF you have opened the filter activity, and the only thing in the DCIM/Camera is the picture you just entered, then the image won't load.
                        //This is because BitmapFactory cannot create a bitmap for the image. However, it has been impossible to track down why this happens
                        //All we can do is try again
                        if(newWidth == 0 || newHeight == 0 )
                        {
                            // Only the first zero-size result schedules a retry. On the second
                            // attempt execution continues into CreateScaledBitmap with the zero
                            // dimension, and any exception is caught below.
                            if(!m_hasImageLoadingBeenRerun)
                            {
                                m_hasImageLoadingBeenRerun = true;
                                //Load the image again in 0.5 seconds
                                new Common.Pause(500, LoadExistingImage, this).PauseOnAnotherThread();
                                return;
                            }
                        }

                        // Replaces the decoded bitmap with the scaled copy, so the background is
                        // drawn at the fitted size.
                        this.m_existingBitmap = Bitmap.CreateScaledBitmap(this.m_existingBitmap, newWidth, newHeight, true);

                        //Possibly not required
                        RelativeLayout.LayoutParams layoutParms = new RelativeLayout.LayoutParams(newWidth, newHeight);
                        layoutParms.AddRule(LayoutRules.CenterInParent);
                        this.m_SketchView.LayoutParameters = layoutParms;
                    }

                    // Non-photo sketches reach this line with the bitmap as decoded, unscaled.
                    this.m_SketchView.Background = new BitmapDrawable(this.m_existingBitmap);
                }
                else
                {
                    Toast.MakeText(this, "Could not find the sketch to edit. Please contact support.", ToastLength.Long).Show();
                    AlertHandler.SendAlert(6128, "Could not find the sketch to edit. Filename :[" + m_filename + "]", MessageType.Warning);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6169, "A problem occurred loading the sketch [" + this.m_filename + "]", ex, MessageType.Warning);
            }

        }

        /// <summary>
        /// Decodes a fixed file under external storage and passes it to SketchView.LoadBitmap. If
        /// the file does not exist, nothing happens.
        /// </summary>
        private void LoadSketch ()
        {
            string filePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Aldator/test.png";

            if (File.Exists (filePath)) {
                Bitmap bitmap = BitmapFactory.DecodeFile (filePath);
                this.m_SketchView.LoadBitmap (bitmap);
            }
        }

        #region options

        /// <summary>
        /// Items are identified later only by their title text, so each title here must match a
        /// case in OnMenuItemSelected. Undo starts hidden until the SketchView reports that
        /// something can be undone.
        /// </summary>
        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            m_modeMenuItems = new List<ModeMenuItemContainer>();

            IMenuItem menuitem = menu.Add("OK");
            menuitem.SetShowAsAction(ShowAsAction.IfRoom);

            menuitem = menu.Add("Change Brush Width");
            menuitem.SetShowAsAction(ShowAsAction.Never);

            menuitem = menu.Add("Change Brush Colour");
            menuitem.SetShowAsAction(ShowAsAction.Never);

            menuitem = menu.Add("Free Draw");
            menuitem.SetShowAsAction(ShowAsAction.Never);
            m_modeMenuItems.Add(new ModeMenuItemContainer(SketchMode.Smooth, menuitem));

            menuitem = menu.Add("Draw Line");
            menuitem.SetShowAsAction(ShowAsAction.Never);
            m_modeMenuItems.Add(new ModeMenuItemContainer(SketchMode.Line, menuitem));
                    
            menuitem = menu.Add("Draw Rectangle");
            menuitem.SetShowAsAction(ShowAsAction.Never);
            m_modeMenuItems.Add(new ModeMenuItemContainer(SketchMode.Rectangle, menuitem));
            
            menuitem = menu.Add("Draw Circle");
            menuitem.SetShowAsAction(ShowAsAction.Never);
            m_modeMenuItems.Add(new ModeMenuItemContainer(SketchMode.Circle, menuitem));

            m_undoMenuItem = menu.Add("Undo");
            m_undoMenuItem.SetShowAsAction(ShowAsAction.Never);
            m_undoMenuItem.SetVisible(false);

            menuitem = menu.Add("Clear");
            menuitem.SetShowAsAction (ShowAsAction.Never);
            
            m_lockMenuItem = menu.Add("Lock");
            menuitem.SetShowAsAction (ShowAsAction.Never);

            // Marks the mode that is already active, since the list was just rebuilt with
            // untouched titles.
            this.TickModeMenuItem();


            return base.OnCreateOptionsMenu (menu);
        }

        /// <summary>
        /// Dispatches on the item's title text. Once TickModeMenuItem prefixes the active mode's
        /// item with a tick, that item matches no case. This only affects the mode already in use,
        /// where the SetUp method would have returned early anyway. The base implementation is
        /// called whether or not the item was handled.
        /// </summary>
        public override bool OnMenuItemSelected (int featureId, IMenuItem item)
        {
            if (!this.m_controlDisabled)
            {
                switch (item.TitleFormatted.ToString())
                {
                    case "OK":
                        this.SaveAndClose();
                        break;
                    case "Load":
                        this.LoadSketch();
                        break;
                    case "Draw Line":
                        this.SetUpDrawLine();
                        break;
                    case "Draw Rectangle":
                        this.SetUpDrawRectangle();
                        break;
                    case "Draw Circle":
                        this.SetUpDrawCircle();
                        break;
                    case "Free Draw":
                        this.SetUpFreeDraw();
                        break;
                    case "Change Brush Width":
                        this.SetUpChangeBrushWidth();
                        break;
                    case "Change Brush Colour":
                        this.SetUpChangeBrushColour();
                        break;
                    case "Clear":
                        this.Clear();
                        break;
                    case "Undo":
                        this.Undo();
                        break;
                    case "Lock":
                        this.Lock();
                        break;
                    case "Unlock":
                        this.Unlock();
                        break;
                    default:
    
                        break;
                }
            }

            return base.OnMenuItemSelected (featureId, item);
        }

        /// <summary>
        /// Puts "√" in front of the current mode's title and strips it from the others. For
        /// example, switching from Free Draw to Line turns "√Free Draw" into "Free Draw" and "Draw
        /// Line" into "√Draw Line". Substring(1) relies on the tick always being the first
        /// character, which is how it is added.
        /// </summary>
        private void TickModeMenuItem()
        {
            string checkedString = "√";
            foreach(ModeMenuItemContainer container in this.m_modeMenuItems)
            {
                string menuItemString = container.MenuItem.TitleFormatted.ToString();

                if (container.Mode != Mode && menuItemString.Contains(checkedString))
                {
                    menuItemString = menuItemString.Substring(1);
                    container.MenuItem.SetTitle(menuItemString);
                }
                else if (container.Mode == Mode && !menuItemString.Contains(checkedString))
                {
                    container.MenuItem.SetTitle(checkedString + menuItemString);
                }
            }
        }

        /// <summary>
        /// Unlock and Lock set SketchView.Locked and swap the item's title, so the next tap on the
        /// same item reaches the opposite case in OnMenuItemSelected.
        /// </summary>
        private void Unlock()
        {
            this.m_SketchView.Locked = false;
            this.m_lockMenuItem.SetTitle("Lock");
        }

        private void Lock()
        {
            this.m_SketchView.Locked = true;
            this.m_lockMenuItem.SetTitle("Unlock");
        }

        private void Undo()
        {
            this.m_SketchView.Undo();
        }

        /// <summary>
        /// The sketch is cleared only from the dialog's callback, after the user confirms.
        /// </summary>
        private void Clear()
        {
            AndroidDialogBox.ShowDialogBox(this, "Clear sketch?", "Are you sure you want to clear the sketch?", "Yes", "No", UserChoseToClear);
        }

        private void UserChoseToClear(object sender, DialogClickEventArgs e)
        {
            this.m_SketchView.Clear();
        }
        /// <summary>
        /// Returns the saved path in the "filepath" extra. The result is Ok if SaveSketch succeeded
        /// and Canceled otherwise. SaveSketch may already have chosen a path before failing, so a
        /// Canceled result can still carry a non-empty path.
        /// </summary>
        private void SaveAndClose()
        {
          
            string filepath;
            bool hasSketchBeenSaved = this.SaveSketch(out filepath);

            Bundle parameterBundle = new Bundle ();
            parameterBundle.PutString("filepath", filepath == null ? null : filepath);

            //Return the result to the activity that called us
            Intent intent = new Intent();
            intent.PutExtras (parameterBundle);

            if(hasSketchBeenSaved)
            {
                this.SetResult (Result.Ok, intent);
            }
            else
            {
                this.SetResult (Result.Canceled, intent);
            }

            //when a back press occurs, the previous activity checks the return value. - the return we have set
            this.Finish ();
        }

        /// <summary>
        /// Chooses the output path, renders the SketchView at the target resolution and writes the
        /// PNG bytes to that path. Failures show a toast and return false; exceptions also raise
        /// alert 6127.
        /// </summary>
        private bool SaveSketch(out string filePath)
        {
            filePath = "";
            try
            {
                // An existing non-photo sketch is overwritten in place. Photos and new sketches
                // get a unique file name in the attachments folder, built from "sketch.png" and
                // the job id, so the original photo is left unchanged.
                if (this.m_filename != null && this.m_filename != "" && !this.m_isPhoto)
                {
                    //Used for when updating a sketch on the jobsheet
                    filePath = m_filename;
                } else
                {
                    //Generate a file path to save the filter
                    string attachmentsPath = TSetupBase.Dirs.AttachmentsFolder_;

                    filePath = attachmentsPath + Aldator.Common.IOFuncs.GetUniqueFileName("sketch.png", this.m_jobId);
                }

                this.m_relativeLayout.DrawingCacheEnabled = true;

                int width;
                int height;
                //If dimensions were passed in (photo) use these for the resolution of the image
                if(this.m_originalWidth > 0 && this.m_originalHeight > 0)
                {
                    width = m_originalWidth;
                    height = m_originalHeight;
                }
                else
                {
                    //..Otherwise, this must be a filter, so save at 480x640 res
                    width = Settings.GetSettings("SaveSketch").GetSettingValueInt("ResolutionWidth", 480);
                    height = Settings.GetSettings("SaveSketch").GetSettingValueInt("ResolutionHeight", 640);
                }

                byte[] bitmapData;
                
                // Save returns the rendered bitmap and fills bitmapData with its PNG-compressed
                // bytes; the bytes are what gets written to disk.
                Bitmap drawingCacheBitmap = this.m_SketchView.Save(out bitmapData, width, height, Bitmap.CompressFormat.Png);

                if (drawingCacheBitmap != null)
                {
                    // The using block disposes the rendered bitmap once the bytes have been
                    // written.
                    using (drawingCacheBitmap)
                    {
                        // A missing byte array is reported as a retrieval problem, which is a
                        // different message from the save failure shown when no bitmap is
                        // returned.
                        if (drawingCacheBitmap == null || bitmapData == null)
                        {
                            Toast.MakeText(this, "A problem occurred retrieving the sketch. Please contact support if this persists.", ToastLength.Long).Show();
                            return false;
                        }
                        using (Java.IO.FileOutputStream filterOutput = new Java.IO.FileOutputStream(filePath))
                        {
                            filterOutput.Write(bitmapData);

                            filterOutput.Close();


                        }
                    }
                } else
                {
                    Toast.MakeText(this, "A problem occurred saving the sketch. Please contact support.", ToastLength.Long).Show();
                    return false;
                }
            
            } catch (Exception ex)
            {
                AlertHandler.SendAlert(6127, "A problem occurred saving a sketch", ex, MessageType.Warning);
                Toast.MakeText(this, "A problem occurred saving the sketch. Please contact support.", ToastLength.Long).Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges two bitmaps pixel by pixel, treating white as empty. Where the pixels are equal,
        /// that value is kept. Where the background is white, the foreground pixel is used.
        /// Otherwise, the background pixel wins. For example, a white background under red gives
        /// red, and black under red stays black. The loop runs over the background's pixels and
        /// indexes the foreground's, so the foreground must have at least as many pixels.
        /// </summary>
        public static Bitmap CombineImages(Bitmap background, Bitmap foreground)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(background.Width, background.Height, Bitmap.Config.Argb8888);
            int backgroundPixel;
            int foregroundPixel;
            int tempPixel;
            int[] backgroundPixels = new int[background.Width * background.Height];
            background.GetPixels(backgroundPixels, 0, background.Width, 0, 0, background.Width, background.Height);
            int[] foregroundPixels = new int[foreground.Width * foreground.Height];
            foreground.GetPixels(foregroundPixels, 0, foreground.Width, 0, 0, foreground.Width, foreground.Height);
            int[] outputPixels = new int[foreground.Width * foreground.Height];
            for (int i = 0; i <= backgroundPixels.GetUpperBound(0); i++)
            {
               
                backgroundPixel = backgroundPixels[i];
                foregroundPixel = foregroundPixels[i];
                if (backgroundPixel == foregroundPixel)
                {
                    tempPixel = backgroundPixel;
                }
                else
                {
                    if (backgroundPixel != (int)Color.White && foregroundPixel != (int)Color.White)
                    {
                        tempPixel = foregroundPixel;
                    }
                    if (backgroundPixel == (int)Color.White)
                    {
                        tempPixel = foregroundPixel;
                    }
                    else
                    {
                        tempPixel = backgroundPixel;
                    }

                }
                outputPixels[i] = tempPixel;
            }
            // The output is written using the foreground's width and height, so both images are
            // expected to have the same size.
            bitmap.SetPixels(outputPixels, 0, foreground.Width, 0, 0, foreground.Width, foreground.Height);
            return bitmap;
        }

        /// <summary>
        /// Returning early when Line is already active keeps the SketchView's current line setup.
        /// The view is set up before Mode changes, and the tick is moved last.
        /// </summary>
        private void SetUpDrawLine()
        {
            if (Mode == SketchMode.Line)
                return;//do not reset draw line options if user is already drawing line
            this.m_SketchView.SetUpDrawLine();
            this.Mode = SketchMode.Line;

            this.TickModeMenuItem();
        }

        /// <summary>
        /// Same pattern as SetUpDrawLine, for the Smooth mode used by "Free Draw".
        /// </summary>
        private void SetUpFreeDraw()
        {
            if (Mode == SketchMode.Smooth)
                return;//do not reset draw line options if user is already drawing freely
            this.m_SketchView.SetUpFreeDraw();
            this.Mode = SketchMode.Smooth;

            this.TickModeMenuItem();
        }

        /// <summary>
        /// Same pattern as SetUpDrawLine, for Circle mode.
        /// </summary>
        private void SetUpDrawCircle()
        {
            if (Mode == SketchMode.Circle)
                return;
            this.m_SketchView.SetUpDrawCircle();
            this.Mode = SketchMode.Circle;

            this.TickModeMenuItem();
        }

        /// <summary>
        /// Same pattern as SetUpDrawLine, for Rectangle mode.
        /// </summary>
        private void SetUpDrawRectangle()
        {
            if (Mode == SketchMode.Rectangle)
                return;
            this.m_SketchView.SetUpDrawRectangle();
            this.Mode = SketchMode.Rectangle;

            this.TickModeMenuItem();
        }

        /// <summary>
        /// Locks the sketch and the menu, then overlays the width panel at the bottom of the
        /// layout. The panel is built once and reused, and it is removed again in
        /// buttonChangeWidth_Click.
        /// </summary>
        private void SetUpChangeBrushWidth()
        {
            this.DisableControls();

            //Only load the layout if it hasn't been already
            if (this.m_widthSeekBarLayout == null || this.m_widthSeekBar == null)
                this.LoadBrushWidthLayout();

            this.m_relativeLayout.AddView(this.m_widthSeekBarLayout);
        }

        /// <summary>
        /// Builds the width panel: a label, then a row holding a seek bar and an OK button. -1 and
        /// -2 are match_parent and wrap_content. The bar takes 80% of the layout width and the
        /// button 20%; for example, 1000 px gives 800 and 200.
        /// </summary>
        private void LoadBrushWidthLayout()
        {
            this.m_widthSeekBarLayout = new LinearLayout(this);
            this.m_widthSeekBarLayout.SetBackgroundColor(Color.White);
            this.m_widthSeekBarLayout.Orientation = Orientation.Vertical;
            RelativeLayout.LayoutParams layoutParms = new RelativeLayout.LayoutParams (-1, -2); //match_parent // wrap_content
            layoutParms.AddRule(LayoutRules.AlignParentBottom);
            this.m_widthSeekBarLayout.LayoutParameters = layoutParms;

            TextView text = new TextView(this);
            LinearLayout.LayoutParams linlayoutParms = new LinearLayout.LayoutParams(-2, -2); 
            linlayoutParms.Gravity = GravityFlags.CenterHorizontal;
            text.LayoutParameters = linlayoutParms;
            text.Text = "Choose brush width:";
            text.SetTextColor(Color.Black);
            this.m_widthSeekBarLayout.AddView(text);

            LinearLayout linearLayout = new LinearLayout(this);
            linearLayout.Orientation = Orientation.Horizontal;
            linlayoutParms = new LinearLayout.LayoutParams(-1, -2); 
            linlayoutParms.Gravity = GravityFlags.CenterHorizontal;
            linearLayout.LayoutParameters = linlayoutParms;
            
            this.m_widthSeekBarLayout.AddView(linearLayout);

            int width = this.m_relativeLayout.Width;

            this.m_widthSeekBar = new SeekBar(this);
            linlayoutParms = new LinearLayout.LayoutParams((int)(width * 0.8), -2);
            linlayoutParms.Gravity = GravityFlags.CenterVertical;
            this.m_widthSeekBar.LayoutParameters = linlayoutParms;
            // The bar ranges from 0 to 50 and starts at the current width. A value of 0 is raised
            // to 1 when the user confirms.
            this.m_widthSeekBar.Max = 50;
            this.m_widthSeekBar.Progress = this.m_currentBrushWidth;

            linearLayout.AddView(this.m_widthSeekBar);

            Button button =  new Button(this);
            button.LayoutParameters = new LinearLayout.LayoutParams((int)(width * 0.2), -2);
            button.Text = "OK";
            button.Click += buttonChangeWidth_Click;
            linearLayout.AddView(button);
        }

        /// <summary>
        /// Applies the chosen width, clamping 0 to 1 so the effective range is 1 to 50. It then
        /// removes the panel, records the width so OnPause can persist it, and re-enables the
        /// controls.
        /// </summary>
        private void buttonChangeWidth_Click(object sender, EventArgs e)
        {
            int width = this.m_widthSeekBar.Progress;
            if (width == 0)
                width = 1;
            this.m_SketchView.ChangeBrushWidth(width);

            this.m_relativeLayout.RemoveView(this.m_widthSeekBarLayout);

            this.m_currentBrushWidth = width;

            this.EnableControls();
        }

        /// <summary>
        /// Like SetUpChangeBrushWidth but for colour: the menu and sketch are locked, the panel is
        /// built on first use only, and changeColourButton_Click removes it.
        /// </summary>
        private void SetUpChangeBrushColour()
        {
            this.DisableControls();

            if (this.m_colourPickerLayout == null)
                this.LoadBrushColourLayout();

            this.m_relativeLayout.AddView(this.m_colourPickerLayout);
        }

        /// <summary>
        /// Builds a row of square colour buttons, each as wide as the layout divided by the number
        /// of colours. For example, a 1050 px layout with seven colours gives 150 x 150 buttons.
        /// Each button's Tag holds its ColourWrapper so the shared click handler can tell which
        /// colour was picked.
        /// </summary>
        private void LoadBrushColourLayout()
        {
            this.m_colourPickerLayout = new LinearLayout(this);
            this.m_colourPickerLayout.SetBackgroundColor(Color.White);
            this.m_colourPickerLayout.Orientation = Orientation.Vertical;
            RelativeLayout.LayoutParams layoutParms = new RelativeLayout.LayoutParams(-1, -2); //match_parent // wrap_content
            layoutParms.AddRule(LayoutRules.AlignParentBottom);
            this.m_colourPickerLayout.LayoutParameters = layoutParms;

            TextView text = new TextView(this);
            LinearLayout.LayoutParams linlayoutParms = new LinearLayout.LayoutParams(-2, -2);
            linlayoutParms.Gravity = GravityFlags.CenterHorizontal;
            text.LayoutParameters = linlayoutParms;
            text.Text = "Choose brush colour:";
            text.SetTextColor(Color.Black);
            this.m_colourPickerLayout.AddView(text);

            LinearLayout linearLayout = new LinearLayout(this);
            linearLayout.Orientation = Orientation.Horizontal;
            linlayoutParms = new LinearLayout.LayoutParams(-1, -2);
            linlayoutParms.Gravity = GravityFlags.CenterHorizontal;
            linearLayout.LayoutParameters = linlayoutParms;

            this.m_colourPickerLayout.AddView(linearLayout);

            List<ColourWrapper> colours = new List<ColourWrapper>();

            // The names here are the ones persisted in preferences, so they must stay in step with
            // the cases in GetColourFromString.
            colours.Add(new ColourWrapper(Color.Black, "Black"));
            colours.Add(new ColourWrapper(Color.Red, "Red"));
            colours.Add(new ColourWrapper(Color.Blue, "Blue"));
            colours.Add(new ColourWrapper(Color.Yellow, "Yellow"));
            colours.Add(new ColourWrapper(Color.Green, "Green"));
            colours.Add(new ColourWrapper(Color.Magenta, "Magenta"));
            colours.Add(new ColourWrapper(Color.Cyan, "Cyan"));

            float buttonWidth = this.m_relativeLayout.Width;

            buttonWidth /= colours.Count;

            foreach (ColourWrapper colour in colours)
            {
                Button button = new Button(this);

                button.LayoutParameters = new LinearLayout.LayoutParams((int)buttonWidth, (int)buttonWidth);
                button.SetBackgroundColor(colour.AndroidColor);

                linearLayout.AddView(button);

                //Not very nice as the click event handler has to determine the colour that relates to the button
                button.Tag = colour;

                button.Click += changeColourButton_Click;
            }

        }

        /// <summary>
        /// The panel is removed and controls re-enabled for any button click. The brush and the
        /// stored name change only when the Tag really is a ColourWrapper.
        /// </summary>
        private void changeColourButton_Click(object sender, EventArgs e)
        {
            if (sender is Button)
            {

                Java.Lang.Object colourWrapperObject = ((Button)sender).Tag;

                if(colourWrapperObject != null && colourWrapperObject is ColourWrapper)
                {
                    ColourWrapper colourWrapper = (ColourWrapper)colourWrapperObject;


                    this.m_SketchView.ChangeBrushColour(colourWrapper.AndroidColor);
                    this.m_currentBrushColourName = colourWrapper.Name;

                }

                this.m_relativeLayout.RemoveView(this.m_colourPickerLayout);

                this.EnableControls();
            }
        }

        /// <summary>
        /// Saves the last brush colour name and width to the default shared preferences.
        /// RestoreWidthAndColour reads them back on the next OnCreatePart2.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            //Save the last values used in the Drawer layout

            ISharedPreferencesEditor preferencesEditor = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this).Edit();

            preferencesEditor.PutString("Sketch.Colour", m_currentBrushColourName);
            preferencesEditor.PutInt("Sketch.Width", m_currentBrushWidth);

            preferencesEditor.Commit();
        }
    
        /// <summary>
        /// The defaults of "Black" and 5 match the field initialisers, so a first run behaves the
        /// same as an untouched activity. Both values are pushed into the SketchView straight away.
        /// </summary>
        private void RestoreWidthAndColour()
        {
            ISharedPreferences preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            this.m_currentBrushColourName = preferences.GetString("Sketch.Colour", "Black");
            this.m_currentBrushWidth = preferences.GetInt("Sketch.Width", 5);

            this.m_SketchView.ChangeBrushWidth(this.m_currentBrushWidth);
            Color brushColor = this.GetColourFromString(this.m_currentBrushColourName);
            
            this.m_SketchView.ChangeBrushColour(brushColor);
        }

        /// <summary>
        /// Matching ignores case because the name is lowercased first. An unrecognised name is
        /// logged as an error and falls back to black.
        /// </summary>
        private Color GetColourFromString(string currentBrushColourName)
        {
            switch (currentBrushColourName.ToLower())
            {
                case "black":
                    return Color.Black;
                case "red":
                    return Color.Red;
                case "blue":
                    return Color.Blue;
                case "yellow":
                    return Color.Yellow;
                case "green":
                    return Color.Green;
                case "magenta":
                    return Color.Magenta;
                case "cyan":
                    return Color.Cyan;
            }
            Log.WriteLog("Unrecognised brush colour of [" + currentBrushColourName + "]", ELogType.ERROR);
            return Color.Black;
        }

        /// <summary>
        /// DisableControls and EnableControls must be called as a pair. While disabled, every menu
        /// item is ignored and the sketch is locked.
        /// </summary>
        private void DisableControls()
        {
            this.m_controlDisabled = true;
            this.m_SketchView.Locked = true;
        }

        private void EnableControls()
        {
            this.m_controlDisabled = false;
            this.m_SketchView.Locked = false;
        }

        #endregion options

        /// <summary>
        /// Callback from the sketch's undo tracking. It shows the Undo menu item only while there
        /// is something to undo.
        /// </summary>
        public void UndoStatusChanged(bool isThereAnUndoPresent)
        {
            this.m_undoMenuItem.SetVisible(isThereAnUndoPresent);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so an instance can be stored in a View's Tag, which
        /// changeColourButton_Click reads back.
        /// </summary>
        private class ColourWrapper : Java.Lang.Object
        {

            public ColourWrapper(Color colour, string name)
            {
                this.AndroidColor = colour;
                this.Name = name;
            }

            public Color AndroidColor { get; private set; }
            public string Name { get; private set; }
        }

        /// <summary>
        /// Links a drawing mode to its menu item so TickModeMenuItem can find the item to mark.
        /// </summary>
        private class ModeMenuItemContainer
        {
            public SketchMode Mode { get; set; }
            public IMenuItem MenuItem { get; set; }

            public ModeMenuItemContainer(SketchMode mode, IMenuItem menuItem)
            {
                this.Mode = mode;
                this.MenuItem = menuItem;
            }
        }
    }
}

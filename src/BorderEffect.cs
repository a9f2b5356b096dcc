/*
 * Draws a drop shadow around a borderless host form using four layered popup windows, one per
 * side. BorderEffect creates the four strips and forwards the host's Move and Resize events to
 * each of them. Each strip then recomputes its rectangle from the host's current bounds and moves
 * itself. A strip builds its shadow bitmap once, in its constructor, from embedded PNG resources.
 * UpdateLayeredWindow then shows that bitmap with per-pixel alpha.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DorlaBex
{
    class BorderEffect
    {
        Form mHostForm;
        BorderEffectWindow topWindow;
        BorderEffectWindow bottomWindow;
        BorderEffectWindow leftWindow;
        BorderEffectWindow rightWindow;
        

        public BorderEffect(Form hostForm)
        {
            mHostForm = hostForm;


            topWindow = new BorderEffectWindow(mHostForm, BorderEffectWindow.LocationType.Top);
            bottomWindow = new BorderEffectWindow(mHostForm, BorderEffectWindow.LocationType.Bottom);
            leftWindow = new BorderEffectWindow(mHostForm, BorderEffectWindow.LocationType.Left);
            rightWindow = new BorderEffectWindow(mHostForm, BorderEffectWindow.LocationType.Right);

            // Move and Resize share one handler because both change the rectangles computed in
            // GetCoordinates; without Resize the strips would keep their old placement when only
            // the host's size changes.
            mHostForm.Move += new EventHandler(OnHostFormMove);
            mHostForm.Resize += new EventHandler(OnHostFormMove);

        }

        void OnHostFormMove(object sender, EventArgs e)
        {
            topWindow.OnHostMoved();
            bottomWindow.OnHostMoved();
            leftWindow.OnHostMoved();
            rightWindow.OnHostMoved();
            
        }
       
    }

    class BorderEffectWindow: NativeWindow
    {
        public enum LocationType
        {
            Top,
            Left,
            Right,
            Bottom
        }

        /// <summary>
        /// Shadow thickness in pixels at 96 DPI. mScaledWidth is this value scaled by the host's
        /// horizontal DPI and truncated: 144 DPI gives 8 * 1.5 = 12, and 120 DPI gives 8 * 1.25 =
        /// 10.
        /// </summary>
        readonly int mBaseWidth = 8;
        readonly int mScaledWidth;

        Form mHostForm;
        LocationType mLocation;
        Rectangle mCoordinates;
        Bitmap mShadow;
      
        public BorderEffectWindow(Form hostForm, LocationType location)
        {
            mHostForm = hostForm;
            mLocation = location;

            // mScaledWidth must be set before GetCoordinates runs below, because every rectangle
            // is derived from it.
            using (Graphics g = mHostForm.CreateGraphics())
            {
                float scale = g.DpiX / 96.0f;
                mScaledWidth = (int)(mBaseWidth * scale);
            }
            CreateParams cp = new CreateParams();

            mCoordinates = GetCoordinates();
            cp.X = mCoordinates.X;
            cp.Y = mCoordinates.Y;
            cp.Height = mCoordinates.Height;
            cp.Width = mCoordinates.Width;

            // The strip is created hidden; the ShowWindow call at the end shows it.
            cp.Caption = String.Empty;
            // Popup so the strip can sit outside the host, and disabled so it takes no input.
            // WS_EX_NOACTIVATE keeps it from being activated, and WS_EX_LAYERED lets
            // UpdateLayeredWindow supply its pixels.
            cp.Style = unchecked((int)(Win32Interop.WindowStyleFlags.WS_DISABLED | Win32Interop.WindowStyleFlags.WS_POPUP));
            cp.ExStyle = (int)(Win32Interop.WindowStyleFlags.WS_EX_LAYERED | Win32Interop.WindowStyleFlags.WS_EX_NOACTIVATE);
            cp.ClassStyle = (int)Win32Interop.ClassStyleFlags.CS_HREDRAW | (int)Win32Interop.ClassStyleFlags.CS_VREDRAW;
            // For a popup, this handle makes the host the owner, which keeps the strip above the
            // host in the z-order.
            cp.Parent = mHostForm.Handle;
            // The handle must exist before LoadImage, which passes Handle to UpdateLayeredWindow.
            CreateHandle(cp);

            var edge = new Bitmap(GetType().Module.Assembly.GetManifestResourceStream("DorlaBex.Resources.Shadow.png"));
            var corner = new Bitmap(GetType().Module.Assembly.GetManifestResourceStream("DorlaBex.Resources.Shadow_Corner.png"));
            // The right-hand corner is the left corner mirrored horizontally; it is cloned so each
            // bitmap can be rotated independently.
            Bitmap mirroredCorner = (Bitmap)corner.Clone();
            mirroredCorner.RotateFlip(RotateFlipType.RotateNoneFlipX);
         
            mShadow = new Bitmap(cp.Width, cp.Height);

            using (Graphics g = Graphics.FromImage(mShadow))
            {
                g.Clear(Color.Transparent);
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

                switch (mLocation)
                {
                    case LocationType.Top:
                        g.DrawImageUnscaled(corner, 0, 0);
                        // For a 400 px host with a 12 px shadow the strip is 424 wide: corners go
                        // at x=0 and x=412, and the edge is stamped once per column from x=12 to
                        // x=411.
                        g.DrawImageUnscaled(mirroredCorner, cp.Width - mScaledWidth, 0);
                        for (int i = mScaledWidth; i < cp.Width - mScaledWidth; i++)
                        {
                            g.DrawImageUnscaled(edge, i, 0);
                        }
                        break;

                    case LocationType.Left:
                        // A quarter turn makes the horizontal edge a vertical column, stamped once
                        // per row down the whole strip height; the right side turns the opposite
                        // way.
                        edge.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        for (int i = 0; i < cp.Height; i++)
                        {
                            g.DrawImageUnscaled(edge, 0, i);
                        }
                        
                        break;

                    case LocationType.Right:
                        edge.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        for (int i = 0; i < cp.Height; i++)
                        {
                            g.DrawImageUnscaled(edge, 0, i);
                        }

                        break;

                    case LocationType.Bottom:
                        // Rotate180FlipX amounts to a vertical flip, so the bottom strip is the
                        // top strip upside down with each corner staying on its own side.
                        edge.RotateFlip(RotateFlipType.Rotate180FlipX);
                        corner.RotateFlip(RotateFlipType.Rotate180FlipX);
                        mirroredCorner.RotateFlip(RotateFlipType.Rotate180FlipX);

                        g.DrawImageUnscaled(corner, 0, 0);
                        g.DrawImageUnscaled(mirroredCorner, cp.Width - mScaledWidth, 0);
                        for (int i = mScaledWidth; i < cp.Width - mScaledWidth; i++)
                        {
                            g.DrawImageUnscaled(edge, i, 0);
                        }
                        break;
                }
            }

            edge.Dispose();
            corner.Dispose();
            mirroredCorner.Dispose();

            LoadImage();

            Win32Interop.ShowWindow(Handle, (int)WindowShowStyle.ShowNoActivate);
        }

        /// <summary>
        /// Converts mShadow to a GDI bitmap, selects it into a memory DC compatible with the
        /// screen, and has UpdateLayeredWindow copy it to the strip at mCoordinates.
        /// SourceConstantAlpha 255 adds no extra fade, so each pixel's own alpha decides how much
        /// shows through.
        /// </summary>
        public void LoadImage()
        {
          

            if (mShadow.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");

            

            IntPtr screenDc = Win32Interop.GetDC(IntPtr.Zero);
            IntPtr memDc = Win32Interop.CreateCompatibleDC(screenDc);
            IntPtr newHBitMap = IntPtr.Zero, oldHBitMap = IntPtr.Zero;

            try
            {
                newHBitMap = mShadow.GetHbitmap(Color.FromArgb(0));
                oldHBitMap = Win32Interop.SelectObject(memDc, newHBitMap);

                Win32Interop.Size newSize = new Win32Interop.Size(mShadow.Width, mShadow.Height);
                Win32Interop.Point sourceLocation = new Win32Interop.Point(0, 0);
                Win32Interop.Point newLocation = new Win32Interop.Point(mCoordinates.X, mCoordinates.Y);
                // blend alpha
                Win32Interop.BLENDFUNCTION blend = new Win32Interop.BLENDFUNCTION();
                blend.BlendOp = Win32Interop.AC_SRC_OVER;
                blend.BlendFlags = 0;
                blend.SourceConstantAlpha = 255;
                blend.AlphaFormat = Win32Interop.AC_SRC_ALPHA;
                Win32Interop.UpdateLayeredWindow(Handle, screenDc, ref newLocation, ref newSize,
                                                    memDc, ref sourceLocation, 0, ref blend,
                                                    Win32Interop.ULW_ALPHA);


            }
            finally
            {
                // Runs even when a call above throws. The original bitmap is selected back before
                // the new one is deleted, because GDI will not delete an object still selected
                // into a DC; if GetHbitmap failed, newHBitMap stays zero and only the DCs are
                // freed.
                Win32Interop.ReleaseDC(IntPtr.Zero, screenDc);
                if (newHBitMap != IntPtr.Zero)
                {
                    Win32Interop.SelectObject(memDc, oldHBitMap);
                    Win32Interop.DeleteObject(newHBitMap);
                }
                Win32Interop.DeleteDC(memDc);
            }
        }

        /// <summary>
        /// Called for every host move or resize; it moves and sizes the window but neither rebuilds
        /// mShadow nor calls LoadImage.
        /// </summary>
        public void OnHostMoved()
        {

            mCoordinates = GetCoordinates();

            Win32Interop.MoveWindow(Handle, mCoordinates.X, mCoordinates.Y, mCoordinates.Width, mCoordinates.Height, true);

        }

        /// <summary>
        /// Top and bottom strips span the host width plus one shadow width on each side, so they
        /// cover the corners; left and right strips span only the host height. Example with the
        /// host at (100, 200), 400x300, and a width of 12: top (88, 188, 424x12), left (88, 200,
        /// 12x300), right (500, 200, 12x300), bottom (88, 500, 424x12).
        /// </summary>
        Rectangle GetCoordinates()
        {
            Rectangle rect = new Rectangle();

            switch (mLocation)
            {
                case LocationType.Top:
                    rect.X = mHostForm.Location.X - mScaledWidth;
                    rect.Y = mHostForm.Location.Y - mScaledWidth;
                    rect.Height = mScaledWidth;
                    rect.Width = mHostForm.Width + mScaledWidth + mScaledWidth;
                    break;
                case LocationType.Left:
                    rect.X = mHostForm.Location.X - mScaledWidth;
                    rect.Y = mHostForm.Location.Y;
                    rect.Height = mHostForm.Height;
                    rect.Width = mScaledWidth;
                    break;
                case LocationType.Right:
                    rect.X = mHostForm.Location.X + mHostForm.Width;
                    rect.Y = mHostForm.Location.Y;
                    rect.Height = mHostForm.Height;
                    rect.Width = mScaledWidth;
                    break;
                case LocationType.Bottom:
                    rect.X = mHostForm.Location.X - mScaledWidth;
                    rect.Y = mHostForm.Location.Y + mHostForm.Height;
                    rect.Height = mScaledWidth;
                    rect.Width = mHostForm.Width + mScaledWidth + mScaledWidth;
                    break;
            }
                    return rect;
        }
    }
}

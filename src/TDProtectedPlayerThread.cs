/*
 * Plays one media file on a worker thread and streams rendered frames back to the owner as update
 * objects. OnThreadWork takes a start object and chooses a player, decoder or thumbnail maker,
 * either from the declared file type or from the file's header signature. It opens the source from
 * a file path or from a memory block read out of a protected file, then loops until StateRun turns
 * false. Each loop pass pumps window messages, waits about 15 ms or for the next frame, renders
 * into one of two images and posts the result through base.Update. Thread_MessageEvent changes
 * shared state such as zoom, pan, volume and play state and raises MyUpdateImage or MyResizeImage,
 * which the running loop picks up on its next pass to redraw. Still pictures use a
 * double-precision zoom path and draw from a chain of compressed copies built by PlayImage when
 * zoomed below 1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using IOSystem;
using TDDraw;
using TDMedia;
using TDDrawUser;

namespace TDFileProtected
{
    /// <summary>
    /// Worker thread that owns every player and every piece of layout state for a single playback
    /// run; all Play and Make methods block in a loop until the thread is asked to stop.
    /// </summary>
    public class TDProtectedPlayerThread : TDThread
    {
        /// <summary>
        /// Created lazily by PlayVideo and kept for later runs; it serves the MPEGAudio, MPEGVideo
        /// and AVI branches of every message handler.
        /// </summary>
        private TDVideoPlayer MyVideoPlayer;
        /// <summary>
        /// Primary render target; GetImageLock hands it out first whenever its Lock flag is clear.
        /// </summary>
        private TDDrawImage MyImage;
        /// <summary>
        /// Second render target, used when MyImage is still locked. This class only sets Lock, so
        /// when both images are locked a frame is skipped rather than drawn over one still in use.
        /// </summary>
        private TDDrawImage MyImageBackup;
        /// <summary>
        /// Full-resolution decoded picture for the still-picture path; it is the source for the
        /// stretch draw at zoom 1 or above and the root of MyImageArray. It is released when the
        /// picture loop ends.
        /// </summary>
        private TDDrawImage MyImageOrginal;
        /// <summary>
        /// Compressed copies built by PlayImage for large pictures. The last index is derived
        /// directly from MyImageOrginal and each lower index from the one above, so index 0 lies
        /// furthest from the original; null when the picture is small enough.
        /// </summary>
        private TDDrawImage[] MyImageArray;
        /// <summary>
        /// Drawing surface created once by MakeImageBegin; UpdateImage clips it to the target image
        /// before drawing.
        /// </summary>
        private TDDrawSurface MySurface;
        /// <summary>
        /// Player state captured by SetTimeBegin so that SetTimeEnd can resume playback after a
        /// seek drag only if it was playing before the drag.
        /// </summary>
        private TDPlayerState MyVideoState;
        /// <summary>
        /// Compressor that builds MyImageArray; OnThreadClose closes its threads.
        /// </summary>
        private TDCompressImage MyCompress;
        /// <summary>
        /// Protected file source. When a start object carries no file path and no memory,
        /// GetFileMemory reads the media bytes from it, and PlayVideo may stream from it directly.
        /// </summary>
        private IOFileProtected MyProtected;
        /// <summary>
        /// Memory block loaded from MyProtected and cached for the whole run, so the fallback chain
        /// in OnThreadWork reuses the same bytes; OnThreadWork releases it at the end.
        /// </summary>
        private IOFileMemory MyMemory;
        /// <summary>
        /// Header reader used by MakeReader to pick a player from the file signature.
        /// </summary>
        private TDFileReader MyReader;
        private TDIconPlayer MyIconPlayer;
        private TDAnimatePlayer MyAnimatePlayer;
        private TDImageThumbnail MyImageMaker;
        private TDAudioThumbnail MyAudioMaker;
        private TDSymbolPlayer MySymbolPlayer;
        private TDDocumentThumbnail MyDocumentMaker;
        private TDPictureAnimationPlayer MyPictureAnimationPlayer;
        /// <summary>
        /// Last repeat flag received; PlayVideo, PlayIcon, PlayAnimate, PlaySymbol and
        /// PlayPictureAnimation copy it into the player they open.
        /// </summary>
        private bool MyRepeat;
        private bool MyQuality;
        /// <summary>
        /// Raised when the target pixel size changes; ResizeImage clears it only once both render
        /// targets match the new size.
        /// </summary>
        private bool MyResizeImage;
        /// <summary>
        /// Dirty flag. Every playback loop redraws while it is set, and each Update*Frame method
        /// clears it only after a frame has actually been rendered.
        /// </summary>
        private bool MyUpdateImage;
        /// <summary>
        /// True after the last decode reported TDFrameState.Error; redraw requests then send an
        /// error update instead of rendering.
        /// </summary>
        private bool MyErrorFrame;
        /// <summary>
        /// True when the current zoom is exactly 1. It is sent with picture updates so the receiver
        /// knows the frame is at native scale.
        /// </summary>
        private bool MyImageOrginalSize;
        /// <summary>
        /// Pixel width of the render targets; kept at least 1 by the paths that can round it down
        /// to 0.
        /// </summary>
        private int MyImageWidth;
        private int MyImageHeight;
        /// <summary>
        /// Offset of the render target inside the display area. It is non-zero only on an axis
        /// where the zoomed frame is smaller than the display and is therefore centred.
        /// </summary>
        private Point MyImagePosition;
        /// <summary>
        /// Display area size, taken from the start object or from a Size message; every layout
        /// calculation fits the frame into it.
        /// </summary>
        private Size MyImageSize;
        /// <summary>
        /// Destination rectangle inside the render target, always anchored at 0,0 with the target's
        /// size.
        /// </summary>
        private RectangleF MyImageRectF;
        /// <summary>
        /// Source rectangle in frame coordinates, i.e. the part of the media frame visible at the
        /// current zoom and pan.
        /// </summary>
        private RectangleF MyFrameRectF;
        /// <summary>
        /// Double-precision counterpart of MyFrameRectF, used only by the still-picture path
        /// (SetImageZoomD, SetImagePositionD, UpdateImage).
        /// </summary>
        private RectangleD MyFrameRectD;
        /// <summary>
        /// Selects the branch in every message handler; the Play and Make methods set it once the
        /// media kind is known.
        /// </summary>
        private TDFileType MyFileType;
        /// <summary>
        /// Last pan offset, in target pixels, whose content is held in MyImage. A value of -1
        /// forces UpdateImage to do a full redraw of that image instead of an incremental scroll.
        /// </summary>
        private int MyImageStartX;
        private int MyImageStartY;
        /// <summary>
        /// Same bookkeeping as MyImageStartX/Y but for MyImageBackup, because each target keeps its
        /// own last drawn content.
        /// </summary>
        private int MyBackupStartX;
        private int MyBackupStartY;
        /// <summary>
        /// Offset between the pointer and the image pan position, captured at drag Begin so that
        /// Run messages move the image by the pointer delta.
        /// </summary>
        private double MyImageRefPosX;
        private double MyImageRefPosY;
        /// <summary>
        /// Pan offset of the zoomed frame relative to the display, in display pixels. The zoom and
        /// position setters clamp it to at most 0 and at least the display size minus the zoomed
        /// size.
        /// </summary>
        private double MyImagePosX;
        private double MyImagePosY;
        /// <summary>
        /// Display pixels per frame pixel; 1 means native size.
        /// </summary>
        private double MyZoom;
        /// <summary>
        /// Lower zoom limit for still pictures, set by SetImageSizeD to the fit zoom capped at 1.
        /// </summary>
        private double MyZoomMin;
        /// <summary>
        /// Upper zoom limit. Layout methods also multiply the frame size by it to find the largest
        /// allowed rendering.
        /// </summary>
        private int MyZoomMax;
        private double MyVolume;
        /// <summary>
        /// Last playback position reported, so Idle frames send a position update only when the
        /// position has moved.
        /// </summary>
        private long MyVideoPosition;
        /// <summary>
        /// Labels prefixed to the audio tag lines; MakeAudioBegin reads indices 0 to 5 for title,
        /// artist, album, band, genre and year.
        /// </summary>
        private string[] MyLanguage;

        public bool Repeat { get { return MyRepeat; } set { MyRepeat = value; } }
        public bool Quality { get { return MyQuality; } set { MyQuality = value; } }
        public double Volume { get { return MyVolume; } set { MyVolume = value; } }
        /// <summary>
        /// Must be assigned before the thread runs if media is to be loaded from a protected file;
        /// GetFileMemory returns null while it is null.
        /// </summary>
        public IOFileProtected Protected { get { return MyProtected; } set { MyProtected = value; } }

        /// <summary>
        /// Thread constructor
        /// </summary>
        public TDProtectedPlayerThread()
        {
            // Loads the labels used when building the audio tag lines.
            MyLanguage = TDProtectedLanguage.PlayerThreadText;
            // Routes messages posted to this thread to Thread_MessageEvent.
            MyMessageHandle = Thread_MessageEvent;

            // Full volume by default; passed to the video and picture-animation players when they
            // start.
            MyVolume = 1;
            // Zoom can go up to ten times native size; layout methods also use this to compute the
            // largest rendering.
            MyZoomMax = 10;
        }

        /// <summary>
        /// Message event function
        /// </summary>
        /// <param name="Object">Thread object</param>
        private void Thread_MessageEvent(object Object)
        {
            // Every message must be a TDProtectedPlayerMessage; any other object throws an
            // InvalidCastException here.
            TDProtectedPlayerMessage Message = (TDProtectedPlayerMessage)Object;
            switch (Message.Type)
            {
                // Volume, repeat and original-size messages update stored settings and forward
                // them to whichever player MyFileType selects.
                case TDProtectedPlayerMessageType.Volume:

                    SetVolume(Message);
                    break;
                case TDProtectedPlayerMessageType.Repeat:

                    SetRepeat(Message);
                    break;
                case TDProtectedPlayerMessageType.OrginalSize:

                    SetOrginalSize(Message);
                    break;
                // Play-state messages map directly onto pause, play and stop of the active player.
                case TDProtectedPlayerMessageType.State:

                    switch (Message.State)
                    {
                        case TDPlayerState.Pause:

                            SetPause();
                            break;
                        case TDPlayerState.Play:

                            SetPlay();
                            break;
                        case TDPlayerState.Stop:

                            SetStop();
                            break;
                    }
                    break;
                // Seek uses a three-step drag protocol: Begin remembers the play state, pauses and
                // seeks; Run keeps seeking; End seeks a final time and resumes only if the player
                // was playing at Begin.
                case TDProtectedPlayerMessageType.Time:

                    switch (Message.PositionType)
                    {
                        case TDDrawUser.TDImageGroupAction.Begin:

                            SetTimeBegin(Message.PositionTime);
                            break;
                        case TDDrawUser.TDImageGroupAction.Run:

                            SetTime(Message.PositionTime);
                            break;
                        case TDDrawUser.TDImageGroupAction.End:

                            SetTimeEnd(Message.PositionTime);
                            break;
                    }
                    break;
                // Size changes redo the whole layout; zoom messages rescale around a pointer
                // position.
                case TDProtectedPlayerMessageType.Size:

                    SetSize(Message);
                    break;
                case TDProtectedPlayerMessageType.Zoom:

                    SetZoom(Message);
                    break;
                case TDProtectedPlayerMessageType.Position:

                    // Pan uses the same drag protocol as seeking. For example, a pointer at
                    // (100,50) with the image at (-40,-10) stores (140,60); a Run at (120,50) then
                    // calls SetPosition(-20,-10), moving the image by the pointer's 20 px.
                    switch (Message.PositionType)
                    {
                        case TDDrawUser.TDImageGroupAction.Begin:

                            // Stores the grab offset so that Run messages can subtract it from
                            // each new pointer position.
                            MyImageRefPosX = Message.Position.X - MyImagePosX;
                            MyImageRefPosY = Message.Position.Y - MyImagePosY;
                            break;
                        case TDDrawUser.TDImageGroupAction.Run:

                            SetPosition(Message.Position.X - MyImageRefPosX, Message.Position.Y - MyImageRefPosY);
                            break;
                        case TDDrawUser.TDImageGroupAction.End:

                            // Clears the grab offset once the drag has finished.
                            MyImageRefPosX = 0;
                            MyImageRefPosY = 0;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Calculates rectangle from inner image width and height
        /// </summary>
        /// <param name="Width">Outer image width</param>
        /// <param name="Height">Outer image height</param>
        /// <param name="NewWidth">Inner image width</param>
        /// <param name="NewHeight">Inner image height</param>
        /// <returns>Rectangle</returns>
        private Rectangle GetImageRect(int Width, int Height, int NewWidth, int NewHeight)
        {
            // Content no larger than the box on both axes is centred at its own size. For example,
            // 400x300 in 800x600 gives (200,150,400,300).
            if (Width <= NewWidth && Height <= NewHeight)
            {
                return new Rectangle((NewWidth - Width) / 2, (NewHeight - Height) / 2, Width, Height);
            }
            else
            {
                // Otherwise the content is scaled to fit while keeping its aspect ratio; the
                // products are computed in long so that large sizes times the box size cannot
                // overflow int.
                long w;
                // Portrait content is first fitted to the box height. For example, 3000x6000 in
                // 800x600 gives w=300, so the result is (250,0,300,600).
                if (Width < Height)
                {
                    w = (long)Width * (long)NewHeight / Height;
                    
                    // A very thin image would round down to 0 px; the width is kept at least 1.
                    if (w == 0) w = 1;
                    if (w <= NewWidth) 
                    {
                        return new Rectangle((int)(NewWidth - w) / 2, 0, (int)w, NewHeight);
                    }
                }
                // Fit to the box width. For example, 6400x4800 in 800x600 gives h=600, so the
                // result is (0,0,800,600).
                long h = (long)Height * (long)NewWidth / Width;

                if (h == 0) h = 1;
                if (h <= NewHeight) 
                {
                    return new Rectangle(0, (int)(NewHeight - h) / 2, NewWidth, (int)h);
                }
                // Fitting to the width would be too tall, so the content is fitted to the height
                // instead. For example, 1000x900 in 800x600 gives h=720, which exceeds 600, so
                // w=666 and the result is (67,0,666,600).
                w = (long)Width * (long)NewHeight / Height;

                if (w == 0) w = 1;
                return new Rectangle((int)(NewWidth - w) / 2, 0, (int)w, NewHeight);
            }           
        }
        /// <summary>
        /// Calculates rectangle from inner image width and height
        /// </summary>
        /// <param name="Width">Outer image width</param>
        /// <param name="Height">Outer image height</param>
        /// <param name="NewWidth">Inner image width</param>
        /// <param name="NewHeight">Inner image height</param>
        /// <returns>Rectangle</returns>
        private RectangleF GetImageRectF(int Width, int Height, int NewWidth, int NewHeight)
        {
            // Same fitting as GetImageRect, but content exactly equal to the box on an axis goes
            // through the scaling branch, and the integer results are stored in a float rectangle.
            if (Width < NewWidth && Height < NewHeight)
            {
                return new RectangleF((NewWidth - Width) / 2, (NewHeight - Height) / 2, Width, Height);
            }
            else
            {
                long w;
                if (Width < Height)
                {
                    // Long arithmetic with integer division, so the fitted size is truncated
                    // before it is converted to float.
                    w = (long)Width * (long)NewHeight / Height;

                    if (w == 0) w = 1;
                    if (w <= NewWidth)
                    {
                        return new RectangleF((int)(NewWidth - w) / 2, 0, (int)w, NewHeight);
                    }
                }
                long h = (long)Height * (long)NewWidth / Width;

                if (h == 0) h = 1;
                if (h <= NewHeight)
                {
                    return new RectangleF(0, (int)(NewHeight - h) / 2, NewWidth, (int)h);
                }
                w = (long)Width * (long)NewHeight / Height;

                if (w == 0) w = 1;
                return new RectangleF((int)(NewWidth - w) / 2, 0, (int)w, NewHeight);
            }
        }
        /// <summary>
        /// Calculates rectangle from inner image width and height
        /// </summary>
        /// <param name="Width">Outer image width</param>
        /// <param name="Height">Outer image height</param>
        /// <param name="NewWidth">Inner image width</param>
        /// <param name="NewHeight">Inner image height</param>
        /// <returns>Rectangle</returns>
        private RectangleD GetImageRectD(double Width, double Height, double NewWidth, double NewHeight)
        {
            // Floating-point version of the fit with no truncation and no minimum of 1. For
            // example, 1000x1000 in 800x600 fits to height: w=600, giving (100,0,600,600).
            if (Width < NewWidth && Height < NewHeight)
            {
                return new RectangleD((NewWidth - Width) / 2, (NewHeight - Height) / 2, Width, Height);
            }
            else
            {
                double w;
                if (Width < Height)
                {
                    // Portrait content is tried against the box height first, as in the integer
                    // version.
                    w = Width * NewHeight / Height;
                    if (w <= NewWidth)
                    {
                        return new RectangleD((NewWidth - w) / 2, 0, w, NewHeight);
                    }
                }
                // Fit to width; if the result is too tall, the code falls through to fitting by
                // height.
                double h = Height * NewWidth / Width;

                if (h <= NewHeight)
                {
                    return new RectangleD(0, (NewHeight - h) / 2, NewWidth, h);
                }
                w = Width * NewHeight / Height;

                return new RectangleD((NewWidth - w) / 2, 0, w, NewHeight);
            }            
        }
        /// <summary>
        /// Calculates zoom factor from inner image width and height
        /// </summary>
        /// <param name="Width">Outer image width</param>
        /// <param name="Height">Outer image height</param>
        /// <param name="NewWidth">Inner image width</param>
        /// <param name="NewHeight">Inner image height</param>
        /// <returns>Zoom factor</returns>
        private double GetZoom(int OrginalWidth, int OrginalHeight, int MaxWidth, int MaxHeight, int NewWidth, int NewHeight)
        {
            // Fits MaxWidth x MaxHeight into NewWidth x NewHeight and returns the scale relative
            // to the original frame, averaging the horizontal and vertical ratios into one factor.
            double w, h;
            // When the maximum rendering is strictly smaller than the box on both axes, it is used
            // unscaled.
            if (MaxWidth < NewWidth && MaxHeight < NewHeight)
            {
                w = MaxWidth;
                h = MaxHeight;
            }
            else if (MaxWidth < MaxHeight)
            {
                w = (double)MaxWidth * (double)NewHeight / MaxHeight;
                h = NewHeight;
            }
            else
            {
                // Otherwise the size is fitted to the width and switched to the height when too
                // tall. For example, original 640x480, max 6400x4800, box 800x600 gives 800x600,
                // and the zoom is (1.25+1.25)/2 = 1.25.
                w = NewWidth;
                h = (double)MaxHeight * (double)NewWidth / MaxWidth;
                if (h > NewHeight)
                {
                    w = (double)MaxWidth * (double)NewHeight / MaxHeight;
                    h = NewHeight;
                }
            }
            return ((w / OrginalWidth) + (h / OrginalHeight)) / 2;
        }
        /// <summary>
        /// Calculates zoom factor from inner image width and height
        /// </summary>
        /// <param name="Width">Outer image width</param>
        /// <param name="Height">Outer image height</param>
        /// <param name="NewWidth">Inner image width</param>
        /// <param name="NewHeight">Inner image height</param>
        /// <returns>Zoom factor</returns>
        private double GetZoomD(double Width, double Height, double NewWidth, double NewHeight)
        {
            // Averages the two axis ratios. For example, a 4000x3000 picture fitted to 800x600
            // gives (0.2+0.2)/2 = 0.2.
            return ((NewWidth / Width) + (NewHeight / Height)) / 2;
        }

        /// <summary>
        /// Gets an image for the thread
        /// </summary>
        /// <returns>Image object</returns>
        private TDDrawImage GetImageLock()
        {
            // Prefers MyImage and falls back to MyImageBackup. A null result makes every caller
            // return before clearing MyUpdateImage, so the redraw is retried on the next loop
            // pass.
            if (!MyImage.Lock)
            {
                MyImage.Lock = true;
                return MyImage;
            }
            else if (!MyImageBackup.Lock)
            {
                MyImageBackup.Lock = true;
                return MyImageBackup;
            }
            else return null;
        }
        /// <summary>
        /// Gets the best compressed image for the current zoom factor
        /// </summary>
        /// <param name="Factor">Compressed image zoom</param>
        /// <returns>Image object</returns>
        private TDDrawImage GetImageCompress(out double Factor)
        {
            // Without a compressed chain, the original is used at factor 1.
            if (MyImageArray == null)
            {
                Factor = 1;
                return MyImageOrginal;
            }
            // Size the visible frame occupies on screen at the current zoom, kept at least 1 px.
            int w = Convert.ToInt32(MyImageOrginal.Width * MyZoom);
            int h = Convert.ToInt32(MyImageOrginal.Height * MyZoom);

            if (h < 1) h = 1;
            if (w < 1) w = 1;
            // Factor starts at 2^Length and halves for each copy passed over. With three copies,
            // index 0 pairs with 8, index 1 with 4, index 2 with 2, and after the loop Factor is
            // 1, matching the original.
            Factor = Math.Pow(2, MyImageArray.Length);
            for (int i = 0; i < MyImageArray.Length; i++)
            {
                TDDrawImage Image = MyImageArray[i];
                // Returns the first copy strictly larger than the on-screen size in both axes,
                // scanning from index 0 upward.
                if (Image.Width > w && Image.Height > h)
                {
                    return Image;
                }
                else
                {
                    Factor /= 2;
                }
            }
            // No copy is large enough, so the full-resolution original is returned; Factor has
            // reached 1 here.
            return MyImageOrginal;
        }
        /// <summary>
        /// Gets a file memory for the thread
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>IOFileMemory object</returns>
        private IOFileMemory GetFileMemory(TDProtectedPlayerStart Start)
        {
            // Resolution order: memory supplied by the caller, then the block cached from an
            // earlier call, then a fresh load from the protected file.
            if (Start.Memory != null) return Start.Memory;
            if (MyMemory != null) return MyMemory;
            if (MyProtected == null) return null;
            // Allocates the number of bytes requested by the start object.
            MyMemory = new IOFileMemory(Start.MemorySize);
            // If the allocation failed or the size is flagged as too large, the block is released
            // so that no partial buffer stays cached.
            if (!MyMemory.HasMemory || MyMemory.HasULargeSize)
            {
                MyMemory.Release();
                MyMemory = null;
                return null;
            }
            else if (MyProtected.LoadMemoryThreadSave(MyMemory.Memory, MyMemory.USize, Start.MemoryOffset) == IOFileProtectedError.Success)
            {
                return MyMemory;
            }
            else
            {
                // A failed load releases the buffer and clears the cache, so a later call tries
                // again from scratch.
                MyMemory.Release();
                MyMemory = null;
                return null;
            }
        }

        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="Zoom">Zoom in or zoom out </param>
        /// <param name="Position">Image position</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageZoom(bool Zoom, Point Position, Size FrameSize)
        {
            // Lower limit is the zoom at which the frame fits the display, capped at 1 so that
            // native size is always reachable. A frame smaller than the display on both axes gives
            // exactly 1.
            double Min = GetZoom(FrameSize.Width, FrameSize.Height, FrameSize.Width, FrameSize.Height, MyImageSize.Width, MyImageSize.Height);
            double Zoom2;
            if (Min > 1) Min = 1;

            // True zooms out by dividing by 1.2, false zooms in. For example, from 1.0 this gives
            // 0.833 or 1.2.
            if (Zoom)
            {
                Zoom2 = MyZoom / 1.2;
            }
            else
            {
                Zoom2 = MyZoom * 1.2;
            }
            if (Zoom2 < Min) Zoom2 = Min;
            if (Zoom2 > MyZoomMax) Zoom2 = MyZoomMax;
            // If clamping leaves the zoom unchanged, the method returns without setting
            // MyUpdateImage, so a zoom request at a limit causes no redraw.
            if (MyZoom == Zoom2) return;
 
            // Keeps the frame point under the pointer fixed. For example, PosX=-100 with the
            // pointer at 200 and zoom going from 1 to 1.2: d=300, new PosX=-100+300-360=-160, and
            // (200+160)/1.2 = 300, the same frame point as before.
            MyImagePosX += ((Position.X - MyImagePosX) / Zoom2 - (Position.X - MyImagePosX) / MyZoom) * Zoom2;
            MyImagePosY += ((Position.Y - MyImagePosY) / Zoom2 - (Position.Y - MyImagePosY) / MyZoom) * Zoom2;
            MyZoom = Zoom2;
            MyImageOrginalSize = Zoom2 == 1 ? true : false;

            // Size of the whole frame at the new zoom, in display pixels, kept at least 1.
            int ImageWidth = Convert.ToInt32(FrameSize.Width * Zoom2);
            int ImageHeight = Convert.ToInt32(FrameSize.Height * Zoom2);
            if (ImageWidth < 1) ImageWidth = 1;
            if (ImageHeight < 1) ImageHeight = 1;

            // Clamps the pan so the zoomed frame covers the display. When the frame is narrower
            // than the display the bounds conflict, and the centring below overwrites the result.
            if (MyImagePosX > 0) MyImagePosX = 0;
            if (MyImagePosY > 0) MyImagePosY = 0;
            if (MyImagePosX < MyImageSize.Width - ImageWidth) MyImagePosX = MyImageSize.Width - ImageWidth;
            if (MyImagePosY < MyImageSize.Height - ImageHeight) MyImagePosY = MyImageSize.Height - ImageHeight;

            // A zoomed frame wider than the display is rendered at display width, showing only
            // part of it.
            if (ImageWidth > MyImageSize.Width)
            {
                ImageWidth = MyImageSize.Width;
                MyImagePosition.X = 0;
            }
            else
            {
                // A narrower frame is centred. For example, display 800 and frame 600 gives an
                // offset of 100, and the pan is reset from it.
                MyImagePosition.X = (MyImageSize.Width - ImageWidth) / 2;
                MyImagePosX = MyImagePosition.X * Zoom2;
            }
            if (ImageHeight > MyImageSize.Height)
            {
                ImageHeight = MyImageSize.Height;
                MyImagePosition.Y = 0;
            }
            else
            {
                MyImagePosition.Y = (MyImageSize.Height - ImageHeight) / 2;
                MyImagePosY = MyImagePosition.Y * Zoom2;
            }

            // The render targets are resized only when the pixel size really changed.
            if (MyImageWidth != ImageWidth || MyImageHeight != ImageHeight)
            {
                MyImageWidth = ImageWidth;
                MyImageHeight = ImageHeight;
                MyResizeImage = true;
            }
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);

            // Visible part of the frame in frame coordinates: its origin is -pan/zoom and its size
            // is target/zoom, clamped inside the frame. For example, zoom 2, PosX -300 and target
            // 800 on a 640-wide frame give x=150, width 400.
            float PosX = Convert.ToSingle(-MyImagePosX / Zoom2);
            float PosY = Convert.ToSingle(-MyImagePosY / Zoom2);
            float DstWidth = Convert.ToSingle(MyImageWidth / Zoom2);
            float DstHeight = Convert.ToSingle(MyImageHeight / Zoom2);
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX < 0) PosX = 0;
            if (PosY < 0) PosY = 0;
            if (PosX + DstWidth > FrameSize.Width) PosX = FrameSize.Width - DstWidth;
            if (PosY + DstHeight > FrameSize.Height) PosY = FrameSize.Height - DstHeight;
            MyFrameRectF = new RectangleF(PosX, PosY, DstWidth, DstHeight);                     
            // The playback loop redraws on its next pass.
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="Factor">Zoom factor</param>
        /// <param name="Position">Image position</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageZoom(double Factor, Point Position, Size FrameSize)
        {
            // Same layout as the stepping overload, but jumps straight to an absolute factor,
            // clamped between the fit zoom (at most 1) and MyZoomMax; callers pass a zero Point so
            // that the origin is the fixed anchor.
            double Min = GetZoom(FrameSize.Width, FrameSize.Height, FrameSize.Width, FrameSize.Height, MyImageSize.Width, MyImageSize.Height);

            if (Min > 1) Min = 1;
            if (Factor < Min) Factor = Min;
            if (Factor > MyZoomMax) Factor = MyZoomMax;
            if (MyZoom == Factor) return;

            // Anchors the zoom at Position so that the frame point under it stays put, as in the
            // stepping overload.
            MyImagePosX += ((Position.X - MyImagePosX) / Factor - (Position.X - MyImagePosX) / MyZoom) * Factor;
            MyImagePosY += ((Position.Y - MyImagePosY) / Factor - (Position.Y - MyImagePosY) / MyZoom) * Factor;
            MyZoom = Factor;
            MyImageOrginalSize = Factor == 1 ? true : false;

            // Zoomed frame size for the new factor, kept at least 1 px.
            int ImageWidth = Convert.ToInt32(FrameSize.Width * Factor);
            int ImageHeight = Convert.ToInt32(FrameSize.Height * Factor);
            if (ImageWidth < 1) ImageWidth = 1;
            if (ImageHeight < 1) ImageHeight = 1;

            // Pan clamps identical to the stepping overload.
            if (MyImagePosX > 0) MyImagePosX = 0;
            if (MyImagePosY > 0) MyImagePosY = 0;
            if (MyImagePosX < MyImageSize.Width - ImageWidth) MyImagePosX = MyImageSize.Width - ImageWidth;
            if (MyImagePosY < MyImageSize.Height - ImageHeight) MyImagePosY = MyImageSize.Height - ImageHeight;

            // Limits the target to the display or centres a smaller frame.
            if (ImageWidth > MyImageSize.Width)
            {
                ImageWidth = MyImageSize.Width;
                MyImagePosition.X = 0;
            }
            else
            {
                MyImagePosition.X = (MyImageSize.Width - ImageWidth) / 2;
                MyImagePosX = MyImagePosition.X * Factor;
            }
            if (ImageHeight > MyImageSize.Height)
            {
                ImageHeight = MyImageSize.Height;
                MyImagePosition.Y = 0;
            }
            else
            {
                MyImagePosition.Y = (MyImageSize.Height - ImageHeight) / 2;
                MyImagePosY = MyImagePosition.Y * Factor;
            }

            // Raises the resize flag only when the target's pixel size changes.
            if (MyImageWidth != ImageWidth || MyImageHeight != ImageHeight)
            {
                MyImageWidth = ImageWidth;
                MyImageHeight = ImageHeight;
                MyResizeImage = true;
            }
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);

            // Recomputes the visible source rectangle for the new factor and pan.
            float PosX = Convert.ToSingle(-MyImagePosX / Factor);
            float PosY = Convert.ToSingle(-MyImagePosY / Factor);
            float DstWidth = Convert.ToSingle(MyImageWidth / Factor);
            float DstHeight = Convert.ToSingle(MyImageHeight / Factor);
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX < 0) PosX = 0;
            if (PosY < 0) PosY = 0;
            if (PosX + DstWidth > FrameSize.Width) PosX = FrameSize.Width - DstWidth;
            if (PosY + DstHeight > FrameSize.Height) PosY = FrameSize.Height - DstHeight;
            MyFrameRectF = new RectangleF(PosX, PosY, DstWidth, DstHeight);
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="Zoom">Zoom in or zoom out</param>
        /// <param name="Position">Image position</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageZoomD(bool Zoom, Point Position, Size FrameSize)
        {
            // Still-picture variant working in doubles: the lower limit is MyZoomMin from
            // SetImageSizeD rather than a fresh fit calculation.
            double Zoom2;
            if (Zoom)
            {
                Zoom2 = MyZoom / 1.2;
            }
            else
            {
                Zoom2 = MyZoom * 1.2;
            }
            // Clamp between the picture's fit zoom and MyZoomMax; an unchanged result returns
            // without a redraw.
            if (Zoom2 < MyZoomMin) Zoom2 = MyZoomMin;
            if (Zoom2 > MyZoomMax) Zoom2 = MyZoomMax;
            if (MyZoom == Zoom2) return;

            // Same anchoring rule, keeping the picture point under the pointer fixed.
            MyImagePosX += ((Position.X - MyImagePosX) / Zoom2 - (Position.X - MyImagePosX) / MyZoom) * Zoom2;
            MyImagePosY += ((Position.Y - MyImagePosY) / Zoom2 - (Position.Y - MyImagePosY) / MyZoom) * Zoom2;
            MyZoom = Zoom2;
            MyImageOrginalSize = Zoom2 == 1 ? true : false;

            // Zoomed picture size kept in doubles so that panning and the source rectangle avoid
            // accumulating rounding.
            double ImageWidth = FrameSize.Width * Zoom2;
            double ImageHeight = FrameSize.Height * Zoom2;

            // Pan clamps, as in the integer path.
            if (MyImagePosX > 0) MyImagePosX = 0;
            if (MyImagePosY > 0) MyImagePosY = 0;
            if (MyImagePosX < MyImageSize.Width - ImageWidth) MyImagePosX = MyImageSize.Width - ImageWidth;
            if (MyImagePosY < MyImageSize.Height - ImageHeight) MyImagePosY = MyImageSize.Height - ImageHeight;

            if (ImageWidth > MyImageSize.Width)
            {
                ImageWidth = MyImageSize.Width;
                MyImagePosition.X = 0;
            }
            else
            {
                // Centring offset rounded to whole pixels because MyImagePosition is a Point.
                MyImagePosition.X = Convert.ToInt32((MyImageSize.Width - ImageWidth) / 2);
                MyImagePosX = MyImagePosition.X * Zoom2;
            }
            if (ImageHeight > MyImageSize.Height)
            {
                ImageHeight = MyImageSize.Height;
                MyImagePosition.Y = 0;
            }
            else
            {
                MyImagePosition.Y = Convert.ToInt32((MyImageSize.Height - ImageHeight) / 2);
                MyImagePosY = MyImagePosition.Y * Zoom2;
            }

            // Only the pixel size of the render targets is rounded, and it is kept at least 1.
            int iw = Convert.ToInt32(ImageWidth);
            int ih = Convert.ToInt32(ImageHeight);
            if (iw < 1) iw = 1;
            if (ih < 1) ih = 1;
            if (MyImageWidth != iw || MyImageHeight != ih)
            {
                MyImageWidth = iw;
                MyImageHeight = ih;
                MyResizeImage = true;
            }

            // Visible source rectangle in picture coordinates, clamped inside the picture.
            double PosX = -MyImagePosX / Zoom2;
            double PosY = -MyImagePosY / Zoom2;
            double DstWidth = ImageWidth / Zoom2;
            double DstHeight = ImageHeight / Zoom2;
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX < 0) PosX = 0;
            if (PosY < 0) PosY = 0;
            if (PosX + DstWidth > FrameSize.Width) PosX = FrameSize.Width - DstWidth;
            if (PosY + DstHeight > FrameSize.Height) PosY = FrameSize.Height - DstHeight;
            MyFrameRectD = new RectangleD(PosX, PosY, DstWidth, DstHeight);
            // Marks both targets' cached scroll offsets as invalid, so UpdateImage redraws each
            // one fully after the zoom change.
            MyImageStartX = -1;
            MyBackupStartX = -1;
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="Factor">Zoom factor</param>
        /// <param name="Position">Image position</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageZoomD(double Factor, Point Position, Size FrameSize)
        {
            // Absolute-factor version of SetImageZoomD, used by SetOrginalSize; the factor is
            // clamped to MyZoomMin and MyZoomMax.
            if (Factor < MyZoomMin) Factor = MyZoomMin;
            if (Factor > MyZoomMax) Factor = MyZoomMax;
            if (MyZoom == Factor) return;

            // Anchors the zoom at Position, as in the other zoom methods.
            MyImagePosX += ((Position.X - MyImagePosX) / Factor - (Position.X - MyImagePosX) / MyZoom) * Factor;
            MyImagePosY += ((Position.Y - MyImagePosY) / Factor - (Position.Y - MyImagePosY) / MyZoom) * Factor;
            MyZoom = Factor;
            MyImageOrginalSize = Factor == 1 ? true : false;

            // Zoomed picture size in doubles for the new factor.
            double ImageWidth = FrameSize.Width * Factor;
            double ImageHeight = FrameSize.Height * Factor;

            // Pan clamps so the picture covers the display.
            if (MyImagePosX > 0) MyImagePosX = 0;
            if (MyImagePosY > 0) MyImagePosY = 0;
            if (MyImagePosX < MyImageSize.Width - ImageWidth) MyImagePosX = MyImageSize.Width - ImageWidth;
            if (MyImagePosY < MyImageSize.Height - ImageHeight) MyImagePosY = MyImageSize.Height - ImageHeight;

            // Limits the target to the display or centres a smaller picture.
            if (ImageWidth > MyImageSize.Width)
            {
                ImageWidth = MyImageSize.Width;
                MyImagePosition.X = 0;
            }
            else
            {
                MyImagePosition.X = Convert.ToInt32((MyImageSize.Width - ImageWidth) / 2);
                MyImagePosX = MyImagePosition.X * Factor;
            }
            if (ImageHeight > MyImageSize.Height)
            {
                ImageHeight = MyImageSize.Height;
                MyImagePosition.Y = 0;
            }
            else
            {
                MyImagePosition.Y = Convert.ToInt32((MyImageSize.Height - ImageHeight) / 2);
                MyImagePosY = MyImagePosition.Y * Factor;
            }

            // Rounds the target size and raises the resize flag only on a real change.
            int iw = Convert.ToInt32(ImageWidth);
            int ih = Convert.ToInt32(ImageHeight);
            if (iw < 1) iw = 1;
            if (ih < 1) ih = 1;
            if (MyImageWidth != iw || MyImageHeight != ih)
            {
                MyImageWidth = iw;
                MyImageHeight = ih;
                MyResizeImage = true;
            }

            // Recomputes the visible source rectangle for the new factor and pan.
            double PosX = -MyImagePosX / Factor;
            double PosY = -MyImagePosY / Factor;
            double DstWidth = ImageWidth / Factor;
            double DstHeight = ImageHeight / Factor;
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX < 0) PosX = 0;
            if (PosY < 0) PosY = 0;
            if (PosX + DstWidth > FrameSize.Width) PosX = FrameSize.Width - DstWidth;
            if (PosY + DstHeight > FrameSize.Height) PosY = FrameSize.Height - DstHeight;
            MyFrameRectD = new RectangleD(PosX, PosY, DstWidth, DstHeight);
            // A zoom change makes both targets' scroll caches invalid, forcing full redraws.
            MyImageStartX = -1;
            MyBackupStartX = -1;
            MyUpdateImage = true;
        }

        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="PosX">Image position X</param>
        /// <param name="PosY">Image position Y</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImagePosition(double PosX, double PosY, Size FrameSize)
        {
            // Zoomed frame size at the current zoom, used for the pan limits.
            int w = Convert.ToInt32(FrameSize.Width * MyZoom);
            int h = Convert.ToInt32(FrameSize.Height * MyZoom);

            // Clamps the requested pan so the zoomed frame covers the display. For example, a
            // frame 1600 px wide in an 800 px display allows a PosX from -800 to 0.
            if (PosX > 0) PosX = 0;
            if (PosY > 0) PosY = 0;
            if (PosX < MyImageSize.Width - w) PosX = MyImageSize.Width - w;
            if (PosY < MyImageSize.Height - h) PosY = MyImageSize.Height - h;
            // Returns without a redraw when the clamped pan equals the current one, for example
            // while dragging against an edge.
            if (MyImagePosX == PosX && MyImagePosY == PosY) return;

            MyImagePosX = PosX;
            MyImagePosY = PosY;

            // Only the origin of the source rectangle moves; its size stays target/zoom. For
            // example, PosX -400 at zoom 2 gives a source x of 200.
            float PosX2 = Convert.ToSingle(-MyImagePosX / MyZoom);
            float PosY2 = Convert.ToSingle(-MyImagePosY / MyZoom);
            float DstWidth = Convert.ToSingle(MyImageWidth / MyZoom);
            float DstHeight = Convert.ToSingle(MyImageHeight / MyZoom);
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX2 < 0) PosX2 = 0;
            if (PosY2 < 0) PosY2 = 0;
            if (PosX2 + DstWidth > FrameSize.Width) PosX2 = FrameSize.Width - DstWidth;
            if (PosY2 + DstHeight > FrameSize.Height) PosY2 = FrameSize.Height - DstHeight;
            MyFrameRectF = new RectangleF(PosX2, PosY2, DstWidth, DstHeight);
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates frame rectangle and image rectangle inner image size and zoom factor
        /// </summary>
        /// <param name="PosX">Image position X</param>
        /// <param name="PosY">Image position Y</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImagePositionD(double PosX, double PosY, Size FrameSize)
        {
            // Double-precision pan for still pictures. It does not reset the scroll caches,
            // because UpdateImage scrolls the existing pixels incrementally to follow a pan.
            double w = FrameSize.Width * MyZoom;
            double h = FrameSize.Height * MyZoom;

            // Same clamping rule as SetImagePosition, but without rounding the zoomed size.
            if (PosX > 0) PosX = 0;
            if (PosY > 0) PosY = 0;
            if (PosX < MyImageSize.Width - w) PosX = MyImageSize.Width - w;
            if (PosY < MyImageSize.Height - h) PosY = MyImageSize.Height - h;
            // Unchanged pan means nothing new to draw.
            if (MyImagePosX == PosX && MyImagePosY == PosY) return;

            MyImagePosX = PosX;
            MyImagePosY = PosY;

            // New source origin in picture coordinates, clamped inside the picture.
            double PosX2 = -MyImagePosX / MyZoom;
            double PosY2 = -MyImagePosY / MyZoom;
            double DstWidth = MyImageWidth / MyZoom;
            double DstHeight = MyImageHeight / MyZoom;
            if (DstWidth > FrameSize.Width) DstWidth = FrameSize.Width;
            if (DstHeight > FrameSize.Height) DstHeight = FrameSize.Height;
            if (PosX2 < 0) PosX2 = 0;
            if (PosY2 < 0) PosY2 = 0;
            if (PosX2 + DstWidth > FrameSize.Width) PosX2 = FrameSize.Width - DstWidth;
            if (PosY2 + DstHeight > FrameSize.Height) PosY2 = FrameSize.Height - DstHeight;
            MyFrameRectD = new RectangleD(PosX2, PosY2, DstWidth, DstHeight);
            MyUpdateImage = true;
        }

        /// <summary>
        /// Calculates image position and size into MyImageOrginal and settings of zoom factor
        /// </summary>
        /// <param name="Size">Image size</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageSize(Size Size, Size FrameSize)
        {
            // Resets the layout for a new display size: the largest allowed rendering (frame times
            // MyZoomMax) is fitted into the display. For example, a 640x480 frame in 800x600 gives
            // a target of 800x600 at 0,0 and a zoom of 1.25.
            MyImageSize = Size;

            Rectangle ImageRect = GetImageRect(FrameSize.Width * MyZoomMax, FrameSize.Height * MyZoomMax, Size.Width, Size.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            // The matching zoom factor for the fitted rendering.
            MyZoom = GetZoom(FrameSize.Width, FrameSize.Height, FrameSize.Width * MyZoomMax, FrameSize.Height * MyZoomMax, Size.Width, Size.Height);
            // Caps the zoom at 10, the same value as MyZoomMax.
            if (MyZoom > 10) MyZoom = 10;
            // Initial pan from the centring offset scaled by the zoom.
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageOrginalSize = MyZoom == 1 ? true : false;
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            // The whole frame is the source after a layout reset.
            MyFrameRectF = new RectangleF(0, 0, FrameSize.Width, FrameSize.Height);

            // Forces both targets to be resized and the frame to be redrawn.
            MyResizeImage = true;
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates image position and size into MyImageOrginal and settings of zoom factor
        /// </summary>
        /// <param name="Size">Image size</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageSizeD(Size Size, Size FrameSize)
        {
            // Still-picture version of SetImageSize in doubles, which also sets the lower zoom
            // limit.
            MyImageSize = Size;

            // Fits the picture times MyZoomMax into the display. For example, 4000x3000 in 800x600
            // gives 800x600 at zoom 0.2; 100x100 gives (100,0,600,600) at zoom 6.
            RectangleD ImageRect = GetImageRectD(FrameSize.Width * MyZoomMax, FrameSize.Height * MyZoomMax, Size.Width, Size.Height);
            MyImagePosition = new Point(Convert.ToInt32(ImageRect.X), Convert.ToInt32(ImageRect.Y));
            MyImageWidth = Convert.ToInt32(ImageRect.Width);
            MyImageHeight = Convert.ToInt32(ImageRect.Height);
            // Rounded target size kept at least 1 px.
            if (MyImageWidth < 1) MyImageWidth = 1;
            if (MyImageHeight < 1) MyImageHeight = 1;

            // MyZoomMin equals the fit zoom, capped at 1. In the examples above the minimum is 0.2
            // for the large picture and 1 for the 100x100 one, which can never shrink below native
            // size.
            MyZoomMin = MyZoom = GetZoomD(FrameSize.Width, FrameSize.Height, ImageRect.Width, ImageRect.Height);

            if (MyZoomMin > 1) MyZoomMin = 1;
            if (MyZoom > 10) MyZoom = 10;

            // Initial pan from the centring offset scaled by the zoom.
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;

            MyImageOrginalSize = MyZoom == 1 ? true : false;
            // The whole picture is the source after a layout reset.
            MyFrameRectD = new RectangleD(0, 0, FrameSize.Width, FrameSize.Height);
            // New layout, so neither target's scroll cache is valid any more.
            MyImageStartX = -1;
            MyBackupStartX = -1;
            MyResizeImage = true;
            MyUpdateImage = true;
        }
        /// <summary>
        /// Calculates image position and size into MyImageOrginal
        /// </summary>
        /// <param name="Size">Image size</param>
        /// <param name="FrameSize">Frame size</param>
        private void SetImageOrginalSize(Size Size, Size FrameSize)
        {
            // Fits the frame itself rather than frame times MyZoomMax. A frame smaller than the
            // display is shown centred at native size, and a larger one is shrunk to fit; used for
            // symbol frames whose size can change.
            MyImageSize = Size;

            // Fits the frame into the display without allowing enlargement.
            Rectangle ImageRect = GetImageRect(FrameSize.Width, FrameSize.Height, Size.Width, Size.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            // Matching zoom; it is 1 whenever the frame fits the display.
            MyZoom = GetZoom(FrameSize.Width, FrameSize.Height, FrameSize.Width, FrameSize.Height, Size.Width, Size.Height);
            if (MyZoom > 10) MyZoom = 10;
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageOrginalSize = MyZoom == 1 ? true : false;
            // The whole frame becomes the source and the target takes the fitted size.
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            MyFrameRectF = new RectangleF(0, 0, FrameSize.Width, FrameSize.Height);

            // Forces a resize and a redraw for the new layout.
            MyResizeImage = true;
            MyUpdateImage = true;
        }

        /// <summary>
        /// Creates images for frames
        /// </summary>
        private void CreateImages()
        {
            // A locked image is not resized; a new one replaces it and the locked instance is left
            // untouched. An unlocked one is resized in place.
            if (MyImage == null || MyImage.Lock)
            {
                MyImage = new TDDrawImage(MyImageWidth, MyImageHeight);
            }
            else
            {
                MyImage.SetSize(MyImageWidth, MyImageHeight);
            }
            // The backup target follows the same rule as the primary one.
            if (MyImageBackup == null || MyImageBackup.Lock)
            {
                MyImageBackup = new TDDrawImage(MyImageWidth, MyImageHeight);
            }
            else
            {
                MyImageBackup.SetSize(MyImageWidth, MyImageHeight);
            }
            // Clears both flags because the callers render into the fresh targets immediately
            // afterwards.
            MyResizeImage = false;
            MyUpdateImage = false;
        }
        /// <summary>
        /// Resizes images
        /// </summary>
        /// <param name="Image">TDDrawImage object</param>
        private void ResizeImage(TDDrawImage Image)
        {
            // Resizes only the image just handed out; the other is resized when it is next
            // obtained.
            if (Image.Width != MyImageWidth || Image.Height != MyImageHeight)
            {
                Image.SetSize(MyImageWidth, MyImageHeight);
            }
            // The resize flag stays raised until both targets match the current size.
            if (MyImage.Width == MyImageWidth && MyImage.Height == MyImageHeight &&
                MyImageBackup.Width == MyImageWidth && MyImageBackup.Height == MyImageHeight) MyResizeImage = false;
        }

        /// <summary>
        /// Sets volume level
        /// </summary>
        /// <param name="Message">TDProtectedPlayerMessage object</param>
        private void SetVolume(TDProtectedPlayerMessage Message)
        {
            // Stored even for types that ignore it, so the next video or animation started in this
            // thread picks it up.
            MyVolume = Message.Volume;
            switch (MyFileType)
            {
                // The three stream types share MyVideoPlayer.
                case TDFileType.MPEGAudio:

                    MyVideoPlayer.Volume = Message.Volume;
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.Volume = Message.Volume;
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Volume = Message.Volume;
                    break;

                // Still pictures, thumbnails and frame-based types have no audio, so volume is
                // only stored.
                case TDFileType.Picture:
                    break;
                case TDFileType.Thumbnail:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Volume = Message.Volume;
                    break;
                case TDFileType.Animate:
                    break;
                case TDFileType.Macromedia:
                    break;
                case TDFileType.SymbolBinary:
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Icon:
                    break;
            }
        }
        /// <summary>
        /// Sets repeat play
        /// </summary>
        /// <param name="Message">TDProtectedPlayerMessage object</param>
        private void SetRepeat(TDProtectedPlayerMessage Message)
        {
            // Stored so the next player opened in this thread picks it up.
            MyRepeat = Message.Repeat;
            switch (MyFileType)
            {
                // Stream types forward the flag to MyVideoPlayer.
                case TDFileType.MPEGAudio:

                    MyVideoPlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Repeat = Message.Repeat;
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.Thumbnail:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.Repeat = Message.Repeat;
                    break;
                // Symbol and icon types both run on MySymbolPlayer, matching PlaySymbol, which
                // handles both.
                case TDFileType.SymbolBinary:

                    MySymbolPlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.Repeat = Message.Repeat;
                    break;
                case TDFileType.PNG:
                    break;
            }
        }
        /// <summary>
        /// Sets pattern size and zoom factor to orginal size
        /// </summary>
        /// <param name="Message">TDProtectedPlayerMessage object</param>
        private void SetOrginalSize(TDProtectedPlayerMessage Message)
        {
            // Toggles between native size and the fitted view; only pictures and audio cover
            // thumbnails respond.
            switch (MyFileType)
            {
                case TDFileType.Picture:

                    // Native size, anchored at the display centre adjusted by the current offset.
                    if (Message.OrginalSize)
                    {
                        SetImageZoomD(1, new Point(MyImageSize.Width / 2 - MyImagePosition.X, MyImageSize.Height / 2 - MyImagePosition.Y), MyImageOrginal.Size);
                    }
                    else if (MyZoomMin == 1)
                    {
                        RectangleD Rect = GetImageRectD(MyImageOrginal.Width * MyZoomMax, MyImageOrginal.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);                        
                        SetImageZoomD(GetZoomD(MyImageOrginal.Width, MyImageOrginal.Height, Rect.Width, Rect.Height), new Point(), MyImageOrginal.Size);
                    }
                    else
                    {
                        // Otherwise it returns to the fit zoom, the minimum.
                        SetImageZoomD(MyZoomMin, new Point(), MyImageOrginal.Size);
                    }
                    break;
                case TDFileType.Thumbnail:

                    // Audio files without cover art have nothing to scale.
                    if (MyAudioMaker.Image == null) return;

                    if (Message.OrginalSize)
                    {
                        SetImageZoom(1, new Point(), MyAudioMaker.Image.Size);
                    }
                    else
                    {
                        // Resets the cover layout and redraws at once, because the thumbnail loop
                        // redraws only on the dirty flag.
                        SetImageSize(new Size(MyImageSize.Width, MyImageSize.Height), MyAudioMaker.Image.Size);
                        UpdateAudioImage();
                    }
                    break;
            }
        }

        /// <summary>
        /// Pauses playing
        /// </summary>
        private void SetPause()
        {
            // Pauses the active player; stills and thumbnails have nothing to pause.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    MyVideoPlayer.Pause();
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.Pause();
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Pause();
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.Thumbnail:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Pause();
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.Pause();
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.Pause();
                    break;
                case TDFileType.SymbolBinary:

                    MySymbolPlayer.Pause();
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.Pause();
                    break;
                case TDFileType.PNG:
                    break;
            }
        }
        /// <summary>
        /// Starts playing
        /// </summary>
        private void SetPlay()
        {
            // Starts the active player; stills and thumbnails have nothing to start.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    MyVideoPlayer.Play();
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.Play();
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Play();
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.Thumbnail:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Play();
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.Play();
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.Play();
                    break;
                case TDFileType.SymbolBinary:

                    MySymbolPlayer.Play();
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.Play();
                    break;
                case TDFileType.PNG:
                    break;
            }
        }
        /// <summary>
        /// Stops playing
        /// </summary>
        private void SetStop()
        {
            switch (MyFileType)
            {
                // Audio-only streams also report the end immediately, so the receiver resets its
                // display.
                case TDFileType.MPEGAudio:
                    MyVideoPlayer.Stop();
                    UpdateVideoAudioEnded();
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.Stop();
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Stop();
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.Thumbnail:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Stop();
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.Stop();
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.Stop();
                    break;
                case TDFileType.SymbolBinary:

                    MySymbolPlayer.Stop();
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.Stop();
                    break;
                case TDFileType.PNG:
                    break;
            }
        }

        /// <summary>
        /// Sets playing time into beginning
        /// </summary>
        /// <param name="Position">Position time</param>
        private void SetTimeBegin(long Position)
        {
            // Start of a seek drag: the current state is saved for SetTimeEnd, the player paused,
            // then moved.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    // Stream types pause MyVideoPlayer and seek it.
                    MyVideoState = MyVideoPlayer.State;
                    MyVideoPlayer.Pause();
                    MyVideoPlayer.VideoPosition = Position;
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoState = MyVideoPlayer.State;
                    MyVideoPlayer.Pause();
                    MyVideoPlayer.VideoPosition = Position;
                    break;
                case TDFileType.AVI:

                    MyVideoState = MyVideoPlayer.State;
                    MyVideoPlayer.Pause();
                    MyVideoPlayer.VideoPosition = Position;
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.PictureAnimation:

                    // The dirty flag makes the loop draw the frame at the new position while
                    // paused.
                    MyVideoState = MyPictureAnimationPlayer.State;
                    MyUpdateImage = true;
                    MyPictureAnimationPlayer.Pause();
                    MyPictureAnimationPlayer.Position = Position;
                    break;
                case TDFileType.Animate:

                    MyVideoState = MyAnimatePlayer.State;
                    MyAnimatePlayer.Pause();
                    MyAnimatePlayer.FramePosition = Position;
                    break;
                case TDFileType.Macromedia:

                    MyVideoState = MyIconPlayer.State;
                    MyIconPlayer.Pause();
                    MyIconPlayer.FramePosition = Position;
                    break;
                case TDFileType.SymbolBinary:

                    MyVideoState = MySymbolPlayer.State;
                    MySymbolPlayer.Pause();
                    MySymbolPlayer.FramePosition = Position;
                    // Symbol frames can differ in size, so the layout is recomputed for the frame
                    // just selected.
                    SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.Icon:

                    MyVideoState = MySymbolPlayer.State;
                    MySymbolPlayer.Pause();
                    MySymbolPlayer.FramePosition = Position;
                    SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:
                    break;
            }
        }
        /// <summary>
        /// Sets playing time
        /// </summary>
        /// <param name="Position">Position time</param>
        private void SetTime(long Position)
        {
            // Intermediate seek positions while dragging; the player stays paused.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    // Stream types move MyVideoPlayer to the dragged position.
                    MyVideoPlayer.VideoPosition = Position;
                    break;
                case TDFileType.MPEGVideo:

                    MyVideoPlayer.VideoPosition = Position;
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.VideoPosition = Position;
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.PictureAnimation:

                    // Redraws the paused picture animation at each dragged position.
                    MyUpdateImage = true;
                    MyPictureAnimationPlayer.Position = Position;
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.FramePosition = Position;
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.FramePosition = Position;
                    break;
                case TDFileType.SymbolBinary:

                    // Symbol types re-layout for the frame selected by the drag.
                    MySymbolPlayer.FramePosition = Position;
                    SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.FramePosition = Position;
                    SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:
                    break;
            }
        }
        /// <summary>
        /// Sets playing time into ending
        /// </summary>
        /// <param name="Position">Position time</param>
        private void SetTimeEnd(long Position)
        {
            // End of a seek drag: the final position is set and playback resumes only if it was
            // playing at drag Begin.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    // Stream types resume MyVideoPlayer only if it was playing at drag Begin.
                    MyVideoPlayer.Position = Position;
                    if (MyVideoState == TDPlayerState.Play) MyVideoPlayer.Play();
                    break;
                case TDFileType.MPEGVideo:
 
                    MyVideoPlayer.Position = Position;
                    if (MyVideoState == TDPlayerState.Play) MyVideoPlayer.Play();
                    break;
                case TDFileType.AVI:

                    MyVideoPlayer.Position = Position;
                    if (MyVideoState == TDPlayerState.Play) MyVideoPlayer.Play();
                    break;

                case TDFileType.Picture:
                    break;
                case TDFileType.PictureAnimation:

                    MyPictureAnimationPlayer.Position = Position;
                    if (MyVideoState == TDPlayerState.Play) MyPictureAnimationPlayer.Play();
                    break;
                case TDFileType.Animate:

                    MyAnimatePlayer.FramePosition = Position;
                    if (MyVideoState == TDPlayerState.Play) MyAnimatePlayer.Play();
                    break;
                case TDFileType.Macromedia:

                    MyIconPlayer.FramePosition = Position;
                    if (MyVideoState == TDPlayerState.Play) MyIconPlayer.Play();
                    break;
                case TDFileType.SymbolBinary:

                    // If playback resumes, MakeSymbolFrame re-layouts each frame; otherwise the
                    // layout is recomputed here for the still frame.
                    MySymbolPlayer.FramePosition = Position;
                    if (MyVideoState == TDPlayerState.Play) MySymbolPlayer.Play();
                    else SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.Icon:

                    MySymbolPlayer.FramePosition = Position;
                    if (MyVideoState == TDPlayerState.Play) MySymbolPlayer.Play();
                    else SetImageOrginalSize(MyImageSize, MySymbolPlayer.GetFrameSize(true));
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:
                    break;
            }
        }

        /// <summary>
        /// Sets pattern image size
        /// </summary>
        /// <param name="Message">TDProtectedPlayerMessage object</param>
        private void SetSize(TDProtectedPlayerMessage Message)
        {
            // Recomputes the layout for the new display size, using the size of whichever frame
            // source is active.
            switch (MyFileType)
            {
                // Audio cover art is redrawn immediately, because the audio loop may not render
                // frames.
                case TDFileType.MPEGAudio:

                    if (MyAudioMaker.Image == null) return;

                    SetImageSize(Message.Size, MyAudioMaker.Image.Size);
                    UpdateAudioFrame();
                    break;
                case TDFileType.MPEGVideo:

                    SetImageSize(Message.Size, MyVideoPlayer.Size);
                    break;
                case TDFileType.AVI:

                    SetImageSize(Message.Size, MyVideoPlayer.Size);
                    break;

                // Pictures use the double-precision layout, which also resets MyZoomMin.
                case TDFileType.Picture:

                    SetImageSizeD(Message.Size, MyImageOrginal.Size);
                    break;
                case TDFileType.PictureAnimation:

                    SetImageSize(Message.Size, MyPictureAnimationPlayer.Size);
                    break;
                case TDFileType.Animate:

                    SetImageSize(Message.Size, MyAnimatePlayer.Size);
                    break;
                case TDFileType.Macromedia:

                    SetImageSize(Message.Size, MyIconPlayer.Size);
                    break;
                // Symbol types never enlarge beyond native size.
                case TDFileType.SymbolBinary:

                    SetImageOrginalSize(Message.Size, MySymbolPlayer.Size);
                    break;
                case TDFileType.Icon:

                    SetImageOrginalSize(Message.Size, MySymbolPlayer.Size);
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:

                    if (MyAudioMaker.Image == null) return;

                    SetImageSize(Message.Size, MyAudioMaker.Image.Size);
                    UpdateAudioImage();
                    break;
            }
        }
        /// <summary>
        /// Sets image size and zoom factor
        /// </summary>
        /// <param name="Message">TDProtectedPlayerMessage object</param>
        private void SetZoom(TDProtectedPlayerMessage Message)
        {
            // Routes a zoom step to the layout method matching the active media, passing that
            // media's frame size.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    if (MyAudioMaker.Image == null) return;

                    SetImageZoom(Message.Zoom, Message.Position, MyAudioMaker.Image.Size);
                    break;
                case TDFileType.MPEGVideo:

                    SetImageZoom(Message.Zoom, Message.Position, MyVideoPlayer.Size);
                    break;
                case TDFileType.AVI:

                    SetImageZoom(Message.Zoom, Message.Position, MyVideoPlayer.Size);
                    break;

                case TDFileType.Picture:

                    SetImageZoomD(Message.Zoom, Message.Position, MyImageOrginal.Size);
                    break;
                case TDFileType.PictureAnimation:

                    SetImageZoom(Message.Zoom, Message.Position, MyPictureAnimationPlayer.Size);
                    break;
                case TDFileType.Animate:

                    SetImageZoom(Message.Zoom, Message.Position, MyAnimatePlayer.Size);
                    break;
                case TDFileType.Macromedia:

                    SetImageZoom(Message.Zoom, Message.Position, MyIconPlayer.Size);
                    break;
                // Symbol types ignore zoom while playing, because each new frame resets their
                // layout.
                case TDFileType.SymbolBinary:

                    if (MySymbolPlayer.State == TDPlayerState.Play) return;

                    SetImageZoom(Message.Zoom, Message.Position, MySymbolPlayer.Size);
                    break;
                case TDFileType.Icon:

                    if (MySymbolPlayer.State == TDPlayerState.Play) return;

                    SetImageZoom(Message.Zoom, Message.Position, MySymbolPlayer.Size);
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:

                    if (MyAudioMaker.Image == null) return;

                    SetImageZoom(Message.Zoom, Message.Position, MyAudioMaker.Image.Size);
                    break;
            }
        }
        /// <summary>
        /// Sets image position
        /// </summary>
        /// <param name="X">Position X</param>
        /// <param name="Y">Position Y</param>
        private void SetPosition(double X, double Y)
        {
            // Routes a pan to the position method for the active media, with the same type rules
            // as SetZoom.
            switch (MyFileType)
            {
                case TDFileType.MPEGAudio:

                    if (MyAudioMaker.Image == null) return;

                    SetImagePosition(X, Y, MyAudioMaker.Image.Size);
                    break;
                case TDFileType.MPEGVideo:

                    SetImagePosition(X, Y, MyVideoPlayer.Size);
                    break;
                case TDFileType.AVI:

                    SetImagePosition(X, Y, MyVideoPlayer.Size);
                    break;

                case TDFileType.Picture:

                    SetImagePositionD(X, Y, MyImageOrginal.Size);
                    break;
                case TDFileType.PictureAnimation:

                    SetImagePosition(X, Y, MyPictureAnimationPlayer.Size);
                    break;
                case TDFileType.Animate:

                    SetImagePosition(X, Y, MyAnimatePlayer.Size);
                    break;
                case TDFileType.Macromedia:

                    SetImagePosition(X, Y, MyIconPlayer.Size);
                    break;
                case TDFileType.SymbolBinary:

                    // Pan is ignored while a symbol plays, for the same reason as zoom.
                    if (MySymbolPlayer.State == TDPlayerState.Play) return;

                    SetImagePosition(X, Y, MySymbolPlayer.Size);
                    break;
                case TDFileType.Icon:

                    if (MySymbolPlayer.State == TDPlayerState.Play) return;

                    SetImagePosition(X, Y, MySymbolPlayer.Size);
                    break;
                case TDFileType.PNG:
                    break;
                case TDFileType.Thumbnail:

                    if (MyAudioMaker.Image == null) return;

                    SetImagePosition(X, Y, MyAudioMaker.Image.Size);
                    break;
            }
        }

        /// <summary>
        /// Updates begin audio info
        /// </summary>
        private void UpdateAudioBegin()
        {
            // For begin updates the Position field carries the total duration, not the current
            // position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.AudioBegin);
            Update.Position = MyVideoPlayer.Duration;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates begin audio info
        /// </summary>
        /// <param name="AudioTextArray">Audio text array</param>
        private void UpdateAudioBegin(string[] AudioTextArray)
        {
            // Begin update that also carries the audio tag lines, without cover art.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.AudioBegin);
            Update.Position = MyVideoPlayer.Duration;
            Update.AudioTextArray = AudioTextArray;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates begin audio info
        /// </summary>
        /// <param name="Image">Image</param>
        /// <param name="ImagePosition">Image position</param>
        /// <param name="AudioTextArray">Audio text array</param>
        private void UpdateAudioBegin(TDDrawImage Image, Point ImagePosition, string[] AudioTextArray)
        {
            // Begin update carrying the first rendered cover image, its display offset and the tag
            // lines.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.AudioBegin);
            Update.Image = Image;
            Update.ImagePosition = ImagePosition;
            Update.Position = MyVideoPlayer.Duration;
            Update.AudioTextArray = AudioTextArray;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates audio image
        /// </summary>
        /// <param name="Image">Image</param>
        private void UpdateAudioImage(TDDrawImage Image)
        {
            // Cover redraw during playback, tagged with the current player position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.AudioImage);
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.Position = MyVideoPlayer.Position;
            base.Update((Object)Update);
        }

        /// <summary>
        /// Updates begin video info
        /// </summary>
        private void UpdateVideoBegin()
        {
            // Video begin update with the player's duration in Position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoBegin);
            Update.Position = MyVideoPlayer.Duration;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates begin video info
        /// </summary>
        /// <param name="Duration">Duration</param>
        private void UpdateVideoBegin(long Duration)
        {
            // Overload for players other than MyVideoPlayer, which pass their own duration.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoBegin);
            Update.Position = Duration;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video frame
        /// </summary>
        /// <param name="Image">Image</param>
        private void UpdateVideoRun(TDDrawImage Image)
        {
            // Each rendered frame carries its display offset and the current position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoRun);
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.Position = MyVideoPlayer.Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video frame
        /// </summary>
        /// <param name="Image">Image</param>
        /// <param name="Position">Position time</param>
        private void UpdateVideoRun(TDDrawImage Image, long Position)
        {
            // Same as above, with the position supplied by the caller.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoRun);
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.Position = Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video error frame
        /// </summary>
        private void UpdateVideoError()
        {
            // Error frames carry only a position; no image is sent.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoError);
            Update.Position = MyVideoPlayer.Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video error frame
        /// </summary>
        /// <param name="Position">Position time</param>
        private void UpdateVideoError(long Position)
        {
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoError);
            Update.Position = Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video audio run
        /// </summary>
        private void UpdateVideoAudioRun()
        {
            // Position tick sent when no new image is produced.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoAudioRun);
            Update.Position = MyVideoPlayer.Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video audio run
        /// </summary>
        /// <param name="Position">Position time</param>
        private void UpdateVideoAudioRun(long Position)
        {
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoAudioRun);
            Update.Position = Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates video audio ended
        /// </summary>
        private void UpdateVideoAudioEnded()
        {
            // Signals the end of playback, with no position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoAudioEnded);
            base.Update((Object)Update);
        }

        /// <summary>
        /// Updates begin frame info
        /// </summary>
        /// <param name="UseAlpha">Use image alpha byte for transparent influence</param>
        /// <param name="Image">Image</param>
        /// <param name="Position">Position time</param>
        private void UpdateFrameBegin(bool UseAlpha, TDDrawImage Image, long Position)
        {
            // First frame of a frame-based animation; Position carries the frame count.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.FrameBegin);
            Update.UseAlpha = UseAlpha;
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.Position = Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates frame
        /// </summary>
        /// <param name="Image">Image</param>
        /// <param name="Position">Position time</param>
        private void UpdateFrameRun(TDDrawImage Image, long Position)
        {
            // Later animation frames, each with its frame position.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.FrameRun);
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.Position = Position;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates frame ended
        /// </summary>
        private void UpdateFrameEnded()
        {
            // Signals that a frame-based animation has finished.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.FrameEnded);
            base.Update((Object)Update);
        }

        /// <summary>
        /// Updates audio image begin info
        /// </summary>
        /// <param name="AudioTextArray">Audio text array</param>
        private void UpdatePictureAudioBegin(string[] AudioTextArray)
        {
            // Audio begin in thumbnail mode, without cover art.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.PictureAudioBegin);
            Update.AudioTextArray = AudioTextArray;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates audio image
        /// </summary>
        /// <param name="UseAlpha">Use image alpha byte for transparent influence</param>
        /// <param name="Image">Image</param>
        /// <param name="AudioTextArray">Audio text array</param>
        private void UpdatePictureAudioBegin(bool UseAlpha, TDDrawImage Image, string[] AudioTextArray)
        {
            // Audio begin in thumbnail mode with cover art, sent as a picture so the receiver can
            // zoom it like one.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.PictureAudioBegin);
            Update.UseAlpha = UseAlpha;
            Update.OrginalSize = MyImageOrginalSize;
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            Update.AudioTextArray = AudioTextArray;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates begin picture info
        /// </summary>
        /// <param name="UseAlpha">Use image alpha byte for transparent influence</param>
        private void UpdatePictureBegin(bool UseAlpha)
        {
            // Opens a still-picture session; the image itself follows in PictureRun updates.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.PictureBegin);
            Update.UseAlpha = UseAlpha;
            Update.OrginalSize = MyImageOrginalSize;
            base.Update((Object)Update);
        }
        /// <summary>
        /// Updates picture image
        /// </summary>
        /// <param name="Image">Image</param>
        private void UpdatePictureRun(TDDrawImage Image)
        {
            // Still-picture image update, carrying the native-size flag and the display offset.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.PictureRun);
            Update.OrginalSize = MyImageOrginalSize;
            Update.Image = Image;
            Update.ImagePosition = MyImagePosition;
            base.Update((Object)Update);
        }

        /// <summary>
        /// Updates begin picture animation info
        /// </summary>
        /// <param name="UseAlpha">Use image alpha byte for transparent influence</param>
        /// <param name="Duration">Duration</param>
        private void UpdatePictureAnimationBegin(bool UseAlpha, long Duration)
        {
            // Picture animations reuse the VideoBegin update type, adding the alpha flag.
            TDProtectedPlayerUpdate Update = new TDProtectedPlayerUpdate(TDProtectedPlayerUpdateType.VideoBegin);
            Update.UseAlpha = UseAlpha;
            Update.Position = Duration;
            base.Update((Object)Update);
        }

        /// <summary>
        /// Updates video frame
        /// </summary>
        private void UpdateVideoFrame()
        {
            // A stopped player produces no frames, even when the dirty flag is set.
            if (MyVideoPlayer.State == TDPlayerState.Stop) return;

            // After a decode error, redraw requests repeat the error update instead of rendering.
            if (MyErrorFrame)
            {
                UpdateVideoError();
            }
            else
            {
                TDDrawImage Image = GetImageLock();
                if (Image == null) return;

                if (MyResizeImage) ResizeImage(Image);
                // Renders the visible source rectangle of the current frame into the target.
                MyVideoPlayer.MakeFrameImage(Image.Memory, Image.Width, Image.Height, MyImageRectF, MyFrameRectF);
                UpdateVideoRun(Image);
                MyUpdateImage = false;
            }
        }
        /// <summary>
        /// Updates animate frame
        /// </summary>
        private void UpdateAnimateFrame()
        {
            // Frame-based animations render at quality into the target.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;

            if (MyResizeImage) ResizeImage(Image);
            // When rendering fails the target is cleared, so the receiver gets an empty frame
            // rather than stale pixels.
            if (!MyAnimatePlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF))
            {
                Image.ClearMemory();
            }
            UpdateFrameRun(Image, MyAnimatePlayer.FramePosition);
            MyUpdateImage = false;
        }

        /// <summary>
        /// Updates picture animate frame
        /// </summary>
        private void UpdatePictureAnimationFrame()
        {
            // Mirrors UpdateVideoFrame for picture animations, using their own position.
            if (MyPictureAnimationPlayer.State == TDPlayerState.Stop) return;

            if (MyErrorFrame)
            {
                UpdateVideoError(MyPictureAnimationPlayer.Position);
            }
            else
            {
                TDDrawImage Image = GetImageLock();
                if (Image == null) return;

                if (MyResizeImage) ResizeImage(Image);
                // Animations with an alpha channel render through the alpha-aware call.
                if (MyPictureAnimationPlayer.HasAlpha)
                {
                    MyPictureAnimationPlayer.MakeFrameImageAlpha(Image.Memory, Image.Width, Image.Height, MyImageRectF, MyFrameRectF);
                }
                else
                {
                    MyPictureAnimationPlayer.MakeFrameImage(Image.Memory, Image.Width, Image.Height, MyImageRectF, MyFrameRectF);
                }
                UpdateVideoRun(Image, MyPictureAnimationPlayer.Position);
                MyUpdateImage = false;
            }
        }
        /// <summary>
        /// Updates icon frame
        /// </summary>
        private void UpdateIconFrame()
        {
            // Renders the current icon frame into a target and sends it as a frame update.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;

            if (MyResizeImage) ResizeImage(Image);
            MyIconPlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);
            UpdateFrameRun(Image, MyIconPlayer.FramePosition);
            MyUpdateImage = false;
        }
        /// <summary>
        /// Updates symbol frame
        /// </summary>
        private void UpdateSymbolFrame()
        {
            // Renders the current symbol frame with the layout set by SetImageOrginalSize.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;

            if (MyResizeImage) ResizeImage(Image);
            MySymbolPlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);
            UpdateFrameRun(Image, MySymbolPlayer.FramePosition);
            MyUpdateImage = false;
        }
        /// <summary>
        /// Updates audio frame
        /// </summary>
        private void UpdateAudioFrame()
        {
            // Renders the cover art during audio-stream playback; it is sent as AudioImage with
            // the player position.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;
            
            if (MyResizeImage) ResizeImage(Image);
            MyAudioMaker.MakeImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);
            UpdateAudioImage(Image);
            MyUpdateImage = false;
        }

        /// <summary>
        /// Updates audio image
        /// </summary>
        private void UpdateAudioImage()
        {
            // Same rendering as UpdateAudioFrame, but sent as a picture update for thumbnail mode,
            // which has no player position.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;

            if (MyResizeImage) ResizeImage(Image);
            MyAudioMaker.MakeImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);
            UpdatePictureRun(Image);
            MyUpdateImage = false;
        }

        /// <summary>
        /// Updates picture image by difference compressed pictures
        /// </summary>
        /// <param name="Image">TDDrawImage object</param>
        /// <param name="ImageStartX">Referenced compress image starting x position</param>
        /// <param name="ImageStartY">Referenced compress image starting y position</param>
        /// <param name="DrawImage">TDDrawImage object not null</param>
        /// <param name="Factor">DrawImage factor</param>
        private void UpdateImageCompress(TDDrawImage Image, ref int ImageStartX, ref int ImageStartY, TDDrawImage DrawImage, double Factor)
        {
            // Frame rectangle converted from original-picture coordinates into the chosen
            // compressed copy by dividing by its factor.
            int FrameX = Convert.ToInt32(MyFrameRectD.X / Factor);
            int FrameY = Convert.ToInt32(MyFrameRectD.Y / Factor);
            int FrameWidth = Convert.ToInt32(MyFrameRectD.Width / Factor);
            int FrameHeight = Convert.ToInt32(MyFrameRectD.Height / Factor);

            //Remove Y size
            long dh = DrawImage.Height;
            // Converts the frame's vertical offset to target pixels. For example, Image height
            // 600, FrameHeight 1500, dh 3000 and FrameY 300 give ih=1200 and k=120.
            long ih = Image.Height * dh / FrameHeight;
            int k = (int)(FrameY * ih / dh);

            //Remove X size
            long dw = DrawImage.Width;
            // Same conversion horizontally, giving the frame offset j in target pixels.
            long iw = Image.Width * dw / FrameWidth;
            int j = (int)(FrameX * iw / dw);
                       
            // Nothing to do when this target already shows the content at this offset.
            if (ImageStartX == j && ImageStartY == k) return;

            // Positive dx or dy means the view moved toward the picture origin; the stored offsets
            // are updated before drawing.
            int dx = ImageStartX - j;
            int dy = ImageStartY - k;
            ImageStartX = j;
            ImageStartY = k;

            //Remove start at left or right or top or bottom
            if (dx >= Image.Width || dx <= -Image.Width || dy >= Image.Height || dy <= -Image.Height)
            {
                // A shift of a full target size or more leaves nothing reusable, so the whole
                // target is redrawn.
                MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, Image.Width, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                return;
            }

            //Remove start at left and top or right and top or left and bottom or right and bottom
            Image.Remove(dx, dy);

            // Pure vertical scroll: only the uncovered strip of rows is redrawn. For example,
            // dy=-30 on a 600 px target redraws rows 570 to 599.
            if (dx == 0)
            {
                if (dy < 0)
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, Image.Height + dy, Image.Width, -dy, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
                else
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, Image.Width, dy, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
            }
            else if (dy == 0)
            {
                // Pure horizontal scroll: only the uncovered strip of columns is redrawn.
                if (dx < 0)
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, Image.Width + dx, 0, -dx, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
                else
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, dx, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
            }
            else
            {
                // Diagonal scroll: both a row strip and a column strip are redrawn, so their
                // corner is drawn twice.
                if (dy < 0)
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, Image.Height + dy, Image.Width, -dy, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
                else
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, Image.Width, dy, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
                if (dx < 0)
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, Image.Width + dx, 0, -dx, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
                else
                {
                    MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, dx, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
                }
            }                  
        }
        /// <summary>
        /// Updates picture image by full compressed picture
        /// </summary>
        /// <param name="Image">TDDrawImage object</param>
        /// <param name="ImageStartX">Referenced compress image starting x position</param>
        /// <param name="ImageStartY">Referenced compress image starting y position</param>
        /// <param name="DrawImage">TDDrawImage object not null</param>
        /// <param name="Factor">DrawImage factor</param>
        private void UpdateImageCompressFull(TDDrawImage Image, ref int ImageStartX, ref int ImageStartY, TDDrawImage DrawImage, double Factor)
        {
            // Full redraw from the compressed copy; it also records this target's offsets so that
            // later pans can scroll incrementally.
            int FrameX = Convert.ToInt32(MyFrameRectD.X / Factor);
            int FrameY = Convert.ToInt32(MyFrameRectD.Y / Factor);
            int FrameWidth = Convert.ToInt32(MyFrameRectD.Width / Factor);
            int FrameHeight = Convert.ToInt32(MyFrameRectD.Height / Factor);

            //Remove Y size
            long dh = DrawImage.Height;
            // Same offset calculation as UpdateImageCompress.
            long ih = Image.Height * dh / FrameHeight;
            int k = (int)(FrameY * ih / dh);

            //Remove X size
            long dw = DrawImage.Width;
            long iw = Image.Width * dw / FrameWidth;
            int j = (int)(FrameX * iw / dw);

            // Draws the whole target, then stores the offsets in the cache passed by reference.
            MySurface.DrawImageCompressRegion(TDDrawMode.TextOut, 0, 0, Image.Width, Image.Height, DrawImage, FrameX, FrameY, FrameWidth, FrameHeight);
            ImageStartX = j;
            ImageStartY = k;
        }
        /// <summary>
        /// Updates picture image
        /// </summary>
        private void UpdateImage()
        {
            // Skips the redraw if both targets are locked; the dirty flag stays set for the next
            // pass.
            TDDrawImage Image = GetImageLock();
            if (Image == null) return;

            if (MyResizeImage) ResizeImage(Image);

            // Restricts drawing to the chosen target.
            MySurface.SetClip(Image);
            // At zoom 1 or more the visible rectangle is stretched directly from the original,
            // with no scroll cache.
            if (MyZoom >= 1)
            {
                MySurface.DrawImageStretchClip(true, 0, 0, Image.Width, Image.Height, MyImageOrginal, MyFrameRectD.X, MyFrameRectD.Y, MyFrameRectD.Width, MyFrameRectD.Height);
            }
            else
            {
                double Factor;
                TDDrawImage DrawImage;

                // Below zoom 1 the copy that is just larger than the screen size is used, together
                // with its factor.
                DrawImage = GetImageCompress(out Factor);
                // Each target keeps its own cached offsets, because each holds its own last drawn
                // content.
                if (MyImage == Image)
                {
                    // -1 after a zoom or layout reset forces a full redraw of MyImage.
                    if (MyImageStartX == -1)
                    {
                        UpdateImageCompressFull(Image, ref MyImageStartX, ref MyImageStartY, DrawImage, Factor);
                    }
                    else
                    {
                        UpdateImageCompress(Image, ref MyImageStartX, ref MyImageStartY, DrawImage, Factor);
                    }
                }
                else
                {
                    // The backup target has its own -1 sentinel for a full redraw.
                    if (MyBackupStartX == -1)
                    {
                        UpdateImageCompressFull(Image, ref MyBackupStartX, ref MyBackupStartY, DrawImage, Factor);
                    }
                    else
                    {
                        UpdateImageCompress(Image, ref MyBackupStartX, ref MyBackupStartY, DrawImage, Factor);
                    }
                }
            }            
            // Sends the finished picture; the dirty flag is cleared only when a target was
            // obtained.
            UpdatePictureRun(Image);
            MyUpdateImage = false;
        }

        /// <summary>
        /// Starts playing video
        /// </summary>
        /// <param name="Start">Start thread object</param>
        private void MakeVideoBegin(TDProtectedPlayerStart Start)
        {
            // Initial video layout: the largest rendering is fitted into the display, as in
            // SetImageSize but from the player size.
            MyImageSize = Start.ImageSize;

            Rectangle ImageRect = GetImageRect(MyVideoPlayer.Width * MyZoomMax, MyVideoPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            // Zoom matching the fitted rendering; the initial pan comes from the centring offset.
            MyZoom = GetZoom(MyVideoPlayer.Width, MyVideoPlayer.Height, MyVideoPlayer.Width * MyZoomMax, MyVideoPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            MyFrameRectF = new RectangleF(0, 0, MyVideoPlayer.Width, MyVideoPlayer.Height);
            // Clears any error left by an earlier run before the first frame is decoded.
            MyErrorFrame = false;
            // Allocates the targets before the begin update goes out.
            CreateImages();
            UpdateVideoBegin();
        }
        /// <summary>
        /// Makes frame
        /// </summary>
        /// <returns>True for successful</returns>
        private bool MakeVideoFrame()
        {
            // Drives one decode step. Only Run returns false, which makes PlayVideo release the
            // players and leave its loop.
            switch (MyVideoPlayer.MakeFrame())
            {
                case TDFrameState.Idle:

                    // Idle steps report the position only when it has moved since the last report.
                    long Position = MyVideoPlayer.Position;
                    if (MyVideoPosition == Position)
                    {
                        return true;
                    }
                    MyVideoPosition = Position;
                    UpdateVideoAudioRun();
                    return true;
                case TDFrameState.Run:
                                       
                    return false;
                case TDFrameState.Ended:

                    UpdateVideoAudioEnded();
                    return true;
                // Audio-only frames redraw the cover when dirty, otherwise just report the
                // position.
                case TDFrameState.AudioOnly:
                    
                    if (MyUpdateImage)
                    {
                        UpdateAudioFrame();
                    }
                    else
                    {
                        UpdateVideoAudioRun();
                    }
                    return true;
                case TDFrameState.Success:

                    // A good frame clears the error state and renders.
                    MyErrorFrame = false;
                    UpdateVideoFrame();
                    return true;
                case TDFrameState.Error:

                    // Failed frames set the error state so later redraw requests repeat the error
                    // update.
                    MyErrorFrame = true;
                    UpdateVideoError();
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Starts playing audio
        /// </summary>
        /// <param name="CanPlay">CanPlay = false player without video is for TDPictureAnimationPlayer</param>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool MakeAudioBegin(bool CanPlay, TDProtectedPlayerStart Start)
        {
            // Room for the tag lines, trimmed to the number actually filled before sending.
            string[] AudioTextArray = new string[7];
            int AudioIndex = 0;

            IOFileMemory Memory;
            // Without a file path the bytes come from GetFileMemory; a failure returns false so
            // that the caller can fall back.
            if (Start.FilePath == null)
            {
                Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MyAudioMaker.OpenSource(Memory.Memory, Memory.ULargeSize)) return false;
            }
            else if (!MyAudioMaker.OpenSource(Start.FilePath)) return false;

            // Each non-empty tag adds a line made of its label, a dash separator and the value.
            if (MyAudioMaker.Title != String.Empty)
            {
                AudioTextArray[AudioIndex] = MyLanguage[0] + "  -  " + MyAudioMaker.Title;
                AudioIndex++;
            }
            if (MyAudioMaker.Artist != String.Empty)
            {
                AudioTextArray[AudioIndex] = MyLanguage[1] + "  -  " + MyAudioMaker.Artist;
                AudioIndex++;
            }
            if (MyAudioMaker.Album != String.Empty)
            {
                AudioTextArray[AudioIndex] = MyLanguage[2] + "  -  " + MyAudioMaker.Album;
                AudioIndex++;
            }
            if (MyAudioMaker.Band != String.Empty)
            {
                AudioTextArray[AudioIndex] = MyLanguage[3] + "  -  " + MyAudioMaker.Band;
                AudioIndex++;
            }
            if (MyAudioMaker.Genre != String.Empty)
            {
                AudioTextArray[AudioIndex] = MyLanguage[4] + "  -  " + MyAudioMaker.Genre;
                AudioIndex++;
            }
            if (MyAudioMaker.Year != String.Empty)
            {
                // The year line is added only when it has more than three characters.
                if (MyAudioMaker.Year.Length > 3)
                {
                    AudioTextArray[AudioIndex] = MyLanguage[5] + "  -  " + MyAudioMaker.Year;
                    AudioIndex++;
                }
            }
            // Drops the unused slots, so an untagged file sends an empty array.
            Array.Resize(ref AudioTextArray, AudioIndex);

            // Cover art is laid out like a video frame and rendered once up front.
            if (MyAudioMaker.Image != null)
            {
                MyImageSize = Start.ImageSize;

                Rectangle ImageRect = GetImageRect(MyAudioMaker.Image.Width * MyZoomMax, MyAudioMaker.Image.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
                MyImagePosition = ImageRect.Location;
                MyImageWidth = ImageRect.Width;
                MyImageHeight = ImageRect.Height;
                MyZoom = GetZoom(MyAudioMaker.Image.Width, MyAudioMaker.Image.Height, MyAudioMaker.Image.Width * MyZoomMax, MyAudioMaker.Image.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
                MyImagePosX = ImageRect.X * MyZoom;
                MyImagePosY = ImageRect.Y * MyZoom;
                MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
                MyFrameRectF = new RectangleF(0, 0, MyAudioMaker.Image.Width, MyAudioMaker.Image.Height);
                CreateImages();
                // Right after CreateImages, MyImage is unlocked, so a target is always returned
                // here.
                TDDrawImage Image = GetImageLock();
                MyAudioMaker.MakeImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);

                // CanPlay picks the stream-playback begin update; false picks the picture-style
                // update used in thumbnail mode.
                if (CanPlay)
                { 
                    UpdateAudioBegin(Image, MyImagePosition, AudioTextArray);
                }
                else
                {
                    UpdatePictureAudioBegin(true, Image, AudioTextArray);
                }
            }
            else
            {
                // Without cover art there are no targets to resize.
                MyResizeImage = false;
                if (CanPlay)
                {
                    UpdateAudioBegin(AudioTextArray);
                }
                else
                {
                    UpdatePictureAudioBegin(AudioTextArray);
                }                
            }
            return true;
        }

        /// <summary>
        /// Starts playing icon
        /// </summary>
        /// <param name="Start">Start thread object</param>
        private void MakeIconBegin(TDProtectedPlayerStart Start)
        {
            // Same layout as MakeVideoBegin, using the icon player's size.
            MyImageSize = Start.ImageSize;

            Rectangle ImageRect = GetImageRect(MyIconPlayer.Width * MyZoomMax, MyIconPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            MyZoom = GetZoom(MyIconPlayer.Width, MyIconPlayer.Height, MyIconPlayer.Width * MyZoomMax, MyIconPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            MyFrameRectF = new RectangleF(0, 0, MyIconPlayer.Width, MyIconPlayer.Height);            
            CreateImages();
            // Renders the first frame at once, so the begin update carries an image.
            TDDrawImage Image = GetImageLock();
            MyIconPlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);              
            UpdateFrameBegin(true, Image, MyIconPlayer.FrameCount);
        }
        /// <summary>
        /// Makes frame
        /// </summary>
        /// <returns>True for successful</returns>
        private bool MakeIconFrame()
        {
            // Unlike the video loop, states not listed here also return false and end playback.
            switch (MyIconPlayer.MakeFrame())
            {
                case TDFrameState.Idle:

                    return true;
                case TDFrameState.Run:

                    return false;
                case TDFrameState.Ended:

                    // End of the animation is reported, but the loop continues.
                    UpdateFrameEnded();
                    return true;
                case TDFrameState.Success:

                    UpdateIconFrame();                    
                    return true;
            }
            return false;               
        }
        
        /// <summary>
        /// Starts playing animation
        /// </summary>
        /// <param name="Start">Start thread object</param>
        private void MakeAnimateBegin(TDProtectedPlayerStart Start)
        {
            // Same layout as MakeVideoBegin, using the animation's size.
            MyImageSize = Start.ImageSize;

            Rectangle ImageRect = GetImageRect(MyAnimatePlayer.Width * MyZoomMax, MyAnimatePlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            MyZoom = GetZoom(MyAnimatePlayer.Width, MyAnimatePlayer.Height, MyAnimatePlayer.Width * MyZoomMax, MyAnimatePlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            MyFrameRectF = new RectangleF(0, 0, MyAnimatePlayer.Width, MyAnimatePlayer.Height);            
            CreateImages(); 
            TDDrawImage Image = GetImageLock();
            // A failed first render sends a cleared frame instead of leftover pixels.
            if (!MyAnimatePlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF))
            {
                Image.ClearMemory();
            }
            // Begin update for this animation with alpha off; Position carries the frame count.
            UpdateFrameBegin(false, Image, MyAnimatePlayer.FrameCount);
        }
        /// <summary>
        /// Makes frame
        /// </summary>
        /// <returns>True for successful</returns>
        private bool MakeAnimateFrame()
        {
            // Returns false on Run and on states not listed, ending the animation loop.
            switch (MyAnimatePlayer.MakeFrame())
            {
                case TDFrameState.Idle:

                    return true;
                case TDFrameState.Run:

                    return false;
                case TDFrameState.Ended:

                    UpdateFrameEnded();
                    return true;
                case TDFrameState.Success:

                    UpdateAnimateFrame();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts playing animated picture
        /// </summary>
        /// <param name="Start">Start thread object</param>
        private void MakePictureAnimationBegin(TDProtectedPlayerStart Start)
        {
            // Same layout as MakeVideoBegin, using the picture animation's size.
            MyImageSize = Start.ImageSize;

            Rectangle ImageRect = GetImageRect(MyPictureAnimationPlayer.Width * MyZoomMax, MyPictureAnimationPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosition = ImageRect.Location;
            MyImageWidth = ImageRect.Width;
            MyImageHeight = ImageRect.Height;
            MyZoom = GetZoom(MyPictureAnimationPlayer.Width, MyPictureAnimationPlayer.Height, MyPictureAnimationPlayer.Width * MyZoomMax, MyPictureAnimationPlayer.Height * MyZoomMax, MyImageSize.Width, MyImageSize.Height);
            MyImagePosX = ImageRect.X * MyZoom;
            MyImagePosY = ImageRect.Y * MyZoom;
            MyImageRectF = new RectangleF(0, 0, MyImageWidth, MyImageHeight);
            MyFrameRectF = new RectangleF(0, 0, MyPictureAnimationPlayer.Width, MyPictureAnimationPlayer.Height);
            // Clears any error state from an earlier run.
            MyErrorFrame = false;
            CreateImages();
            // No frame is rendered here; PlayPictureAnimation renders one only if it starts
            // playing.
            UpdatePictureAnimationBegin(MyPictureAnimationPlayer.HasAlpha, MyPictureAnimationPlayer.Duration);
        }
        /// <summary>
        /// Makes frame
        /// </summary>
        /// <returns>True for successful</returns>
        private bool MakePictureAnimationFrame()
        {
            // Same decode-step handling as MakeVideoFrame, but positions come from the
            // picture-animation player.
            switch (MyPictureAnimationPlayer.MakeFrame())
            {
                case TDFrameState.Idle:

                    // Idle steps report the position only when it has changed.
                    long Position = MyPictureAnimationPlayer.Position;
                    if (MyVideoPosition == Position)
                    {
                        return true;
                    }
                    MyVideoPosition = Position;
                    UpdateVideoAudioRun(Position);
                    return true;
                case TDFrameState.Run:

                    return false;
                case TDFrameState.Ended:

                    UpdateVideoAudioEnded();
                    return true;
                case TDFrameState.Success:

                    MyErrorFrame = false;
                    UpdatePictureAnimationFrame();  
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Starts playing symbol
        /// </summary>
        /// <param name="Start">Start thread object</param>
        private void MakeSymbolBegin(TDProtectedPlayerStart Start)
        {
            // Lays out from the size of frame 0, never enlarging it, then renders that frame for
            // the begin update.
            SetImageOrginalSize(Start.ImageSize, MySymbolPlayer.GetFrameSize(0));
            CreateImages();
            TDDrawImage Image = GetImageLock();
            MySymbolPlayer.MakeFrameImageQuality(Image.Memory, MyImageWidth, MyImageHeight, MyImageRectF, MyFrameRectF);
            UpdateFrameBegin(true, Image, MySymbolPlayer.FrameCount); 
        }
        /// <summary>
        /// Makes frame
        /// </summary>
        /// <returns>True for successful</returns>
        private bool MakeSymbolFrame()
        {
            // Symbol decode step; only Run ends the loop.
            switch (MySymbolPlayer.MakeFrame())
            {
                case TDFrameState.Idle:
                    
                    return true;
                case TDFrameState.Run:

                    return false;
                case TDFrameState.Ended:

                    UpdateFrameEnded();
                    return true;
                case TDFrameState.Success:

                    // Each new frame can have its own size, so the layout is recomputed before
                    // rendering.
                    SetImageOrginalSize( MyImageSize, MySymbolPlayer.Size);
                    UpdateSymbolFrame();
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Initializes image
        /// </summary>
        /// <param name="Width">Image width</param>
        /// <param name="Height">Image height</param>
        /// <param name="UseAlpha">Use image alpha byte for transparent influence</param>
        /// <param name="Start">Start thread object</param>
        private void MakeImageBegin(bool UseAlpha, TDProtectedPlayerStart Start, int Width, int Height)
        {
            // One surface is created and reused for every picture drawn by this thread.
            if (MySurface == null)
            {
                MySurface = new TDDrawSurface();
            }

            // Lays out the picture, allocates targets and announces the picture. Callers fill
            // MyImageOrginal afterwards, because only the width and height are needed here.
            SetImageSizeD(Start.ImageSize, new Size(Width, Height));
            CreateImages();
            UpdatePictureBegin(UseAlpha);
        }
        /// <summary>
        /// Starts playing image
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool MakeImage(TDProtectedPlayerStart Start)
        {
            // First tries to decode the data directly as a picture.
            IOFileMemory Memory = null;
            if (Start.FilePath == null)
            {
                Memory = GetFileMemory(Start);
                if (Memory == null) return false;                
                // Decodes the bytes from memory obtained through GetFileMemory.
                MyImageOrginal = TDDrawImage.FromMemoryPicturePaint(false, Memory.Memory, Memory.SLargeSize);
            }
            else
            {
                MyImageOrginal = TDDrawImage.FromFilePicturePaint(false, Start.FilePath);
            }

            if (MyImageOrginal != null)
            {
                MyFileType = TDFileType.Picture;

                // A Copy draw mode means the picture has no transparency; any other mode is
                // treated as alpha.
                TDDrawMode Mode = MyImageOrginal.GetDrawMode();
                
                MakeImageBegin(Mode == TDDrawMode.Copy ? false : true, Start, MyImageOrginal.Width, MyImageOrginal.Height);

                return PlayImage(Mode == TDDrawMode.Copy ? false : true, MyImageOrginal.Width, MyImageOrginal.Height);
            }

            // Direct decoding failed, so the thumbnail maker is tried on the same source.
            if (MyImageMaker == null)
            {
                MyImageMaker = new TDImageThumbnail();
            }

            if (Start.FilePath == null)
            {
                if (!MyImageMaker.OpenSource(Memory.Memory, Memory.SLargeSize)) return false;
            }
            else if (!MyImageMaker.OpenSource(Start.FilePath)) return false;
            // A stop request during opening is treated as handled (true), so OnThreadWork does not
            // flag a failure.
            if (!this.StateRun)
            {
                MyImageMaker.Release();
                return true;
            }        

            // Animated GIF and icon sources are handed to their players, which reopen the source
            // from the start object.
            if (MyImageMaker.HasGIF)
            {
                MyImageMaker.Release();
                return PlayAnimate(Start);
            }
            if (MyImageMaker.HasICON)
            {
                MyImageMaker.Release();
                return PlaySymbol(Start);
            }
            if (!this.StateRun) return true;

            // The maker's own file type selects how later messages are handled.
            MyFileType = MyImageMaker.FileType;
            int Width = MyImageMaker.Width;
            int Height = MyImageMaker.Height;

            // Announces the picture, then decodes the full image into MyImageOrginal.
            MakeImageBegin(MyImageMaker.HasAlpha, Start, Width, Height);
            MyImageOrginal = new TDDrawImage(Width, Height);
            MyImageMaker.MakeImage(MyImageOrginal.Memory, Width, Height);

            MyImageMaker.Release();

            // Blocks in the picture loop until the thread is stopped.
            return PlayImage(MyImageMaker.HasAlpha, Width, Height);
        }
        /// <summary>
        /// Starts playing audio
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool MakeAudio(TDProtectedPlayerStart Start)
        {
            // Thumbnail mode shows tags and cover art as a still picture, without playing audio.
            if (MyAudioMaker == null)
            {
                MyAudioMaker = new TDAudioThumbnail(true, true);
            }
            MyFileType = TDFileType.Thumbnail;
            if (!MakeAudioBegin(false, Start))
            {
                return false;
            }

            // Idle loop that only redraws the cover when a zoom, pan or size message makes it
            // dirty.
            while (true)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(15);
                if (!this.StateRun)
                {
                    MyAudioMaker.Release();
                    break;
                }
                if (MyUpdateImage)
                {
                    UpdateAudioImage();
                }
            }
            return true;
        }
        /// <summary>
        /// Starts playing file depends on it's header signature
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool MakeReader(TDProtectedPlayerStart Start)
        {
            // Reads the file header to choose the player.
            if (MyReader == null)
            {
                MyReader = new TDFileReader();
            }

            IOFileMemory Memory;
            // Without a file path the header is read from memory obtained through GetFileMemory.
            if (Start.FilePath == null)
            {
                Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MyReader.OpenSource(Memory.Memory, Memory.ULargeSize)) return false;
            }
            else if (!MyReader.OpenSource(Start.FilePath)) return false;

            bool Result = false;

            // Every Play and Make call below blocks until playback ends, so the reader stays open
            // for the whole run.
            switch (MyReader.HeaderType)
            {
                // Container formats try video first, then fall back to the audio thumbnail.
                case TDHeaderType.RIFF:

                    Result = PlayVideo(Start);
                    if (!Result)
                    {
                        Result = MakeAudio(Start);
                    }
                    break;
                case TDHeaderType.MPEG_TS:

                    Result = PlayVideo(Start);
                    if (!Result)
                    {
                        Result = MakeAudio(Start);
                    }
                    break;
                case TDHeaderType.Matroska:

                    Result = PlayVideo(Start);
                    if (!Result)
                    {
                        Result = MakeAudio(Start);
                    }
                    break;
                case TDHeaderType.Macromedia:

                    Result = PlayIcon(Start);
                    break;
                // Symbol text, symbol binary and icon headers all go to the symbol player.
                case TDHeaderType.SymbolText:

                    Result = PlaySymbol(Start);
                    break;
                case TDHeaderType.SymbolBinary:

                    Result = PlaySymbol(Start);
                    break;
                case TDHeaderType.Icon:

                    Result = PlaySymbol(Start);
                    break;
                // Documents, archives and generic media are shown through their thumbnail image.
                case TDHeaderType.Document:

                    Result = MakeDocument(Start);
                    break;
                case TDHeaderType.Archive:

                    Result = MakeDocument(Start);
                    break;
                case TDHeaderType.Media:

                    Result = MakeDocument(Start);
                    break;
                case TDHeaderType.APNG:

                    Result = PlayPictureAnimation(Start);
                    break;
                // An unknown header leaves Result false, so OnThreadWork tries other decoders.
                case TDHeaderType.Unknown:
                    break;
            }

            MyReader.Release();

            return Result;
        }
        /// <summary>
        /// Starts playing image
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool MakeDocument(TDProtectedPlayerStart Start)
        {
            // Shows a document's thumbnail as a still picture.
            if (MyDocumentMaker == null)
            {
                MyDocumentMaker = new TDDocumentThumbnail();
            }

            IOFileMemory Memory;
            if (Start.FilePath == null)
            {
                Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MyDocumentMaker.OpenSource(Memory.Memory, Memory.SLargeSize)) return false;
            }
            else if (!MyDocumentMaker.OpenSource(Start.FilePath)) return false;

            // Having no image counts as a failure, so the caller may try other players.
            if (!MyDocumentMaker.HasImage)
            {
                MyDocumentMaker.Release();
                return false;
            }
            if (!this.StateRun)
            {
                MyDocumentMaker.Release();
                return true;
            }
            // The thumbnail is handled exactly like a decoded picture from here on.
            MyFileType = TDFileType.Picture;

            int Width = MyDocumentMaker.Width;
            int Height = MyDocumentMaker.Height;

            MakeImageBegin(MyDocumentMaker.HasAlpha, Start, Width, Height);
            MyImageOrginal = new TDDrawImage(Width, Height);
            MyDocumentMaker.MakeImage(MyImageOrginal.Memory, Width, Height);

            MyDocumentMaker.Release();

            return PlayImage(MyDocumentMaker.HasAlpha, Width, Height);
       }

        /// <summary>
        /// Starts playing video
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool PlayVideo(TDProtectedPlayerStart Start)
        {
            // The player and the audio thumbnail are created once and reused.
            if (MyVideoPlayer == null)
            {
                MyVideoPlayer = new TDVideoPlayer();
            }
            if (MyAudioMaker == null)
            {
                MyAudioMaker = new TDAudioThumbnail();
            }

            if (Start.FilePath == null)
            {
                // With a protected file and no preloaded memory, the player reads through a stream
                // set up from the protected file's settings rather than from a full memory copy.
                if (MyProtected != null && 
                    MyMemory == null && Start.Memory == null)
                {
                    if (!MyVideoPlayer.OpenSource(
                        TDProtectedStream.Install(
                        MyProtected.FilePath, 
                        MyProtected.FileMaxSize,
                        MyProtected.ValueMemory,
                        MyProtected.ValueMemorySize,
                        MyProtected.ValuePageMemory,
                        Start.MemoryOffset,
                        (ulong)Start.MemorySize))) return false;
                }
                else
                {
                    // Otherwise the player uses the cached or supplied memory block.
                    IOFileMemory Memory = GetFileMemory(Start);
                    if (Memory == null) return false;
                    if (!MyVideoPlayer.OpenSource(Memory.Memory, Memory.SLargeSize)) return false;
                }                
            }
            else if (!MyVideoPlayer.OpenSource(Start.FilePath)) return false;
            if (!this.StateRun)
            {
                MyVideoPlayer.Release();
                return true;
            }

            // Applies the stored settings before playback begins.
            MyVideoPlayer.Repeat = MyRepeat;
            MyVideoPlayer.Volume = MyVolume;
            MyVideoPosition = 0;                        
            MyFileType = MyVideoPlayer.FileType;

            // The start object decides whether playback begins immediately or stays stopped at the
            // start.
            if (Start.Play)
            {
                MyVideoPlayer.Play();
            }
            else
            {
                MyVideoPlayer.Stop();
            }
            // Video streams get a frame layout; audio-only streams show tags and cover art.
            if (MyVideoPlayer.HasVideo)
            {
                MakeVideoBegin(Start);
            }
            else
            {
                if (!MakeAudioBegin(true, Start))
                {
                    // If the tags and cover cannot be read, a plain begin update with the duration
                    // is still sent.
                    UpdateAudioBegin();
                }
            }

            // Main loop: pump messages, wait 15 ms, decode a step, redraw if dirty; it exits on a
            // stop request or when MakeVideoFrame returns false.
            while (true)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(15);
                if (!this.StateRun)
                {
                    MyVideoPlayer.Release();
                    MyAudioMaker.Release();
                    break;
                }
                if (!MakeVideoFrame())
                {
                    MyVideoPlayer.Release();
                    MyAudioMaker.Release();
                    break;
                }
                // Dirty redraws come from zoom, pan or size messages received while paused or
                // between frames.
                if (MyUpdateImage)
                {
                    if (MyVideoPlayer.HasVideo)
                    {
                        UpdateVideoFrame();
                    }
                    else
                    {
                        UpdateAudioFrame();
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Starts playing Macromedia icon
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool PlayIcon(TDProtectedPlayerStart Start)
        {
            // Plays a multi-frame icon animation, or shows a single-frame one as a picture.
            if (MyIconPlayer == null)
            {
                MyIconPlayer = new TDIconPlayer();
            }

            IOFileMemory Memory;
            if (Start.FilePath == null)
            {
                Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MyIconPlayer.OpenSource(Memory.Memory, Memory.ULargeSize)) return false;
            }
            else if (!MyIconPlayer.OpenSource(Start.FilePath)) return false;
            if (!this.StateRun)
            {
                MyIconPlayer.Release();
                return true;
            }

            // Background colour and repeat are set before choosing the sequence.
            MyIconPlayer.BackColor = 0;
            MyIconPlayer.Repeat = MyRepeat;

            // Picks the sequence given by GetSequenceIndexMaxSize; with no sequence or no frames,
            // the method returns true with nothing shown.
            int Index = MyIconPlayer.GetSequenceIndexMaxSize();
            int Count = MyIconPlayer.FrameCount;

            if (Index == -1 || Count < 1)
            {
                MyIconPlayer.Release();
                return true;
            }
            MyIconPlayer.SetSequenceIndex(Index);

            // A single frame goes down the still-picture path.
            if (Count == 1)
            {
                MyFileType = TDFileType.Picture;

                int Width = MyIconPlayer.Width;
                int Height = MyIconPlayer.Height;

                MakeImageBegin(true, Start, Width, Height);
                MyImageOrginal = new TDDrawImage(Width, Height);
                MyIconPlayer.MakeImage(MyImageOrginal.Memory, Width, Height);

                MyIconPlayer.Release();

                return PlayImage(true, Width, Height);                              
            }
            MyFileType = TDFileType.Macromedia;

            if (Start.Play)
            {
                MyIconPlayer.Play();
            }
            else
            {
                MyIconPlayer.Stop();
            }
            // Renders the first frame before entering the loop.
            MakeIconBegin(Start);
            while (true)
            {
                Application.DoEvents();
                // Waits up to 15 ms for the next frame instead of sleeping a fixed time.
                bool WaitResult = MyIconPlayer.WaitForFrame(15);
                if (!this.StateRun)
                {
                    MyIconPlayer.Release();
                    break;
                }
                // A frame is decoded only when the wait reported one; a false result from
                // MakeIconFrame ends the loop.
                if (WaitResult && !MakeIconFrame())
                {
                    MyIconPlayer.Release();
                    break;
                }
                if (MyUpdateImage)
                {
                    UpdateIconFrame();
                }
            }
            return true;
        }
        /// <summary>
        /// Starts playing animated image
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool PlayAnimate(TDProtectedPlayerStart Start)
        {
            // Plays an animated image, or shows a single-frame one as a picture.
            if (MyAnimatePlayer == null)
            {
                MyAnimatePlayer = new TDAnimatePlayer();
            }

            if (Start.FilePath == null)
            {
                IOFileMemory Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MyAnimatePlayer.OpenSource(Memory.Memory, Memory.SLargeSize)) return false;
            }
            else if (!MyAnimatePlayer.OpenSource(Start.FilePath)) return false;
            if (!this.StateRun)
            {
                MyAnimatePlayer.Release();
                return true;
            }

            // A single frame goes down the still-picture path with alpha on.
            if (MyAnimatePlayer.FrameCount == 1)
            {
                MyFileType = TDFileType.Picture;

                int Width = MyAnimatePlayer.Width;
                int Height = MyAnimatePlayer.Height;

                MakeImageBegin(true, Start, Width, Height);
                MyImageOrginal = new TDDrawImage(Width, Height);
                MyAnimatePlayer.MakeImage(MyImageOrginal.Memory, Width, Height);

                MyAnimatePlayer.Release();

                return PlayImage(true, Width, Height);               
            }

            MyAnimatePlayer.Repeat = MyRepeat;
            MyFileType = TDFileType.Animate;

            // Renders the first frame before starting playback, then runs one decode step.
            MakeAnimateBegin(Start);
            if (Start.Play)
            {
                MyAnimatePlayer.Play();
            }
            // A false result from the first decode step releases the player and returns true.
            if (!MakeAnimateFrame())
            {
                MyAnimatePlayer.Release();
                return true;
            }

            while (true)
            {
                Application.DoEvents(); 
                // Waits up to 15 ms for the next frame.
                bool WaitResult = MyAnimatePlayer.WaitForFrame(15);
                if (!this.StateRun)
                {
                    MyAnimatePlayer.Release();
                    break;
                }
                // A decode step runs only when a frame is ready; a false result ends the loop.
                if (WaitResult && !MakeAnimateFrame())
                {
                    MyAnimatePlayer.Release();
                    break;
                }
                if (MyUpdateImage)
                {
                    UpdateAnimateFrame();
                }
            }
            return true;
        }       
        /// <summary>
        /// Starts playing animated symbol image
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool PlaySymbol(TDProtectedPlayerStart Start)
        {
            // Plays a symbol or icon animation, or shows a single frame as a picture.
            if (MySymbolPlayer == null)
            {
                MySymbolPlayer = new TDSymbolPlayer();
            }

            if (Start.FilePath == null)
            {
                IOFileMemory Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                if (!MySymbolPlayer.OpenSource(Memory.Memory, Memory.ULargeSize)) return false;
            }
            else if (!MySymbolPlayer.OpenSource(Start.FilePath)) return false;
            if (!this.StateRun)
            {
                MySymbolPlayer.Release();
                return true;
            }

            MySymbolPlayer.BackColor = 0;
            // The player's own file type picks the message branches (SymbolBinary or Icon).
            MyFileType = MySymbolPlayer.FileType;

            // A single frame goes to the picture path at the size of frame 0.
            if (MySymbolPlayer.FrameCount == 1)
            {
                MyFileType = TDFileType.Picture;

                Size Size = MySymbolPlayer.GetFrameSize(0);
                int Width = Size.Width;
                int Height = Size.Height;

                MakeImageBegin(true, Start, Width, Height);
                MyImageOrginal = new TDDrawImage(Width, Height);
                MySymbolPlayer.MakeImage(MyImageOrginal.Memory, Width, Height);

                MySymbolPlayer.Release();

                return PlayImage(true, Width, Height);
            }
            MySymbolPlayer.Repeat = MyRepeat;

            // First frame and layout, then an optional start and one decode step before the loop.
            MakeSymbolBegin(Start);
            if (Start.Play)
            {
                MySymbolPlayer.Play();
            }
            if (!MakeSymbolFrame())
            {
                MySymbolPlayer.Release();
                return true;
            }

            while (true)
            {
                // Here the frame wait comes before the message pump, the reverse of the icon and
                // animation loops.
                bool WaitResult = MySymbolPlayer.WaitForFrame(15);
                Application.DoEvents();
                if (!this.StateRun)
                {
                    MySymbolPlayer.Release();
                    break;
                }
                // A false result from MakeSymbolFrame ends the loop.
                if (WaitResult && !MakeSymbolFrame())
                {
                    MySymbolPlayer.Release();
                    break;
                }
                if (MyUpdateImage)
                {
                    UpdateSymbolFrame();
                }
            }
            return true;
        }
        /// <summary>
        /// Starts playing image
        /// </summary>
        /// <param name="Alpha">Use image alpha byte for transparent influence</param>
        /// <param name="Width">Image width</param>
        /// <param name="Height">Image height</param>
        /// <returns>True for successful</returns>
        private bool PlayImage(bool Alpha, int Width, int Height)
        {
            if (MyCompress == null)
            {
                MyCompress = new TDCompressImage();
            }
            // Counts how many halvings are needed until width*height/factor² is below one million.
            // For example, 4000x3000 gives 3M at factor 2 and 750k at factor 4, so Count=1;
            // 8000x6000 gives Count=2.
            int Factor = 2;
            int Count = 0;

            while (true)
            {
                int Size = Width * Height / (Factor * Factor);
                if (Size < 1000000)
                {
                    break;
                }
                else
                {
                    Factor *= 2;
                    Count++;
                }
            }      

            if (Count > 0)
            {                
                // Each copy is compressed from the one made before it, starting from the original
                // and filling the array from the top index down.
                TDDrawImage Image = MyImageOrginal;
                Factor = 2;
                MyImageArray = new TDDrawImage[Count];
                for (int i = Count - 1; i >= 0; i--)
                {
                    // A stop request while building releases the original and every copy made so
                    // far.
                    if (!this.StateRun)
                    {
                        MyImageOrginal.Release();
                        MyImageOrginal = null;
                        foreach (TDDrawImage Img in MyImageArray)
                        {
                            if (Img != null) Img.Release();
                        }
                        MyImageArray = null;
                        return true;
                    }
                    // The draw mode follows the alpha flag, so transparent pictures keep their
                    // transparency.
                    MyImageArray[i] = MyCompress.MakeImage(Alpha ? TDDrawMode.TextOut : TDDrawMode.Copy, TDDrawCompressMode.High, Image);
                    Image = MyImageArray[i];
                    Factor *= 2;
                }
            }

            // Draws the first view before the message loop starts.
            UpdateImage();
            bool NextSound = true;
            long Ticks;
            while (true)
            {
                // Sleeps 15 ms only when the previous pass finished within one millisecond tick; a
                // pass that spent time redrawing loops again at once.
                if (NextSound)
                {
                    System.Threading.Thread.Sleep(15);
                }
                Ticks = IOSystem.IOTime.MilliTicks;
                Application.DoEvents();
                // On stop, the original and any compressed copies are released.
                if (!this.StateRun)
                {
                    MyImageOrginal.Release();
                    MyImageOrginal = null;
                    if (MyImageArray == null) break;
                    foreach (TDDrawImage Img in MyImageArray)
                    {
                        Img.Release();
                    }
                    MyImageArray = null;
                    break;
                }
                // Redraws only when zoom, pan or size messages made the picture dirty.
                if (MyUpdateImage)
                {
                    UpdateImage();
                }
                NextSound = Ticks == IOSystem.IOTime.MilliTicks;
            }            
            return true;
        }
        /// <summary>
        /// Starts playing animated picture
        /// </summary>
        /// <param name="Start">Start thread object</param>
        /// <returns>True for successful</returns>
        private bool PlayPictureAnimation(TDProtectedPlayerStart Start)
        {
            // Plays an animated picture with its own timing and volume.
            if (MyPictureAnimationPlayer == null)
            {
                MyPictureAnimationPlayer = new TDPictureAnimationPlayer();
            }

            if (Start.FilePath == null)
            {
                IOFileMemory Memory = GetFileMemory(Start);
                if (Memory == null) return false;
                // Memory sources are wrapped in a pointer object for this player.
                if (!MyPictureAnimationPlayer.OpenSource(new TDMemoryPointer(Memory.Memory, Memory.SLargeSize))) return false;
            }
            else if (!MyPictureAnimationPlayer.OpenSource(Start.FilePath)) return false;
            if (!this.StateRun)
            {
                MyPictureAnimationPlayer.Release();
                return true;
            }

            // Settings are applied and the reported position reset before playback.
            MyPictureAnimationPlayer.BackColor = 0;
            MyPictureAnimationPlayer.Repeat = MyRepeat;
            MyPictureAnimationPlayer.Volume = MyVolume;
            MyVideoPosition = 0;
            MyFileType = TDFileType.PictureAnimation;

            if (Start.Play)
            {
                MyPictureAnimationPlayer.Play();
            }
            else
            {
                MyPictureAnimationPlayer.Stop();
            }

            // Lays out and announces the animation; the first frame is drawn at once only when
            // playback starts immediately.
            MakePictureAnimationBegin(Start);
            if (Start.Play)
            {
                UpdatePictureAnimationFrame();  
            }
            
            // Same loop shape as PlayVideo: pump, sleep 15 ms, decode step, redraw when dirty.
            while (true)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(15);
                if (!this.StateRun)
                {
                    MyPictureAnimationPlayer.Release();
                    break;
                }
                if (!MakePictureAnimationFrame())
                {
                    MyPictureAnimationPlayer.Release();
                    break;
                }
                if (MyUpdateImage)
                {
                    UpdatePictureAnimationFrame();  
                }
            }
            return true;
        }

        /// <summary>
        /// Thread work
        /// </summary>
        protected override void OnThreadWork()
        {
            // The start object is consumed and cleared; on failure ThreadObject is left as true.
            if (ThreadObject == null) return;            
            TDProtectedPlayerStart Start = (TDProtectedPlayerStart)ThreadObject;
            ThreadObject = null;

            // A declared file type goes straight to its player; Unknown goes through detection.
            switch (Start.FileType)
            {
                case TDFileType.Unknown:

                    // Unknown type: header detection first, then direct picture decoding, then the
                    // video player, each only while the thread is still running.
                    if (!MakeReader(Start))
                    {
                        if(this.StateRun) if (!MakeImage(Start))
                        {
                            if(this.StateRun) if (!PlayVideo(Start))
                            {
                                ThreadObject = true;
                            }
                        }
                    }
                    break;
                // Text and binary symbols, PNG and icons all go to the symbol player.
                case TDFileType.SymbolText:

                    if (!PlaySymbol(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.Macromedia:

                    if (!PlayIcon(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.SymbolBinary:

                    if (!PlaySymbol(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.Picture:

                    if (!MakeImage(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.Thumbnail:

                    if (!MakeAudio(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                // Animate goes to the picture-animation player, while AnimateGroup goes to
                // PlayAnimate.
                case TDFileType.Animate:

                    if (!PlayPictureAnimation(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.PNG:

                    if (!PlaySymbol(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.Icon:

                    if (!PlaySymbol(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.AnimateGroup:

                    if (!PlayAnimate(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.MPEGVideo:

                    if (!PlayVideo(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                // MPEG audio falls back to the audio thumbnail when the stream player cannot open
                // it.
                case TDFileType.MPEGAudio:

                    if (!PlayVideo(Start))
                    {
                        if (!MakeAudio(Start)) ThreadObject = true;
                    }
                    break;
                case TDFileType.AVI:

                    if (!PlayVideo(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
                case TDFileType.Document:

                    if (!MakeDocument(Start))
                    {
                        ThreadObject = true;
                    }
                    break;
            }

            // The memory block cached during this run is released once playback has ended.
            if (MyMemory != null)
            {
                MyMemory.Release();
                MyMemory = null;
            }
        }
        /// <summary>
        /// Thread close
        /// </summary>
        protected override void OnThreadClose()
        {
            // Closes the compressor's threads when the thread closes, if a compressor was created.
            if (MyCompress != null)
            {
                MyCompress.CloseThreads();
            }
        }
    }
}

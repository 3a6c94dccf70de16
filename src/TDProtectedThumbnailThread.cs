/*
 * Builds a thumbnail result for one protected-file row on a worker thread. OnThreadWork takes the
 * row from ThreadObject and picks a maker by the row's file type, or sniffs the header when the
 * type is unknown. It leaves a TDProtectedThumbnailResult in ThreadObject. Each maker opens its
 * source from the row's Path, from bytes already on the row, from bytes loaded out of the
 * Protected container by GetFileMemory, or, for video, from a stream over the container. It then
 * draws one image or a grid of samples into the shared MyResult. Makers hand off to one another
 * (image to animation or symbol, video to audio) and share one cached byte buffer, released when
 * the run ends.
 */
using System;
using System.Drawing;

using TDMedia;

using TDDraw;
using TDDrawUser;

using IOSystem;

namespace TDFileProtected
{
	public class TDProtectedThumbnailThread : TDThread
	{
		/// <summary>
		/// Thumbnail engines are created lazily on first use and kept across runs. Each maker calls
		/// Release on its engine before returning, so only the objects persist, not an opened
		/// source.
		/// </summary>
		private TDVideoThumbnail MyVideoThumb;
		private TDAnimateThumbnail MyAnimateThumb;
		private TDSymbolThumbnail MySymbolThumb;
		private TDImageThumbnail MyImageThumb;
		private TDAudioThumbnail MyAudioThumb;
		private TDDocumentThumbnail MyDocumentThumb;
		private TDPictureAnimationPlayer MyPictureAnimationPlayer;
		private TDFileReader MyReader;
		/// <summary>
		/// Result being filled for the current run. It is created at the start of OnThreadWork,
		/// every maker writes into it, and it is nulled again once it has been moved into
		/// ThreadObject.
		/// </summary>
		private TDProtectedThumbnailResult MyResult;

		private IOFileIcon MyFileIcon;
		private IOFileProtected MyProtected;
		/// <summary>
		/// Bytes loaded from the container for the current row. GetFileMemory caches them here so
		/// that a second maker tried on the same row does not load them again. OnThreadWork
		/// releases them when the run ends.
		/// </summary>
		private IOFileMemory MyMemory;

		public bool UseMultiImageQuality { get; set; }

		public bool UseImageQuality { get; set; }

		/// <summary>
		/// Grid columns and rows used by the video, animation, symbol and picture-animation makers.
		/// A maker that has fewer frames than cells may shrink the grid locally, but it never
		/// changes these properties.
		/// </summary>
		public int ImageCountX { get; set; }

		public int ImageCountY { get; set; }

		public int ImageWidth { get; set; }

		public int ImageHeight { get; set; }

		public uint BackColor { get; set; }

		public Size PlayerThumbnailSize { get; set; }

		/// <summary>
		/// Container the row bytes are read from. When it is null, rows without a Path and without
		/// their own Memory cannot be loaded, and GetFileMemory returns null.
		/// </summary>
		public IOFileProtected Protected
		{
			get { return MyProtected; }
			set { MyProtected = value; }
		}

		/// <summary>
		/// A single count and a single size set both axes, so the grid starts square and the
		/// thumbnail box starts square. The file icon size is passed on to the shared IOFileIcon.
		/// </summary>
		public TDProtectedThumbnailThread(Size FileIconSize, Size PlayerThumbnailSize, int ImageCount, int ImageSize, uint BackColor)
		{
			MyFileIcon = new IOFileIcon();
			MyFileIcon.Size = FileIconSize;
			//
			ImageCountX = ImageCount;
			ImageCountY = ImageCount;
			ImageWidth = ImageSize;
			ImageHeight = ImageSize;
			this.BackColor = BackColor;
			//
			this.PlayerThumbnailSize = PlayerThumbnailSize;
		}

		/// <summary>
		/// Fits a source of Width by Height into a NewWidth by NewHeight box while keeping the
		/// aspect ratio. The result is centred on the short axis and may be scaled up. Example:
		/// 1920x1080 into 200x200 gives height 1080*200/1920 = 112 and the rectangle (0, 44, 200,
		/// 112). Width and Height are divisors here, so both must be positive.
		/// </summary>
		private Rectangle GetVideoRect(int Width, int Height, int NewWidth, int NewHeight)
		{
			long NewValue;
			// For a portrait source, fitting to full height is tried first. Example: 1080x1920
			// into 200x150 gives width 84, which is at most 200, so the rectangle is (58, 0, 84,
			// 150).
			if (Width < Height)
			{
				NewValue = (long)Width * NewHeight / Height;
				if (NewValue == 0) NewValue = 1;
				if (NewValue <= NewWidth) return new Rectangle(((int)(NewWidth - NewValue)) >> 1, 0, (int)NewValue, NewHeight);
			}
			NewValue = (long)Height * NewWidth / Width;
			if (NewValue == 0) NewValue = 1;
			if (NewValue <= NewHeight) return new Rectangle(0, ((int)(NewHeight - NewValue)) >> 1, NewWidth, (int)NewValue);
			// Reached when fitting to full width would overflow the height. Example: 100x100 into
			// 200x50 gives height 200 at full width, which is more than 50, so width is 100*50/100
			// = 50 and the rectangle is (75, 0, 50, 50).
			NewValue = (long)Width * NewHeight / Height;
			if (NewValue == 0) NewValue = 1;
			return new Rectangle(((int)(NewWidth - NewValue)) / 2, 0, (int)NewValue, NewHeight);
		}

		/// <summary>
		/// Same fit as GetVideoRect, except that a source that already fits is never scaled up.
		/// Example: 50x30 into 100x100 is kept at its own size and centred at (25, 35, 50, 30).
		/// </summary>
		private Rectangle GetImageRect(int Width, int Height, int NewWidth, int NewHeight)
		{
			long NewValue;
			if ((Width <= NewWidth) && (Height <= NewHeight)) return new Rectangle(((int)(NewWidth - Width)) >> 1, ((int)(NewHeight - Height)) >> 1, Width, Height);
			if (Width < Height)
			{
				NewValue = (long)Width * NewHeight / Height;
				if (NewValue == 0) NewValue = 1;
				if (NewValue <= NewWidth) return new Rectangle(((int)(NewWidth - NewValue)) >> 1, 0, (int)NewValue, NewHeight);
			}
			NewValue = (long)Height * NewWidth / Width;
			if (NewValue == 0) NewValue = 1;
			if (NewValue <= NewHeight) return new Rectangle(0, ((int)(NewHeight - NewValue)) >> 1, NewWidth, (int)NewValue);
			NewValue = (long)Width * NewHeight / Height;
			if (NewValue == 0) NewValue = 1;
			return new Rectangle(((int)(NewWidth - NewValue)) / 2, 0, (int)NewValue, NewHeight);
		}

		/// <summary>
		/// Time is read as DateTime ticks (100 ns units) and printed as a time of day in the
		/// current culture's long format. A duration longer than a day wraps, because only the time
		/// part is shown.
		/// </summary>
		private String GetTimeString(long Time)
		{
			DateTime MyDate = new DateTime(Time);
			return MyDate.ToLongTimeString();
		}

		/// <summary>
		/// Looks up the row's bytes in a fixed order: the row's own Memory, then the bytes already
		/// cached for this run, then a fresh load of RowItem.Size bytes at RowItem.MemoryOffset
		/// from the container. On any failure the allocation is released and the cache stays null,
		/// so a later call tries the load again.
		/// </summary>
		private IOFileMemory GetFileMemory(TDProtectedFileRow RowItem)
		{
			if (RowItem.Memory != null) return RowItem.Memory;
			if (MyMemory != null) return MyMemory;
			if (MyProtected == null) return null;
			MyMemory = new IOFileMemory(RowItem.Size);
			// An allocation without memory, or one reporting HasULargeSize, is given up before
			// anything is read.
			if ((MyMemory.HasMemory == false) || (MyMemory.HasULargeSize == true))
			{
				MyMemory.Release();
				MyMemory = null;
				return null;
			}
			if (MyProtected.LoadMemoryThreadSave(MyMemory.Memory, MyMemory.USize, RowItem.MemoryOffset) == IOFileProtectedError.Success)
			{
				return MyMemory;
			}
			MyMemory.Release();
			MyMemory = null;
			return null;
		}

		/// <summary>
		/// Opens the shell-style icon for the row by extension. The match ignores case, and only
		/// .exe, .dll, .ico, .cur and .ani are handled; any other extension returns false. Rows
		/// without a Path are opened from their in-memory bytes, rows with a Path from the file.
		/// </summary>
		private Boolean OpenFileIcon(String Extension, TDProtectedFileRow RowItem)
		{
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				switch (Extension.ToLower())
				{
					case ".exe":
						return MyFileIcon.OpenExeSource(MyMemory.Memory, MyMemory.ULargeSize);
					case ".dll":
						return MyFileIcon.OpenExeSource(MyMemory.Memory, MyMemory.ULargeSize);
					case ".ico":
						return MyFileIcon.OpenIconSource(MyMemory.Memory, MyMemory.ULargeSize);
					case ".cur":
						return MyFileIcon.OpenIconSource(MyMemory.Memory, MyMemory.ULargeSize);
					case ".ani":
						return MyFileIcon.OpenAniSource(MyMemory.Memory, MyMemory.ULargeSize);
				}
				return false;
			}
			switch (Extension.ToLower())
			{
				case ".exe":
					return MyFileIcon.OpenExeSource(RowItem.Path);
				case ".dll":
					return MyFileIcon.OpenExeSource(RowItem.Path);
				case ".ico":
					return MyFileIcon.OpenIconSource(RowItem.Path);
				case ".cur":
					return MyFileIcon.OpenIconSource(RowItem.Path);
				case ".ani":
					return MyFileIcon.OpenAniSource(RowItem.Path);
			}
			return false;
		}

		/// <summary>
		/// Fills MyResult with a grid of video frames taken at even steps through the duration. A
		/// copy is drawn into both the thumbnail image and the player image, and the player item
		/// records the position of each frame. A source without video but with audio is handed to
		/// MakeAudio along with the duration it reported.
		/// </summary>
		private Boolean MakeVideo(TDProtectedFileRow RowItem)
		{
			if (MyVideoThumb == null) MyVideoThumb = new TDVideoThumbnail();
			//
			IOFileMemory FileMemory = null;
			if (RowItem.Path == null)
			{
				// A stream is used only when no copy of the bytes is in memory yet. This lets a
				// large protected file be decoded without loading all of it.
				if ((MyProtected != null) && (MyMemory == null) && (RowItem.Memory == null))
				{
					// The stream reads only the row's byte range (MemoryOffset and Size) from the
					// container file, using the container's own keys and page memory.
					TDProtectedStream MyProtectedStream = TDProtectedStream.Install(MyProtected.FilePath, MyProtected.FileMaxSize, MyProtected.ValueMemory, MyProtected.ValueMemorySize, MyProtected.ValuePageMemory, RowItem.MemoryOffset, (ulong)RowItem.Size);
					if (MyVideoThumb.OpenSource(MyProtectedStream) == false) return false;
				}
				else
				{
					FileMemory = GetFileMemory(RowItem);
					if (FileMemory == null) return false;
					if (MyVideoThumb.OpenSource(FileMemory.Memory, FileMemory.SLargeSize) == false) return false;
				}
			}
			else
			{
				if (MyVideoThumb.OpenSource(RowItem.Path) == false) return false;
			}
			//
			if (StateRun == false)
			{
				MyVideoThumb.Release();
				return true;
			}
			//
			if (MyVideoThumb.HasVideo == false)
			{
				if (MyVideoThumb.HasAudio == true)
				{
					long Duration = MyVideoThumb.Duration;
					MyVideoThumb.Release();
					return MakeAudio(RowItem, Duration);
				}
				MyVideoThumb.Release();
				return false;
			}
			//
			MyVideoThumb.MaxSampleCount = (UseMultiImageQuality) ? 1000 : -1;
			// The source size is multiplied by the grid counts, so the whole grid keeps the
			// frame's aspect ratio. Each cell is then one frame at the same ratio.
			Rectangle ImageRect = GetVideoRect(MyVideoThumb.Width * ImageCountX, MyVideoThumb.Height * ImageCountY, ImageWidth, ImageHeight);
			Rectangle PlayerRect = GetVideoRect(MyVideoThumb.Width * ImageCountX, MyVideoThumb.Height * ImageCountY, PlayerThumbnailSize.Width, PlayerThumbnailSize.Height);
			RectangleF SourceRect = new RectangleF(0, 0, MyVideoThumb.Width, MyVideoThumb.Height);
			// The duration is split into cells+1 parts, so samples skip the very start and the
			// very end. Example: a 3x3 grid over 100 s samples at 10, 20 and so on up to 90 s.
			long MakePosition = MyVideoThumb.Duration / (ImageCountX * ImageCountY + 1);
			long Add = MakePosition;
			Int32 MakeX = 0;
			Int32 MakeY = 0;
			//
			MyResult.FileType = MyVideoThumb.FileType;
			TDDrawImage MyImage = new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor);
			TDDrawImage MyPlayer = new TDDrawImage(PlayerRect.Width, PlayerRect.Height, (uint)0);
			//
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			MyTextItemArray[0] = new TDImageGroupTextItem(false, MyVideoThumb.Width + " x " + MyVideoThumb.Height);
			MyTextItemArray[1] = new TDImageGroupTextItem(false, GetTimeString(MyVideoThumb.Duration));
			//
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			MyResult.PlayerItem = new TDImageGroupPlayerItem(MyPlayer, ImageCountX, ImageCountY);
			//
			for (Int32 Scan = 0; Scan < ImageCountX * ImageCountY; Scan++)
			{
				// When a sample fails, the engine is released and the source is reopened the same
				// way it was opened at first. Nothing in between changes MyMemory or
				// RowItem.Memory, so the same branch is taken and FileMemory is set whenever the
				// memory branch is used. The cell then gets the StopLarge symbol, and the loop
				// goes on with the next position.
				if (MyVideoThumb.MakeSample(Add) == false)
				{
					MyVideoThumb.Release();
					if (RowItem.Path == null)
					{
						if ((MyProtected != null) && (MyMemory == null) && (RowItem.Memory == null))
						{
							TDProtectedStream MyProtectedStream = TDProtectedStream.Install(MyProtected.FilePath, MyProtected.FileMaxSize, MyProtected.ValueMemory, MyProtected.ValueMemorySize, MyProtected.ValuePageMemory, RowItem.MemoryOffset, (ulong)RowItem.Size);
							if (MyVideoThumb.OpenSource(MyProtectedStream) == false) return false;
						}
						else
						{
							if (FileMemory == null) return false;
							if (MyVideoThumb.OpenSource(FileMemory.Memory, FileMemory.SLargeSize) == false) return false;
						}
					}
					else
					{
						if (MyVideoThumb.OpenSource(RowItem.Path) == false) return false;
					}
					// A cell starts at MakeX*Width/CountX and is one pixel wider than
					// Width/CountX, so integer rounding leaves no gap. Example: with width 200 and
					// 3 columns, cells start at 0, 66 and 133, each 67 wide. Without the extra
					// pixel, column 132 would stay empty.
					MyVideoThumb.MakeFrameImageError(TDSymbolImages.StopLarge.Memory, TDSymbolImages.StopLarge.Width, TDSymbolImages.StopLarge.Height, MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(MakeX * ImageRect.Width / ImageCountX, MakeY * ImageRect.Height / ImageCountY, ImageRect.Width / ImageCountX + 1, ImageRect.Height / ImageCountY + 1));
					MyVideoThumb.MakeFrameImageError(TDSymbolImages.StopLarge.Memory, TDSymbolImages.StopLarge.Width, TDSymbolImages.StopLarge.Height, MyPlayer.Memory, PlayerRect.Width, PlayerRect.Height, new RectangleF(MakeX * PlayerRect.Width / ImageCountX, MakeY * PlayerRect.Height / ImageCountY, PlayerRect.Width / ImageCountX + 1, PlayerRect.Height / ImageCountY + 1));
				}
				else
				{
					MyVideoThumb.MakeFrameImage(MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(MakeX * ImageRect.Width / ImageCountX, MakeY * ImageRect.Height / ImageCountY, ImageRect.Width / ImageCountX + 1, ImageRect.Height / ImageCountY + 1), SourceRect);
					// A position is recorded for the cell only when drawing into the player image
					// succeeds. Otherwise that PositionArray slot keeps whatever
					// TDImageGroupPlayerItem put there.
					if (MyVideoThumb.MakeFrameImage(MyPlayer.Memory, PlayerRect.Width, PlayerRect.Height, new RectangleF(MakeX * PlayerRect.Width / ImageCountX, MakeY * PlayerRect.Height / ImageCountY, PlayerRect.Width / ImageCountX + 1, PlayerRect.Height / ImageCountY + 1), SourceRect)) MyResult.PlayerItem.PositionArray[Scan] = MyVideoThumb.Position;
				}
				// Update receives the shared result after every cell, whether the cell was drawn
				// or failed.
				Update(MyResult);
				//
				if (StateRun == false)
				{
					MyVideoThumb.Release();
					return true;
				}
				// Cells fill row by row: MakeX wraps to 0 at ImageCountX, and MakeY then moves
				// down one row.
				Add = Add + MakePosition;
				MakeX++;
				if (MakeX == ImageCountX)
				{
					MakeX = 0;
					MakeY++;
				}
			}
			MyResult.TextItemArray = MyTextItemArray;
			//
			MyVideoThumb.Release();
			return true;
		}

		/// <summary>
		/// Fallback when the audio engine cannot open the source. A known duration gives a blank
		/// background image and a single time line. A zero duration returns false and leaves
		/// MyResult untouched.
		/// </summary>
		private Boolean MakeAudioDefault(long Duration)
		{
			if (Duration == 0) return false;
			//
			MyResult.FileType = (Duration == 0) ? TDFileType.File : TDFileType.Audio;
			TDDrawImage MyImage = new TDDrawImage(ImageWidth, ImageHeight, BackColor);
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage);
			MyResult.TextItemArray = new TDImageGroupTextItem[4];
			MyResult.TextItemArray[0] = new TDImageGroupTextItem(false, GetTimeString(Duration));
			return true;
		}

		/// <summary>
		/// Builds an audio thumbnail from embedded cover art, or a blank background when there is
		/// none, plus up to four text lines. Duration comes from the caller. Callers other than
		/// MakeVideo pass 0, which leaves the time line out and marks the result as File rather
		/// than Audio.
		/// </summary>
		private Boolean MakeAudio(TDProtectedFileRow RowItem, long Duration)
		{
			if (MyAudioThumb == null) MyAudioThumb = new TDAudioThumbnail();
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return MakeAudioDefault(Duration);
				if (MyAudioThumb.OpenSource(MyMemory.Memory, MyMemory.ULargeSize) == false) return MakeAudioDefault(Duration);
			}
			else
			{
				if (MyAudioThumb.OpenSource(RowItem.Path) == false) return MakeAudioDefault(Duration);
			}
			//
			if (StateRun == false)
			{
				MyAudioThumb.Release();
				return true;
			}
			//
			MyResult.FileType = (Duration == 0) ? TDFileType.File : TDFileType.Audio;
			if (MyAudioThumb.Image != null)
			{
				// Cover art goes through GetVideoRect, so small art is scaled up to fill the box,
				// unlike pictures in MakeImage.
				Rectangle ImageRect = GetVideoRect(MyAudioThumb.Image.Width, MyAudioThumb.Image.Height, ImageWidth, ImageHeight);
				TDDrawImage MyImage = new TDDrawImage(MyAudioThumb.Image, ImageRect.Width, ImageRect.Height);
				MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			}
			else
			{
				TDDrawImage MyImage = new TDDrawImage(ImageWidth, ImageHeight, BackColor);
				MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage);
			}
			//
			string MyTitle = MyAudioThumb.Title.Trim();
			string MyArtist = MyAudioThumb.Artist.Trim();
			string MyYear = MyAudioThumb.Year.Trim();
			// A year with fewer than four characters is dropped rather than shown.
			if (MyYear.Length < 4) MyYear = String.Empty;
			//
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			// Lines are packed at the front in a fixed order: title, artist, year, duration. Empty
			// ones are skipped, so the time line moves up when tags are missing. At most four
			// lines exist, which matches the array size.
			int MyCount = 0;
			if (MyTitle.Length > 0)
			{
				MyTextItemArray[MyCount] = new TDImageGroupTextItem(false, MyTitle);
				MyCount++;
			}
			if (MyArtist.Length > 0)
			{
				MyTextItemArray[MyCount] = new TDImageGroupTextItem(false, MyArtist);
				MyCount++;
			}
			if (MyYear.Length > 0)
			{
				MyTextItemArray[MyCount] = new TDImageGroupTextItem(false, MyYear);
				MyCount++;
			}
			if (Duration > 0)
			{
				MyTextItemArray[MyCount] = new TDImageGroupTextItem(false, GetTimeString(Duration));
				MyCount++;
			}
			MyResult.TextItemArray = MyTextItemArray;
			MyAudioThumb.Release();
			//
			return true;
		}

		/// <summary>
		/// Draws a single-frame GIF as a still image at its own size, or smaller, centred in the
		/// box. The count text shows "x1". It takes over the open engine from MakeAnimate and
		/// releases it.
		/// </summary>
		private Boolean MakeAnimateImage()
		{
			Rectangle ImageRect = GetImageRect(MyAnimateThumb.Width, MyAnimateThumb.Height, ImageWidth, ImageHeight);
			//
			TDDrawImage MyImage = new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor);
			MyResult.FileType = TDFileType.Image;
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			//
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			MyTextItemArray[0] = new TDImageGroupTextItem(false, "x" + 1);
			MyTextItemArray[1] = new TDImageGroupTextItem(false, MyAnimateThumb.Width + " x " + MyAnimateThumb.Height);
			MyResult.TextItemArray = MyTextItemArray;
			//
			MyAnimateThumb.MakeImageQuality(MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(0, 0, ImageRect.Width, ImageRect.Height), new RectangleF(0, 0, MyAnimateThumb.Width, MyAnimateThumb.Height));
			//
			MyAnimateThumb.Release();
			return true;
		}

		/// <summary>
		/// Builds a grid of frames sampled evenly from an animated GIF, or passes a single-frame
		/// GIF to MakeAnimateImage. A size below 1 on either axis fails without drawing anything.
		/// </summary>
		private Boolean MakeAnimate(TDProtectedFileRow RowItem)
		{
			if (MyAnimateThumb == null) MyAnimateThumb = new TDAnimateThumbnail();
			MyAnimateThumb.BackColor = BackColor;
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				if (MyAnimateThumb.OpenSource(MyMemory.Memory, MyMemory.SLargeSize) == false) return false;
			}
			else
			{
				if (MyAnimateThumb.OpenSource(RowItem.Path) == false) return false;
			}
			//
			if (StateRun == false)
			{
				MyAnimateThumb.Release();
				return true;
			}
			//
			if ((MyAnimateThumb.Width < 1) || (MyAnimateThumb.Height < 1))
			{
				MyAnimateThumb.Release();
				return false;
			}
			if (MyAnimateThumb.FrameCount == 1) return MakeAnimateImage();
			//
			Int32 ImageCount = ImageCountX * ImageCountY;
			Int32 ImageCountNewX = ImageCountX;
			Int32 ImageCountNewY = ImageCountY;
			// The frame count is split into cells+1 parts. Example: 40 frames in a 3x3 grid gives
			// a step of 4, so cells show the state after frames 3, 7, 11 and so on.
			Int32 MakeStep = MyAnimateThumb.FrameCount / (ImageCount + 1);
			// With fewer frames than cells+1, every frame gets its own cell on a grid close to
			// square. Example: 5 frames give 3 columns (the ceiling of the square root of 5) and 2
			// rows (the ceiling of 5/3), with one cell left empty.
			if (MakeStep == 0)
			{
				MakeStep = 1;
				ImageCount = MyAnimateThumb.FrameCount;
				ImageCountNewX = Convert.ToInt32(Math.Ceiling(Math.Pow(ImageCount, 0.5f)));
				ImageCountNewY = Convert.ToInt32(Math.Ceiling((float)ImageCount / ImageCountNewX));
			}
			//
			Rectangle ImageRect = GetVideoRect(MyAnimateThumb.Width * ImageCountNewX, MyAnimateThumb.Height * ImageCountNewY, ImageWidth, ImageHeight);
			Int32 Step = MakeStep;
			Int32 MakeX = 0;
			Int32 MakeY = 0;
			Int32 FrameCount = 0;
			//
			MyResult.FileType = TDFileType.AnimateGroup;
			TDDrawImage MyImage = new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor);
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			//
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			MyTextItemArray[0] = new TDImageGroupTextItem(false, "x" + MyAnimateThumb.FrameCount);
			MyTextItemArray[1] = new TDImageGroupTextItem(false, MyAnimateThumb.Width + " x " + MyAnimateThumb.Height);
			MyResult.TextItemArray = MyTextItemArray;
			//
			for (Int32 Count = 0; Count < ImageCount; Count++)
			{
				// Frames are passed to MakeFrame one by one, in order, up to the target index. The
				// sampled frame is never decoded on its own.
				while (FrameCount < Step)
				{
					MyAnimateThumb.MakeFrame(FrameCount);
					FrameCount++;
				}
				MyAnimateThumb.MakeFrameImageQuality(MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(MakeX * ImageRect.Width / ImageCountNewX, MakeY * ImageRect.Height / ImageCountNewY, ImageRect.Width / ImageCountNewX + 1, ImageRect.Height / ImageCountNewY + 1), new RectangleF(0, 0, MyAnimateThumb.Width, MyAnimateThumb.Height));
				//
				if (StateRun == false)
				{
					MyAnimateThumb.Release();
					return true;
				}
				Step = Step + MakeStep;
				MakeX++;
				if (MakeX == ImageCountNewX)
				{
					MakeX = 0;
					MakeY++;
				}
			}
			//
			MyAnimateThumb.Release();
			return true;
		}

		private Boolean MakeResourceText(String[] TextArray, TDImageGroupTextItem[] TextItemArray)
		{
			if (TextArray == null) return false;
			//
			int Count = 0;
			if (TextArray[TDMedia.TDSymbolThumbnail.FileDescription] != null)
			{
				TextItemArray[Count] = new TDDrawUser.TDImageGroupTextItem(false, TextArray[TDMedia.TDSymbolThumbnail.FileDescription]);
				Count++;
			}
			if (TextArray[TDMedia.TDSymbolThumbnail.ProductName] != null)
			{
				TextItemArray[Count] = new TDDrawUser.TDImageGroupTextItem(false, TextArray[TDMedia.TDSymbolThumbnail.ProductName]);
				Count++;
			}
			if (TextArray[TDMedia.TDSymbolThumbnail.ProductVersion] != null)
			{
				TextItemArray[Count] = new TDDrawUser.TDImageGroupTextItem(false, TextArray[TDMedia.TDSymbolThumbnail.ProductVersion]);
				Count++;
			}
			if (TextArray[TDMedia.TDSymbolThumbnail.LegalCopyright] != null)
			{
				TextItemArray[Count] = new TDDrawUser.TDImageGroupTextItem(false, TextArray[TDMedia.TDSymbolThumbnail.LegalCopyright]);
				Count++;
			}
			return true;
		}

		/// <summary>
		/// Draws icons, cursors, bitmaps, resources and folders. One frame is drawn at its own
		/// size, or several frames are laid out in a grid inside a transparent image. The file's
		/// own shell icon is added as FileIcon when OpenFileIcon succeeds. Frame index 0 is never
		/// drawn: frames start at index 1, and the count text shows Count-1.
		/// </summary>
		private Boolean MakeSymbol(TDProtectedFileRow RowItem)
		{
			if (MySymbolThumb == null) MySymbolThumb = new TDSymbolThumbnail();
			//
			int ImageCount = ImageCountX * ImageCountY;
			// With a single cell, or without multi-image quality, the engine is asked for no more
			// than cells+1 entries. Otherwise no limit is passed (-1).
			if ((ImageCount == 1) || (UseMultiImageQuality == false))
			{
				MySymbolThumb.MaxCount = ImageCount + 1;
			}
			else
			{
				MySymbolThumb.MaxCount = -1;
			}
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				if (MySymbolThumb.OpenSource(MyMemory.Memory, MyMemory.ULargeSize, RowItem.Extension) == false) return false;
			}
			else
			{
				if (MySymbolThumb.OpenSource(RowItem.Path) == false) return false;
			}
			//
			if (StateRun == false)
			{
				MySymbolThumb.Release();
				return true;
			}
			//
			MyResult.FileType = MySymbolThumb.FileType;
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			//
			if (MySymbolThumb.Count <= 2)
			{
				Size SymbolSize = new Size();
				if (MySymbolThumb.Count == 2)
				{
					SymbolSize = MySymbolThumb.GetFrameSize(1);
					// The frame is drawn at its own size into its own bitmap, and SymbolRect only
					// places that bitmap inside the box.
					Rectangle SymbolRect = GetImageRect(SymbolSize.Width, SymbolSize.Height, ImageWidth, ImageHeight);
					TDDrawImage SymbolImage = new TDDrawImage(SymbolSize.Width, SymbolSize.Height, true);
					//
					MySymbolThumb.MakeFrameImageQuality(SymbolImage.Memory, SymbolImage.Width, SymbolImage.Height, 1, new RectangleF(0, 0, SymbolSize.Width, SymbolSize.Height), new RectangleF(0, 0, SymbolSize.Width, SymbolSize.Height));
					MyResult.ImageItem = new TDImageGroupImageItem(false, TDDrawMode.Alpha, SymbolImage, SymbolRect);
				}
				switch (MySymbolThumb.FileType)
				{
					case TDFileType.IconFormat:
						MyTextItemArray[0] = new TDImageGroupTextItem(false, "x1");
						if (SymbolSize.Width > 0) MyTextItemArray[1] = new TDImageGroupTextItem(false, SymbolSize.Width + " x " + SymbolSize.Height);
						break;
					case TDFileType.Resource:
						MakeResourceText(MySymbolThumb.ResourceTextArray, MyTextItemArray);
						break;
				}
				MyResult.TextItemArray = MyTextItemArray;
				//
				MySymbolThumb.Release();
				if (OpenFileIcon(RowItem.Extension, RowItem) == true)
				{
					TDDrawImage MyFileIconImage = new TDDrawImage(MyFileIcon.Width, MyFileIcon.Height, true);
					MyFileIcon.MakeImage(MyFileIconImage.Memory, MyFileIconImage.Width, MyFileIconImage.Height);
					MyFileIcon.Release();
					MyResult.FileIcon = new TDImageGroupImageItem(false, TDDrawMode.Alpha, MyFileIconImage);
				}
				//
				return true;
			}
			//
			int MakeCountX = ImageCountX;
			int MakeCountY = ImageCountY;
			// The drawable frames are sampled at an even step. Example: Count 10 in a 2x2 grid
			// gives a step of 10/5 = 2, so frames 2, 4, 6 and 8 are drawn.
			int MakeStep = MySymbolThumb.Count / (ImageCount + 1);
			// With too few frames, all Count-1 of them are drawn on a grid close to square.
			// Example: Count 4 in a 3x3 grid gives 3 images on 2 columns and 2 rows.
			if (MakeStep == 0)
			{
				MakeStep = 1;
				ImageCount = MySymbolThumb.Count - 1;
				if (ImageCount == 1)
				{
					MakeCountX = 1;
					MakeCountY = 1;
				}
				else
				{
					MakeCountX = Convert.ToInt32(Math.Ceiling(Math.Pow(ImageCount, 0.5f)));
					MakeCountY = Convert.ToInt32(Math.Ceiling((float)ImageCount / MakeCountX));
				}
			}
			//
			int Step = MakeStep;
			int MakeX = 0;
			int MakeY = 0;
			// The canvas is always the full ImageWidth by ImageHeight. Each frame is fitted inside
			// its own cell and offset by that cell's origin.
			TDDrawImage MySymbolImage = new TDDrawImage(ImageWidth, ImageHeight, true);
			MyResult.ImageItem = new TDImageGroupImageItem(true, TDDrawMode.Alpha, MySymbolImage, 0, 0, ImageWidth, ImageHeight);
			//
			switch (MySymbolThumb.FileType)
			{
				case TDFileType.Icon:
					MyTextItemArray[0] = new TDImageGroupTextItem(false, "x" + (MySymbolThumb.Count - 1));
					// The pixel size is shown only when a single image is drawn, because a grid
					// may mix sizes.
					if (ImageCount == 1)
					{
						Size IconSize = MySymbolThumb.GetFrameSize(Step);
						MyTextItemArray[1] = new TDImageGroupTextItem(false, IconSize.Width + " x " + IconSize.Height);
					}
					break;
				case TDFileType.Cursor:
					MyTextItemArray[0] = new TDImageGroupTextItem(false, "x" + (MySymbolThumb.Count - 1));
					if (ImageCount == 1)
					{
						Size CursorSize = MySymbolThumb.GetFrameSize(Step);
						MyTextItemArray[1] = new TDImageGroupTextItem(false, CursorSize.Width + " x " + CursorSize.Height);
					}
					break;
				case TDFileType.ResourceGroup:
					MakeResourceText(MySymbolThumb.ResourceTextArray, MyTextItemArray);
					break;
			}
			MyResult.TextItemArray = MyTextItemArray;
			//
			for (int Count = 0; Count < ImageCount; Count++)
			{
				Size ImageSize = MySymbolThumb.GetFrameSize(Step);
				Rectangle ImageRect = GetImageRect(ImageSize.Width, ImageSize.Height, ImageWidth / MakeCountX, ImageHeight / MakeCountY);
				MySymbolThumb.MakeFrameImageQuality(MySymbolImage.Memory, MySymbolImage.Width, MySymbolImage.Height, Step, new RectangleF(ImageRect.X + MakeX * ImageWidth / MakeCountX, ImageRect.Y + MakeY * ImageHeight / MakeCountY, ImageRect.Width, ImageRect.Height), new RectangleF(0, 0, ImageSize.Width, ImageSize.Height));
				//
				if (Count < ImageCount - 1) Update(MyResult);
				if (StateRun == false)
				{
					MySymbolThumb.Release();
					return true;
				}
				Step = Step + MakeStep;
				MakeX++;
				if (MakeX == MakeCountX)
				{
					MakeX = 0;
					MakeY++;
				}
			}
			MySymbolThumb.Release();
			if (OpenFileIcon(RowItem.Extension, RowItem) == true)
			{
				MySymbolImage = new TDDrawImage(MyFileIcon.Width, MyFileIcon.Height, true);
				MyFileIcon.MakeImage(MySymbolImage.Memory, MySymbolImage.Width, MySymbolImage.Height);
				MyFileIcon.Release();
				MyResult.FileIcon = new TDImageGroupImageItem(false, TDDrawMode.Alpha, MySymbolImage);
			}
			//
			return true;
		}

		/// <summary>
		/// Tries the general picture loader in MakeDrawImage first. When that fails, it uses
		/// TDImageThumbnail, which can hand GIFs to MakeAnimate and icons to MakeSymbol. Any other
		/// type that is not Image returns false.
		/// </summary>
		private Boolean MakeImage(TDProtectedFileRow RowItem)
		{
			if (MyImageThumb == null) MyImageThumb = new TDImageThumbnail();
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				// The loaded bytes are passed along, so MakeDrawImage does not load them a second
				// time.
				if (MakeDrawImage(RowItem, MyMemory) == true) return true;
				if (MyImageThumb.OpenSource(MyMemory.Memory, MyMemory.SLargeSize) == false) return false;
			}
			else
			{
				if (MakeDrawImage(RowItem, null) == true) return true;
				if (MyImageThumb.OpenSource(RowItem.Path) == false) return false;
			}
			//
			if (StateRun == false)
			{
				MyImageThumb.Release();
				return true;
			}
			//
			if (MyImageThumb.HasGIF)
			{
				MyImageThumb.Release();
				return MakeAnimate(RowItem);
			}
			//
			if (MyImageThumb.HasICON)
			{
				MyImageThumb.Release();
				return MakeSymbol(RowItem);
			}
			//
			if (MyImageThumb.FileType != TDFileType.Image)
			{
				MyImageThumb.Release();
				return false;
			}
			MyResult.FileType = TDFileType.Image;
			Rectangle ImageRect = GetImageRect(MyImageThumb.Width, MyImageThumb.Height, ImageWidth, ImageHeight);
			// Images with alpha go on a transparent canvas and are drawn without border or shadow.
			// Opaque images go on a canvas filled with BackColor.
			TDDrawImage MyImage = (MyImageThumb.HasAlpha) ? new TDDrawImage(ImageRect.Width, ImageRect.Height, true) : new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor);
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			if (MyImageThumb.HasAlpha)
			{
				MyResult.ImageItem.Mode = TDDrawMode.Alpha;
				MyResult.ImageItem.UseBorder = false;
				MyResult.ImageItem.UseShadow = false;
			}
			MyResult.TextItemArray = new TDImageGroupTextItem[4];
			MyResult.TextItemArray[0] = new TDImageGroupTextItem(false, MyImageThumb.Width + " x " + MyImageThumb.Height);
			// The second argument depends only on UseImageQuality; the meaning of its values
			// belongs to TDImageThumbnail.
			MyImageThumb.MakeImageQuality(1f, ((UseImageQuality) ? 200 : 7), MyImage.Memory, MyImage.Width, MyImage.Height);
			MyImageThumb.Release();
			return true;
		}

		/// <summary>
		/// Loads a picture through TDDrawImage and draws it, reduced to fit if needed, onto a new
		/// canvas sized by GetImageRect. Memory may be null, and is then fetched with
		/// GetFileMemory. A load failure returns false before MyResult is touched, which lets
		/// MakeImage try its other engine.
		/// </summary>
		private Boolean MakeDrawImage(TDProtectedFileRow RowItem, IOFileMemory Memory)
		{
			TDDrawImage MyImage = null;
			int OutWidth = 0;
			int OutHeight = 0;
			//
			if (RowItem.Path == null)
			{
				if (Memory == null)
				{
					Memory = GetFileMemory(RowItem);
					if (Memory == null) return false;
				}
				MyImage = TDDrawImage.FromMemoryPicturePaint(true, Memory.Memory, Memory.SLargeSize, ref OutWidth, ref OutHeight);
			}
			else
			{
				MyImage = TDDrawImage.FromFilePicturePaint(true, RowItem.Path, ref OutWidth, ref OutHeight);
			}
			if (MyImage == null) return false;
			//
			MyResult.FileType = TDFileType.Image;
			TDDrawMode MyImageMode = MyImage.GetDrawMode();
			Rectangle ImageRect = GetImageRect(MyImage.Width, MyImage.Height, ImageWidth, ImageHeight);
			// Only the Normal draw mode gets a BackColor canvas. Every other mode gets a
			// transparent canvas and is marked Alpha.
			TDDrawImage MyNewImage = ((MyImageMode == TDDrawMode.Normal)) ? new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor) : new TDDrawImage(ImageRect.Width, ImageRect.Height, true);
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyNewImage, ImageRect);
			if (MyImageMode != TDDrawMode.Normal)
			{
				MyResult.ImageItem.Mode = TDDrawMode.Alpha;
				MyResult.ImageItem.UseBorder = false;
				MyResult.ImageItem.UseShadow = false;
			}
			MyResult.TextItemArray = new TDImageGroupTextItem[4];
			// The size text uses the loader's OutWidth and OutHeight, not the width and height of
			// the loaded image used for the rectangle.
			MyResult.TextItemArray[0] = new TDImageGroupTextItem(false, OutWidth + " x " + OutHeight);
			//
			TDDrawSurface Surface = new TDDrawSurface(MyNewImage);
			Surface.DrawImageQuality(TDDrawMode.Alpha, MyImage);
			MyImage.Release();
			return true;
		}

		/// <summary>
		/// Renders the first image of a document source. A source that opens as a Document but has
		/// no image still sets FileType and returns true, leaving the result without a picture.
		/// </summary>
		private Boolean MakeDocument(TDProtectedFileRow RowItem)
		{
			if (MyDocumentThumb == null) MyDocumentThumb = new TDDocumentThumbnail();
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				if (MyDocumentThumb.OpenSource(MyMemory.Memory, MyMemory.SLargeSize) == false) return false;
			}
			else
			{
				if (MyDocumentThumb.OpenSource(RowItem.Path) == false) return false;
			}
			//
			if (MyDocumentThumb.FileType != TDFileType.Document)
			{
				MyDocumentThumb.Release();
				return false;
			}
			//
			MyResult.FileType = TDFileType.Document;
			if (MyDocumentThumb.HasImage == false)
			{
				MyDocumentThumb.Release();
				return true;
			}
			//
			Rectangle ImageRect = GetImageRect(MyDocumentThumb.Width, MyDocumentThumb.Height, ImageWidth, ImageHeight);
			TDDrawImage MyImage = (MyDocumentThumb.HasAlpha) ? new TDDrawImage(ImageRect.Width, ImageRect.Height, true) : new TDDrawImage(ImageRect.Width, ImageRect.Height, BackColor);
			// This writes the document's own size back onto the row, a side effect visible to
			// whoever holds the row.
			RowItem.ImageOriginalSize = MyDocumentThumb.Size;
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			if (MyDocumentThumb.HasAlpha)
			{
				MyResult.ImageItem.Mode = TDDrawMode.Alpha;
				MyResult.ImageItem.UseBorder = false;
				MyResult.ImageItem.UseShadow = false;
			}
			MyResult.TextItemArray = new TDImageGroupTextItem[4];
			MyResult.TextItemArray[0] = new TDImageGroupTextItem(false, MyDocumentThumb.Width + " x " + MyDocumentThumb.Height);
			MyDocumentThumb.MakeImageQuality(1f, ((UseImageQuality) ? 200 : 7), MyImage.Memory, MyImage.Width, MyImage.Height);
			MyDocumentThumb.Release();
			return true;
		}

		/// <summary>
		/// Works like MakeVideo for picture animations: one pass over the grid sets Position,
		/// renders the frame, and draws it into both the thumbnail and the player image. Unlike
		/// MakeVideo, nothing is checked between opening and drawing, and no cell has a failure
		/// path.
		/// </summary>
		private Boolean MakePictureAnimation(TDProtectedFileRow RowItem)
		{
			if (MyPictureAnimationPlayer == null) MyPictureAnimationPlayer = new TDPictureAnimationPlayer(false);
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				if (MyPictureAnimationPlayer.OpenSource(new TDMemoryPointer(MyMemory.Memory, MyMemory.SLargeSize)) == false) return false;
			}
			else
			{
				if (MyPictureAnimationPlayer.OpenSource(RowItem.Path) == false) return false;
			}
			//
			MyPictureAnimationPlayer.BackColor = 0;
			Rectangle ImageRect = GetVideoRect(MyPictureAnimationPlayer.Width * ImageCountX, MyPictureAnimationPlayer.Height * ImageCountY, ImageWidth, ImageHeight);
			Rectangle PlayerRect = GetVideoRect(MyPictureAnimationPlayer.Width * ImageCountX, MyPictureAnimationPlayer.Height * ImageCountY, PlayerThumbnailSize.Width, PlayerThumbnailSize.Height);
			RectangleF SourceRect = new RectangleF(0, 0, MyPictureAnimationPlayer.Width, MyPictureAnimationPlayer.Height);
			long MakePosition = MyPictureAnimationPlayer.Duration / (ImageCountX * ImageCountY + 1);
			long Add = MakePosition;
			Int32 MakeX = 0;
			Int32 MakeY = 0;
			//
			MyResult.FileType = TDFileType.Animate;
			// Both canvases are transparent, and BackColor is set to 0 above, so frames with alpha
			// keep their transparency.
			TDDrawImage MyImage = new TDDrawImage(ImageRect.Width, ImageRect.Height, true);
			TDDrawImage MyPlayer = new TDDrawImage(PlayerRect.Width, PlayerRect.Height, true);
			//
			TDImageGroupTextItem[] MyTextItemArray = new TDImageGroupTextItem[4];
			MyTextItemArray[0] = new TDImageGroupTextItem(false, MyPictureAnimationPlayer.Width + " x " + MyPictureAnimationPlayer.Height);
			MyTextItemArray[1] = new TDImageGroupTextItem(false, GetTimeString(MyPictureAnimationPlayer.Duration));
			//
			MyResult.ImageItem = new TDImageGroupImageItem(true, MyImage, ImageRect);
			if (MyPictureAnimationPlayer.HasAlpha)
			{
				MyResult.ImageItem.Mode = TDDrawMode.Alpha;
				MyResult.ImageItem.UseBorder = false;
				// Alpha animations keep a shadow, while alpha images in MakeImage and
				// MakeDrawImage turn it off.
				MyResult.ImageItem.UseShadow = true;
			}
			MyResult.PlayerItem = new TDImageGroupPlayerItem(MyPlayer, ImageCountX, ImageCountY);
			//
			for (Int32 Scan = 0; Scan < ImageCountX * ImageCountY; Scan++)
			{
				MyPictureAnimationPlayer.Position = Add;
				MyPictureAnimationPlayer.MakeFrame();
				if (MyPictureAnimationPlayer.HasAlpha)
				{
					MyPictureAnimationPlayer.MakeFrameImageAlpha(MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(MakeX * ImageRect.Width / ImageCountX, MakeY * ImageRect.Height / ImageCountY, ImageRect.Width / ImageCountX + 1, ImageRect.Height / ImageCountY + 1), SourceRect);
					MyPictureAnimationPlayer.MakeFrameImageAlpha(MyPlayer.Memory, PlayerRect.Width, PlayerRect.Height, new RectangleF(MakeX * PlayerRect.Width / ImageCountX, MakeY * PlayerRect.Height / ImageCountY, PlayerRect.Width / ImageCountX + 1, PlayerRect.Height / ImageCountY + 1), SourceRect);
				}
				else
				{
					MyPictureAnimationPlayer.MakeFrameImage(MyImage.Memory, ImageRect.Width, ImageRect.Height, new RectangleF(MakeX * ImageRect.Width / ImageCountX, MakeY * ImageRect.Height / ImageCountY, ImageRect.Width / ImageCountX + 1, ImageRect.Height / ImageCountY + 1), SourceRect);
					MyPictureAnimationPlayer.MakeFrameImage(MyPlayer.Memory, PlayerRect.Width, PlayerRect.Height, new RectangleF(MakeX * PlayerRect.Width / ImageCountX, MakeY * PlayerRect.Height / ImageCountY, PlayerRect.Width / ImageCountX + 1, PlayerRect.Height / ImageCountY + 1), SourceRect);
				}
				// The position is read back after the frame is drawn, so the array holds the
				// engine's actual position rather than the one requested.
				MyResult.PlayerItem.PositionArray[Scan] = MyPictureAnimationPlayer.Position;
				Update(MyResult);
				//
				if (StateRun == false)
				{
					MyPictureAnimationPlayer.Release();
					return true;
				}
				Add = Add + MakePosition;
				MakeX++;
				if (MakeX == ImageCountX)
				{
					MakeX = 0;
					MakeY++;
				}
			}
			MyResult.TextItemArray = MyTextItemArray;
			//
			MyPictureAnimationPlayer.Release();
			return true;
		}

		/// <summary>
		/// Sniffs the header type of the row's bytes and routes the row to the matching maker. The
		/// reader is released before routing, so the makers open the source again on their own. An
		/// unlisted header type returns false.
		/// </summary>
		private Boolean MakeReader(TDProtectedFileRow RowItem)
		{
			if (MyReader == null) MyReader = new TDFileReader();
			//
			if (RowItem.Path == null)
			{
				IOFileMemory MyMemory = GetFileMemory(RowItem);
				if (MyMemory == null) return false;
				if (MyReader.OpenSource(MyMemory.Memory, MyMemory.ULargeSize) == false) return false;
			}
			else
			{
				if (MyReader.OpenSource(RowItem.Path) == false) return false;
			}
			//
			TDHeaderType MyType = MyReader.HeaderType;
			MyReader.Release();
			//
			switch (MyType)
			{
				case TDHeaderType.Avi:
					// Container formats try video first and then audio. MakeAudio is called with
					// no duration, so its fallback fails whenever the audio engine cannot open the
					// source.
					if (MakeVideo(RowItem) == true) return true;
					if (MakeAudio(RowItem, 0) == true) return true;
					return false;
				case TDHeaderType.Mpeg:
					if (MakeVideo(RowItem) == true) return true;
					if (MakeAudio(RowItem, 0) == true) return true;
					return false;
				case TDHeaderType.Wmv:
					if (MakeVideo(RowItem) == true) return true;
					if (MakeAudio(RowItem, 0) == true) return true;
					return false;
				case TDHeaderType.Gif:
					if (MakeAnimate(RowItem) == true) return true;
					return false;
				case TDHeaderType.Bmp:
					if (MakeSymbol(RowItem) == true) return true;
					return false;
				case TDHeaderType.Ico:
					if (MakeSymbol(RowItem) == true) return true;
					return false;
				case TDHeaderType.Cur:
					if (MakeSymbol(RowItem) == true) return true;
					return false;
				case TDHeaderType.Png:
					// PNG goes straight to MakeDrawImage, without the TDImageThumbnail fallback
					// used by MakeImage.
					if (MakeDrawImage(RowItem, null) == true) return true;
					return false;
				case TDHeaderType.Pdf:
					if (MakeDocument(RowItem) == true) return true;
					return false;
				case TDHeaderType.Doc:
					if (MakeDocument(RowItem) == true) return true;
					return false;
				case TDHeaderType.Xls:
					if (MakeDocument(RowItem) == true) return true;
					return false;
				case TDHeaderType.Ppt:
					if (MakeDocument(RowItem) == true) return true;
					return false;
				case TDHeaderType.Svg:
					if (MakeDocument(RowItem) == true) return true;
					return false;
				case TDHeaderType.Swf:
					if (MakePictureAnimation(RowItem) == true) return true;
					return false;
			}
			return false;
		}

		/// <summary>
		/// Tries each way of reading the row in turn: header sniffing, then image, then video. A
		/// stop request between tries returns false. MakeSymbol is the last resort, and its result
		/// is ignored, so this path always reports true once it is reached.
		/// </summary>
		private Boolean MakeUnknown(TDProtectedFileRow RowItem)
		{
			if (MakeReader(RowItem) == true) return true;
			//
			if (StateRun == false) return false;
			if (MakeImage(RowItem) == true) return true;
			//
			if (StateRun == false) return false;
			if (MakeVideo(RowItem) == true) return true;
			//
			if (StateRun == false) return false;
			MakeSymbol(RowItem);
			return true;
		}

		/// <summary>
		/// ThreadObject carries a TDProtectedFileRow in and the finished result out. The row's file
		/// type picks one maker. Types not listed leave a result holding only the row. Makers
		/// report success through their return values, but the result is handed back either way.
		/// </summary>
		protected override void OnThreadWork()
		{
			TDProtectedFileRow RowItem = (TDProtectedFileRow)ThreadObject;
			MyResult = new TDProtectedThumbnailResult(RowItem);
			//
			switch (RowItem.Type)
			{
				case TDFileType.Unknown:
					MakeUnknown(RowItem);
					break;
				case TDFileType.Folder:
					MakeSymbol(RowItem);
					break;
				case TDFileType.IconFormat:
					MakeSymbol(RowItem);
					break;
				case TDFileType.Icon:
					MakeSymbol(RowItem);
					break;
				case TDFileType.Cursor:
					MakeSymbol(RowItem);
					break;
				case TDFileType.Resource:
					MakeSymbol(RowItem);
					break;
				case TDFileType.ResourceGroup:
					MakeSymbol(RowItem);
					break;
				case TDFileType.Image:
					MakeImage(RowItem);
					break;
				case TDFileType.File:
					MakeAudio(RowItem, 0);
					break;
				case TDFileType.Animate:
					MakePictureAnimation(RowItem);
					break;
				case TDFileType.AnimateGroup:
					MakeAnimate(RowItem);
					break;
				case TDFileType.Audio:
					// Audio rows try MakeVideo first. It can switch to MakeAudio itself when the
					// source has audio only, and then passes the real duration along.
					if (MakeVideo(RowItem) == false) MakeAudio(RowItem, 0);
					break;
				case TDFileType.Video:
					MakeVideo(RowItem);
					break;
				case TDFileType.Encode:
					MakeVideo(RowItem);
					break;
				case TDFileType.Document:
					MakeDocument(RowItem);
					break;
			}
			//
			if (MyMemory != null)
			{
				MyMemory.Release();
				MyMemory = null;
			}
			//
			ThreadObject = MyResult;
			// Clearing the field keeps the finished result from being reachable through this
			// thread object once ThreadObject holds it.
			MyResult = null;
		}
	}
}

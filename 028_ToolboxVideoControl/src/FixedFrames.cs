/*
 * Builds and caches text images as planar 4:2:0 buffers for each frame size: full "no video" and
 * "connecting" frames, and a "not recording" overlay layer. The overlay can be stamped into a
 * caller's frame through a mask. The getters return the cached item, or return null and start a
 * thread-pool task that renders the text with WPF, turns it into RGB bytes through a BMP round
 * trip, and converts it with FFWrapper.RGB2YUV. The overlay is then trimmed to the rows holding
 * text. All caches and failure counters are static dictionaries, each guarded by a lock on itself.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Toolbox.FFWrapperCLI;

namespace Toolbox.VideoControl {
  /// <summary>
  /// Holds one cropped band of a 4:2:0 frame as three planes, each with a source array and a mask
  /// array of equal size. Y is width x height, and U and V are half that width and half that
  /// height. At 640x64 this gives 40960 luma bytes and 10240 bytes per chroma plane.
  /// </summary>
  public class YUVTextLayer {
    public int Size;
    public LayerParameters Ylayer = new LayerParameters();
    public LayerParameters Ulayer = new LayerParameters();
    public LayerParameters Vlayer = new LayerParameters();
    public int UVSize;

    public YUVTextLayer(int width, int height) {
      Size = width * height;
      Ylayer.Height = height;
      Ylayer.Width = width;

      Ylayer.Src = new byte[Size];
      Ylayer.Mask = new byte[Size];

      UVSize = Size / 4;
      Ulayer.Height = Vlayer.Height = height / 2;
      Ulayer.Width = Vlayer.Width = width / 2;

      Ulayer.Src = new byte[UVSize];
      Ulayer.Mask = new byte[UVSize];
      Vlayer.Src = new byte[UVSize];
      Vlayer.Mask = new byte[UVSize];
    }

  }

  /// <summary>
  /// One plane to stamp. Src and Mask hold Height rows of Width bytes, and DestOffset is the index
  /// in the full frame buffer where the plane's first row lands.
  /// </summary>
  public class LayerParameters {
    public byte[] Src;
    public byte[] Mask;
    public int Width;
    public int Height;
    public int DestOffset;
  }

   #region Class with only static methods and fields, to handle fixed frames and static use.

  public static class FixedFrames {
    
    /// <summary>
    /// The shared signature of the three Initialize methods, which lets GetFixedFrame start any of
    /// them in the background.
    /// </summary>
    private delegate void ParticularInitFunc(int width, int height, string text);
    private static ILog _logger = LogManager.GetLogger(typeof(FixedFrames));

    #region Not recording

    /// <summary>
    /// Frame and layer caches are keyed by width and height, so each frame size gets its own entry;
    /// failure counts are kept per width.
    /// </summary>
    public static Dictionary<(int, int), YUVTextLayer> _notRecordingLayers = new Dictionary<(int, int), YUVTextLayer>();
    /// <summary>
    /// Failure counters for all three caches are keyed by width only. Failures at one height
    /// therefore also count against every other height with the same width.
    /// </summary>
    public static Dictionary<int, int> _failedNotRecordingLayerInitializations = new Dictionary<int, int>();

    #endregion


    #region No Video fields and methods

    /// <summary>
    /// Full frames of width*height*3/2 bytes. The dictionary's lock is held during rendering, so a
    /// getter on another thread waits until the frame is built.
    /// </summary>
    public static Dictionary<(int, int), byte[]> _fixedFramesNoVideo = new Dictionary<(int, int), byte[]>();
    public static Dictionary<int, int> _failedNoVideoInitializations = new Dictionary<int, int>();


    /// <summary>
    /// Renders gray text at 15% of the frame height on black and stores the converted frame under
    /// its size.
    /// </summary>
    public static void InitializeNoVideo(int width, int height, string noVideoFrameText) {
      lock (_fixedFramesNoVideo) {
        if (!_fixedFramesNoVideo.ContainsKey((width, height))) {
          var textColor = Brushes.Gray;
          var backgroundColor = Brushes.Black;
          var textFraction = 0.15;
          _fixedFramesNoVideo.Add((width, height), _GenerateTextFrame(
            width,
            height,
            noVideoFrameText,
            textColor,
            backgroundColor,
            textFraction));
        }
      }
    }

    #endregion

    #region Connecting video frame fields and methods

    public static Dictionary<(int, int), byte[]> _fixedFramesConnectingVideo = new Dictionary<(int, int), byte[]>();
    public static Dictionary<int, int> _failedConnectingVideoInitializations = new Dictionary<int, int>();

    /// <summary>
    /// Differs from InitializeNoVideo only in the cache it fills.
    /// </summary>
    public static void InitializeConnectingVideo(int width, int height, string connectingFrameText) {
      lock (_fixedFramesConnectingVideo) {
        if (!_fixedFramesConnectingVideo.ContainsKey((width, height))) {
          var textColor = Brushes.Gray;
          var backgroundColor = Brushes.Black;
          var textFraction = 0.15;
          _fixedFramesConnectingVideo.Add((width, height), _GenerateTextFrame(
            width,
            height,
            connectingFrameText,
            textColor,
            backgroundColor,
            textFraction));
        }
      }
    }
#endregion

#region Init and modify NotRecording layer

    /// <summary>
    /// Initializes NotRecording YUVTextLayer with values corresponding to 'notRecordingText'
    /// </summary>
    /// <param name="width">The width of the image that the layer will be added to </param>
    /// <param name="height">The height of the image that the layer will be added to </param>
    /// <param name="notRecordingText">The text to be displayed "No recording was done (playback only)"</param>
    public static void InitializeNotRecording(int width, int height, string notRecordingText) {
      // Unlike the two frame caches, this one stores a YUVTextLayer trimmed to the rows around the
      // text. Callers can then stamp just the text onto their own frames.
      lock (_notRecordingLayers) {
        if (!_notRecordingLayers.ContainsKey((width, height)))
        {
          // r and g are gray levels. Text is drawn as (255,255,255) on (190,190,190), and pixels
          // matching the background are left out of the mask built later.
          byte r = 255;
          byte g = 190;

          // Sets the font at 15% of the height. It also sets the scanned band, which extends 1.5
          // times this fraction of the height above and below the center.
          double optimalFractionHeightForDrawingNotRecordingText = 0.15;

          var textColor = new SolidColorBrush(Color.FromArgb(0xFF, r, r, r));
          var backgroundColor = new SolidColorBrush(Color.FromArgb(0xFF, g, g, g));

          var YUVTextInfo = _GenerateInfoForTextLayer(
            width,
            height,
            notRecordingText,
            textColor,
            backgroundColor,
            optimalFractionHeightForDrawingNotRecordingText);

          _notRecordingLayers.Add((width, height), YUVTextInfo);
        }
      }
    }

    #endregion

    #region Get fixed frames and layers

    /// <summary>
    /// Each getter returns the cached item for the size, or null while the item is still being
    /// built or after its width has failed more than 10 times. Callers must handle null and ask
    /// again later.
    /// </summary>
    public static byte[] GetNoVideoUYV(
      int width,
      int height,
      string text) {
      return GetFixedFrame<byte[]>(
        InitializeNoVideo,
        _fixedFramesNoVideo,
        _failedNoVideoInitializations,
        width,
        height,
        text);
    }

    public static byte[] GetConnectingVideoUYV(
      int width,
      int height,
      string text) {
      return GetFixedFrame<byte[]>(
        InitializeConnectingVideo,
        _fixedFramesConnectingVideo,
        _failedConnectingVideoInitializations,
        width,
        height,
        text);
    }

    public static YUVTextLayer GetNotRecordingLayer(
      int width,
      int height,
      string notRecordingText) {
      return GetFixedFrame<YUVTextLayer>(
        InitializeNotRecording,
        _notRecordingLayers,
        _failedNotRecordingLayerInitializations,
        width,
        height,
        notRecordingText);
    }

    /// <summary>
    /// Locks framesDict and, inside it, failedAttemps. No shown path takes them in the opposite
    /// order. A miss never waits for rendering: it starts a background task and returns default(T),
    /// which is null for both arrays and layers.
    /// </summary>
    private static T GetFixedFrame<T>(
      ParticularInitFunc initFunc,
      Dictionary<(int, int), T> framesDict,
      Dictionary<int, int> failedAttemps,
      int width,
      int height,
      string text) {
      {
        lock (framesDict) {
          lock (failedAttemps) {
            // Retries stop from the eleventh recorded failure onward, and nothing here resets the
            // count.
            if (failedAttemps.ContainsKey(width) && failedAttemps[width] > 10) {
              return default(T);
            }
          }

          {
            if (framesDict.TryGetValue((width, height), out var frame)) {
              return frame;
            }

            // Concurrent misses for the same size may each start a task. The Initialize methods
            // check the key again under their lock, so only one result is stored.
            InitializeInBackgroundTask(initFunc, failedAttemps, width, height, text);

            return default(T);
          }
        }
      }
    }


    /// <summary>
    /// Runs func on the thread pool and returns at once, so exceptions never reach the caller. Each
    /// exception is logged and adds one to its width's counter. When the counter reaches 11, the
    /// second message is logged and GetFixedFrame stops starting tasks for that width.
    /// </summary>
    private static void InitializeInBackgroundTask(
      ParticularInitFunc func,
      Dictionary<int, int> failedAttempts,
      int width,
      int height,
      string text) {
      Task.Run(() =>
      {
        try {
          func(width, height, text);
        } catch (Exception exc) {
          var msg = "Failed to initialize " + text + " Frame/Layer of width " + width + ": ";

          _logger.Error(msg, exc);
          lock (failedAttempts) {
            if (failedAttempts.ContainsKey(width)) {
              failedAttempts[width]++;
            } else {
              failedAttempts.Add(width, 1);
            }

            if (failedAttempts[width] > 10) {
              var msgToThrow = "Failed 10 times to initialize " + text + " Frame/Layer of width " + width +
                               " and therefore we stop trying: ";
              _logger.Error(msgToThrow, exc);
            }
          }
        }

      });
    }

    /// <summary>
    /// Copies the NotRecordingLayer information onto the outer buffer
    /// </summary>
    /// <param name="width">The width of the image that the layer will be added to</param>
    /// <param name="height">The height of the image that the layer will be added to</param>
    /// <param name="buffer">The buffer that will be modified in order to show the NotRecordingLayer</param>
    /// <param name="notRecordingText">The text used to generate NotRecordingLayer</param>
    public static void CopyYUVText(
      int width,
      int height,
      byte[] buffer,
      string notRecordingText) {
      
      // Leaves buffer untouched while the layer is not ready or its width has failed too often.
      // The first calls for a new size therefore leave frames unmarked.
      var layer = GetNotRecordingLayer(width, height, notRecordingText);

      if (layer != null) {
        _CopyYUVText(layer, buffer, width, height);
      }
    }

    /// <summary>
    ///   The heart of the text layer copying. We are assuming here that the text layer does not exceed the limits
    ///   of the drawn image.
    /// </summary>
    private static void _CopyYUVText(
      YUVTextLayer layer,
      byte[] buff,
      int width,
      int height)
    {

      // Each plane is stamped at its own DestOffset. buffer must be a full 4:2:0 frame of the size
      // the layer was built for, because the offsets assume that size.
      _CopyOneLayer(
        layer.Ylayer, 
        buff);
      _CopyOneLayer(
        layer.Ulayer, 
        buff);
      _CopyOneLayer(
        layer.Vlayer, 
        buff);
    }

    private static void _CopyOneLayer(
      LayerParameters layer,
      byte[] buff) {
      // Passes layer.Width as every row width. This matches the frame's plane width because layers
      // built here span the full frame width, or half of it for chroma.
      FFWrapper.YUV_copyLayerWithMask(
        layer.Src,
        layer.Width,
        buff,
        layer.DestOffset,
        layer.Width,
        layer.Mask,
        layer.Width,
        layer.Height);
    }


    #endregion

    #region Private methods (text display drawing functions)

    /// <summary>
    /// Renders the text as a full frame and then cuts it down to a masked band. The same
    /// fractionHeight drives both the font size and the scanned band.
    /// </summary>
    private static YUVTextLayer _GenerateInfoForTextLayer(
      int width,
      int height,
      string text,
      SolidColorBrush color,
      SolidColorBrush backgroundColor,
      double fractionHeight = 0.1)
    {
      var rgbyteArray = 
        _GenerateTextFrame(
          width, 
          height,
          text, 
          color, 
          backgroundColor, 
          fractionHeight);
      var layer = 
        _YUVTextLayerFromYUVByteArray(
          rgbyteArray, 
          width, 
          height, 
          fractionHeight);
      
      return layer;
    }

    /// <summary>
    /// The pipeline is DrawingVisual, then RGB bytes, then FFWrapper.RGB2YUV into a buffer of the
    /// 4:2:0 size. At 640x480 that buffer is 460800 bytes.
    /// </summary>
    private static byte[] _GenerateTextFrame(
      int width,
      int height,
      string text,
      SolidColorBrush textColor,
      SolidColorBrush backgroundColor,
      double fractionHeight = 0.1) {
      
      var drawing = _GenerateTextFrameDrawingVisual(
        width, 
        height, 
        text,
        textColor, 
        backgroundColor, 
        fractionHeight);

      var rgbytes = _GetRGBByteArrayFromImage(
        drawing,
        width,
        height);

      byte[] yuvSrcData = new byte[3 * width * height / 2];

      FFWrapper.RGB2YUV(
        rgbytes,
        yuvSrcData,
        width,
        height);



      return yuvSrcData;
    }

    private static DrawingVisual _GenerateTextFrameDrawingVisual(
      int width,
      int height,
      string text,
      SolidColorBrush textColor,
      SolidColorBrush backgroundColor,
      double fractionHeight)
    {
      // The zero-filled bitmap drawn first is completely covered by the background rectangle, so
      // none of its pixels show.
      byte[] data = new byte[width * height * 3];
      var source = BitmapSource.Create(
        width,
        height,
        96,
        96,
        PixelFormats.Rgb24,
        null,
        data,
        width * 3);

      var drawingVisual = new DrawingVisual();
      using (var drawingContext = drawingVisual.RenderOpen()) {
        drawingContext.DrawImage(
          source,
          new Rect(
            0,
            0,
            width,
            height));
        drawingContext.DrawRectangle(
          backgroundColor,
          null,
          new Rect(
            0,
            0,
            width,
            height));

        // At height 480 and fraction 0.15 the font is 72 px. Text wider than the frame is shrunk
        // once, to 36 px, with no second width check.
        var fontSizeInPixels = (int)Math.Floor(height * fractionHeight);
        var typeface = new Typeface("Segoe UI");
        var formattedText =
          new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSizeInPixels,
            textColor);

        formattedText.TextAlignment = TextAlignment.Center;
        if (formattedText.Width > width) {
          formattedText.SetFontSize((int)Math.Floor(fontSizeInPixels * 0.5));
        }

        // With TextAlignment.Center and no MaxTextWidth, x marks the center of each line, so width
        // / 2 centers the text horizontally. The y offset centers the measured height vertically.
        var pos = new Point(
          width / 2,
          height / 2 - formattedText.Height / 2);

        drawingContext.DrawText(formattedText, pos);
      }
      return drawingVisual;
    }



    /// <summary>
    /// Renders into a premultiplied 32-bit bitmap, encodes it as BMP in memory, and reloads it with
    /// System.Drawing to get packed 24-bit pixels of width*3 bytes per row.
    /// </summary>
    private static byte[] _GetRGBByteArrayFromImage(
      DrawingVisual drawing,
      int width,
      int height) {
      var rtb = new RenderTargetBitmap(
        width,
        height,
        96,
        96,
        PixelFormats.Pbgra32);

      rtb.Render(drawing);

      var stream = new MemoryStream();
      var encoder = new BmpBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(rtb));
      encoder.Save(stream);

      var byteArray = new byte[width * height * 3];
      using (var bitmap = new System.Drawing.Bitmap(stream))
      {
        // Format24bppRgb keeps each pixel in memory as blue, green, red, so the returned bytes are
        // in that order.
        System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
          new System.Drawing.Rectangle(0, 0, width, height),
          System.Drawing.Imaging.ImageLockMode.ReadOnly,
          System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        var bytes = width * 3;
        // Rows are copied one at a time, since the stride may include padding beyond width*3.
        for (int row = 0; row < height; row++) {
          Marshal.Copy(IntPtr.Add(data.Scan0, row * data.Stride), byteArray, row * bytes, bytes);
        }
        // Unlock the bits.
        bitmap.UnlockBits(data);
      }
      return byteArray;
    }

    #endregion

    #region Private methods (yuv utils)

    /// <summary>
    /// Converts planar 4:2:0 data to interleaved 3-byte pixels. The plane after Y is read as U and
    /// the one after that as V, and each chroma sample is shared by a 2x2 block. (y / 2) * width /
    /// 2 is evaluated left to right: for width 640, y 5 and x 7 it gives chroma index 643. Results
    /// are clamped to 0..255 before the cast.
    /// </summary>
    public static unsafe byte[] YUV2RGB(
      byte[] YUVData,
      int width,
      int height) {
      byte[] rgb = new byte[width * height * 3];

      int uOffset = width * height;

      fixed (byte* rgbPtr = rgb)
      fixed (byte* YUVPtr = YUVData)
      {
        for (int y = 0; y < height; ++y) {
          for (int x = 0; x < width; ++x) {
            // Read the YUV values
            // For subh and subw = 2
            byte Y = YUVPtr[y * width + x];
            byte U = YUVPtr[(y / 2) * width / 2 + (x / 2) + uOffset];
            byte V = YUVPtr[(y / 2) * width / 2 + (x / 2) + uOffset + uOffset / 4];

            double r = 1.164 * (Y - 16) + 2.018 * (V - 128);
            double g = 1.164 * (Y - 16) - 0.813 * (U - 128) - 0.391 * (V - 128);
            double b = 1.164 * (Y - 16) + 1.596 * (U - 128);

            byte rByte = (byte)(r < 0 ? 0 : r > 255 ? 255 : r);
            byte gByte = (byte)(g < 0 ? 0 : g > 255 ? 255 : g);
            byte bByte = (byte)(b < 0 ? 0 : b > 255 ? 255 : b);

            rgbPtr[y * width * 3 + x * 3] = rByte;
            rgbPtr[y * width * 3 + x * 3 + 1] = gByte;
            rgbPtr[y * width * 3 + x * 3 + 2] = bByte;
          }
        }
      }

      return rgb;
    }

    /// <summary>
    /// Computes Y for each pixel and averages u and v over each 2x2 block using the sum and count
    /// arrays. Every block must collect exactly 4 samples, which needs even width and height;
    /// otherwise the method throws. The averaged v values go to the first chroma plane and u to the
    /// second.
    /// </summary>
    private static byte[] _RGBtoYUV(
      byte[] rgb,
      int width,
      int height) {
      int imageSize = width * height;

      byte[] YUV = new byte[imageSize * 3 / 2];
      double[] U = new double[imageSize / 4];
      int[] Ucount = new int[imageSize / 4];
      double[] V = new double[imageSize / 4];
      int[] Vcount = new int[imageSize / 4];
      for (int col = 0; col < width; col++) {
        //for all columns
        for (int row = 0; row < height; row++) {
          //for all rows
          var pos = row * width + col; //pos is the absolute position
          var stride = pos * 3; //stride is the stride in the rgb byte array
          byte R = rgb[stride + 0];
          byte G = rgb[stride + 1];
          byte B = rgb[stride + 2];

          byte Y = (byte)(0.299 * B + 0.587 * G + 0.114 * R);
          byte u = (byte)(-0.147 * B - 0.289 * G + 0.436 * R + 128);
          byte v = (byte)(0.615 * B - 0.515 * G - 0.1 * R + 128);

          YUV[pos] = Y;

          var UVPos = (row / 2) * width / 2 + (col / 2);
          V[UVPos] += v;
          Vcount[UVPos]++;
          U[UVPos] += u;
          Ucount[UVPos]++;
        }
      }

      for (int i = 0; i < imageSize / 4; i++) {
        if ((Vcount[i] != 4) || (Ucount[i] != 4)) {
          throw (new Exception("Something went wrong in adding the values to the first Y part of the YUV matrix"));
        }

        YUV[imageSize + i] = (byte)(V[i] / Vcount[i]);
        YUV[imageSize + imageSize / 4 + i] = (byte)(U[i] / Ucount[i]);
      }

      return YUV;
    }

    /// <summary>
    /// Cuts a rendered frame down to the rows that hold text. The reference background values are
    /// the first sample of each plane, so the top-left corner must show background. A scanned
    /// chroma sample counts as text if either chroma value differs from its reference or any of its
    /// four luma pixels differs. For such a sample, the luma pixels that differ by more than 5
    /// enter the Y mask.
    /// </summary>
    private static YUVTextLayer _YUVTextLayerFromYUVByteArray(
      byte[] YUV,
      int width,
      int height,
      double fractionHeight) {
      //We wish to remove the unneeded information from a YUV byte array, then
      //save it on a pointer struct
      int imageSize = width * height;
      byte uvNull = YUV[0];
      byte vNull = YUV[imageSize];
      byte uNull = YUV[imageSize + imageSize / 4];


      byte[] YUVTrimmed = new byte[YUV.Length];

      int startUVPixel = Int32.MaxValue;
      int lastUVPixel = 0;
      // At 640x480 with fraction 0.15, the band runs from about chroma row 66 to chroma row 174,
      // which is luma rows 132 to 348. fraction must not exceed one third, or the start index
      // becomes negative.
      int startUVPixelUV = (int)(Math.Floor((0.5 - fractionHeight * 1.5) * height / 2) * width / 2);
      int lastUVPixelUV = (int)(Math.Ceiling((0.5 + fractionHeight * 1.5) * height / 2) * width / 2);

      for (int UVPixel = startUVPixelUV; UVPixel < lastUVPixelUV; UVPixel++) {
        byte tmpU = YUV[imageSize + UVPixel];
        byte tmpV = YUV[imageSize + imageSize / 4 + UVPixel];
        var pixelWidth = UVPixel % (width / 2);
        var pixelHeight = UVPixel / (width / 2);
        var pixelWidthComplete = pixelWidth * 2;
        var pixelHeightComplete = pixelHeight * 2;

        bool anyNonNull = tmpU != vNull;
        if (!anyNonNull) {
          anyNonNull = tmpV != uNull;
        }
        if (!anyNonNull) {
          for (int heightUV = 0; heightUV < 2; heightUV++) {
            for (int widthUV = 0; widthUV < 2; widthUV++) {
              int placeInYPlane = (pixelHeightComplete + heightUV) * width + (pixelWidthComplete + widthUV);

              anyNonNull |= YUV[placeInYPlane] != uvNull;
            }
          }
        }

        if (anyNonNull) {
          // The chroma mark is written only at the second plane's positions, and both chroma masks
          // below are read from those positions.
          YUVTrimmed[imageSize + UVPixel] = 1;

          for (int heightUV = 0; heightUV < 2; heightUV++) {
            for (int widthUV = 0; widthUV < 2; widthUV++) {
              int placeInYPlane = (pixelHeightComplete + heightUV) * width + (pixelWidthComplete + widthUV);
              if (Math.Abs(YUV[placeInYPlane] - uvNull) > 5) {
                YUVTrimmed[placeInYPlane] = 1;
              }
            }
          }
          if (pixelHeight < startUVPixel) {
            startUVPixel = pixelHeight;
          }

          if (pixelHeight > lastUVPixel) {
            lastUVPixel = pixelHeight;
          }
        }
      }

      // When all pixels are null
      if (startUVPixel == Int32.MaxValue) {
        startUVPixel = 1;
      }

      // When all pixels are not null
      if (lastUVPixel == 0) {
        // With startUVPixel 1 and this value, the layer covers luma rows 2 to height - 1, which is
        // 478 rows at height 480.
        lastUVPixel = height / 2 - 2;
      }


      // The height includes one chroma row beyond lastUVPixel: start 70 and last 100 give 2 * 32 =
      // 64 luma rows, starting at luma row 140. The copies stay inside the frame as long as 2 *
      // lastUVPixel + 4 does not exceed height.
      var YUVTextUV = new YUVTextLayer(width, 2 * (lastUVPixel - startUVPixel + 2));

      for (int pixel = 0; pixel < YUVTextUV.Size; pixel++) {
        // Luma data starts at luma row 2 * startUVPixel, and chroma data starts at chroma row
        // startUVPixel, which is index startUVPixel * width / 2.
        YUVTextUV.Ylayer.Src[pixel] = YUV[2 * startUVPixel * width + pixel];
        YUVTextUV.Ylayer.Mask[pixel] = YUVTrimmed[2 * startUVPixel * width + pixel];
      }

      for (int UVPixel = 0; UVPixel < YUVTextUV.UVSize; UVPixel++) {
        YUVTextUV.Ulayer.Src[UVPixel] = YUV[imageSize + startUVPixel * width / 2 + UVPixel];
        YUVTextUV.Vlayer.Src[UVPixel] = YUV[imageSize + imageSize / 4 + startUVPixel * width / 2 + UVPixel];
        YUVTextUV.Ulayer.Mask[UVPixel] = YUVTrimmed[imageSize + startUVPixel * width / 2 + UVPixel];
        YUVTextUV.Vlayer.Mask[UVPixel] = YUVTrimmed[imageSize + startUVPixel * width / 2 + UVPixel];
      }

      // The offsets point at the same rows in a full frame, so the stamped layer lands where the
      // text was rendered. Ulayer.Width and Vlayer.Width are width / 2.
      YUVTextUV.Ylayer.DestOffset = width * 2 * startUVPixel;
      YUVTextUV.Ulayer.DestOffset = imageSize + YUVTextUV.Ulayer.Width * startUVPixel;
      YUVTextUV.Vlayer.DestOffset = imageSize + imageSize / 4 + YUVTextUV.Vlayer.Width * startUVPixel;


      return YUVTextUV;
    }



    #endregion
  }

  #endregion
}

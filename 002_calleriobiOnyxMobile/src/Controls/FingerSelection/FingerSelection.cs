/*
 * Draws a tappable hand outline with SkiaSharp, fills the enrolled fingers and the selected
 * finger, and turns a tap into a finger number from 1 (thumb) to 5. A change to any of the three
 * bindable properties repaints the surface. Each paint fits the hand path to the canvas, mirrors
 * it for the right hand, and builds the touch regions on the first paint. OnTouch reuses that
 * scale and those regions, so it depends on a paint having run first. The shared thumb path is
 * shifted into place during a paint and shifted back at its end.
 */
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.FingerSelection
{
	[ExcludeFromCodeCoverage]
	public class FingerSelection : SKCanvasView
	{
		public static readonly BindableProperty SelectedFingerProperty = BindableProperty.Create(
			propertyName: nameof(SelectedFinger),
			returnType: typeof(int),
			declaringType: typeof(FingerSelection),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnSelectedFingerChanged);

		public static readonly BindableProperty EnrolledFingersProperty = BindableProperty.Create(
			propertyName: nameof(EnrolledFingers),
			returnType: typeof(IList<int>),
			declaringType: typeof(FingerSelection),
			defaultValue: new List<int>(),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnEnrolledFingersChanged);

		public static readonly BindableProperty IsRightHandProperty = BindableProperty.Create(
			propertyName: nameof(IsRightHand),
			returnType: typeof(bool),
			declaringType: typeof(FingerSelection),
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnIsRightHandChanged);

		private static readonly SKColor SelectedColor = SKColor.Parse("#FEBD01");
		private static readonly SKColor OutlineColor = SKColor.Parse("#606060");
		private static readonly SKColor EnrolledColor = SKColor.Parse("#80606060");

		/// <summary>
		/// Key of the thumb in FingerCoordinates. The thumb is drawn from ThumbPath, not as a
		/// rounded rectangle, and its hitbox X and Y serve only as the offset for that path.
		/// </summary>
		private const int ThumbIndex = 1;

		private static readonly SKPath HandPath =
			SKPath.ParseSvgPathData(
				"M25.2 90.3138C25.1456 60.2473 25.1457 38.8873 25.2001 26.2338C25.1137 7.56085 52.1423 8.2291 51.8401 26.2338C52.0638 47.7811 52.315 69.3517 51.84 90.3138C51.84 64.6338 51.8401 38.9538 51.8401 13.2738C51.8226 -3.23958 77.857 -5.57126 77.7601 13.2738L77.7601 90.3138L77.7601 26.2338C77.879 6.95588 104.147 8.79492 103.68 26.2338L103.874 111.84L138.434 85.9201C144.086 83.18 152.928 85.1112 156.164 89.5201C160.133 94.0961 159.464 97.0636 156.434 100.32C119.34 136.315 102.023 157.846 79.2001 175.814C71.2963 180.32 52.2346 180.828 34.7539 178.8C24.8808 176.984 1.38078 163.744 4.94983e-05 142.154L4.94983e-05 40.6338C-0.0409004 24.3345 25.3402 24.1244 25.2001 40.6338Z");

		private static readonly SKPath ThumbPath =
			SKPath.ParseSvgPathData(
				"M3.55969 27.1874C10.4717 22.0034 21.9917 13.3634 38.1197 1.26747C43.7717 -1.47263 52.6137 0.45857 55.8497 4.86747C58.4957 7.91814 59.241 10.5827 58.0857 12.8612L25.6857 45.9812C5.78382 58.7562 -6.43498 40.5169 3.55969 27.1874Z");

		/// <summary>
		/// Maps each finger number to a position in hand path units. X and Y are the top-left
		/// corner of a 26-unit-wide finger rectangle and Height is its length. Keys must run from 1
		/// to 5 with no gaps, because drawing and hit testing look them up by loop counter.
		/// </summary>
		private static readonly Dictionary<int, FingerHitbox> FingerCoordinates = new Dictionary<int, FingerHitbox>()
		{
			{ 1, new FingerHitbox(101, 84, 0) },
			{ 2, new FingerHitbox(79, 13, 78) },
			{ 3, new FingerHitbox(52, 0, 91) },
			{ 4, new FingerHitbox(26, 13, 78) },
			{ 5, new FingerHitbox(0, 29, 62) },
		};

		private static void OnIsRightHandChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((FingerSelection)bindable).InvalidateSurface();
		}

		public int SelectedFinger
		{
			get
			{
				return (int)GetValue(SelectedFingerProperty);
			}
			set
			{
				SetValue(SelectedFingerProperty, value);
			}
		}

		public IEnumerable<int> EnrolledFingers
		{
			get
			{
				return (IEnumerable<int>)GetValue(EnrolledFingersProperty);
			}
			set
			{
				SetValue(EnrolledFingersProperty, value);
			}
		}

		public bool IsRightHand
		{
			get
			{
				return (bool)GetValue(IsRightHandProperty);
			}
			set
			{
				SetValue(IsRightHandProperty, value);
			}
		}

		/// <summary>
		/// Touch regions in unscaled path units. Index 0 is the thumb and index n is finger n + 1.
		/// They are built once and then kept.
		/// </summary>
		private SKRegion[] touchBoxes;
		/// <summary>
		/// Canvas scale from the latest paint. OnTouch divides touch points by it to get back to
		/// path units.
		/// </summary>
		private float scaleFactor;

		public FingerSelection()
		{
			EnableTouchEvents = true;
		}

		protected override void OnTouch(SKTouchEventArgs e)
		{
			base.OnTouch(e);
			// When several regions cover a point, the first, lowest-numbered one wins. A touch
			// outside every region leaves the selection unchanged. Example: with scaleFactor 3, a
			// touch at (240, 60) is tested at (80, 20), which falls inside finger 2's left-hand
			// box (X 79 to 105, Y 13 to 91).
			for (int i = 0; i < touchBoxes.Length; i++)
			{
				if (touchBoxes[i].Contains((int)(e.Location.X / scaleFactor), (int)(e.Location.Y / scaleFactor)))
				{
					SelectedFinger = i + 1;
					InvalidateSurface();
					return;
				}
			}
		}

		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
		{
			base.OnPaintSurface(e);
			SKImageInfo info = e.Info;
			SKCanvas canvas = e.Surface.Canvas;

			canvas.Clear(BackgroundColor.ToSKColor());

			DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
			int maxWidthPixels = info.Width;
			// On a display at most twice as wide as the canvas, 80 pixels are held back from the
			// width. A 600-pixel canvas on a 1080-pixel display fits the hand into 520 pixels.
			if (displayInfo.Width <= info.Width * 2)
			{
				maxWidthPixels -= 80;
			}
			float scaleFactorWidth = maxWidthPixels / HandPath.Bounds.Width;
			float scaleFactorHeight = info.Height / HandPath.Bounds.Height;
			// Taking the smaller ratio keeps the whole hand path inside both dimensions without
			// distortion.
			scaleFactor = Math.Min(scaleFactorHeight, scaleFactorWidth);
			canvas.Scale(scaleFactor, scaleFactor, HandPath.Bounds.Left, HandPath.Bounds.Top);

			FingerHitbox thumbCoordinates = FingerCoordinates[ThumbIndex];
			// ThumbPath is a shared static path, so this offset must be undone at the end of the
			// paint. Otherwise every repaint would move the thumb further.
			ThumbPath.Offset(thumbCoordinates.X, thumbCoordinates.Y);

			canvas.Translate(5, 0);
			if (IsRightHand)
			{
				// Mirrors around half the path width, so the same left-hand path and coordinates
				// draw a right hand.
				canvas.Scale(-1, 1, HandPath.Bounds.Width / 2, 0);
			}

			// The fills go first so the outline stroke is drawn over their edges.
			DrawFingerHighlighting(canvas);
			DrawOutline(canvas);
			// Runs while ThumbPath is still offset, so the thumb region lands where the thumb is
			// drawn.
			SetupTouchHitBoxes();

			ThumbPath.Offset(-thumbCoordinates.X, -thumbCoordinates.Y);
		}
		private static void OnSelectedFingerChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((FingerSelection)bindable).InvalidateSurface();
		}

		private static void OnEnrolledFingersChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((FingerSelection)bindable).InvalidateSurface();
		}

		private static void DrawFinger(SKCanvas canvas, SKPaint fingerPaint, FingerHitbox fingerCoordinates, SKPath thumbPath = null)
		{
			if (thumbPath != null)
			{
				canvas.DrawPath(thumbPath, fingerPaint);
			}
			else
			{
				// 26 is the finger width shared with the touch boxes, and the 12.5 radius rounds
				// the ends almost fully.
				canvas.DrawRoundRect(fingerCoordinates.X, fingerCoordinates.Y, 26, fingerCoordinates.Height, 12.5f, 12.5f, fingerPaint);
			}
		}

		private static void DrawOutline(SKCanvas canvas)
		{
			SKPaint outlinePaint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				Color = OutlineColor,
				StrokeWidth = 5,
				StrokeJoin = SKStrokeJoin.Round,
				IsAntialias = true,
				StrokeCap = SKStrokeCap.Round,
			};

			using (outlinePaint)
			{
				canvas.DrawPath(HandPath, outlinePaint);
			}
		}

		private void DrawFingerHighlighting(SKCanvas canvas)
		{
			SKPaint handColorPaint = new SKPaint
			{
				Style = SKPaintStyle.Fill,
				StrokeWidth = 0,
				IsAntialias = true,
			};

			using (handColorPaint)
			{
				for (int i = 1; i <= FingerCoordinates.Count; i++)
				{

					FingerHitbox fingerHitbox = FingerCoordinates[i];
					// A finger that is both enrolled and selected is filled twice, with the
					// selected color painted over the enrolled one.
					if (EnrolledFingers.Contains(i))
					{
						handColorPaint.Color = EnrolledColor;
						DrawFinger(canvas, handColorPaint, fingerHitbox, i == ThumbIndex ? ThumbPath : null);
					}

					if (i == SelectedFinger)
					{
						handColorPaint.Color = SelectedColor;
						DrawFinger(canvas, handColorPaint, fingerHitbox, i == ThumbIndex ? ThumbPath : null);
					}
				}
			}
		}

		private void SetupTouchHitBoxes()
		{
			if (touchBoxes == null)
			{
				//Fingers
				touchBoxes = new SKRegion[FingerCoordinates.Count];
				for (int i = 1; i < touchBoxes.Length; i++)
				{
					FingerHitbox fingerHitbox = FingerCoordinates[i + 1];
					SKRegion region = new SKRegion();
					// Regions do not get the canvas flip, so right-hand boxes are mirrored by
					// arithmetic: x becomes 2 × halfWidth − X − 26. For finger 2 (X 79) that gives
					// 2 × halfWidth − 105.
					int halfWidth = (int)HandPath.Bounds.Width / 2;
					int relativeX = halfWidth - fingerHitbox.X - 26;
					region.SetRect(SKRectI.Create(IsRightHand ? halfWidth + relativeX : fingerHitbox.X, fingerHitbox.Y, 26, fingerHitbox.Height));
					touchBoxes[i] = region;
				}

				//Thumb
				SKMatrix flipMatrix = new SKMatrix();
				if (IsRightHand)
				{
					flipMatrix = SKMatrix.CreateScale(-1, 1, HandPath.Bounds.Width / 2, 0);
					// A horizontal scale by −1 is its own inverse, so applying the same matrix
					// again after SetPath restores the shared path.
					ThumbPath.Transform(flipMatrix);
				}
				SKRegion thumbRegion = new SKRegion();
				thumbRegion.SetPath(ThumbPath);
				if (IsRightHand)
				{
					ThumbPath.Transform(flipMatrix);
				}
				// The finger loop starts at 1 and skips index 0, which is filled here so that a
				// tap on it gives SelectedFinger 1 for the thumb.
				touchBoxes[0] = thumbRegion;
			}
		}
	}

	/// <summary>
	/// Position of one finger in hand path units, used for both drawing and touch regions. The
	/// width is fixed at 26 where the rectangles are built.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal struct FingerHitbox
	{
		public FingerHitbox(int x, int y, int height)
		{
			X = x;
			Y = y;
			Height = height;
		}

		public int X { get; set; }
		public int Y { get; set; }
		public int Height { get; set; }
	}
}

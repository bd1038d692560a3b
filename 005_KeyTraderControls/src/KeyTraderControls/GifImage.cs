/*
 * Plays an animated GIF by decoding its frames and animating an integer FrameIndex dependency
 * property. Each FrameIndex change swaps Source to that frame. Setting GifSource stops the old
 * animation and clears the decoder and image. For a non-empty string it then loads the GIF from
 * that URI and starts a looping animation over all its frames.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace KeyTraderControls
{
	/// <summary>
	/// Animated loading image: plays the frames of the GIF named by GifSource.
	/// </summary>
	public class GifImage : Image
	{
		private GifBitmapDecoder decoder;

		public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register("FrameIndex", typeof(int), typeof(GifImage),
		                                                                                             new UIPropertyMetadata(0, OnFrameIndexChanged));

		public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage),
		                                                                                            new UIPropertyMetadata(string.Empty, OnGifSourceChanged));

		public string GifSource
		{
			get { return (string)this.GetValue(GifSourceProperty); }
			set { this.SetValue(GifSourceProperty, value); }
		}

		private static void OnFrameIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			GifImage image = (GifImage)obj;
			// Ignores indexes past the frame count, as well as any change that arrives before a
			// GIF is loaded.
			if (image.decoder != null && (int)e.NewValue < image.decoder.Frames.Count)
			{
				image.Source = image.decoder.Frames[(int)e.NewValue];
			}
		}

		private static void OnGifSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			GifImage image = (GifImage)obj;
			// Passing null removes the running animation, so the old GIF stops stepping before its
			// decoder is dropped.
			image.BeginAnimation(FrameIndexProperty, null);
			image.decoder = null;
			image.Source = null;
			if (string.IsNullOrEmpty((string)e.NewValue) == true)
			{
				return;
			}
			image.decoder = new GifBitmapDecoder(new Uri((string)e.NewValue), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
			image.Source = image.decoder.Frames[0];
			int count = image.decoder.Frames.Count;
			// Each frame lasts 100 ms. For example, a 10-frame GIF runs from index 0 to 9 over one
			// second and then repeats.
			Int32Animation animation = new Int32Animation(0, count - 1, new Duration(TimeSpan.FromMilliseconds(count * 100)));
			animation.RepeatBehavior = RepeatBehavior.Forever;
			image.BeginAnimation(FrameIndexProperty, animation);
		}
	}
}

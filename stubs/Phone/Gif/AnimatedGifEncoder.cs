// Stand-in for the Gif.Components animated GIF encoder: it gathers the frames, each with the delay set before it,
// and Finish writes them with ImageSharp's GIF encoder, leaving the stream open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        readonly List<KeyValuePair<Image<Rgba32>, int>> frames = new List<KeyValuePair<Image<Rgba32>, int>>();
        Stream output;
        int delay;
        int repeat = -1;

        public bool Start(Stream os)
        {
            output = os;
            return true;
        }

        /// <summary>
        /// The delay before the next frames, in milliseconds; the file keeps hundredths.
        /// </summary>
        public void SetDelay(int ms)
        {
            delay = (int)Math.Round(ms / 10.0);
        }

        /// <summary>
        /// 0 loops for ever; -1, the default, plays once.
        /// </summary>
        public void SetRepeat(int iter)
        {
            repeat = iter;
        }

        public bool AddFrame(WriteableBitmap im)
        {
            frames.Add(new KeyValuePair<Image<Rgba32>, int>(im.ToImage(), delay));
            return true;
        }

        public bool Finish()
        {
            if (frames.Count == 0)
                return false;
            using (var gif = frames[0].Key.Clone())
            {
                gif.Frames.RootFrame.Metadata.GetGifMetadata().FrameDelay = frames[0].Value;
                for (int i = 1; i < frames.Count; i++)
                {
                    var frame = gif.Frames.AddFrame(frames[i].Key.Frames.RootFrame);
                    frame.Metadata.GetGifMetadata().FrameDelay = frames[i].Value;
                }
                if (repeat >= 0)
                    gif.Metadata.GetGifMetadata().RepeatCount = (ushort)repeat;
                gif.Save(output, new GifEncoder());
            }
            foreach (var frame in frames)
                frame.Key.Dispose();
            frames.Clear();
            return true;
        }
    }
}

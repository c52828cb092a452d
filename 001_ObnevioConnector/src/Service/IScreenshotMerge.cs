/*
 * Contracts for a disposable image wrapper that reads one element per (x, y) and cuts out a
 * rectangle as a new wrapper, a merger joining front and back images with an overlap, and a
 * screenshot info source.
 */
using System;
using System.Drawing;
using Obnevio.Connector.Service.OCR;

namespace Obnevio.Connector.Service
{
    public interface IImageProvider<TImage, TElement> : IDisposable
    {
        TImage Data { get; }
        int Width { get; }
        int Height { get; }
        IImageProvider<TImage, TElement> Clone(Rectangle rect);
        TElement GetValue(int x, int y);
    }

    public interface IScreenshotMerge<TImage, TElement>
    {
        IImageProvider<TImage, TElement> Merge(IImageProvider<TImage, TElement> frontImage, IImageProvider<TImage, TElement> backImage, int overlap);
    }

    internal interface IScreenshotTaker
    {
        ScreenshotInfo GetScreenshotInfo(FlowContext context);
    }
}

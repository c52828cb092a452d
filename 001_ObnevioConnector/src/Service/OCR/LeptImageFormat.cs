namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Leptonica's file format ids (IFF_*), as pixWrite takes them.
    /// </summary>
    internal enum LeptImageFormat
    {
        Unknown = 0,
        Bmp = 1,
        JfifJpeg = 2,
        Png = 3,
        Tiff = 4,
        TiffPackbits = 5,
        TiffRle = 6,
        TiffG3 = 7,
        TiffG4 = 8,
        TiffLzw = 9,
        TiffZip = 10,
        Pnm = 11,
        Ps = 12,
        Gif = 13
    }
}

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Leptonica's file format ids (IFF_*), as pixWrite takes them.
    /// </summary>
    internal enum LeptImageFormat
    {
        TiffZip = 10,
    }
}

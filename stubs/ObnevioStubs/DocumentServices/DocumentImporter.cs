// Stand-in for the repository client's document import: files become the pages or the electronic file of a document in RepositoryStore (PDFs read by PdfPig).
namespace Obnevio.DocumentServices
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Obnevio.RepositoryAccess;
    using UglyToad.PdfPig;
    using UglyToad.PdfPig.Exceptions;

    /// <summary>An encrypted PDF opened with no password ("Password needed") or a wrong one ("Invalid password").</summary>
    public class PdfPasswordRequiredException : Exception
    {
        internal PdfPasswordRequiredException(bool passwordGiven) : base(passwordGiven ? "Invalid password" : "Password needed") { }
    }

    /// <summary>How a PDF is imported: pages generated from it (at a resolution, in black and white, with its annotations), the PDF itself kept.</summary>
    public class PdfImportOptions
    {
        public bool GeneratePages, KeepPdf = true, Monochrome, ConvertAnnotations;
        public int? Resolution;
    }

    /// <summary>Imports into one existing document of the session.</summary>
    public class DocumentImporter
    {
        private readonly DocumentInfo document;

        public DocumentImporter(DocumentInfo document)
        {
            this.document = document;
        }

        /// <summary>Adds the image file as one page, a multi-page TIFF as a page per frame (PNG).</summary>
        public void ImportImage(string path) => Change(e => e.Pages.AddRange(ImageFrames(path).Select(image => new StorePage { Image = image })));

        private static List<byte[]> ImageFrames(string path)
        {
            var frames = new List<byte[]>();
            using (Image image = Image.FromFile(path))
            {
                int count = image.FrameDimensionsList.Contains(FrameDimension.Page.Guid) ? image.GetFrameCount(FrameDimension.Page) : 1;
                if (count <= 1)
                    return new List<byte[]> { File.ReadAllBytes(path) };
                for (int i = 0; i < count; i++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, i);
                    using (var stream = new MemoryStream())
                    {
                        image.Save(stream, ImageFormat.Png);
                        frames.Add(stream.ToArray());
                    }
                }
            }
            return frames;
        }

        /// <summary>Adds the text file as one page of text.</summary>
        public void ImportText(string path) => Change(e => e.Pages.Add(new StorePage { Text = File.ReadAllText(path) }));

        /// <summary>Stores the file as the document's electronic file; extractText also keeps a text page when the file is text.</summary>
        public void ImportElectronicFile(string path, string fileType, bool extractText)
        {
            byte[] bytes = File.ReadAllBytes(path);
            Change(e =>
            {
                e.ElectronicFile = bytes;
                e.FileType = fileType;
                if (extractText && Array.IndexOf(bytes, (byte)0) < 0)
                    e.Pages.Add(new StorePage { Text = Encoding.UTF8.GetString(bytes) });
            });
        }

        /// <summary>Keeps the PDF as the electronic file and/or adds its pages (with their text); see PdfPages for the password.</summary>
        public void ImportPdf(string path, string password, PdfImportOptions options)
        {
            byte[] bytes = File.ReadAllBytes(path);
            List<StorePage> pages = PdfPages(bytes, password);
            if (!options.GeneratePages)
                pages.Clear();
            Change(e =>
            {
                if (options.KeepPdf || pages.Count == 0)
                {
                    e.ElectronicFile = bytes;
                    e.FileType = "application/pdf";
                }
                e.Pages.AddRange(pages);
            });
        }

        /// <summary>
        /// Each page of the PDF as a page with its text (nothing is rendered here), read by PdfPig;
        /// the web-access server stand-in imports PDFs through it too. An encrypted PDF opens with
        /// its user or owner password only.
        /// </summary>
        public static List<StorePage> PdfPages(byte[] pdf, string password)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(pdf, new ParsingOptions { Password = password ?? "" }))
                    return document.GetPages().Select(page => new StorePage { Text = page.Text }).ToList();
            }
            catch (PdfDocumentEncryptedException)
            {
                throw new PdfPasswordRequiredException(!string.IsNullOrEmpty(password));
            }
        }

        private void Change(Action<StoreEntry> change)
        {
            document.Session.Check();
            RepositoryStore.Update(d =>
            {
                StoreEntry e = d.Entry(document.Id);
                if (e == null || e.Type != EntryType.Document)
                    throw new ObnevioRepositoryException(9001);
                change(e);
                return e;
            });
        }
    }
}

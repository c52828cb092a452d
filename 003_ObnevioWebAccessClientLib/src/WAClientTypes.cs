/*
 * Holds a search hit as a record set only by its constructor, a callback type for asking for a PDF
 * password, and a read-only stream wrapper for uploads that can be cancelled from another thread.
 * WAStreamAdaptor hands each Read to the stream last given to SetStream, and Cancel sets a flag
 * that the next Read checks. SetStream must come before Read, Length, Position or Flush, since
 * those use _stream directly.
 */
using System;
using System.IO;

namespace Obnevio.WebAccess.ClientLib
{
    /// <summary>
    /// One search hit as WebAccessClientLib hands it on. EntryType 0 and 1 are folders; -2 means
    /// the server did not say.
    /// </summary>
    public class WASearchResult
    {
        public WASearchResult(int id, string name, string templateName, string path, int entryType)
        {
            Id = id;
            Name = name;
            TemplateName = templateName;
            Path = path;
            EntryType = entryType;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string TemplateName { get; private set; }
        public string Path { get; private set; }
        public int EntryType { get; private set; }
    }

    public delegate bool RequirePDFPasswordHandler(bool invalidPassword, out string password);

    /// <summary>
    /// Reads the stream being uploaded in chunks. Cancel, called from another thread, makes the
    /// next Read throw, which stops the upload; SetStream starts over uncancelled.
    /// </summary>
    public class WAStreamAdaptor : Stream
    {
        private Stream _stream;
        /// <summary>
        /// Volatile, so a Cancel made on another thread is seen by the reading thread without a
        /// lock.
        /// </summary>
        private volatile bool _cancelled;

        public bool IsInitial
        {
            get { return _stream != null; }
        }

        public void SetStream(Stream stream)
        {
            _stream = stream;
            // Clearing the flag lets one adaptor serve the next upload after a cancelled one.
            _cancelled = false;
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_cancelled)
            {
                // Throwing rather than returning 0 keeps the reader from taking a cancel as a
                // normal end of stream.
                throw new OperationCanceledException();
            }
            return _stream.Read(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Size and position pass through from the wrapped stream, while Seek, SetLength, Write and
        /// the Position setter all throw.
        /// </summary>
        public override long Length
        {
            get { return _stream.Length; }
        }

        public override long Position
        {
            get { return _stream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}

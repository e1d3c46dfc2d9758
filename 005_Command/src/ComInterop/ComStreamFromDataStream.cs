using System;
using System.IO;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop
{
    /// <summary>
    /// A COM IStream over a .NET Stream, so that a COM object (e.g. IPersistStreamInit.Save) can write into memory.
    /// </summary>
    public class ComStreamFromDataStream : IStream
    {
        private const int STREAM_SEEK_SET = 0;
        private const int STREAM_SEEK_CUR = 1;

        private Stream _dataStream;

        public ComStreamFromDataStream(Stream dataStream)
        {
            if (dataStream == null)
            {
                throw new ArgumentNullException("dataStream");
            }
            _dataStream = dataStream;
        }

        public int Read(IntPtr buf, int len)
        {
            byte[] buffer = new byte[len];
            int read = _dataStream.Read(buffer, 0, len);
            Marshal.Copy(buffer, 0, buf, read);
            return read;
        }

        public int Write(IntPtr buf, int len)
        {
            byte[] buffer = new byte[len];
            Marshal.Copy(buf, buffer, 0, len);
            _dataStream.Write(buffer, 0, len);
            return len;
        }

        public long Seek(long dlibMove, int dwOrigin)
        {
            SeekOrigin origin = dwOrigin == STREAM_SEEK_SET ? SeekOrigin.Begin
                : dwOrigin == STREAM_SEEK_CUR ? SeekOrigin.Current : SeekOrigin.End;
            return _dataStream.Seek(dlibMove, origin);
        }

        public void SetSize(long libNewSize)
        {
            _dataStream.SetLength(libNewSize);
        }

        public long CopyTo(IStream pstm, long cb, long[] pcbRead)
        {
            throw new NotSupportedException();
        }

        public void Commit(int grfCommitFlags)
        {
            _dataStream.Flush();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Stat(IntPtr pStatstg, int grfStatFlag)
        {
            throw new NotSupportedException();
        }

        public IStream Clone()
        {
            throw new NotSupportedException();
        }
    }
}

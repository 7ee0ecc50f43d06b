/*
 * Wraps a stream for reading and passes the byte count of every successful read to a callback.
 * Reading, seeking, length, position and timeouts go to the inner stream, and disposal, equality,
 * hashing and text come from it too. Writing, flushing and the Begin/End asynchronous methods
 * throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace
    Downstream {
internal class
    ProgressStream : Stream {
    private Stream
        inner;

    private Action<long>
        callback;

    public
        ProgressStream(Stream inner, Action<long>
            callback) {
        this.inner = (inner);
        this.callback = (callback);
    }

    public override bool CanRead => inner.CanRead;

    public override bool CanSeek => inner.CanSeek;

    /// <summary>
    /// Reported as unwritable whatever the inner stream allows, matching Write and WriteByte
    /// throwing.
    /// </summary>
    public override bool CanWrite => false;

    [ComVisible(false)]
    public override bool CanTimeout => inner.CanTimeout;

    [ComVisible(false)]
    public override int ReadTimeout {
        get => inner.ReadTimeout;
        set => inner.ReadTimeout = value;
    }

    [ComVisible(false)]
    public override int WriteTimeout {
        get => inner.WriteTimeout;
        set => inner.WriteTimeout = value;
    }

    public override void
        Flush() {
        throw new NotSupportedException();
    }

    public override long
        Length => inner.Length;

    /// <summary>
    /// Seeking reports nothing, so the callback total counts bytes read, not position: seeking back
    /// and rereading 100 bytes adds 100 again.
    /// </summary>
    public override long
        Seek(long offset, SeekOrigin origin) {
        return inner.Seek(offset, origin);
    }

    public override void
        SetLength(long length) {
        inner.SetLength(length);
    }

    public override long
        Position {
        get => inner.Position;
        set => inner.Position = value;
    }

    public override int
        Read(byte[] buffer, int offset, int
            count) {
        var
            result = inner.Read(buffer, offset, count);
        // The count reported is what the inner stream returned, not what was asked: asking for
        // 4096 and getting 1000 reports 1000, and zero at end of stream reports nothing.
        if
            (result > 0) {
            callback(result);
        }

        return result;
    }

    public override int
        ReadByte() {
        var
            result = inner.ReadByte();
        // End of stream (-1) reports nothing; any byte value reports 1.
        if
            (result != -1) {
            callback(1);
        }

        return result;
    }

    public override void
        Write(byte[] buffer, int offset, int
            count) {
        throw new NotSupportedException();
    }

    public override void
        WriteByte(byte value) {
        throw new NotSupportedException();
    }

    protected override void
        Dispose(bool
            disposing) {
        // The wrapper owns the inner stream, so disposing the wrapper disposes the inner one.
        inner.Dispose();
    }

    public override string
        ToString() {
        return inner.ToString();
    }

    public override bool
        Equals(object
            obj) {
        return inner.Equals(obj);
    }

    public override int
        GetHashCode() {
        return inner.GetHashCode();
    }

    public override IAsyncResult
        BeginRead(byte[] buffer, int offset, int count, AsyncCallback
            callback, object
            state) {
        // Refusing the asynchronous pair keeps every read on Read or ReadByte, where progress is
        // counted.
        throw new NotSupportedException();
    }

    public override IAsyncResult
        BeginWrite(byte[] buffer, int offset, int count, AsyncCallback
            callback, object
            state) {
        throw new NotSupportedException();
    }

    public override int
        EndRead(IAsyncResult
            asyncResult) {
        throw new NotSupportedException();
    }

    public override void
        EndWrite(IAsyncResult
            asyncResult) {
        throw new NotSupportedException();
    }
}
}

/*
 * Turns push-style chunk events into pull-style Stream reads. OnDataReceived queues each non-empty
 * chunk under a lock and releases a semaphore. The read methods call TryTake and sleep on that
 * semaphore whenever it reports nothing buffered. One lock guards the queue, the head offset and
 * the disposed flag together, so a chunk that arrives during Dispose is either queued before the
 * clear or dropped. Writes bypass the buffer and go straight to SendData or SendDataAsync, and a
 * false result becomes an IOException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;

namespace callerio.biOnyx.Device.DeviceCommunication.Streams
{
    /// <summary>
    /// Presents an <see cref="IStreamInterface"/> as a <see cref="Stream"/>, so an
    /// <see cref="System.Net.Security.SslStream"/> can run over it: writes are sent as they are,
    /// received chunks are buffered until read. A read waits until bytes arrive or the stream is
    /// disposed (0 bytes, end of stream); an idle link stays up. The inner stream stays open when
    /// this one is disposed.
    /// </summary>
    public class StreamFromIStreamInferface : Stream
    {
        /// <summary>
        /// Subscribed to in the constructor and unsubscribed in Dispose; this stream never disposes
        /// it.
        /// </summary>
        private readonly IStreamInterface inner;
        private readonly object receivedLock = new object();
        /// <summary>
        /// Holds whole received chunks in arrival order; how much of the head chunk is already
        /// consumed lives in headOffset, not in the queue.
        /// </summary>
        private readonly Queue<byte[]> received = new Queue<byte[]>();
        /// <summary>
        /// Released once per queued chunk and once on Dispose. A read that drains several chunks
        /// leaves surplus counts, so a later wait can return at once; TryTake then reports -1 again
        /// and the read loops.
        /// </summary>
        private readonly SemaphoreSlim dataAvailable = new SemaphoreSlim(0);
        /// <summary>
        /// Bytes of the head chunk already copied out; reset to 0 when that chunk is dequeued.
        /// </summary>
        private int headOffset;
        private bool disposed;

        public StreamFromIStreamInferface(IStreamInterface inner)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            // Subscribing here means chunks that arrive before the first Read are buffered, not
            // lost.
            this.inner.DataReceivedHandler += OnDataReceived;
        }

        public override bool CanRead => !disposed;

        public override bool CanSeek => false;

        public override bool CanWrite => !disposed;

        public override bool CanTimeout => true;

        /// <summary>
        /// Read loops after a timed-out wait, so a finite value only makes it recheck the buffer;
        /// it never ends a read with an error.
        /// </summary>
        public override int ReadTimeout { get; set; } = Timeout.Infinite;

        public override int WriteTimeout { get; set; } = Timeout.Infinite;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Empty or null payloads would add a semaphore count with no bytes behind it, so they
            // are ignored.
            if (e?.Payload == null || e.Payload.Length == 0)
            {
                return;
            }

            lock (receivedLock)
            {
                // Chunks arriving after Dispose are dropped, so the cleared queue stays empty.
                if (disposed)
                {
                    return;
                }

                received.Enqueue(e.Payload);
            }

            // Released outside the lock so a woken reader can take the lock at once.
            dataAvailable.Release();
        }

        /// <summary>
        /// Copies buffered bytes; -1 if nothing is buffered, 0 once disposed.
        /// </summary>
        private int TryTake(Span<byte> destination)
        {
            lock (receivedLock)
            {
                if (disposed)
                {
                    return 0;
                }

                // -1 tells the caller to wait, unlike 0, which means end of stream.
                if (received.Count == 0)
                {
                    return -1;
                }

                int copied = 0;
                // Example: with queued chunks of 5 and 3 bytes and a 6-byte destination, the whole
                // first chunk is copied and dequeued, then 1 byte of the second (headOffset 1),
                // and 6 is returned. A following 10-byte read returns the remaining 2.
                while (copied < destination.Length && received.Count > 0)
                {
                    var head = received.Peek();
                    int n = Math.Min(head.Length - headOffset, destination.Length - copied);
                    head.AsSpan(headOffset, n).CopyTo(destination.Slice(copied));
                    copied += n;
                    headOffset += n;
                    if (headOffset == head.Length)
                    {
                        received.Dequeue();
                        headOffset = 0;
                    }
                }

                return copied;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // AsSpan throws if offset and count fall outside the buffer.
            return Read(buffer.AsSpan(offset, count));
        }

        public override int Read(Span<byte> buffer)
        {
            // Returns at once for an empty buffer, even when nothing is buffered, and never
            // consumes data.
            if (buffer.Length == 0)
            {
                return 0;
            }

            while (true)
            {
                int n = TryTake(buffer);
                if (n >= 0)
                {
                    return n;
                }

                // An idle link stays up: the read timeout only paces the wait.
                dataAvailable.Wait(ReadTimeout);
            }
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (buffer.Length == 0)
            {
                return 0;
            }

            while (true)
            {
                int n = TryTake(buffer.Span);
                if (n >= 0)
                {
                    return n;
                }

                // The token cancels only the wait; WaitAsync then throws
                // OperationCanceledException and no bytes are taken.
                await dataAvailable.WaitAsync(ReadTimeout, cancellationToken).ConfigureAwait(false);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies just the requested range, so the inner stream gets an array of exactly count
            // bytes.
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            if (!inner.SendData(data))
            {
                throw new IOException("Sending on the inner stream failed.");
            }
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
        }

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            // ToArray hands the inner stream its own array of the given range.
            if (!await inner.SendDataAsync(buffer.ToArray(), cancellationToken).ConfigureAwait(false))
            {
                throw new IOException("Sending on the inner stream failed.");
            }
        }

        /// <summary>
        /// Nothing to flush: every write has already been handed to the inner stream.
        /// </summary>
        public override void Flush()
        {
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The disposed check makes a second Dispose return before it unsubscribes or
                // releases again.
                lock (receivedLock)
                {
                    if (disposed)
                    {
                        return;
                    }

                    disposed = true;
                    received.Clear();
                }

                // The handler is removed after the lock is left; a chunk raised in between sees
                // the disposed flag and is dropped.
                inner.DataReceivedHandler -= OnDataReceived;
                // Wakes a waiting reader, which then sees the end of the stream.
                dataAvailable.Release();
            }

            base.Dispose(disposing);
        }
    }
}

// Stand-in for SuperSocket (the package registry does not serve it): the receive filters that
// SOMS derives from, and the CloneRange extension.
using System;
using System.Collections.Generic;
using SuperSocket.Common;
using SuperSocket.SocketBase.Protocol;

namespace SuperSocket.Facility.Protocol
{
    /// <summary>
    /// Requests made of a header of fixed size, which gives the body's length, and the body.
    /// </summary>
    public abstract class FixedHeaderReceiveFilter<TRequestInfo> : IReceiveFilter<TRequestInfo>
        where TRequestInfo : IRequestInfo
    {
        private readonly int headerSize;
        private readonly List<byte> pending = new List<byte>();

        protected FixedHeaderReceiveFilter(int headerSize)
        {
            this.headerSize = headerSize;
        }

        protected abstract int GetBodyLengthFromHeader(byte[] header, int offset, int length);

        protected abstract TRequestInfo ResolveRequestInfo(ArraySegment<byte> header, byte[] bodyBuffer, int offset, int length);

        public List<TRequestInfo> Filter(byte[] readBuffer, int offset, int length)
        {
            pending.AddRange(readBuffer.CloneRange(offset, length));
            List<TRequestInfo> requests = new List<TRequestInfo>();
            while (pending.Count >= headerSize)
            {
                byte[] data = pending.ToArray();
                int bodyLength = GetBodyLengthFromHeader(data, 0, headerSize);
                if (data.Length < headerSize + bodyLength)
                {
                    break;
                }
                requests.Add(ResolveRequestInfo(new ArraySegment<byte>(data, 0, headerSize), data, headerSize, bodyLength));
                pending.RemoveRange(0, headerSize + bodyLength);
            }
            return requests;
        }
    }

    /// <summary>
    /// Requests that stand between a begin mark and an end mark; the bytes between them are
    /// handed to ProcessMatchedRequest.
    /// </summary>
    public abstract class BeginEndMarkReceiveFilter<TRequestInfo> : IReceiveFilter<TRequestInfo>
        where TRequestInfo : IRequestInfo
    {
        private readonly byte[] beginMark;
        private readonly byte[] endMark;
        private readonly List<byte> pending = new List<byte>();

        protected BeginEndMarkReceiveFilter(byte[] beginMark, byte[] endMark)
        {
            this.beginMark = beginMark;
            this.endMark = endMark;
        }

        protected abstract TRequestInfo ProcessMatchedRequest(byte[] readBuffer, int offset, int length);

        public List<TRequestInfo> Filter(byte[] readBuffer, int offset, int length)
        {
            pending.AddRange(readBuffer.CloneRange(offset, length));
            List<TRequestInfo> requests = new List<TRequestInfo>();
            while (true)
            {
                byte[] data = pending.ToArray();
                int begin = IndexOf(data, beginMark, 0);
                int end = begin < 0 ? -1 : IndexOf(data, endMark, begin + beginMark.Length);
                if (end < 0)
                {
                    break;
                }
                int bodyStart = begin + beginMark.Length;
                requests.Add(ProcessMatchedRequest(data, bodyStart, end - bodyStart));
                pending.RemoveRange(0, end + endMark.Length);
            }
            return requests;
        }

        private static int IndexOf(byte[] data, byte[] mark, int start)
        {
            for (int i = start; i <= data.Length - mark.Length; i++)
            {
                int j = 0;
                while (j < mark.Length && data[i + j] == mark[j])
                {
                    j++;
                }
                if (j == mark.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

namespace SuperSocket.Common
{
    public static class ArrayExtension
    {
        public static T[] CloneRange<T>(this T[] source, int offset, int length)
        {
            T[] target = new T[length];
            Array.Copy(source, offset, target, 0, length);
            return target;
        }
    }
}

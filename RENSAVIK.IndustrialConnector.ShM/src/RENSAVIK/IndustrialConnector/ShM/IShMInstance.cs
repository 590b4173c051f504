/*
 * Contract for a named, fixed-size byte region that is disposed when done. Callers copy bytes in
 * or out through spans at an offset, which defaults to zero. They can also apply one masked byte
 * write, fill a range with a value, or take a Lock scope returned as an IDisposable. Every
 * operation accepts an optional CancellationToken.
 */
using System;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    public interface IShMInstance : IDisposable
    {
        int Size { get; }
        string Name { get; }
        AccessMode AccessMode { get; }
        void Read(in Span<byte> buffer, int offset = default, CancellationToken ct = default);
        void Write(in ReadOnlySpan<byte> buffer, int offset = default, CancellationToken ct = default);
        void Write(byte value, byte mask, int offset, CancellationToken ct = default);
        void Fill(int offset, int length, byte value = default, CancellationToken ct = default);
        IDisposable Lock(CancellationToken ct = default);
    }
}

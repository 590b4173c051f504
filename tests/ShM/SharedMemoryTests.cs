/*
 * Tests SharedMemory images shared between instances: an RFShM image laid out as a 64-byte header,
 * the data image and a change log of the same length, and a Y200 image with its own size rules.
 * Each test uses a fresh random name so that tests do not share an image. RawRFShM reads the
 * mapping directly to check that layout, while the other tests go through Create, OpenExisting,
 * Read, Write, Fill, Lock and EnumerateInstances and the exceptions they raise.
 */
using System.IO.MemoryMappedFiles;
using RENSAVIK.IndustrialConnector.ShM;
using Xunit;

namespace Tests.ShM;

public class SharedMemoryTests
{
    /// <summary>
    /// The prefix gets the first twelve hex digits of a new GUID in upper case, so names differ
    /// between tests and between runs.
    /// </summary>
    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();

    /// <summary>The RFShM mapping as another process sees it: 64-byte header, image, change log.</summary>
    static byte[] RawRFShM(string name, int length)
    {
        // The mapping is opened under the rfDSShm\ prefix with read rights only, so checking the
        // bytes cannot change them.
        using var file = MemoryMappedFile.OpenExisting("rfDSShm\\" + name, MemoryMappedFileRights.Read);
        using var view = file.CreateViewAccessor(0, length, MemoryMappedFileAccess.Read);
        var raw = new byte[length];
        view.ReadArray(0, raw, 0, length);
        return raw;
    }

    [Fact]
    public void RFShM_WritesAreReadBackByASecondInstanceAndMarkedInTheChangeLog()
    {
        var name = NewName("Rf");
        using var writer = SharedMemory.Create(name, 16);
        writer.Write(new byte[] { 1, 2 }, 3);
        writer.Fill(8, 2, 0xF0);
        // The expected bytes fit Write(value, mask, offset): 0xF0 under mask 0xFF sets byte 12 to
        // 0xF0, then 0xFF under mask 0x05 also sets bits 0 and 2, giving 0xF5.
        writer.Write(0xF0, 0xFF, 12);
        writer.Write(0xFF, 0x05, 12);

        using var reader = SharedMemory.OpenExisting(name);
        Assert.Equal(16, reader.Size);
        var image = new byte[16];
        reader.Read(image);
        Assert.Equal(new byte[] { 0, 0, 0, 1, 2, 0, 0, 0, 0xF0, 0xF0, 0, 0, 0xF5, 0, 0, 0 }, image);

        var raw = RawRFShM(name, 64 + 32);
        // Header offset 16 holds the image size as an int32.
        Assert.Equal(16, BitConverter.ToInt32(raw, 16));
        Assert.Equal(2u, BitConverter.ToUInt32(raw, 20));
        Assert.Equal(1, raw[24] & 1);
        var log = raw.AsSpan(64 + 16, 16).ToArray();
        // One log byte per image byte: each byte touched by Write or Fill (3–4, 8–9, 12) is marked
        // 0xFF, whatever value was written.
        Assert.Equal(new byte[] { 0, 0, 0, 0xFF, 0xFF, 0, 0, 0, 0xFF, 0xFF, 0, 0, 0xFF, 0, 0, 0 }, log);
    }

    [Fact]
    public void RFShM_OpeningWithALargerSizeGrowsTheImageAndMovesTheChangeLog()
    {
        var name = NewName("Rf");
        using var creator = SharedMemory.Create(name, 16);
        creator.Write(new byte[] { 7 }, 0);

        using var grower = SharedMemory.OpenExisting(name, 32);
        Assert.Equal(32, grower.Size);
        var raw = RawRFShM(name, 64 + 64);
        Assert.Equal(32, BitConverter.ToInt32(raw, 16));
        // Grown to 32, the image keeps its first byte at 64, the added bytes start zeroed, and the
        // log now begins at 64 + 32 with byte 0 still marked from the creator's write.
        Assert.Equal(7, raw[64]);
        Assert.Equal(0, raw[64 + 16]);
        Assert.Equal(0xFF, raw[64 + 32]);
        // Growing by less than double: the new log overlaps the old one and keeps its marks.
        using var again = SharedMemory.OpenExisting(name, 48);
        Assert.Equal(0xFF, RawRFShM(name, 64 + 96)[64 + 48]);

        // The creator still reads through its smaller bound, now remapped to the grown image.
        var one = new byte[1];
        creator.Read(one, 0);
        Assert.Equal(7, one[0]);
        // Growing through a read-only open is refused with ShMCorruptedException.
        Assert.Throws<ShMCorruptedException>(() => SharedMemory.OpenExisting(name, 64, accessMode: AccessMode.ReadOnly));
    }

    [Fact]
    public async Task Y200_AttachesWithTheExistingSizeAndRejectsOthers()
    {
        var name = NewName("Y");
        using var creator = SharedMemory.Create(name, 1024, ShMType.Y200);
        creator.Write(new byte[] { 9, 8 }, 1022);
        creator.Write(0xFF, 0x06, 1023);

        using var attached = SharedMemory.OpenExisting(name, ShMType.Y200);
        Assert.Equal(1024, attached.Size);
        var two = new byte[2];
        attached.Read(two, 1022);
        // Byte 1023 was 8 (0b1000); mask 0x06 sets bits 1 and 2, giving 14.
        Assert.Equal(new byte[] { 9, 14 }, two);

        // An attach that asks for a size other than the existing 1024 is refused.
        var mismatch = Assert.Throws<ShMException>(() => SharedMemory.OpenExisting(name, 2048, ShMType.Y200));
        Assert.Contains("1108", mismatch.Message);
        // The refused attach released the image's mutex: another thread takes it.
        Assert.True(await Task.Run(() => { using (attached.Lock(new CancellationTokenSource(2000).Token)) return true; }));
        // 1024 is accepted above; 1023 and 1048577 (one past 1024 × 1024) are out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => SharedMemory.Create(NewName("Y"), 1023, ShMType.Y200));
        Assert.Throws<ArgumentOutOfRangeException>(() => SharedMemory.Create(NewName("Y"), 1048577, ShMType.Y200));
    }

    [Fact]
    public void EnumerateInstances_ListsTheImagesThatExistInNameOrder()
    {
        var rf = NewName("Rf");
        var y200 = NewName("Y");
        using (SharedMemory.Create(rf, 8))
        using (SharedMemory.Create(y200, 1024, ShMType.Y200))
        {
            var rfList = SharedMemory.EnumerateInstances(ShMType.RFShM).ToList();
            var y200List = SharedMemory.EnumerateInstances(ShMType.Y200).ToList();
            Assert.Contains(rf, rfList);
            // Names ending in _MUTEX are not listed as images.
            Assert.DoesNotContain(rf + "_MUTEX", rfList);
            Assert.Contains(y200, y200List);
            Assert.DoesNotContain(rf, y200List);
            Assert.Equal(rfList.OrderBy(n => n, StringComparer.Ordinal), rfList);
        }

        // Once both instances are disposed, neither name is listed any more, with or without a
        // type filter.
        Assert.DoesNotContain(rf, SharedMemory.EnumerateInstances());
        Assert.DoesNotContain(y200, SharedMemory.EnumerateInstances(ShMType.Y200));
    }

    [Fact]
    public void Errors_MissingNameInvalidNameBoundsAndReadOnlyWrites()
    {
        var missing = NewName("Missing");
        var notFound = Assert.Throws<ShMNotFoundException>(() => SharedMemory.OpenExisting(missing));
        Assert.Equal(missing, notFound.ImageName);
        Assert.Throws<ShMNotFoundException>(() => SharedMemory.OpenExisting(missing, ShMType.Y200));
        Assert.Throws<ArgumentException>(() => SharedMemory.Create("", 8));
        Assert.Throws<ArgumentException>(() => SharedMemory.Create("a\\b", 8));
        Assert.Throws<ArgumentOutOfRangeException>(() => SharedMemory.Create(NewName("Rf"), -1));

        var name = NewName("Rf");
        using var image = SharedMemory.Create(name, 8);
        // Reading 2 bytes from offset 7 of an 8-byte image would reach past the last byte, so it
        // throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => image.Read(new byte[2], 7));
        Assert.Throws<ArgumentOutOfRangeException>(() => image.Write(new byte[1], -1));
        using var readOnly = SharedMemory.OpenExisting(name, accessMode: AccessMode.ReadOnly);
        // A read-only instance rejects Write and Fill with InvalidOperationException, not a range
        // error.
        Assert.Throws<InvalidOperationException>(() => readOnly.Write(new byte[1], 0));
        Assert.Throws<InvalidOperationException>(() => readOnly.Fill(0, 1));
    }

    [Fact]
    public void Lock_NestsOnOneInstanceAndHoldsOthersOffUntilTheOuterRelease()
    {
        var name = NewName("Rf");
        using var owner = SharedMemory.Create(name, 8);
        using var other = SharedMemory.OpenExisting(name);

        // A thread of its own: the mutex is re-entrant for the thread that owns it.
        bool TryLockElsewhere()
        {
            bool locked = false;
            var thread = new Thread(() =>
            {
                using var cts = new CancellationTokenSource(300);
                try
                {
                    using (other.Lock(cts.Token)) locked = true;
                }
                catch (OperationCanceledException)
                {
                }
            });
            thread.Start();
            thread.Join();
            return locked;
        }

        // outer stays undisposed while a nested Lock on the same instance is taken and released.
        var outer = owner.Lock();
        using (owner.Lock())
        {
            owner.Write(new byte[] { 1 }, 0);
        }
        // TryLockElsewhere gives up after 300 ms and reports false when its wait is cancelled.
        Assert.False(TryLockElsewhere());
        // A cancelled Lock leaves no count behind: the other instance still waits.
        Assert.False(TryLockElsewhere());
        outer.Dispose();
        Assert.True(TryLockElsewhere());

        // A thread that ends holding the lock abandons the mutex: the next Lock takes it over.
        using var third = SharedMemory.OpenExisting(name);
        // The handle Lock returns is dropped, so the thread ends still owning the mutex.
        var dead = new Thread(() => third.Lock());
        dead.Start();
        dead.Join();
        using (other.Lock()) other.Write(new byte[] { 2 }, 0);
        Assert.True(TryLockElsewhere());
    }
}

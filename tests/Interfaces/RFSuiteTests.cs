/*
 * Exercises the RF suite interface, which imports a tab-separated symbol table into PLC signals
 * and exchanges their values through a named shared memory image. Each case uses a fresh random
 * image name, so images that live across the process do not clash. Input signals are written and
 * their bytes checked, output bytes are written and their signals checked, and the import is shown
 * skipping or refusing rows.
 */
using dalnebex;
using RENSAVIK.IndustrialConnector.ShM;
using Scene;
using UnityEngine;
using Xunit;

namespace Tests.Interfaces;

public class RFSuiteTests
{
    /// <summary>
    /// The example table placed next to the test binaries.
    /// </summary>
    static readonly string Example = Path.Combine(AppContext.BaseDirectory, "symbols.txt");

    static string Table(params string[] lines)
    {
        // Each call writes a new temporary file with one line per row.
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, lines);
        return file;
    }

    /// <summary>
    /// A random eight-hex-digit suffix keeps each image name unique.
    /// </summary>
    static string NewName() => "RfTest" + Guid.NewGuid().ToString("N").Substring(0, 8);

    [Fact]
    public void RFSuiteScene_ImportsTheTableAndExchangesSignalsThroughTheImage()
    {
        var name = NewName();
        var rf = RFSuiteScene.Build(Example, name, "^SPARE");
        Assert.Equal(Example, rf.ImportSymbolTable);
        // The ^SPARE pattern is expected to leave out XE12.0.
        Assert.DoesNotContain(rf.GetComponentsInChildren<Signal>(true), s => s.name == "XE12.0");
        RFSuiteScene.Signal<PLCInputBool>(rf, "XE0.1").Value = true;
        RFSuiteScene.Signal<PLCInputInt>(rf, "XE2").Value = -2;
        RFSuiteScene.Signal<PLCInputInt>(rf, "XE4").Value = 70000;
        RFSuiteScene.Signal<PLCInputFloat>(rf, "XE8").Value = 21.5f;
        Host.Step();
        // Five inputs, six outputs and 28 bytes; the float at byte 24 ends at byte 28.
        Assert.Equal((5, 6, 28), (rf.NumInputs, rf.NumOutputs, rf.SHMSize));

        using (var image = SharedMemory.OpenExisting(name))
        {
            var bytes = new byte[28];
            image.Read(bytes);
            // XE0.1 set to true sets bit 1 of byte 0, giving 0x02; the int16 sits at byte 2, the
            // int32 at byte 4 and the float at byte 8.
            Assert.Equal(0x02, bytes[0]);
            Assert.Equal(-2, BitConverter.ToInt16(bytes, 2));
            Assert.Equal(70000, BitConverter.ToInt32(bytes, 4));
            Assert.Equal(21.5f, BitConverter.ToSingle(bytes, 8));
            // In the output area, 0x08 at byte 16 sets only bit 3, and 0xFE, 0xFF, 0xFF at bytes
            // 17 to 19 feed the int8 at 17 and the int16 at 18.
            image.Write(new byte[] { 0x08, 0xFE, 0xFF, 0xFF }, 16);
            image.Write(BitConverter.GetBytes(-123456), 20);
            image.Write(BitConverter.GetBytes(0.75f), 24);
        }
        Host.Step();
        Assert.False(RFSuiteScene.Signal<PLCOutputBool>(rf, "XA16.0").Value);
        Assert.True(RFSuiteScene.Signal<PLCOutputBool>(rf, "XA16.3").Value);
        // int8 reads unsigned, int16 and int32 signed.
        Assert.Equal(254, RFSuiteScene.Signal<PLCOutputInt>(rf, "XA17").Value);
        Assert.Equal(-1, RFSuiteScene.Signal<PLCOutputInt>(rf, "XA18").Value);
        Assert.Equal(-123456, RFSuiteScene.Signal<PLCOutputInt>(rf, "XA20").Value);
        Assert.Equal(0.75f, RFSuiteScene.Signal<PLCOutputFloat>(rf, "XA24").Value);
        Assert.True(RFSuiteScene.Signal<PLCOutputFloat>(rf, "XA24").Status.Connected);

        // Disabling and re-enabling keeps the connection; destroying the component closes it, and
        // the image is no longer listed.
        rf.enabled = false;
        rf.enabled = true;
        Assert.True(rf.IsConnected);
        UnityEngine.Object.Destroy(rf);
        Host.Step();
        Assert.False(rf.IsConnected);
        Assert.DoesNotContain(name, SharedMemory.EnumerateInstances());
    }

    [Fact]
    public void RFSuite_InputsLeaveTheOtherBitsOfTheirByteAndTheBytesBesideThem()
    {
        var name = NewName();
        // The rows are out of address order; inputs use bytes 0, 1 and 3 to 4, outputs bytes 2 and
        // 5, so each output sits beside an input.
        var rf = RFSuiteScene.Build(Table(
            "Symbol\tDriver Signal\tDatatype\tAddress\tComment",
            "S3\tXE3\tint16\tXE3\t", "S5\tXA5\tint8\tXA5\t",
            "S0.0\tXE0.0\tbool\tXE0.0\t", "S0.1\tXE0.1\tbool\tXE0.1\t",
            "S1\tXE1\tint8\tXE1\t", "S2\tXA2\tint8\tXA2\t"), name);
        Host.Step();
        using var image = SharedMemory.OpenExisting(name);
        // Upper four bits of byte 0 set, 7 in byte 2 and 9 in byte 5.
        image.Write(new byte[] { 0xF0, 0, 7, 0, 0, 9 }, 0);
        RFSuiteScene.Signal<PLCInputBool>(rf, "XE0.0").Value = true;
        Host.Step();
        var one = new byte[1];
        image.Read(one, 0);
        // Only bit 0 is added, so 0xF0 becomes 0xF1, and bytes 2 and 5 still hold 7 and 9 after
        // the inputs were written.
        Assert.Equal(0xF1, one[0]);
        Assert.Equal((7, 9), (RFSuiteScene.Signal<PLCOutputInt>(rf, "XA2").Value, RFSuiteScene.Signal<PLCOutputInt>(rf, "XA5").Value));

        RFSuiteScene.Signal<PLCInputBool>(rf, "XE0.0").Value = false;
        RFSuiteScene.Signal<PLCInputBool>(rf, "XE0.1").Value = true;
        Host.Step();
        image.Read(one, 0);
        // Clearing bit 0 and setting bit 1 turns the byte into 0xF2.
        Assert.Equal(0xF2, one[0]);
    }

    [Fact]
    public void RFSuiteImport_SkipsUnknownRowsRefusesAMissingColumnAndNeedsAName()
    {
        // The columns come in a different order from the example table; the name is empty, and
        // ^SKIP names the rows to exclude.
        var rf = RFSuiteScene.Build(Table(
            "Address\tDatatype\tComment\tSymbol\tDriver Signal",
            "XY3\tbool\tno direction\tS3.0\tX3.0",
            "XE4\tstring\tno type\tS4\tX4",
            "XE7\tuint8\tnot exchanged\tS7\tX7",
            "XA5.2\tbool\tvalid\tS5.2\tX5.2",
            "XE6\tint16\texcluded\tSKIP6\tX6"), "", "^SKIP");
        // Only the valid row becomes a signal; the rows with the XY direction, the string type,
        // the uint8 type and the SKIP symbol are all dropped.
        var signal = Assert.Single(rf.GetComponentsInChildren<Signal>(true));
        Assert.IsType<PLCOutputBool>(signal);
        // The signal takes its name from Driver Signal and keeps the symbol and data type from the
        // table.
        Assert.Equal(("X5.2", "S5.2", "bool"), (signal.name, signal.Origin.SymbolName, signal.Origin.OriginDataType));

        // Without a name no image is opened; the addresses are still worked out.
        Host.Step();
        Assert.False(rf.IsConnected);
        // Address XA5.2 gives byte 5, bit 2.
        Assert.Equal((5, 2, 9), (rf.InterfaceSignals[0].Mempos, rf.InterfaceSignals[0].Bit, rf.SHMSize));

        // A table without a Comment column yields no signals at all.
        var missingColumn = RFSuiteScene.Build(Table("Driver Signal\tSymbol\tAddress\tDatatype", "XE0.0\tS0.0\tXE0.0\tbool"), NewName());
        Assert.Empty(missingColumn.GetComponentsInChildren<Signal>(true));
    }
}

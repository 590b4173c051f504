/*
 * Builds an RFSuiteInterface and checks a round trip through its shared-memory image. Build sets
 * the image name and exclusion patterns, then presses the inspector buttons to select and read the
 * symbol table; Host supplies the path the picker returns. Run sets some inputs and steps. It then
 * opens the same image by name to read the inputs and write outputs. It steps again so the outputs
 * are read back, and finally destroys the interface.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using dalnebex;
using RENSAVIK.IndustrialConnector.ShM;
using UnityEngine;
using static Scene.SceneKit;

namespace Scene
{
    /// <summary>
    /// The RF Suite interface: imports a symbol table by its inspector buttons, then plays, and
    /// RF Suite's side is played here through the shared-memory library.
    /// </summary>
    public static class RFSuiteScene
    {
        public static RFSuiteInterface Build(string symbolTable, string shmName, params string[] excluded)
        {
            RFSuiteInterface rf = null;
            Host.LoadScene(() =>
            {
                rf = Add<RFSuiteInterface>("RFSuiteInterface");
                rf.SHMName = shmName;
                // Run passes "^SPARE" here.
                rf.RegExNotImportSymbolNames = excluded.ToList();
                // OfferedFile must be set before SelectSymbolTable is pressed, and the file is
                // read only after it has been selected.
                Host.OfferedFile = symbolTable;
                Host.PressButton(rf, "SelectSymbolTable");
                Host.PressButton(rf, "ButtonReadSignalFile");
            });
            return rf;
        }

        /// <summary>
        /// Matches the exact name, including inactive children; First throws if no signal matches.
        /// </summary>
        public static T Signal<T>(InterfaceBaseClass rf, string name) where T : Signal =>
            rf.GetComponentsInChildren<T>(true).First(s => s.name == name);

        public static void Run(string symbolTable, string shmName)
        {
            var rf = Build(symbolTable, shmName, "^SPARE");
            Console.WriteLine($"imported: {string.Join(", ", rf.GetComponentsInChildren<Signal>(true).Select(s => s.name + " " + s.GetType().Name))}");
            Signal<PLCInputBool>(rf, "XE0.1").Value = true;
            Signal<PLCInputInt>(rf, "XE2").Value = -2;
            Signal<PLCInputInt>(rf, "XE4").Value = 70000;
            Signal<PLCInputFloat>(rf, "XE8").Value = 21.5f;
            Host.Step();
            Console.WriteLine($"interface connected: {rf.IsConnected}, image size {rf.SHMSize}, inputs {rf.NumInputs}, outputs {rf.NumOutputs}");

            // RF Suite's side: the image found by name, inputs read, outputs written.
            using (var image = SharedMemory.OpenExisting(shmName))
            {
                var bytes = new byte[image.Size];
                image.Read(bytes);
                Console.WriteLine($"RF Suite reads inputs: byte 0 = 0x{bytes[0]:X2}, int16 at 2 = {BitConverter.ToInt16(bytes, 2)}, " +
                    $"int32 at 4 = {BitConverter.ToInt32(bytes, 4)}, float at 8 = {BitConverter.ToSingle(bytes, 8)}");
                image.Write(0x08, 0x09, 16);
                image.Write(new byte[] { 0xFE }, 17);
                image.Write(BitConverter.GetBytes((short)-300), 18);
                image.Write(BitConverter.GetBytes(123456), 20);
                image.Write(BitConverter.GetBytes(0.75f), 24);
                Console.WriteLine("RF Suite writes outputs: XA16.3 on, XA16.0 off, 254, -300, 123456, 0.75");
            }
            Host.Step();
            // Only outputs are listed, with the values written through the image before the last
            // step.
            foreach (var signal in rf.GetComponentsInChildren<Signal>(true).Where(s => !s.IsInput))
                Console.WriteLine($"  {signal.name} = {signal.GetValue()} (connected {signal.Status.Connected})");
            // After the component is destroyed and one step has run, the printout shows the
            // connection flag and the instances that remain.
            UnityEngine.Object.Destroy(rf);
            Host.Step();
            Console.WriteLine($"closed: connected {rf.IsConnected}, instances now: {string.Join(", ", SharedMemory.EnumerateInstances())}");
        }
    }
}

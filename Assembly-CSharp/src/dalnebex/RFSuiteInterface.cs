using NaughtyAttributes;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using dalnebex;
using System.Runtime.InteropServices;
using System.Threading;
using RENSAVIK.IndustrialConnector.ShM;


namespace dalnebex
{
    /// <summary>
    /// Component that mirrors imported symbol-table signals into a named shared memory block;
    /// inputs are written and outputs read back on every physics step while connected.
    /// </summary>
    public class RFSuiteInterface : InterfaceSHMBaseClass
    {
        public string SHMName;
        public string ImportSymbolTable;
        public List<string> RegExNotImportSymbolNames;

        [ReadOnly] public int SHMSize;  //Total Size of Shared Memory in Byte
        [ReadOnly] public string Status;

        [ReadOnly] public int NumInputs;
        [ReadOnly] public int NumOutputs;

        bool reconnecting;

        private IShMInstance sharedmemory;

        /// <summary>
        /// Runs once per FixedUpdate under the shared memory lock, so each pass writes all inputs
        /// and reads all outputs as one consistent exchange.
        /// </summary>
        private void UpdateSignals()
        {
            using (sharedmemory.Lock())
            {
                // One four byte scratch buffer serves every signal; four bytes is the widest type
                // handled (int32 and float).
                Span<byte> bytes = stackalloc byte[4];

                foreach (var signal in InterfaceSignals)
                {
                    switch (signal.Direction)
                    {

                        case InterfaceSignal.DIRECTION.IN:
                            switch (signal.OriginDataType)
                            {
                                case "bool":
                                    {
                                        var bitsvalue = 0;
                                        if (((PLCInputBool)signal.Signal).Value)
                                            bitsvalue = 1;
                                        var bitpos = 1 << signal.Bit;
                                        // Writes through a mask so only this signal's bit changes
                                        // and other booleans sharing the byte are kept. For Bit 3
                                        // and a true value the data is 0x08 and the mask 0x08.
                                        sharedmemory.Write((byte)(bitsvalue << signal.Bit), (byte)bitpos, signal.Mempos);
                                    }
                                    break;

                                case "float":
                                    {
                                        var plcsignal = (PLCInputFloat)signal.Signal;
                                        float value = plcsignal.Value;
                                        // Native byte order is used, so both sides of the shared
                                        // memory must agree on endianness.
                                        MemoryMarshal.Write(bytes, ref value);
                                        sharedmemory.Write(bytes, signal.Mempos);
                                    }
                                    break;

                                case "int8":
                                    {
                                        var plcsignal = (PLCInputInt)signal.Signal;
                                        // Only the low byte is kept, so values outside 0..255
                                        // wrap, e.g. 300 becomes 44.
                                        byte value = (byte)plcsignal.Value;
                                        // Only the one byte is written, so the bytes after Mempos
                                        // keep what other signals or RF Suite put there.
                                        MemoryMarshal.Write(bytes, ref value);
                                        sharedmemory.Write(bytes.Slice(0, 1), signal.Mempos);
                                    }
                                    break;

                                case "int16":
                                    {
                                        var plcsignal = (PLCInputInt)signal.Signal;
                                        // Narrowing cast: values outside the short range wrap
                                        // rather than clamp.
                                        short value = (short)plcsignal.Value;
                                        // As with int8, only the value's own two bytes are written.
                                        MemoryMarshal.Write(bytes, ref value);
                                        sharedmemory.Write(bytes.Slice(0, 2), signal.Mempos);
                                    }
                                    break;

                                case "int32":
                                    {
                                        var plcsignal = (PLCInputInt)signal.Signal;
                                        int value = plcsignal.Value;
                                        MemoryMarshal.Write(bytes, ref value);
                                        sharedmemory.Write(bytes, signal.Mempos);
                                    }
                                    break;


                                default:
                                    // The import accepts only these five datatype texts.
                                    throw new NotImplementedException();

                            }
                            break;

                        case InterfaceSignal.DIRECTION.OUT:
                            switch (signal.OriginDataType)
                            {
                                case "bool":
                                    {
                                        // Only one byte is read for a bool, the byte that holds
                                        // this signal's bit.
                                        sharedmemory.Read(bytes.Slice(0, 1), signal.Mempos);
                                        var plcsignal = (PLCOutputBool)signal.Signal;
                                        // Shift binds tighter than &, so this tests bit Bit of the
                                        // byte.
                                        var value = (bytes[0] >> signal.Bit & 1) != 0;
                                        plcsignal.Value = value;
                                        plcsignal.Status.Connected = IsConnected;
                                    }
                                    break;

                                case "float":
                                    {
                                        sharedmemory.Read(bytes, signal.Mempos);
                                        var plcsignal = (PLCOutputFloat)signal.Signal;
                                        plcsignal.Value = MemoryMarshal.Read<float>(bytes);
                                        plcsignal.Status.Connected = IsConnected;
                                    }
                                    break;

                                case "int8":
                                    {
                                        // Four bytes are read even for int8; only the first is
                                        // used. This relies on SHMSize leaving four bytes after
                                        // every Mempos.
                                        sharedmemory.Read(bytes, signal.Mempos);
                                        var plcsignal = (PLCOutputInt)signal.Signal;
                                        // int8 outputs are read as unsigned, 0..255, even though
                                        // inputs are also cast through byte.
                                        plcsignal.Value = MemoryMarshal.Read<byte>(bytes);
                                        plcsignal.Status.Connected = IsConnected;
                                    }
                                    break;

                                case "int16":
                                    {
                                        sharedmemory.Read(bytes, signal.Mempos);
                                        var plcsignal = (PLCOutputInt)signal.Signal;
                                        // int16 outputs are read signed, so 0xFFFF becomes -1.
                                        plcsignal.Value = MemoryMarshal.Read<short>(bytes);
                                        plcsignal.Status.Connected = IsConnected;
                                    }
                                    break;

                                case "int32":
                                    {
                                        sharedmemory.Read(bytes, signal.Mempos);
                                        var plcsignal = (PLCOutputInt)signal.Signal;
                                        plcsignal.Value = MemoryMarshal.Read<int>(bytes);
                                        plcsignal.Status.Connected = IsConnected;
                                    }
                                    break;

                                default:
                                    throw new NotImplementedException();

                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Recomputes byte and bit addresses from SymbolName and sizes the memory so the last
        /// address plus four bytes fits.
        /// </summary>
        private void InitSignals()
        {
            SHMSize = 0;

            UpdateInterfaceSignals(ref NumInputs, ref NumOutputs);

            foreach (var signal in InterfaceSignals)
            {
                signal.Mempos = GetByteOffset(signal.SymbolName);
                // Every signal reserves four bytes whatever its type, because UpdateSignals reads
                // the full four byte buffer for int and float outputs. A bool at byte 10 therefore makes SHMSize at
                // least 14.
                if (signal.Mempos + 4 > SHMSize)  //Size in Byte 4 for int and floats
                    SHMSize = signal.Mempos + 4;

                if (signal.Type == InterfaceSignal.TYPE.BOOLEAN)
                {
                    signal.Bit = GetBitOffset(signal.SymbolName);
                }

            }

        }

        public override void OpenInterface()
        {

            // Signals are initialised before the name check so SHMSize and addresses are current
            // even when no memory is opened.
            InitSignals();

            if (SHMName == "")
            {
                Debug.LogError("RFSuite Sharedmemory Interface - no Shared Memory name defined");
                return;
            }


            try
            {
                // Failure is only logged; the interface then stays disconnected and FixedUpdate
                // skips all exchange.
                sharedmemory = SharedMemory.Create(SHMName, SHMSize);
                Debug.Log("RFSuite Sharedmemory Interface - Shared Memory " + SHMName + " created with size " + SHMSize);
                OnConnected();
            }
            catch (Exception e)
            {
                Debug.LogError("Error in creating RFSuite Sharedmemory Interface " + e.Message);
            }

        }


        /// <summary>
        /// Parses a tab-separated table whose first line names the columns; quotes are stripped
        /// before splitting. Column order may vary because indices are taken from the header.
        /// </summary>
        public void ReadSignalFile()
        {
            var drivenSignals = new List<string>();
            int driverSignalCounter = -1;

            var symbols = new List<string>();
            int symbolCounter = -1;

            var addresses = new List<string>();
            int addressCounter = -1;

            var datatypes = new List<string>();
            int datatypeCounter = -1;

            var comments = new List<string>();
            int commentCounter = -1;

            try
            {
                using (StreamReader sr = new StreamReader(ImportSymbolTable))
                {
                    string line;
                    bool firstline = true;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] words = line.Replace("\"", string.Empty).Split("\t");
                        if (firstline)
                        {
                            // find the key words for the signals
                            for (int i = 0; i < words.Length; i++)
                            {
                                if (words[i] == "Driver Signal")
                                    driverSignalCounter = i;
                                
                                if (words[i] == "Symbol")
                                    symbolCounter = i;
                                
                                if (words[i] == "Address")
                                    addressCounter = i;
                                
                                if (words[i] == "Datatype")
                                    datatypeCounter = i;
                                
                                if (words[i] == "Comment")
                                    commentCounter = i;
                            }

                            firstline = false;
                        }
                        else
                        {
                            // The format error is only logged; a missing column then leaves its
                            // index at -1 and the indexing below throws, ending the read through
                            // the catch.
                            if (driverSignalCounter == -1 || symbolCounter == -1 || addressCounter == -1 || datatypeCounter == -1 || commentCounter == -1)
                                Debug.LogError("RFSuite symbol table is not in the required format. Please check the documentation for the correct format");
                            // Read in all signals
                            drivenSignals.Add(words[driverSignalCounter]);
                            symbols.Add(words[symbolCounter]);
                            addresses.Add(words[addressCounter]);
                            datatypes.Add(words[datatypeCounter]);
                            comments.Add(words[commentCounter]);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                base.Error("Error in reading symbol table " + e.ToString());
            }


            // Signals read before a file error are still imported. The line number in the messages
            // counts data rows from zero, not file lines.
            for (int i = 0; i < drivenSignals.Count; i++)
            {
                // If the attribute is NotImportSymbolName is set, don't import the symbol
                InterfaceSignal.DIRECTION direction = GetDirection(addresses[i]);
                if (direction == InterfaceSignal.DIRECTION.NONE)
                {
                    base.Error(String.Format("RFSuite symbol table - Error in reading symbol table, Direction in line {0} unknown", i));
                    continue;
                }

                InterfaceSignal.TYPE type = GetDataType(datatypes[i]);
                if (type == InterfaceSignal.TYPE.UNKNOWN)
                {
                    base.Error(String.Format("RFSuite symbol table - Error in reading symbol table, Datatype in line {0} unknown", i));
                    continue;
                }
                string symbol = symbols[i];
                bool excludesymbol = false;
                foreach (var regex in RegExNotImportSymbolNames)
                {
                    if (new Regex(regex).IsMatch(symbol))
                        excludesymbol = true;
                }
                if (!excludesymbol)
                {
                    var name = drivenSignals[i];

                    // GetDirection never returns INOUT, so this conversion only matters if it is
                    // extended.
                    if (direction == InterfaceSignal.DIRECTION.INOUT)
                        direction = InterfaceSignal.DIRECTION.OUT;

                    var isg = new InterfaceSignal(symbol, direction, type);

                    isg.SymbolName = symbol;
                    isg.Name = name;
                    isg.OriginDataType = datatypes[i];
                    isg.Comment = comments[i];
                    // The address here is parsed from the Driver Signal column, while InitSignals
                    // later recomputes it from SymbolName; the two columns must hold the same
                    // numbers or the values diverge on open.
                    isg.Mempos = GetByteOffset(name);
                    if (isg.Type == InterfaceSignal.TYPE.BOOLEAN)
                        isg.Bit = GetBitOffset(name);
                    AddSignal(isg);
                }
            }

        }


        /// <summary>
        /// Address containing XE is an input, XA an output; XE is tested first, so text containing
        /// both counts as input.
        /// </summary>
        private InterfaceSignal.DIRECTION GetDirection(string address)
        {
            if (address.Contains("XE"))
                return InterfaceSignal.DIRECTION.IN;
            if (address.Contains("XA"))
                return InterfaceSignal.DIRECTION.OUT;
            return InterfaceSignal.DIRECTION.NONE;
        }

        /// <summary>
        /// Only the exact datatype texts that UpdateSignals exchanges are accepted.
        /// </summary>
        private InterfaceSignal.TYPE GetDataType(string datatype)
        {
            if (datatype == "bool")
                return InterfaceSignal.TYPE.BOOLEAN;
            if (datatype == "int8")
                return InterfaceSignal.TYPE.DOUBLE;
            if (datatype == "int16")
                return InterfaceSignal.TYPE.DOUBLE;
            if (datatype == "int32")
                return InterfaceSignal.TYPE.DOUBLE;
            if (datatype == "float")
                return InterfaceSignal.TYPE.FLOAT;
            return InterfaceSignal.TYPE.UNKNOWN;
        }
        
        private byte GetBitOffset(string symbol)
        {
            return (byte)GetNumberAfterPoint(symbol);
        }

        private int GetByteOffset(string symbol)
        {
            return GetFirstNum(symbol);
        } 
       
        /// <summary>
        /// Takes the first digits after the first point, e.g. "12.5" gives 5; without a point the
        /// bit is 0.
        /// </summary>
        private int GetNumberAfterPoint(string str)
        {
            var point = str.IndexOf('.');
            if (point != -1)
            {
                return GetFirstNum(str, point);
            }
            return 0;
        }

        /// <summary>
        /// Returns the first run of digits from start, e.g. "XE 12.5" gives 12. A string with no
        /// digits leaves num empty, Convert throws, and the error is logged and rethrown.
        /// </summary>
        static int GetFirstNum(string str, int start = 0)
        {
            var num = "";
            for (int i = start; i < str.Length; i++)
            {
                if (Char.IsDigit(str[i]))
                {
                    num += str[i];
                }
                else if (num.Length > 0)
                {
                    break;
                }
            }
            try
            {
                return Convert.ToInt32(num);
            }
            catch (Exception e)
            {
                Debug.LogError("Error in Format" + str + " " + e.ToString());
                throw;
            }
        }

        [Button("Select symbol table")]
        private void SelectSymbolTable()
        {
#if UNITY_EDITOR
            ImportSymbolTable = UnityEditor.EditorUtility.OpenFilePanel("Select symbol table", "", "txt");
#endif
        }

        [Button("Import symbol table")]
        private void ButtonReadSignalFile()
        {
            ReadSignalFile();
        }

        void Start()
        {
            OpenInterface();
        }

        void OnDestroy()
        {
            CloseInterface();
        }

        void FixedUpdate()
        {
            // No exchange happens until OnConnected has run in OpenInterface.
            if (IsConnected) UpdateSignals();
        }


        public override void CloseInterface()
        {
            // Safe to call when opening failed, as the memory may still be null.
            sharedmemory?.Dispose();
            sharedmemory = null;
            OnDisconnected();
            Debug.Log("RFSuite Sharedmemory Interface - Shared Memory " + SHMName + " closed");
        }

    }
}

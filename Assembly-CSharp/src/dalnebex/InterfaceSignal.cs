using System;

namespace dalnebex
{
    /// <summary>
    /// One signal of an interface as its symbol table describes it, with the Signal component
    /// that holds its value.
    /// </summary>
    [Serializable]
    public class InterfaceSignal
    {
        public enum DIRECTION
        {
            NONE,
            IN,
            OUT,
            INOUT
        }

        public enum TYPE
        {
            UNKNOWN,
            BOOLEAN,
            DOUBLE,
            FLOAT
        }

        public string Name;
        public string SymbolName;
        public string OriginDataType;
        public string Comment;
        public DIRECTION Direction;
        public TYPE Type;
        public int Mempos;
        public int Bit;
        [NonSerialized]
        public Signal Signal;

        public InterfaceSignal(string name, DIRECTION direction, TYPE type)
        {
            Name = name;
            SymbolName = name;
            Direction = direction;
            Type = type;
        }
    }
}

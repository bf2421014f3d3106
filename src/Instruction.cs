namespace Chip8Compiler
{
    enum Register
    {
        V,
        Value,
        PC,
        I,
        Sound,
        Delay,
        None
    }

    /// <summary>
    /// One two-byte machine word, held as four hex characters in RawData.
    /// </summary>
    class Instruction
    {
        public string Instr { get; set; }
        /// <summary>
        /// Index of the source line that produced this entry, for Compile's error message.
        /// </summary>
        public int Line { get; set; }
        public char[] RawData
        {
            get { return _rawData; }
            set { _rawData = value; }
        }
        public void SetRawData(int i, char val)
        {
            _rawData[i] = val;
        }
        /// <summary>
        /// Stays false while a label operand is unknown, so the second pass in Compile knows to
        /// encode this entry again.
        /// </summary>
        public bool InstrOK { get; set; } = false;
        /// <summary>
        /// Value and Access hold one slot per operand, up to three operands, in source order.
        /// </summary>
        public int[] Value = new int[3];
        public Register[] Access = new Register[3];
        public char[] _rawData = new char[4];
    }
}

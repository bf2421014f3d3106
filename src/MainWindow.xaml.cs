/*
 * Assembles CHIP-8 source typed in the editor into a binary file and a hex listing. The build
 * command takes the editor lines, Preprocess puts a jump to main and any leading include files in
 * front, and Compile feeds each line to BuildInstruction. BuildInstruction records labels in
 * _jumpTable and appends one two-byte Instruction per statement. Statements that name a label not
 * yet seen stay unfinished and are rebuilt in a second pass once every label is known. The shared
 * fields are reset at the start of each Compile, and SaveToCH8 writes the finished _instructions
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;

namespace Chip8Compiler
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Encoded entries in program order; each one is two bytes, so an entry's index times two
        /// plus 0x200 is its address.
        /// </summary>
        List<Instruction> _instructions = new List<Instruction>();
        /// <summary>
        /// Label name to absolute address, filled during the first pass; Dictionary.Add throws on a
        /// label defined twice, and Compile reports that as an error at that line.
        /// </summary>
        Dictionary<string, int> _jumpTable = new Dictionary<string, int>();
        /// <summary>
        /// Byte offset from 0x200 of the next entry; it grows by two per appended entry, so a label
        /// gets the address of the entry that follows it.
        /// </summary>
        int _memoryLocation = 0;
        /// <summary>
        /// Index into the preprocessed program of the line being built, used by Compile's error
        /// message; Compile sets it to 0 before every build.
        /// </summary>
        int _currentLine = 1;


        public MainWindow()
        {
            InitializeComponent();

            var customDictionaries = SpellCheck.GetCustomDictionaries(tbxEditor);
            // Words in the instruction lexicon from the application package are added to the
            // editor's spell-check dictionary, so the editor does not flag them.
            customDictionaries.Add(new Uri("pack://application:,,,/Chip8Compiler;component/instructions.lex"));
        }

        #region Editor Events

        private void RichTextBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DrawLineNumbers();
        }

        #endregion

        /// <summary>
        /// Fills the gutter label with the fixed numbers 0 to 39, one per line, rebuilt from
        /// scratch on each call.
        /// </summary>
        private void DrawLineNumbers()
        {
            labelLineNumbers.Content = string.Empty;
            for (int i = 0; i < 40; i++)
            {
                labelLineNumbers.Content += i.ToString() + Environment.NewLine;
            }
        }

        /// <summary>
        /// Builds the line array that Compile reads: a leading JUMP main, then the text of each
        /// include file, then the editor lines. Only include lines at the very top are expanded. A
        /// missing include file shows a message and returns null, and the caller then skips
        /// compiling. The caller's list is consumed as includes are read.
        /// </summary>
        string[] Preprocess(List<string> inProgram)
        {
            var program = new List<string>();
            // This becomes the first entry at 0x200, so execution goes to the label main wherever
            // it lies after the included code; without a main label the build fails with a
            // missing-label error.
            program.Add("JUMP main");
            while(inProgram.Count > 0 && inProgram[0].StartsWith("<include>"))
            {
                // Cuts the prefix plus one space, so "<include> sprites" gives "sprites", which
                // becomes sprites.c8asm; a relative name is looked up from the current directory.
                string fileName = inProgram[0].Substring("<include> ".Length);
                if (!System.IO.Path.HasExtension(fileName))
                    fileName += ".c8asm";

                var fileinfo = new FileInfo(fileName);
                if(!fileinfo.Exists)
                {
                    MessageBox.Show($"Include file \"{fileName}\" not found !");
                    return null;
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    // The split drops blank lines, so included lines arrive without empty entries,
                    // like the editor lines.
                    program.AddRange(sr.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                }

                // Removes the include line just read, so the loop moves on to the next line.
                inProgram.RemoveAt(0);
            }
            program.AddRange(inProgram);
            return program.ToArray();
        }

        /// <summary>
        /// Assembles in two passes, writes the binary and shows the hex listing. Any exception,
        /// whether a parse error, a missing label, a duplicate label or a file error, ends in one
        /// message box that names the line being processed.
        /// </summary>
        void Compile(string[] program)
        {
            // Clears every piece of shared state, so a new build starts at 0x200 with no labels
            // left over from the last one.
            _instructions.Clear();
            _jumpTable.Clear();
            _memoryLocation = 0;
            _currentLine = 0;

            string hex = string.Empty;

            try
            {

                foreach (var p in program)
                {
                    // The counter advances for skipped comment lines too, so it always equals the
                    // index into program.
                    if (!p.StartsWith("//")) BuildInstruction(p);

                    _currentLine++;
                }


                // Second pass: by now every label is in the jump table, so unfinished entries are
                // encoded again in place. The source line of each entry is kept for the error
                // message.
                for (int i = 0; i < _instructions.Count; i++)
                {
                    _currentLine = _instructions[i].Line;
                    // Only entries left unfinished are rebuilt. Because the entry itself is passed
                    // in, nothing is appended and _memoryLocation does not move, so addresses
                    // assigned in the first pass stay valid.
                    if (!_instructions[i].InstrOK) BuildInstruction(_instructions[i].Instr, _instructions[i]);
                    // An entry still unfinished names a label that is never defined.
                    if (!_instructions[i].InstrOK) throw new ArgumentOutOfRangeException("Label not found !");

                    // Each entry is two bytes from 0x200, shown in hex, so entry 5 is shown as 20A.
                    hex += $"{i * 2 + 0x200:X} :\t{new string(_instructions[i].RawData)}\n";
                }

                // The binary goes to Build/program.ch8 under the current directory, so the folder
                // must exist before the write.
                if (!Directory.Exists("Build"))
                    Directory.CreateDirectory("Build");

                SaveToCH8();

                var hexOutput = new HEX_Output();
                hexOutput.tbxHexOutput.Text = hex;
                // The window is shown modally, so Compile returns only after the listing window is
                // closed.
                hexOutput.ShowDialog();
            }
            catch (Exception e)
            {
                // program[_currentLine] indexes the preprocessed array, so index 0 is the added
                // JUMP main and lines from include files come before the editor lines.
                MessageBox.Show($"Error at line {_currentLine}{Environment.NewLine}{program[_currentLine]}{Environment.NewLine}{e.ToString()}");
            }
        }

        /// <summary>
        /// Writes each entry as one 16-bit word to Build/program.ch8, replacing any earlier file.
        /// </summary>
        void SaveToCH8()
        {
            var file = new FileInfo(@"Build/program.ch8");

            var fileStream = file.Open(FileMode.Create, FileAccess.Write);

            using (var stream = new BinaryWriter(fileStream))
            {
                foreach (var i in _instructions)
                {
                    // BinaryWriter writes a short little-endian, so the two bytes are swapped
                    // before parsing: 12AB is parsed as AB12 and lands in the file as 12 then AB,
                    // the big-endian order CHIP-8 uses; the cast to short keeps the low 16 bits.
                    Helpers.HexToInt(i._rawData[2].ToString() + i._rawData[3].ToString() + i._rawData[0].ToString() + i._rawData[1].ToString(), out var shrt);
                    stream.Write((short)shrt);
                }
            }
        }

        string[] StringArrayFromRichTextBox(RichTextBox rtb)
        {
            TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            // Empty lines are dropped, so after any blank line the editor's line numbers and the
            // indices in this array differ.
            return textRange.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        #region Parsers
        /// <summary>
        /// Encodes 1NNN from a number or a label. A label not yet in the jump table leaves InstrOK
        /// false and stores the whole line in Instr for the second pass. CALL and JUMP_OFFSET call
        /// this too and then replace the first digit.
        /// </summary>
        void JUMP(string[] instrSplit, Instruction i, string line)
        {
            int val = 0;

            if (!Helpers.ParseNumber(instrSplit[1], out val))
            {
                if (_jumpTable.ContainsKey(instrSplit[1]))
                {
                    val = _jumpTable[instrSplit[1]];
                    i.InstrOK = true;
                }
                else i.Instr = line;
            }
            else i.InstrOK = true;

            if (i.InstrOK)
            {
                var hex = Helpers.IntToHex(val);
                // The first of the four padded digits is dropped, so only twelve bits form the
                // address: a label at 0x20A gives 120A.
                i._rawData = new char[4] { '1', hex[1], hex[2], hex[3] };
            }
        }

        /// <summary>
        /// Fills the operand nibbles shared by 3XNN and 5XY0 and returns true when the second
        /// operand is a register; the caller sets the first digit. The first operand must be a #
        /// register and the second a number or a register, otherwise this throws.
        /// </summary>
        bool SKIP(string[] instrSplit, Instruction i)
        {
            int reg = 0;
            int val = 0;
            bool regVal = false;
            if (Helpers.IsRegister(instrSplit[1], out reg))
            {
                if (!Helpers.ParseNumber(instrSplit[2], out val))
                    if (Helpers.IsRegister(instrSplit[2], out val))
                        regVal = true;
                    else throw new ArgumentOutOfRangeException("Argument for SKIP invalid !");

                if (regVal)
                    i._rawData = new char[4] { '0', Helpers.IntToHex(reg)[3], Helpers.IntToHex(val)[3], '0' };
                else
                {
                    var val2 = Helpers.IntToHex(val).ToCharArray();
                    // Only the low byte of the value is kept, so 0x1FF gives FF.
                    i._rawData = new char[4] { '0', Helpers.IntToHex(reg)[3], val2[2], val2[3] };
                }

                i.InstrOK = true;
            }
            else throw new ArgumentOutOfRangeException("Argument 'VX' for SKIP invalid !");

            return regVal;
        }

        void SET(string[] instrSplit, Instruction instr)
        {
            ParseLine(instrSplit, instr);
            if (instr.Access[0] == Register.V)
            {
                if (instr.Access[1] == Register.Delay)
                {
                    instr._rawData = new char[4] { 'F', '0', '0', '7' };
                }
                else if (instr.Access[1] == Register.V)
                {
                    // Two registers give the 8XY0 layout: SET #1 #2 ends as 8120 once the caller
                    // writes the 8.
                    instr._rawData[2] = Helpers.ToHexSingle(instr.Value[1]);
                    instr._rawData[3] = '0';
                }
                else
                {
                    var val = Helpers.IntToHex(instr.Value[1]).ToCharArray();
                    // Keeps the low byte of the value: SET #0 0x1F ends as 601F.
                    instr._rawData = new char[4] { '0', '0', val[2], val[3] };
                }

                // This runs after all three VX branches, so each of them gets its X digit here.
                instr._rawData[1] = Helpers.ToHexSingle(instr.Value[0]);
                instr.InstrOK = true;
            }
            else if (instr.Access[0] == Register.I)
            {
                var val = Helpers.IntToHex(instr.Value[1]).ToCharArray();
                // Keeps the low twelve bits. For an unknown label, ParseLine leaves Access[1] as
                // None and Value[1] as a stale value, so the entry waits for the second pass.
                instr._rawData = new char[4] { 'A', val[1], val[2], val[3] };

                // The entry is finished when the operand is not a label, or when it is a label
                // already in the table.
                if (instr.Access[1] != Register.None || _jumpTable.ContainsKey(instrSplit[2])) instr.InstrOK = true;
            }
            else if (instr.Access[0] == Register.Delay || instr.Access[0] == Register.Sound)
            {
                // FX15 sets the delay timer and FX18 the sound timer from VX.
                instr._rawData = new char[4] { 'F', '\0', '1', instr.Access[0] == Register.Delay ? '5' : '8' };
                // The source register comes from the second operand: SET #delay #4 gives F415.
                instr._rawData[1] = Helpers.ToHexSingle(instr.Value[1]);
                instr.InstrOK = true;
            }
        }

        void ADD(string[] instrSplit, Instruction instr)
        {
            ParseLine(instrSplit, instr);
            if (instr.Access[0] == Register.V)
            {
                if (instr.Access[1] == Register.Value)
                {
                    var val = Helpers.IntToHex(instr.Value[1]).ToCharArray();
                    // ADD #2 5 gives 7205; only the low byte of the value is kept.
                    instr._rawData = new char[4] { '7', Helpers.ToHexSingle(instr.Value[0]), val[2], val[3] };
                }
                else if (instr.Access[1] == Register.V)
                {
                    // ADD #2 #3 gives 8234; SKIP_NOT and the carry, shift and subtract mnemonics
                    // rewrite its first or last digit.
                    instr._rawData = new char[4] { '8', Helpers.ToHexSingle(instr.Value[0]), Helpers.ToHexSingle(instr.Value[1]), '4' };
                }
                else throw new ArgumentOutOfRangeException("Argument invalid !");
            }
            else if (instr.Access[0] == Register.I)
            {
                if (instr.Access[1] == Register.V)
                {
                    instr._rawData = new char[4] { 'F', '\0', '1', 'E' };
                    instr._rawData[1] = Helpers.ToHexSingle(instr.Value[1]);
                }
                else throw new ArgumentOutOfRangeException("Argument invalid !");
            }

            // Each path that did not throw ends here, so an entry built through ADD is finished in
            // the first pass.
            instr.InstrOK = true;
        }

        void DRAW(string[] instrSplit, Instruction instr)
        {
            ParseLine(instrSplit, instr);
            // Operands must be register, register, number in that order; DRAW #0 #1 5 gives D015.
            if (instr.Access[0] != Register.V || instr.Access[1] != Register.V || instr.Access[2] != Register.Value)
                throw new ArgumentOutOfRangeException("Argument invalid !");

            instr._rawData = new char[4] { 'D', Helpers.ToHexSingle(instr.Value[0]), Helpers.ToHexSingle(instr.Value[1]), Helpers.ToHexSingle(instr.Value[2]) };
            instr.InstrOK = true;
        }

        void SKIP_KEY(string[] instrSplit, Instruction instr, bool down)
        {
            ParseLine(instrSplit, instr);
            if (instr.Access[0] != Register.V)
                throw new ArgumentOutOfRangeException("Argument invalid !");

            // EX9E when down is true, EXA1 otherwise; WAIT_KEY, SET_CHAR and the memory mnemonics
            // keep only the X digit from this.
            instr._rawData = new char[4] { 'E', Helpers.ToHexSingle(instr.Value[0]), down ? '9' : 'A', down ? 'E' : '1' };
            instr.InstrOK = true;
        }

        #endregion Parsers

        /// <summary>
        /// Emits a text literal as data entries with two characters per 16-bit word. A terminating
        /// zero is added, then one more zero when the length is odd. Only the low byte of each
        /// character is kept.
        /// </summary>
        void ParseString(string s)
        {
            s += '\0';
            if ((s.Length % 2) == 1)
                s += '\0';

            for (int i = 0; i < s.Length; i += 2)
            {
                var ins = new Instruction { Line = _currentLine };
                ins._rawData = Helpers.ShortToHex((short)((s[i] << 8) | (byte)s[i + 1])).ToCharArray();
                ins.InstrOK = true;
                _instructions.Add(ins);
                _memoryLocation += 2;
            }
        }

        /// <summary>
        /// Sorts each operand after the mnemonic into Access and Value at index minus one. It
        /// checks #delay, #sound and #i first, then # registers, then numbers, and treats anything
        /// else as a label. Slots past the operand count keep their earlier contents, which for a
        /// new entry means Register.V and 0.
        /// </summary>
        void ParseLine(string[] instrSplit, Instruction instr)
        {
            // A bare mnemonic leaves Access and Value untouched.
            if (instrSplit.Length == 1) return;

            int val = 0;

            for (int i = 1; i < instrSplit.Length; i++)
            {
                if (instrSplit[i] == "#delay") instr.Access[i - 1] = Register.Delay;
                else if (instrSplit[i] == "#sound") instr.Access[i - 1] = Register.Sound;
                else if (instrSplit[i] == "#i") instr.Access[i - 1] = Register.I;
                else if (Helpers.IsRegister(instrSplit[i], out val)) instr.Access[i - 1] = Register.V;
                else if (Helpers.ParseNumber(instrSplit[i], out val)) instr.Access[i - 1] = Register.Value;
                else
                {
                    instr.Access[i - 1] = Register.None;

                    // The label is looked up as the first operand, then as the second, whichever
                    // slot is being parsed. When neither is known, the three-word line is stored
                    // in Instr for the second pass, and val keeps whatever the previous operand
                    // set.
                    if (_jumpTable.ContainsKey(instrSplit[1])) val = _jumpTable[instrSplit[1]];
                    else if (instrSplit.Length > 2 && _jumpTable.ContainsKey(instrSplit[2])) val = _jumpTable[instrSplit[2]];
                    else instr.Instr = $"{instrSplit[0]} {instrSplit[1]} {instrSplit[2]}";
                }

                instr.Value[i - 1] = val;
            }
        }

        /// <summary>
        /// Encodes one source line. A label records its address; any other line fills an
        /// Instruction. When copyInstr is null the entry is new and is appended; when copyInstr is
        /// given, that entry is re-encoded in place. An unknown mnemonic still gets an entry that
        /// stays unfinished, so Compile reports it in the second pass.
        /// </summary>
        void BuildInstruction(string line, Instruction copyInstr = null)
        {
            // A line of only spaces, commas or tabs splits to nothing, and reading its first word
            // throws, so Compile reports that line.
            string[] instrSplit = line.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            // Catches comments after leading whitespace, which the StartsWith check in Compile
            // does not see.
            if (instrSplit[0].StartsWith("//")) return;

            if (instrSplit[0].EndsWith(":"))
                _jumpTable.Add(instrSplit[0].Substring(0, instrSplit[0].Length - 1), _memoryLocation + 0x200);
            else
            {
                Instruction i = copyInstr == null ? new Instruction { Line = _currentLine } : copyInstr;

                switch (instrSplit[0])
                {
                    case "CLEAR_SCREEN":
                        i._rawData = new char[4] { '0', '0', 'E', '0' };
                        i.InstrOK = true;
                        break;
                    case "RETURN":
                        i._rawData = new char[4] { '0', '0', 'E', 'E' };
                        i.InstrOK = true;
                        break;

                    //Jumps
                    case "JUMP":
                        JUMP(instrSplit, i, line);
                        break;

                    case "JUMP_OFFSET":
                        JUMP(instrSplit, i, line);
                        // B replaces JUMP's leading 1. This line also runs in the second pass, so
                        // an unresolved label still ends as BNNN.
                        i._rawData[0] = 'B';
                        break;

                    //Data
                    case "DATA":
                        if (instrSplit[1].StartsWith("'"))
                        {
                            // Only the first word after DATA is used, because the line was split
                            // on spaces and commas. DATA 'hi gives 4849 then 0000. Returning skips
                            // the append below, because ParseString adds its own entries.
                            ParseString(instrSplit[1].Substring(1).ToUpper());
                            return;
                        }
                        // The first four characters are copied as written, so DATA 00FF gives
                        // 00FF; an operand shorter than four characters throws.
                        i._rawData = instrSplit[1].Substring(0, 4).ToCharArray();
                        i.InstrOK = true;
                        break;

                    //Functions
                    case "CALL":
                        JUMP(instrSplit, i, line);
                        // 2NNN, resolved like JUMP, including in the second pass.
                        i._rawData[0] = '2';
                        break;

                    //***** OPERATIONS *****//
                    //Checks
                    case "SKIP":
                        //SKIP EQUALS
                        bool regVal = SKIP(instrSplit, i);
                        // 5XY0 when both operands are registers, 3XNN when the second is a number.
                        i._rawData[0] = regVal ? '5' : '3';
                        break;
                    case "SKIP_NOT":
                        //SKIP NOT EQUALS
                        ADD(instrSplit, i);
                        // ADD checks the operands: its 8XY4 register form becomes 9XY0, and its
                        // 7XNN value form becomes 4XNN.
                        if (i.Access[1] == Register.V)
                        {
                            i._rawData[0] = '9';
                            i._rawData[3] = '0';
                        }
                        else i._rawData[0] = '4';
                        break;

                    //Assignations
                    case "SET":
                        SET(instrSplit, i);
                        // Timer writes are tested first because their Access[1] is a register and
                        // would otherwise take the 8XY0 branch.
                        if (i.Access[0] == Register.Delay || i.Access[0] == Register.Sound) i._rawData[0] = 'F';
                        else if (i.Access[1] == Register.V)
                        {
                            i._rawData[0] = '8';
                        }
                        else if (i.Access[1] == Register.Delay) i._rawData[0] = 'F';
                        else if (i.Access[0] == Register.I) i._rawData[0] = 'A';
                        else i._rawData[0] = '6';
                        break;
                    case "ADD":
                        ADD(instrSplit, i);
                        break;
                    case "SET_OR":
                        SET(instrSplit, i);
                        // SET leaves the 8XY0 layout for two registers, and here its last digit
                        // becomes 1; SET_AND and SET_XOR below do the same with 2 and 3.
                        if (i.Access[1] == Register.V)
                        {
                            i._rawData[0] = '8';
                            i._rawData[3] = '1';
                        }
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");

                        break;
                    case "SET_AND":
                        SET(instrSplit, i);
                        if (i.Access[1] == Register.V)
                        {
                            i._rawData[0] = '8';
                            i._rawData[3] = '2';
                        }
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");

                        break;
                    case "SET_XOR":
                        SET(instrSplit, i);
                        if (i.Access[1] == Register.V)
                        {
                            i._rawData[0] = '8';
                            i._rawData[3] = '3';
                        }
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "ADD_CARRY":
                        ADD(instrSplit, i);
                        // ADD already produced 8XY4, the carry add, so only the value form is
                        // refused.
                        if (i.Access[1] == Register.V) { }
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "SUB_CARRY":
                        ADD(instrSplit, i);
                        // Patches ADD's 8XY4 into 8XY5; SHIFT_RIGHT, SET_SUB and SHIFT_LEFT below
                        // do the same with 6, 7 and E.
                        if (i.Access[1] == Register.V)
                            i._rawData[3] = '5';
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "SHIFT_RIGHT":
                        ADD(instrSplit, i);
                        if (i.Access[1] == Register.V)
                            i._rawData[3] = '6';
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "SET_SUB":
                        ADD(instrSplit, i);
                        if (i.Access[1] == Register.V)
                            i._rawData[3] = '7';
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "SHIFT_LEFT":
                        ADD(instrSplit, i);
                        if (i.Access[1] == Register.V)
                            i._rawData[3] = 'E';
                        else
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "RAND":
                        // SKIP supplies the X digit and the low byte, so RAND #1 0x0F gives C10F;
                        // a register as the second operand is refused.
                        bool regVal2 = SKIP(instrSplit, i);
                        if (regVal2)
                            throw new ArgumentOutOfRangeException("Impossible instruction !");
                        i._rawData[0] = 'C';
                        break;
                    case "DRAW":
                        DRAW(instrSplit, i);
                        break;
                    case "SKIP_KEYDOWN":
                        SKIP_KEY(instrSplit, i, true);
                        break;
                    case "SKIP_KEYUP":
                        SKIP_KEY(instrSplit, i, false);
                        break;
                    case "WAIT_KEY":
                        SKIP_KEY(instrSplit, i, false);
                        // Only the X digit from SKIP_KEY survives: WAIT_KEY #3 gives F30A, and
                        // SET_CHAR #3 below gives F329.
                        i._rawData[0] = 'F';
                        i._rawData[2] = '0';
                        i._rawData[3] = 'A';
                        break;
                    case "SET_CHAR":
                        SKIP_KEY(instrSplit, i, false);
                        i._rawData[0] = 'F';
                        i._rawData[2] = '2';
                        i._rawData[3] = '9';
                        break;
                    case "BINARY":
                        {
                            // Packs two eight-character bit strings into one word, most
                            // significant bit first. Any character other than 0 counts as 1, so
                            // BINARY 11110000 00000001 gives F001; a shorter string throws.
                            int store = 0x0000;
                            for (int j = 1; j < 3; j++)
                            {
                                for (int k = 0; k < 8; k++)
                                {
                                    store = store << 1;
                                    if (instrSplit[j][k] != '0') store |= 1;
                                }
                            }
                            i._rawData = Helpers.IntToHex(store).ToCharArray();
                            i.InstrOK = true;
                        }
                        break;
                    case "LOAD_MEM":
                        SKIP_KEY(instrSplit, i, false);
                        if (i.Access[0] == Register.V)
                        {
                            // LOAD_MEM #5 gives F565, and STORE_MEM #5 below gives F555.
                            i._rawData[0] = 'F';
                            i._rawData[2] = '6';
                            i._rawData[3] = '5';
                        }
                        else throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    case "STORE_MEM":
                        SKIP_KEY(instrSplit, i, false);
                        if (i.Access[0] == Register.V)
                        {
                            i._rawData[0] = 'F';
                            i._rawData[2] = '5';
                            i._rawData[3] = '5';
                        }
                        else throw new ArgumentOutOfRangeException("Impossible instruction !");
                        break;
                    default:
                        break;
                }

                // Entries rebuilt in the second pass are already in the list and already counted
                // in _memoryLocation.
                if (copyInstr == null)
                {
                    _instructions.Add(i);
                    _memoryLocation += 2;
                }
            }
        }

        #region Menu Items

        /// <summary>
        /// Loads the chosen file into the editor as plain text, replacing its content, and shows
        /// the path as the window title.
        /// </summary>
        private void menuItemFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.Filter = "CHIP8 Assembly file | *.c8asm";
            if (dlg.ShowDialog() == true)
            {
                var filePath = new FileInfo(dlg.FileName);

                if (!filePath.Exists)
                {
                    MessageBox.Show("File not found !");
                    return;
                }

                TextRange tr = new TextRange(tbxEditor.Document.ContentStart, tbxEditor.Document.ContentEnd);
                using (FileStream fileStream = new FileStream(dlg.FileName, FileMode.OpenOrCreate))
                {
                    tr.Load(fileStream, DataFormats.Text);
                }

                this.Title = dlg.FileName;
            }
        }

        /// <summary>
        /// Writes the editor's plain text to the chosen file, replacing any earlier content; the
        /// title holds the last path and is offered as the default name.
        /// </summary>
        private void menuItemFileSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = this.Title;
            dlg.Filter = "CHIP8 Assembly file | *.c8asm";

            if (dlg.ShowDialog() == true)
            {
                var filePath = new FileInfo(dlg.FileName);
                var fileStream = filePath.Open(FileMode.Create, FileAccess.Write);
                using (StreamWriter sw = new StreamWriter(fileStream))
                {
                    sw.Write(new TextRange(tbxEditor.Document.ContentStart, tbxEditor.Document.ContentEnd).Text);
                }
            }

            this.Title = dlg.FileName;
        }

        private void menuItemBuildCompile_Click(object sender, RoutedEventArgs e)
        {
            // Runs the build in order: editor lines, then include expansion, then assembly; a
            // missing include stops the build before Compile.
            var listProgram = StringArrayFromRichTextBox(tbxEditor).ToList();
            var arrayProgram = Preprocess(listProgram);
            if (arrayProgram != null) Compile(arrayProgram);
        }

        #endregion Menu Items
    }
}

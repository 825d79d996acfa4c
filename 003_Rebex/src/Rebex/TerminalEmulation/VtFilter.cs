/*
 * Strips escape and control sequences from incoming terminal text, one character at a time, and
 * keeps the rest. Filter(char) drives a state machine over DecoderState: true means the character
 * is consumed, false means it is passed through. The state persists across calls, so a sequence
 * split between two input strings is still removed. Filter(string) collects the passed characters.
 * After each finished CSI sequence, its body stays cached until the next character arrives, so the
 * cursor properties can read what the sequence was.
 */
using System;
using System.Text;
using System.Globalization;

namespace Rebex.TerminalEmulation
{
    // filter for native xterm codes, all other codes are filtered off (catrional codes, telnet codes, etc.)
    internal class VtFilter
    {
        #region Control characters
        const char NUL_CHAR = '\x00';
        const char ENQ_CHAR = '\x05';

        const char BEL_CHAR = '\x07'; // causes console beep
        const char BS_CHAR = '\x08'; // backspace
        const char HT_CHAR = '\x09'; // horizontal tab
        const char LF_CHAR = '\x0A'; // line feed
        const char VT_CHAR = '\x0B'; // vertical tab
        const char FF_CHAR = '\x0C'; // form feed
        const char CR_CHAR = '\x0D'; // carriage return
        const char SO_CHAR = '\x0E'; // shift out
        const char SI_CHAR = '\x0F'; // shift in
        const char DC1_CHAR = '\x11'; // device control 1
        const char DC3_CHAR = '\x13'; // device control 3
        const char CAN_CHAR = '\x18'; // cancel
        const char SUB_CHAR = '\x1A'; // substitution
        const char ESC_CHAR = '\x1B'; // escape
        const char DEL_CHAR = '\x7F'; // delete char
        /// <summary>
        /// Each single-byte C1 code below is paired with the character that follows ESC in its
        /// two-character 7-bit form; for example, 0x9B and ESC [ both open a CSI sequence.
        /// </summary>
        const char CSI_CHAR = '\x9B'; // control sequence string
        const char CSI_CHAR2 = '['; // control sequence string
        const char OSC_CHAR = '\x9D'; // operating system command
        const char OSC_CHAR2 = ']'; // operating system command
        const char SS2_CHAR = '\x8E'; // single shift 2
        const char SS2_CHAR2 = 'N'; // single shift 2
        const char SS3_CHAR = '\x8F'; // single shift 3
        const char SS3_CHAR2 = 'O'; // single shift 3
        const char IND_CHAR = '\x84'; // index
        const char IND_CHAR2 = 'D'; // index
        const char NEL_CHAR = '\x85'; // next line
        const char NEL_CHAR2 = 'E'; // next line
        const char HTS_CHAR = '\x88'; // horizontal tabulation set
        const char HTS_CHAR2 = 'H'; // horizontal tabulation set
        const char RI_CHAR = '\x8D'; // reverse index
        const char RI_CHAR2 = 'M'; // reverse index
        const char DCS_CHAR = '\x90'; // device control string
        const char DCS_CHAR2 = 'P'; // device control string
        const char ST_CHAR = '\x9C'; // string terminator
        const char ST_CHAR2 = '\\'; // string terminator
        #endregion

        // true - xterm codes will be destroyed and other control codes will be keept,
        // false - control codes will be destroyed
        bool _displayControlCodes = false;

        // deffered clear, we must count with repeated up/down key events
        bool _clearCachedData = false;

        /// <summary>
        /// Parser position: plain data, just after ESC, inside a CSI, OSC or DCS body, or after an
        /// ESC seen within an OSC/DCS string.
        /// </summary>
        private enum DecoderState
        {
            Data,
            EscapeSeen,
            /// <summary>
            /// Reached after ESC plus an intermediate byte (0x20-0x2F); exactly one more character
            /// is consumed before returning to Data.
            /// </summary>
            OtherIntroducer,
            CSI,
            OSC,
            DCS,
            /// <summary>
            /// An ESC arrived inside an OSC or DCS string; a following '\' completes the string
            /// terminator.
            /// </summary>
            ST_Finish,
        }
        
        /// <summary>
        /// Data is the first member, so a new filter starts in Data without Reset.
        /// </summary>
        private DecoderState _state;

        // Cached CSI sequence
        private readonly StringBuilder _lastCsiSequence = new StringBuilder();

        // Temporary buffer to reduce allocations
        private readonly StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// Empties the cached CSI body; the cursor properties then report false and -1.
        /// </summary>
        void ClearCachedData()
        {
            _lastCsiSequence.Length = 0;
        }

        /// <summary>
        /// The cache holds only the CSI parameters and final byte, not ESC [ or 0x9B. So after ESC
        /// [ 3 A it holds "3A" and this is true. It stays valid only until the next character is
        /// filtered.
        /// </summary>
        public bool CursorUp
        {
            get { return _lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'A'; }
        }

        /// <summary>
        /// Returns -1 unless the cached sequence ends in 'A'; otherwise returns the parsed
        /// parameter, at least 1.
        /// </summary>
        public int CursorUpCount
        {
            get
            {
                if (_lastCsiSequence.Length == 0 || _lastCsiSequence[_lastCsiSequence.Length - 1] != 'A')
                {
                    return -1;
                }

                return GetRepeatCount();
            }
        }

        public bool CursorRight
        {
            get { return _lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'C'; }
        }

        /// <summary>
        /// Same as CursorUpCount, for final byte 'C'.
        /// </summary>
        public int CursorRightCount
        {
            get
            {
                if (_lastCsiSequence.Length == 0 || _lastCsiSequence[_lastCsiSequence.Length - 1] != 'C')
                {
                    return -1;
                }

                return GetRepeatCount();
            }
        }

        public bool CursorLeft
        {
            get { return _lastCsiSequence.Length > 0 && _lastCsiSequence[_lastCsiSequence.Length - 1] == 'D'; }
        }

        /// <summary>
        /// Same as CursorUpCount, for final byte 'D'.
        /// </summary>
        public int CursorLeftCount
        {
            get
            {
                if (_lastCsiSequence.Length == 0 || _lastCsiSequence[_lastCsiSequence.Length - 1] != 'D')
                {
                    return -1;
                }

                return GetRepeatCount();
            }
        }

        /// <summary>
        /// Parses the numeric parameter in front of the final byte. A lone final byte such as "A"
        /// gives 1. The digits run from start, for count characters, and count initially excludes
        /// the final byte.
        /// </summary>
        int GetRepeatCount()
        {
            if (_lastCsiSequence.Length == 1)
            {
                return 1;
            }

            int start = 0;
            int count = _lastCsiSequence.Length - 1;
            // If the character before the final byte is not a digit, count shrinks by one to drop
            // it.
            if (_lastCsiSequence[count - 1] < '0' || _lastCsiSequence[count - 1] > '9')
            {
                --count;
            }
            // A leading non-digit (for example a '?' marker) is skipped: "?5A" parses "5".
            if (_lastCsiSequence[0] < '0' || _lastCsiSequence[0] > '9')
            {
                start = 1;
                --count;
            }

            try
            {
                // "5A" parses to 5. "0A" gives 0, which becomes 1. A multi-parameter body such as
                // "5;2A" fails to parse and falls back to 1.
                int ret = int.Parse(_lastCsiSequence.ToString(start, count), CultureInfo.InvariantCulture);
                return ret < 1 ? 1 : ret;
            }
            catch (FormatException)
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns to Data and drops the cached CSI. _displayControlCodes and a pending deferred
        /// clear are kept.
        /// </summary>
        public void Reset()
        {
            this._state = DecoderState.Data;
            ClearCachedData();
            return;
        }

        /// <summary>
        /// Returns true when c belongs to a control or escape sequence and must be dropped. Returns
        /// false when it is output text.
        /// </summary>
        public bool Filter(char c)
        {
            // The previous call completed a CSI. Clearing is deferred to this point so callers
            // could inspect the cursor properties in between.
            if (_clearCachedData)
            {
                _clearCachedData = false;
                ClearCachedData();
            }

            // While SGR 11 or 12 is in effect, every Data character except ESC passes through,
            // including NUL, CAN, SUB and the single-byte C1 codes.
            if (_displayControlCodes && this._state == DecoderState.Data && c != ESC_CHAR)
                return false;

            switch (c)
            {
                // NUL is dropped in every state and does not change it.
                case NUL_CHAR:
                    {
                        return true;
                    }

                // CAN and SUB abort any sequence in progress and are themselves dropped. The CSI
                // cache is not cleared here.
                case CAN_CHAR:
                case SUB_CHAR:
                    {
                        this._state = DecoderState.Data;
                        return true;
                    }

                case ESC_CHAR:
                    {
                        // Inside OSC or DCS, ESC may start the 7-bit terminator ESC \, so the
                        // parser waits for the next character. Anywhere else it begins a new
                        // escape sequence.
                        if (_state == DecoderState.DCS || _state == DecoderState.OSC)
                        {
                            _state = DecoderState.ST_Finish;
                        }
                        else
                        {
                            _state = DecoderState.EscapeSeen;
                        }
                        return true;
                    }
                default:
                    {
                        switch (this._state)
                        {
                            case DecoderState.Data:
                                {
                                    // ENQ, SO, SI and the single-byte IND, NEL, RI, SS2 and SS3
                                    // are dropped. The 8-bit CSI, OSC and DCS introducers start a
                                    // sequence.
                                    switch (c)
                                    {
                                        // filtered
                                        case ENQ_CHAR:
                                        case SO_CHAR:
                                        case SI_CHAR:
                                        // single byte form, also filtered
                                        case IND_CHAR:
                                        case NEL_CHAR:
                                        case RI_CHAR:
                                        case SS2_CHAR:
                                        case SS3_CHAR:
                                            {
                                                return true;
                                            }

                                        case CSI_CHAR:
                                            {
                                                this._state = DecoderState.CSI;
                                                return true;
                                            }

                                        case OSC_CHAR:
                                            {
                                                this._state = DecoderState.OSC;
                                                return true;
                                            }

                                        case DCS_CHAR:
                                            {
                                                this._state = DecoderState.DCS;
                                                return true;
                                            }

                                        // Everything else passes, including printable text and
                                        // controls such as BEL, BS, HT, CR and LF.
                                        default:
                                            {
                                                return false;
                                            }
                                    }
                                }

                            case DecoderState.EscapeSeen:
                                {
                                    return this.ProcessEscapeSeen(c);
                                }

                            case DecoderState.OtherIntroducer:
                                {
                                    this._state = DecoderState.Data;
                                    return true;
                                }

                            case DecoderState.CSI:
                                {
                                    // Every byte is cached, including the final one, which is what
                                    // the cursor properties test.
                                    _lastCsiSequence.Append(c);
                                    // A byte in the range '@' to '~' is the CSI final byte; all
                                    // earlier bytes are parameters or intermediates.
                                    if (c >= '@' && c <= '~')
                                    {
                                        if (c == 'm')
                                        {
                                            // For SGR (final 'm'), the parameters before 'm' are
                                            // split on ';' to find the codes 10, 11 and 12.
                                            string[] args = _lastCsiSequence.ToString(0, _lastCsiSequence.Length - 1).Split(new char[] { ';' });
                                            for (int i = 0; i < args.Length; i++)
                                            {
                                                // skip the colour index or RGB values of an extended colour selection
                                                if ((args[i] == "38" || args[i] == "48") && i + 1 < args.Length)
                                                {
                                                    // "38;5;n" skips the "5" and index. "38;2;r;g;b"
                                                    // skips four values. For "38;5;200;11", i jumps to
                                                    // 2, the loop moves it to 3, and "11" is still seen.
                                                    i += args[i + 1] == "5" ? 2 : 4;
                                                    continue;
                                                }
                                                // SGR 10 restores filtering; 11 or 12 switch Data
                                                // characters to pass-through. A later value in the
                                                // same sequence overrides an earlier one.
                                                if (args[i] == "10")
                                                    _displayControlCodes = false;
                                                if (args[i] == "11" || args[i] == "12")
                                                    _displayControlCodes = true;

                                            }
                                        }

                                        _state = DecoderState.Data;

                                        // The cache is cleared at the start of the next call, not
                                        // now, so CursorUp and the count properties still see this
                                        // sequence.
                                        _clearCachedData = true;
                                    }

                                    return true;
                                }

                            case DecoderState.OSC:
                            case DecoderState.DCS:
                                {
                                    // OSC and DCS bodies are consumed until BEL or the 8-bit
                                    // string terminator.
                                    switch (c)
                                    {
                                        case BEL_CHAR:
                                        case ST_CHAR:
                                            {
                                                _state = DecoderState.Data;
                                                return true;
                                            }
                                    }

                                    return true;
                                }

                            case DecoderState.ST_Finish:
                                {
                                    // ESC \ ends the OSC or DCS string.
                                    if (c == ST_CHAR2)
                                    {
                                        _state = DecoderState.Data;
                                        return true;
                                    }
                                    else
                                    {
                                        // sequence invalid, ESC opends new escape sequence
                                        this._state = DecoderState.EscapeSeen;
                                        // Any other character makes the earlier ESC the start of a
                                        // new escape sequence. For example, ESC [ inside an OSC
                                        // begins a CSI.
                                        return this.ProcessEscapeSeen(c);
                                    }
                                }
                        }

                        // Reached only if _state holds a value none of the cases above handle.
                        throw new TerminalException(TerminalExceptionStatus.InternalError, string.Format(CultureInfo.InvariantCulture, "Invalid decoder state ({0}).", 0));
                    }
            }
        }

        /// <summary>
        /// Handles the character right after ESC. Every path drops it; only the resulting state
        /// differs.
        /// </summary>
        private bool ProcessEscapeSeen(char c)
        {
            // Intermediate bytes, as in ESC ( B, lead to OtherIntroducer, which also eats the
            // following 'B'.
            if (c >= 0x20 && c <= 0x2F)
            {
                this._state = DecoderState.OtherIntroducer;
                return true;
            }

            switch (c)
            {
                case CSI_CHAR2:
                    {
                        this._state = DecoderState.CSI;
                        return true;
                    }

                case OSC_CHAR2:
                    {
                        this._state = DecoderState.OSC;
                        return true;
                    }

                case DCS_CHAR2:
                    {
                        this._state = DecoderState.DCS;
                        return true;
                    }

                // Any other two-character sequence (for example ESC 7 or ESC M) is dropped whole.
                // A stray '\' is ignored too.
                case ST_CHAR2:
                default:
                    {
                        // just ignore unknown introducer and return to data state
                        this._state = DecoderState.Data;
                        return true;
                    }
            }
        }

        /// <summary>
        /// Filters the incoming data.
        /// </summary>
        /// <param name="s">Input data.</param>
        /// <returns>Filtered data.</returns>
        public string Filter(string s)
        {
            // _builder is reused across calls to avoid allocations, so each result is copied out
            // with ToString before returning.
            _builder.Length = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // Characters for which Filter(char) returns false form the output, in their
                // original order.
                if (!Filter(s[i]))
                {
                    _builder.Append(s[i]);
                }
            }
            return _builder.ToString();
        }
    }
}

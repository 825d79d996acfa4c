using System;
using System.ComponentModel;
using System.Text;
using System.Collections;

namespace Rebex.TerminalEmulation
{
    /// <summary>
    /// Options of a terminal.
    /// </summary>
    [Serializable()]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class TerminalOptions : ICloneable
    {
        #region Default values

        /// <summary>
        /// Default terminal name.
        /// </summary>
        private const string TerminalNameDefault = "xterm";
        /// <summary>
        /// Default terminal type.
        /// </summary>
        private const TerminalType TerminalTypeDefault = TerminalType.Ansi;
        /// <summary>
        /// Default auto wrap mode setting.
        /// </summary>
        private const AutoWrapMode AutoWrapModeDefault = AutoWrapMode.On;
        /// <summary>
        /// Default backspace wrap mode setting.
        /// </summary>
        private const AutoWrapMode BackspaceWrapModeDefault = AutoWrapMode.On;
        /// <summary>
        /// Default new line sequence setting.
        /// </summary>
        private const NewLineSequence NewLineSequenceDefault = NewLineSequence.CR;
        /// <summary>
        /// Default backspace sequence setting.
        /// </summary>
        private const BackspaceSequence BackspaceSequenceDefault = BackspaceSequence.Backspace;
        /// <summary>
        /// Default cursor key mode setting.
        /// </summary>
        private const CursorKeyMode CursorKeyModeDefault = CursorKeyMode.Normal;
        /// <summary>
        /// Default force non-destructive backspace setting.
        /// </summary>
        private const bool ForceNondestructiveBackspaceDefault = false;
        /// <summary>
        /// Default home/end key mode setting.
        /// </summary>
        private const HomeEndKeysMode HomeEndKeysModeDefault = HomeEndKeysMode.Standard;
        /// <summary>
        /// Default function key mode setting.
        /// </summary>
        private const FunctionKeysMode FunctionKeysModeDefault = FunctionKeysMode.CommonExtended;
        /// <summary>
        /// Default ignore cursor key mode setting.
        /// </summary>
        private const bool IgnoreCursorKeyModeChangeDefault = false;
        /// <summary>
        /// Default auto new line setting.
        /// </summary>
        private const bool ImplicitCarriageReturnInLinefeedDefault = false;
        /// <summary>
        /// Default ignore substitute character setting.
        /// </summary>
        private const bool IgnoreSubstituteCharacterDefault = false;
        /// <summary>
        /// Default persist colors on SGR setting.
        /// </summary>
        private const bool PersistColorsOnSgrDefault = false;
        /// <summary>
        /// Default echo setting.
        /// </summary>
        private const bool LocalEchoDefault = false;
        /// <summary>
        /// Default color scheme.
        /// </summary>
        private const ColorScheme ColorSchemeDefault = ColorScheme.Color;
        private const BreakSequence BreakSequenceDefault = Rebex.TerminalEmulation.BreakSequence.Default;

        #endregion

        #region Fields

        /// <summary>
        /// Determines whether the struct is private owned or shared.
        /// </summary>
        [NonSerialized()]
        private bool _owned;

        /// <summary>
        /// Holds a terminal name.
        /// </summary>
        private string _terminalName = null;
        /// <summary>
        /// Holds an encoding.
        /// </summary>
        internal Encoding _encoding;
        /// <summary>
        /// Holds an auto wrap mode setting.
        /// </summary>
        private AutoWrapMode _autoWrapMode;
        /// <summary>
        /// Holds a backspace wrap mode setting.
        /// </summary>
        private AutoWrapMode _backspaceWrapMode;
        /// <summary>
        /// Holds a local echo setting.
        /// </summary>
        private bool _localEcho;
        /// <summary>
        /// Holds a new line sequence setting.
        /// </summary>
        private NewLineSequence _newLineSequence;
        /// <summary>
        /// Holds a backspace sequence setting.
        /// </summary>
        private BackspaceSequence _backspaceSequence;
        /// <summary>
        /// Holds a cursor key mode setting.
        /// </summary>
        private CursorKeyMode _cursorKeyMode;
        /// <summary>
        /// Holds a setting of ignore cursor key mode change requests.
        /// </summary>
        private bool _ignoreCursorKeyModeChange;
        /// <summary>
        /// Holds behavior of Home and End keys.
        /// </summary>
        private HomeEndKeysMode _homeEndKeysMode;
        /// <summary>
        /// Holds behavior of functions keys.
        /// </summary>
        private FunctionKeysMode _functionKeysMode;
        /// <summary>
        /// Holds the terminal type.
        /// </summary>
        private TerminalType _terminalType;
        /// <summary>
        /// Specifies whether there is an implicit carriage return in each LF.
        /// </summary>
        private bool _implicitCarriageReturnInLinefeed;
        /// <summary>
        /// Specifies whether backspaces should always be non-destructive.
        /// </summary>
        private bool _forceNondestructiveBackspace;
        /// <summary>
        /// Specifies whether substitute characters should be ignored.
        /// </summary>
        private bool _ignoreSubstituteCharacter;
        /// <summary>
        /// Specifies whether escape sequence of the Select Graphic Rendition also clears the color of the pen.
        /// </summary>
        private bool _persistColorsOnSgr;
        /// <summary>
        /// Holds a color scheme.
        /// </summary>
        private ColorScheme _colorScheme;
        /// <summary>
        /// Holds a custom color scheme setting.
        /// </summary>
        private int[] _schemeColors = null;
        /// <summary>
        /// Holds key mapping.
        /// </summary>
        private Hashtable _keyMapping = null;

        /// <summary>
        /// Holds a terminal mode.
        /// </summary>
        private VT_MODE _mode;

        /// <summary>
        /// Holds a break sequence setting.
        /// </summary>
        private BreakSequence _breakSequence;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of TerminalOptions and sets the default options.
        /// </summary>
        public TerminalOptions()
        {
            this.Encoding = Encoding.GetEncoding("iso-8859-1");
            this.TerminalName = TerminalNameDefault;
            this.AutoWrapMode = AutoWrapModeDefault;
            this.BackspaceWrapMode = BackspaceWrapModeDefault;
        }

        /// <summary>
        /// Copies settings from the TerminalOptions instance.
        /// </summary>
        /// <param name="source">Instance to copy from.</param>
        TerminalOptions(TerminalOptions source)
        {
            this.TerminalName = source._terminalName;
            this.TerminalType = source._terminalType;
            this.Encoding = source._encoding;
            this.AutoWrapMode = source._autoWrapMode;
            this.BackspaceWrapMode = source._backspaceWrapMode;
            this.BreakSequence = source._breakSequence;
            this.LocalEcho = source._localEcho;
            this.NewLineSequence = source._newLineSequence;
            this.BackspaceSequence = source._backspaceSequence;
            this.CursorKeyMode = source._cursorKeyMode;
            this.IgnoreCursorKeyModeChange = source._ignoreCursorKeyModeChange;
            this.HomeEndKeysMode = source._homeEndKeysMode;
            this.FunctionKeysMode = source._functionKeysMode;
            this.ImplicitCarriageReturnInLinefeed = source._implicitCarriageReturnInLinefeed;
            this.ForceNondestructiveBackspace = source._forceNondestructiveBackspace;
            this.IgnoreSubstituteCharacter = source._ignoreSubstituteCharacter;
            this.PersistColorsOnSgr = source._persistColorsOnSgr;
            this.ColorScheme = source._colorScheme;
            this._schemeColors = source._schemeColors == null ? null : (int[])source._schemeColors.Clone();
            this._keyMapping = source._keyMapping == null ? null : (Hashtable)source._keyMapping.Clone();
        }

        /// <summary>
        /// Clones the <see cref="TerminalOptions"/> instance.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Clones the <see cref="TerminalOptions"/> instance.
        /// </summary>
        /// <returns>Copy of the instance.</returns>
        public TerminalOptions Clone()
        {
            return new TerminalOptions(this);
        }

        /// <summary>
        /// If the <see cref="_owned"/> is false, returns a copy of the current instance and sets the flag to true.
        /// Otherwise returns the current instance.
        /// </summary>
        /// <returns>This instance if owned, otherwise a clone.</returns>
        internal TerminalOptions OwnedClone()
        {
            if (_owned)
                return this.Clone();

            _owned = true;
            return this;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the terminal name.
        /// </summary>
        [Description("Gets or sets the terminal name.")]
        [DefaultValue(TerminalNameDefault)]
        public string TerminalName
        {
            get { return _terminalName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _terminalName = value;
            }
        }

        /// <summary>
        /// Gets or sets an option for setting terminal type.
        /// </summary>
        [DefaultValue(TerminalTypeDefault)]
        [Description("Gets or sets the terminal type.")]
        public TerminalType TerminalType
        {
            get { return _terminalType; }
            set { _terminalType = value; }
        }

        /// <summary>
        /// Gets or sets an encoding used for conversion to and from Unicode.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Encoding Encoding
        {
            get { return _encoding; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (_encoding == value)
                {
                    return;
                }

                if (!Encodings.Supports(value) && (value.WebName != Encoding.UTF8.WebName))
                {
                    throw new ArgumentException("Unsupported ecoding.", "value");
                }

                _encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the auto wrap mode value - defines
        /// the behavior of the last column.
        /// </summary>
        [Description("Gets or sets the auto wrap mode value - defines the behavior of a character received when the cursor is at the last column.")]
        [DefaultValue(AutoWrapModeDefault)]
        public AutoWrapMode AutoWrapMode
        {
            get { return _autoWrapMode; }
            set
            {
                _autoWrapMode = value;
                SetMode(VT_MODE.AutoWrap, value != AutoWrapMode.Off);
                SetMode(VT_MODE.DosWrap, value == AutoWrapMode.Dos);
            }
        }

        /// <summary>
        /// Gets or sets the backspace wrap mode value - defines
        /// the behaviour of backspace in the first colum.
        /// </summary>
        [DefaultValue(BackspaceWrapModeDefault)]
        [Description("Gets or sets the backspace wrap mode value - defines the behavior of backspace when the cursor is at the first column.")]
        public AutoWrapMode BackspaceWrapMode
        {
            get { return _backspaceWrapMode; }
            set
            {
                _backspaceWrapMode = value;
            }
        }

        /// <summary>
        /// Gets or sets which break sequence to use - defines
        /// the behavior of the <see cref="TerminalConnection.SendBreak"/> method.
        /// </summary>
        [DefaultValue(BreakSequenceDefault)]
        [Description("Gets or sets which break sequence to use - defines the behavior of the SendBreak method.")]
        public BreakSequence BreakSequence
        {
            get { return _breakSequence; }
            set
            {
                _breakSequence = value;
            }
        }

        /// <summary>
        /// Gets or sets an optiont that indicates which color scheme of terminal should be used.
        /// </summary>
        [DefaultValue(ColorSchemeDefault)]
        [Description("Color scheme.")]
        public ColorScheme ColorScheme
        {
            get { return _colorScheme; }
            set { _colorScheme = value; }
        }

        /// <summary>
        /// Sets a color of given type to a specific palette index.
        /// </summary>
        /// <param name="color">Color type.</param>
        /// <param name="paletteIndex">Index to the color palette.</param>
        public void SetColorIndex(SchemeColorName color, int paletteIndex)
        {
            if (_schemeColors == null)
            {
                _schemeColors = (int[])SchemeColorsDefault.Clone();
            }
            int index = (int)color;
            if (index < 0 || index >= _schemeColors.Length)
            {
                throw ExceptionHelper.ArgumentOutOfRange("color", color, "Argument is out of range of valid values.");
            }
            if (paletteIndex < 0 || paletteIndex >= 16)
            {
                throw ExceptionHelper.ArgumentOutOfRange("paletteIndex", paletteIndex, "Argument is out of range of valid values.");
            }
            _schemeColors[index] = paletteIndex;
        }

        /// <summary>
        /// Gets a palette index of a color of given type.
        /// </summary>
        /// <param name="color">Color type.</param>
        public int GetColorIndex(SchemeColorName color)
        {
            if (_schemeColors == null)
            {
                _schemeColors = (int[])SchemeColorsDefault.Clone();
            }
            int index = (int)color;
            if (index < 0 || index >= _schemeColors.Length)
            {
                throw ExceptionHelper.ArgumentOutOfRange("color", color, "Argument is out of range of valid values.");
            }
            return _schemeColors[index];
        }

        /// <summary>
        /// Gets foreground and background colors for given drawing attributes.
        /// </summary>
        /// <param name="palette">Color palette</param>
        /// <param name="italic">If true, italic is applied.</param>
        /// <param name="underline">Underline mode.</param>
        /// <param name="bold">If true, bold is applied.</param>
        /// <param name="foreColorIndex">Foreground color anterior to applying reverse attribute.</param>
        /// <param name="backColorIndex">Background color anterior to applying reverse attribute.</param>
        /// <param name="style">Font style.</param>
        internal void GetConsoleColors(TerminalPalette palette, bool italic, ConsoleUnderline underline, bool bold,
            ref int foreColorIndex, ref int backColorIndex,
            out System.Drawing.FontStyle style)
        {
            if (_schemeColors == null)
            {
                _schemeColors = (int[])SchemeColorsDefault.Clone();
            }
            // colors
            style = System.Drawing.FontStyle.Regular;
            if (italic)
            {
                style |= System.Drawing.FontStyle.Italic;
            }
            if (underline != ConsoleUnderline.None)
            {
                style |= System.Drawing.FontStyle.Underline;
            }
            if (bold)
            {
                style |= System.Drawing.FontStyle.Bold;
            }

            System.Drawing.Color foreConsoleColor = palette.GetColor(foreColorIndex);
            System.Drawing.Color backConsoleColor = palette.GetColor(backColorIndex);
            int fore = (foreConsoleColor.R * 100) + (foreConsoleColor.G * 120) + (foreConsoleColor.B * 90);
            int back = (backConsoleColor.R * 100) + (backConsoleColor.G * 120) + (backConsoleColor.B * 90);
            bool rev = (fore < back);
            if (_colorScheme == ColorScheme.Custom)
            {
                backColorIndex = _schemeColors[0];
                foreColorIndex = _schemeColors[1];
                if (italic)
                {
                    foreColorIndex = _schemeColors[4];
                }
                if (underline == ConsoleUnderline.Single)
                {
                    foreColorIndex = _schemeColors[5];
                }
                else if (underline == ConsoleUnderline.Double)
                {
                    foreColorIndex = _schemeColors[6];
                }
                if (bold)
                {
                    foreColorIndex = _schemeColors[2];
                }
            }
            else
            {
                backColorIndex = 0;
                if (italic || underline != ConsoleUnderline.None || bold)
                {
                    foreColorIndex = 15;
                }
                else
                {
                    foreColorIndex = 7;
                }
            }
            if (rev)
            {
                int tmp = foreColorIndex;
                foreColorIndex = backColorIndex;
                backColorIndex = tmp;
            }
        }

        /// <summary>
        /// Sets a new mapping for a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="modifiers">Key modifiers.</param>
        /// <param name="s">Output string.</param>
        internal void OverrideConsoleKey(ConsoleKey key, ConsoleModifiers modifiers, string s)
        {
            if (_keyMapping == null)
            {
                _keyMapping = new Hashtable();
            }
            if (s == null)
            {
                _keyMapping.Remove(GetMappingKey(key, modifiers));
                return;
            }
            _keyMapping[GetMappingKey(key, modifiers)] = s;
        }

        /// <summary>
        /// Gets a new mapping for a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="modifiers">Key modifiers.</param>
        internal string GetMapping(ConsoleKey key, ConsoleModifiers modifiers)
        {
            if (_keyMapping == null)
            {
                return null;
            }
            return _keyMapping[GetMappingKey(key, modifiers)] as String;
        }

        /// <summary>
        /// Creats a key for a mapping table.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="modifiers">Key modifiers.</param>
        /// <returns>Mapping key.</returns>
        int GetMappingKey(ConsoleKey key, ConsoleModifiers modifiers)
        {
            return (((int)key) << 3) | ((int)modifiers);
        }

        /// <summary>
        /// Specifies whether the data written to the port
        /// should be echoed back on the console.
        /// </summary>
        [Description("Enables or disables local echo.")]
        [DefaultValue(false)]
        public bool LocalEcho
        {
            get { return _localEcho; }
            set { _localEcho = value; }
        }

        /// <summary>
        /// Gets or sets an option for setting a new line sequence for outgoing data.
        /// </summary>
        [DefaultValue(NewLineSequenceDefault)]
        [Description("Gets or sets a new line sequence for outgoing data.")]
        public NewLineSequence NewLineSequence
        {
            get { return _newLineSequence; }
            set { _newLineSequence = value; }
        }

        /// <summary>
        /// Gets or sets an option for setting a Backspace key sequence for outgoing data.
        /// </summary>
        [DefaultValue(BackspaceSequenceDefault)]
        [Description("Gets or sets a Backspace key sequence for outgoing data.")]
        public BackspaceSequence BackspaceSequence
        {
            get { return _backspaceSequence; }
            set { _backspaceSequence = value; }
        }

        /// <summary>
        /// Gets or sets an option for setting an initial cursor key mode.
        /// </summary>
        [Description("Gets or sets an initial cursor key mode.")]
        [DefaultValue(CursorKeyModeDefault)]
        public CursorKeyMode CursorKeyMode
        {
            get { return _cursorKeyMode; }
            set
            {
                _cursorKeyMode = value;
                SetMode(VT_MODE.CursorKeyApplication, value == CursorKeyMode.Application);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore cursor key mode change requests.
        /// </summary>
        [Description("Specifies whether to ignore cursor key mode change requests from the server. True to ignore cursor key mode change requests; false to allow.")]
        [DefaultValue(IgnoreCursorKeyModeChangeDefault)]
        public bool IgnoreCursorKeyModeChange
        {
            get { return _ignoreCursorKeyModeChange; }
            set
            {
                _ignoreCursorKeyModeChange = value;
            }
        }

        /// <summary>
        /// Gets or sets an option specifying behavior of Home and End keys.
        /// When set to <see cref="TerminalEmulation.HomeEndKeysMode.Standard"/>,
        /// the actual behavior is determined by the <see cref="FunctionKeysMode"/> option.
        /// </summary>
        [Description("Gets or sets the behavior of Home and End keys. When set to HomeEndKeysMode.Standard, the actual behavior is determined by the FunctionKeysMode property.")]
        [DefaultValue(HomeEndKeysModeDefault)]
        public HomeEndKeysMode HomeEndKeysMode
        {
            get { return _homeEndKeysMode; }
            set { _homeEndKeysMode = value; }
        }

        /// <summary>
        /// Gets or sets an option specifying behavior of function keys,
        /// such as F1-F20, Insert, Delete, Home, End, Page Up and Page Down.
        /// The <see cref="HomeEndKeysMode"/> option takes precedence 
        /// for behavior of Home and End keys
        /// unless set to <see cref="HomeEndKeysMode.Standard"/>.
        /// </summary>
        [DefaultValue(FunctionKeysModeDefault)]
        [Description("Gets or sets the behavior of function keys that include F1-F20, Insert, Delete, Home, End, Page Up and Page Down. The HomeEndKeysMode takes precedence for the behavior of Home and End keys unless set to HomeEndKeysMode.Standard.")]
        public FunctionKeysMode FunctionKeysMode
        {
            get { return _functionKeysMode; }
            set { _functionKeysMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a CR character 
        /// is implied in any received LF character.
        /// </summary>
        [DefaultValue(false)]
        [Description("Gets or sets a value indicating whether a CR character is implied in any received LF.")]
        public bool ImplicitCarriageReturnInLinefeed
        {
            get { return _implicitCarriageReturnInLinefeed; }
            set { _implicitCarriageReturnInLinefeed = value; }
        }

        /// <summary>
        /// Gets or sets whether the server destructive backspace should
        /// be treated as non-destructive backspace.
        /// </summary>
        [DefaultValue(false)]
        [Description("Gets or sets a value indicating whether to treat the incoming destructive backspace characters (7F) as non-destructive backspace (08). True to treat destructive backspace as non-destructive, false to allow destructive backspace.")]
        public bool ForceNondestructiveBackspace
        {
            get { return _forceNondestructiveBackspace; }
            set { _forceNondestructiveBackspace = value; }
        }

        /// <summary>
        /// Gets or sets whether the substitute characters should
        /// be replaced by a question mark.
        /// </summary>
        [Description("Gets or sets a value indicating whether to ignore incoming substitute characters (1A) or replace them with replaced by a question mark.")]
        [DefaultValue(IgnoreSubstituteCharacterDefault)]
        public bool IgnoreSubstituteCharacter
        {
            get { return _ignoreSubstituteCharacter; }
            set { _ignoreSubstituteCharacter = value; }
        }

        /// <summary>
        /// Gets or sets whether escape sequence of the
        /// Select Graphic Rendition should reset the attributes of pen
        /// or keep them.
        /// </summary>
        [DefaultValue(PersistColorsOnSgrDefault)]
        [Description("Specifies whether escape sequence of the Select Graphic Rendition also clears the color of the pen. True to persist last set color; false to reset color.")]
        public bool PersistColorsOnSgr
        {
            get { return _persistColorsOnSgr; }
            set { _persistColorsOnSgr = value; }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Sets or unsets a mode.
        /// </summary>
        /// <param name="mode">Mode to set.</param>
        /// <param name="value">True to set, false to unset.</param>
        internal void SetMode(VT_MODE mode, bool value)
        {
            if (value)
            {
                _mode |= mode;
                return;
            }
            _mode &= ~mode;
        }

        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool AutoWrap { get { return (_mode & VT_MODE.AutoWrap) != 0; } }
        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool DosWrap { get { return (_mode & VT_MODE.DosWrap) != 0; } }
        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool BackspaceWrap { get { return _backspaceWrapMode != AutoWrapMode.Off; } }
        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool EnhancedHomeEndKeys { get { return _homeEndKeysMode == HomeEndKeysMode.Rxvt; } }
        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool Vt52Keys { get { return (_mode & VT_MODE.VT52) != 0 || _functionKeysMode == FunctionKeysMode.VT52; } }
        /// <summary>
        /// Specifies whether a mode is set. Read-only.
        /// </summary>
        internal bool CursorKeyApplication 
        { 
            get { return !_ignoreCursorKeyModeChange && (_mode & VT_MODE.CursorKeyApplication) != 0; } 
        }

        /// <summary>
        /// Returns a new line sequence.
        /// </summary>
        internal string GetNewLineSequence()
        {
            if (_newLineSequence == NewLineSequence.CRLF)
            {
                return "\r\n";
            }
            return "\r";
        }

        #endregion

        #region Constants

        private static readonly int[] SchemeColorsDefault = new int[]
            {
                0, 7, 14, 8, 
                11, 9, 9
            };
        #endregion
    }
}

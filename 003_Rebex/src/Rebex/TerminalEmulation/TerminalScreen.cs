using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Permissions;
using System.Text;

namespace Rebex.TerminalEmulation
{
	internal class TerminalScreen : ITerminalScreen
	{
		private const TextSelectionMode NoSelection = (TextSelectionMode)(-1);

		private int _width;
		private int _height;

		private int _areaTop;
		private int _areaBottom; // exclusive

		private int _position;
		private TerminalCell[] _cells;
		private TerminalCell[] _cellsBack;

		private ScreenBufferType _activeBuffer;

		private ArrayList _history;
		private int _historyMax;

		private TerminalCell[] _empty;

		private Point _cursor;
		private bool _cursorVisible;

		private Point _selectionStart;
		private Point _selectionEnd;
		private TextSelectionMode _selection = NoSelection;

		// temporary drawing attrubutes:
		private int _foreIndex;
		private int _backIndex;
		private ConsoleUnderline _underline;
		private TextIntensity _intensity;
		private BlinkMode _blink;
		private bool _italic;

		// buffering:
		private BufferingMode _buffering;
		private TerminalCell[] _original; // 'clean' state of cells (without cursor, selection, etc.)
		private int _scrolled;
		private Point _cursorOriginal;
		private bool _cursorVisibleOriginal;
		private int _historyCountOriginal;

		// drawing:
		private TerminalPalette _palette;
		private TerminalOptions _options;
		private object _sync = new object();
		private ColorBrush[] _brushes = new ColorBrush[16];
		private Rectangle[] _rectangles = new Rectangle[4];

		public TerminalScreen(int width, int height)
		{
			_cursor = new Point(0, 0);
			_foreIndex = 7;
			this.Palette = TerminalPalette.Ansi;

			_cells = new TerminalCell[0];
			_cellsBack = new TerminalCell[0];
			_original = new TerminalCell[0];
			_buffering = (BufferingMode)(-1);
			ResizeBuffers(width, height);

			_history = new ArrayList();
			_cursorVisible = true;
			_historyMax = 256;
			FillEmpty(0, 0, _width, _height);
		}


		private TerminalCell[] CreateEmptyLine(int width)
		{
			TerminalCell fill = new TerminalCell();
			fill.Character = ' ';
			fill.BackColor = this.BackColor;
			fill.ForeColor = ForeColor;
			fill.Italic = false;
			fill.Underline = ConsoleUnderline.None;
			fill.Bold = false;

			TerminalCell[] empty = new TerminalCell[width];
			for (int i = 0; i < width; i++)
			{
				empty[i] = fill;
			}
			return empty;
		}

		private void DisposeBrushes()
		{
			for (int i = 0; i < _brushes.Length; i++)
			{
				ColorBrush brush = _brushes[i];
				if (brush != null)
				{
					brush.Dispose();
					_brushes[i] = null;
				}
			}
		}


		public void Dispose()
		{
			DisposeBrushes();
		}

		public void SetOptions(TerminalOptions options)
		{
			_options = options;
		}

		// == public handlers ============================================================
		/// <summary>
		/// This method is called when console is about to resize its window to the specified size.
		/// </summary>
		/// <param name="width">New width in characters.</param>
		/// <param name="height">New height in characters.</param>
		public virtual void OnResizing(int width, int height)
		{
		}

		// ==============================================================================
		public void RequestResize(int width, int height)
		{
			BufferingMode mode;
			lock (this._sync)
			{
				if (this._buffering < BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is not locked.");
				}
				mode = this._buffering;
				this.EndBuffering();
			}
			try
			{
				width = Math.Min(Math.Max(width, 8), 1024);
				height = Math.Min(Math.Max(height, 6), 1024);
				this.OnResizing(width, height);
			}
			finally
			{
				this.BeginBuffering(mode);
			}
		}


		public void Resize(int width, int height)
		{
			lock (this._sync)
			{
				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}
				this.ClearSelection();
				this.ResizeBuffers(width, height);
			}
		}



		private void ResizeBuffers(int width, int height)
		{
			_areaTop = 0;
			_areaBottom = height;

			TerminalCell[] cells = new TerminalCell[width * height];
			TerminalCell[] cellsBack = new TerminalCell[width * height];
			_original = new TerminalCell[width * height];

			_empty = CreateEmptyLine(width);

			int commonWidth = Math.Min(width, _width);
			int commonHeight = Math.Min(height, _height);

			// copy visible area
			int lineIndex = 0;
			for (int y = 0; y < commonHeight; y++)
			{
				Array.Copy(_cells, y * _width, cells, lineIndex, commonWidth);
				Array.Copy(_cellsBack, y * _width, cellsBack, lineIndex, commonWidth);

				// clear new space on each line
				if (width > commonWidth)
				{
					Array.Copy(_empty, 0, cells, lineIndex + commonWidth, width - commonWidth);
					Array.Copy(_empty, 0, cellsBack, lineIndex + commonWidth, width - commonWidth);
				}

				lineIndex += width;
			}

			// clear new space (height)
			if (height > commonHeight)
			{
				for (int y = commonHeight; y < height; y++)
				{
					Array.Copy(_empty, 0, cells, lineIndex, width);
					Array.Copy(_empty, 0, cellsBack, lineIndex, width);
					lineIndex += width;

					if (_activeBuffer == ScreenBufferType.Alternate)
						_history.Insert(0, new TerminalCell[0]);
				}
			}

			// correct cursor
			_cursor.X = Math.Min(_cursor.X, width - 1);
			_cursor.Y = Math.Min(_cursor.Y, height - 1);

			// save it
			_cells = cells;
			_cellsBack = cellsBack;

			_width = width;
			_height = height;
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets the colors used in the terminal.
		/// </summary>
		public TerminalPalette Palette
		{
			get { return this._palette; }

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (object.ReferenceEquals(this._palette, value))
				{
					return;
				}
				this._palette = value;
				this.DisposeBrushes();
				this._brushes[0] = new ColorBrush(this._palette.GetColor(0));
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets color index for future printings.
		/// </summary>
		public int ForeColor
		{
			get { return this._foreIndex; }
			set { this._foreIndex = value; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets background color for future printings.
		/// </summary>
		public int BackColor
		{
			get { return this._backIndex; }
			set { this._backIndex = value; }
		}

		// ==============================================================================
		internal Color EffectiveBackColor
		{
			get
			{
				if (this._options == null || this._options.ColorScheme == ColorScheme.Terminal)
				{
					return this._palette.GetColor(this._backIndex);
				}
				FontStyle style;
				int fore = this._foreIndex;
				int back = this._backIndex;
				this._options.GetConsoleColors(this._palette, this._italic, this._underline, this._intensity == TextIntensity.Bold, ref fore, ref back, out style);
				return this._palette.GetColor(back);
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets underline mode for future printings.
		/// </summary>
		public ConsoleUnderline Underline
		{
			get { return this._underline; }
			set { this._underline = value; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets intensity for future printings.
		/// </summary>
		public TextIntensity Intensity
		{
			get { return this._intensity; }
			set { this._intensity = value; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets blink mode for future printings.
		/// </summary>
		public BlinkMode Blink
		{
			get { return this._blink; }
			set { this._blink = value; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets italic mode for future printings.
		/// </summary>
		public bool Italic
		{
			get { return this._italic; }
			set { this._italic = value; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets first line index of scrolled area (0 is the first line).
		/// </summary>
		public int ScrollAreaTop
		{
			get { return this._areaTop; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets last line index of scrolled area (inclusive, 0 is the first line).
		/// </summary>
		public int ScrollAreaBottom
		{
			get { return this._areaBottom - 1; }
		}

		// ==============================================================================
		/// <summary>
		/// Sets the scrolled area of the terminal.
		/// </summary>
		/// <param name="areaTop">The index of the first line of this area.</param>
		/// <param name="areaBottom">The index of the last line of this area (inclusive).</param>
		/// <exception cref="TerminalException"></exception>
		public void SetScrollArea(int areaTop, int areaBottom)
		{
			lock (this._sync)
			{
				if (areaBottom <= areaTop && areaBottom != -1)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Invalid scroll area.");
				}
				if (areaBottom >= this._height)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Invalid scroll area.");
				}
				if (areaTop < 0)
				{
					this._areaTop = 0;
				}
				else
				{
					this._areaTop = areaTop;
				}
				if (areaBottom < 0)
				{
					this._areaBottom = this._height;
				}
				else
				{
					this._areaBottom = areaBottom + 1;
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets position of console window in history (0 is current top of this window, positive values jump to the history).
		/// </summary>
		public int ScrollPosition
		{
			get { return this._position; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets number of lines available in the history.
		/// </summary>
		public int HistoryCount
		{
			get
			{
				lock (this._sync)
				{
					return Math.Min(this._history.Count, this._historyMax);
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Sets size of console history (0 is disabled).
		/// </summary>
		public int HistorySize
		{
			set
			{
				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}
				if (this._historyMax == value)
				{
					return;
				}
				int maxLines = this._historyMax = value;
				if (this._activeBuffer == ScreenBufferType.Alternate)
				{
					maxLines += this._height;
				}
				if (this._history.Count > maxLines)
				{
					this.ClearSelection();
					this._history.RemoveRange(maxLines, this._history.Count - maxLines);
				}
			}
		}


		#region buffer invalidation

		private void InvalidateRange(Point start, Point end)
		{
			if ((start.Y > end.Y) || (start.Y == end.Y && start.X >= end.X))
				return;

			int x;
			int width;
			for (int y = start.Y; y <= end.Y; y++)
			{
				if (y == start.Y || _selection == TextSelectionMode.Block)
					x = start.X;
				else
					x = 0;

				if (y == end.Y || _selection == TextSelectionMode.Block)
					width = end.X + 1 - x;
				else
					width = _width - x;

				this.InvalidateCells(x, y + _position, width, 1);
			}
		}

		private void InvalidateBlockDifference(Rectangle oldSel, Rectangle newSel)
		{
			if (newSel.IsEmpty || newSel.Width == 0 || newSel.Height == 0)
			{
				InvalidateRange(oldSel.Location, oldSel.Location + oldSel.Size);
				return;
			}

			_rectangles[0] = new Rectangle(0, -_historyMax, _width, newSel.Top + _historyMax);
			_rectangles[1] = new Rectangle(0, newSel.Bottom, _width, _height - newSel.Bottom);
			_rectangles[2] = new Rectangle(0, newSel.Top, newSel.Left, newSel.Height);
			_rectangles[3] = new Rectangle(newSel.Right, newSel.Top, _width - newSel.Right, newSel.Height + _historyMax);

			for (int i = 0; i < 4; i++)
			{
				Rectangle rect = Rectangle.Intersect(_rectangles[i], oldSel);
				if (!rect.IsEmpty && rect.Width > 0 && rect.Height > 0)
				{
					this.InvalidateRange(rect.Location, rect.Location + rect.Size);
				}
			}
		}

		private void ScrollSelection(int count)
		{
			if (_selection < 0) return;

			int minLine = -_history.Count;
			int maxLine = minLine;

			if (_activeBuffer != ScreenBufferType.Normal)
			{
				if (_selectionStart.Y >= 0)
					minLine = 0;

				if (_selectionEnd.Y >= 0)
					maxLine = 0;
			}

			_selectionStart.Y -= count;
			_selectionEnd.Y -= count;

			if (_selectionStart.Y < minLine)
			{
				_selectionStart.Y = minLine;
				if (_selection == TextSelectionMode.Linear)
					_selectionStart.X = 0;
			}
			if (_selectionEnd.Y < maxLine)
			{
				_selectionEnd.Y = maxLine;
				if (_selection == TextSelectionMode.Linear)
					_selectionEnd.X = 0;
			}

			if (_selectionStart.Y > _selectionEnd.Y || (_selectionStart.Y == _selectionEnd.Y && _selectionStart.X >= _selectionEnd.X))
			{
				_selection = NoSelection;
			}
		}

		private void ClearSelection()
		{
			if (_selection < 0)
				return;

			BufferingMode orig = this._buffering;
			if (orig >= 0)
				this.EndBuffering();

			_selection = NoSelection;
			InvalidateRange(_selectionStart, _selectionEnd);

			if (orig >= 0)
				this.BeginBuffering(orig);
		}



		#endregion


		#region selection

		/// <summary>
		/// Gets the last selected (copied) text.
		/// </summary>
		public string GetSelectedText()
		{
			bool linear;
			lock (this._sync)
			{
				if (_selection < 0)
				{
					return null;
				}
				StringBuilder builder = new StringBuilder();
				for (int i = _selectionStart.Y; i <= _selectionEnd.Y; i++)
				{
					if (i >= _height)
					{
						break;
					}
					int startX;
					if (i == _selectionStart.Y || _selection == TextSelectionMode.Block)
					{
						startX = _selectionStart.X;
					}
					else
					{
						startX = 0;
					}
					int endX;
					if (i == _selectionEnd.Y || _selection == TextSelectionMode.Block)
					{
						endX = _selectionEnd.X;
					}
					else
					{
						endX = this._width - 1;
					}
					if (i < 0)
					{
						int index = -i - 1;
						if (index < _history.Count)
						{
							TerminalCell[] cellArray = (TerminalCell[])_history[index];
							for (int j = startX; (j < cellArray.Length) && (j <= endX); j++)
							{
								builder.Append(cellArray[j].Character);
							}
						}
					}
					else
					{
						int rowStart = i * _width;
						int lastX = _width - 1;
						while (lastX >= 0)
						{
							if (_cells[rowStart + lastX].Character != ' ')
							{
								break;
							}
							lastX--;
						}
						for (int k = startX; (k <= lastX) && (k <= endX); k++)
						{
							builder.Append(_cells[rowStart + k].Character);
						}
					}

					if (_selection == TextSelectionMode.Block || i < _selectionEnd.Y)
						builder.Append('\n');
				}
				if (builder.Length == 0)
				{
					return null;
				}
				linear = builder[builder.Length - 1] == '\n';
				while (builder.Length > 0)
				{
					if (builder[builder.Length - 1] != '\n')
					{
						break;
					}
					builder.Length -= 1;
				}
				if (linear)
				{
					builder.Append('\n');
				}
				return builder.ToString().Replace("\n", "\r\n");
			}
		}


		/// <summary>
		/// Selects the word at the specified position.
		/// </summary>
		public void Select(Point pos, bool blockMode)
		{
			lock (this._sync)
			{
				if (pos.Y < -_history.Count || pos.Y >= _height || pos.X < 0 || pos.X >= _width)
				{
					Select(Point.Empty, Point.Empty, blockMode);
					return;
				}

				TerminalCell[] cells;
				int origin;

				if (pos.Y < 0)
				{
					cells = (TerminalCell[])this._history[-pos.Y - 1];
					origin = 0;

					if (pos.X >= cells.Length)
					{
						Select(Point.Empty, Point.Empty, blockMode);
						return;
					}
				}
				else
				{
					cells = this._cells;
					origin = pos.Y * _width;
				}

				Point start = pos;
				for (int x = pos.X; x >= 0; x--)
				{
					if (cells[origin + x].Character == ' ')
						break;

					start.X = x;
				}

				Point end = pos;
				for (int x = pos.X; x < this._width; x++)
				{
					if ((x >= cells.Length) || (cells[origin + x].Character == ' '))
						break;

					end.X = x;
				}

				this.Select(start, end, blockMode);
			}
		}

		// ==============================================================================
		/// <summary>
		/// Selects linear or block area between points specifies as "mouse coordinates".
		/// </summary>
		public void Select(Point start, Point end, bool blockMode)
		{
			lock (this._sync)
			{
				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}

				if (start == this._selectionStart && end == this._selectionEnd)
				{
					return;
				}


				// normalize parameters
				TextSelectionMode newMode = (blockMode ? TextSelectionMode.Block : TextSelectionMode.Linear);
				if ((start.Y > end.Y) || (start.Y == end.Y && start.X >= end.X))
					newMode = NoSelection;

				// selection mode is changed
				if (this._selection != newMode)
				{
					if (newMode >= 0)
					{
						InvalidateRange(start, end);
					}
					else
					{
						InvalidateRange(this._selectionStart, this._selectionEnd);
					}
				}

				// both old and new modes are linear
				else if (_selection == TextSelectionMode.Linear)
				{
					// new selection does not overlap the old one
					if (start.Y > _selectionEnd.Y || (start.Y == _selectionEnd.Y && start.X >= _selectionEnd.X) ||
						end.Y < _selectionStart.Y || (end.Y == _selectionStart.Y && end.X <= _selectionStart.X))
					{
						InvalidateRange(_selectionStart, _selectionEnd);
						InvalidateRange(start, end);
					}

					// overlapping selections: invalidate only the differences
					else
					{
						if (start.Y < _selectionStart.Y || (start.Y == _selectionStart.Y && start.X < _selectionStart.X))
							InvalidateRange(start, _selectionStart);
						if (end.Y > _selectionEnd.Y || (end.Y == _selectionEnd.Y && end.X > _selectionEnd.X))
							InvalidateRange(_selectionEnd, end);

						if (end.Y < _selectionEnd.Y || (end.Y == _selectionEnd.Y && end.X < _selectionEnd.X))
							InvalidateRange(end, _selectionEnd);
						if (start.Y > _selectionStart.Y || (start.Y == _selectionStart.Y && start.X > _selectionStart.X))
							InvalidateRange(_selectionStart, start);
					}
				}

				// both old and new modes are block
				else
				{
					Rectangle oldMode = new Rectangle(_selectionStart.X, _selectionStart.Y, _selectionEnd.X - _selectionStart.X, _selectionEnd.Y - _selectionStart.Y);
					Rectangle newModeRect = new Rectangle(start.X, start.Y, end.X - start.X, end.Y - start.Y);
					Rectangle intersection = Rectangle.Intersect(oldMode, newModeRect);

					InvalidateBlockDifference(oldMode, intersection);
					InvalidateBlockDifference(newModeRect, intersection);
				}

				this._selection = newMode;
				this._selectionStart = start;
				this._selectionEnd = end;

				RenderChanges();
			}
		}

		#endregion

		// ==============================================================================
		/// <summary>
		/// Scrolls the console window.
		/// </summary>
		/// <param name="position">New position of console window (0 is the last line of console window).</param>
		public void ScrollTo(int position)
		{
			lock (this._sync)
			{
				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}
				position = Math.Min(Math.Max(position, 0), this._history.Count);
				if (this._position == position)
				{
					return;
				}
				int delta = this._position - position;
				this._position = position;

				this.InvalidateAll();

				if (Math.Abs(delta) >= _height)
				{
					InvalidateCells(0, 0, this._width, _height);
				}
				else if (delta > 0)
				{
					MoveViewArea(0, delta, this._width, _height - delta, 0, 0);
					this.InvalidateCells(0, _height - delta, this._width, delta);
				}
				else
				{
					this.MoveViewArea(0, 0, this._width, _height + delta, 0, -delta);
					this.InvalidateCells(0, 0, this._width, -delta);
				}
				this.RenderChanges();
			}
		}

		// ==============================================================================
		/// <summary>
		/// Starts buffering of drawing (locks the screen buffer).
		/// </summary>
		/// <param name="mode">Mode of buffering.</param>
		/// <exception cref="TerminalException">Console is already buffering.</exception>
		public void BeginBuffering(BufferingMode mode)
		{
			if (mode == BufferingMode.Auto)
				mode = BufferingMode.Normal;

			lock (this._sync)
			{
				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}
				this._buffering = mode;
				this._historyCountOriginal = this._history.Count;
				this._scrolled = 0;
				this._cursorOriginal = this._cursor;
				this._cursorVisibleOriginal = this._cursorVisible;

				if (mode <= (BufferingMode)1)
					return;

				// re-render lines into original
				if (_position == 0)
				{
					Array.Copy(_cells, 0, _original, 0, _cells.Length);
				}
				else
				{
					for (int i = 0; i < _height; i++)
					{
						int ind = i - _position;
						if (ind >= 0)
						{
							Array.Copy(_cells, ind * _width, _original, i * _width, _width);
						}
						else
						{
							ind = -1 - ind;
							if (ind < _history.Count)
							{
								TerminalCell[] row = (TerminalCell[])_history[ind];
								int rowLength = row.Length;
								Array.Copy(row, 0, _original, i * _width, rowLength);
								Array.Copy(_empty, 0, _original, i * _width + rowLength, _width - rowLength);
							}
							else
							{
								Array.Copy(_empty, 0, _original, i * _width, _width);
							}
						}
					}
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Ends printing buffering and invalidates current console window.
		/// </summary>
		/// <exception cref="TerminalException">Console is not buffering.</exception>
		public void EndBuffering()
		{
			BufferingMode orig;
			lock (this._sync)
			{
				if (this._buffering < BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is not locked.");
				}
				orig = this._buffering;
				this._buffering = (BufferingMode)(-1);

				if (this._historyCountOriginal != this._history.Count)
				{
					this.InvalidateAll();
				}

				if (orig <= (BufferingMode)1)
				{
					if (orig > 0)
					{
						if (this._cursorVisible && (this._cursor.X < _width))
						{
							this.InvalidateCells(this._cursor.X, this._cursor.Y + this._position, 1, 1);
						}
						if (this._cursorVisibleOriginal)
						{
							this._cursorOriginal.Y -= this._scrolled;
							if (!((this._cursor == this._cursorOriginal) && this._cursorVisible))
							{
								if (this._cursorOriginal.X < _width)
								{
									this.InvalidateCells(this._cursorOriginal.X, this._cursorOriginal.Y + this._position, 1, 1);
								}
							}
						}

						this.RenderChanges();
					}
				}
				else
				{
					// apply the scrolling to the original state and to the selection
					int orig_selStart = 0, orig_selEnd = 0;
					int new_selStart = 0, new_selEnd = 0;

					if (this._scrolled > 0)
					{
						if (this._scrolled < this._height)
						{
							int copypos = this._scrolled * this._width;
							int length = this._width * this._height;

							int remaining = this._height - this._scrolled;

							Array.Copy(this._original, copypos, this._original, 0, length - copypos);
							this.MoveViewArea(0, this._scrolled, this._width, remaining, 0, 0);
						}

						orig_selStart = this._selectionStart.Y * _width + this._selectionStart.X;
						orig_selEnd = this._selectionEnd.Y * _width + this._selectionEnd.X;

						this.ScrollSelection(this._scrolled);

						new_selStart = this._selectionStart.Y * _width + this._selectionStart.X;
						new_selEnd = this._selectionEnd.Y * _width + this._selectionEnd.X;
					}


					// iterate through all visible lines and find non-identical parts
					int posInCells = 0;
					int posInOriginal = this._position * _width;

					for (int y = _position; y < _height; y++)
					{
						bool containsCursor = (y == (this._cursor.Y + _position) && this._cursorVisible) ||
							(y == (this._cursorOriginal.Y + _position) && this._cursorVisibleOriginal);

						bool common = true;
						int startCol = 0;

						for (int x = 0; x <= _width; x++) // this is correct, compares from 0 to width
						{
							bool equal;
							if (x < _width)
							{
								equal = false;
								if (!containsCursor || (x != this._cursor.X && x != this._cursorOriginal.X))
								{
									TerminalCell cell1 = this._cells[posInCells];
									TerminalCell cell2 = this._original[posInOriginal];

									if (cell1.BackColor == cell2.BackColor && cell1.Character == cell2.Character)
									{
										if (cell1.Character == ' ')
										{
											// both are empty, but not really - they can also be colored
											equal = true;
										}
										else
										{
											if (cell1.ForeColor == cell2.ForeColor &&
												cell1.Bold == cell2.Bold && cell1.Italic == cell2.Italic && cell1.Underline == cell2.Underline)
												equal = true;
										}
									}
								}

								// only repair/clear column if needed
								if (equal && this._selection >= 0 && _scrolled > 0)
								{
									// check if selection changed
									bool newsel = (new_selStart <= posInCells && posInCells <= new_selEnd);
									bool oldsel = (orig_selStart <= posInCells && posInCells <= orig_selEnd);

									if (newsel != oldsel)
										equal = false;
								}

								posInCells++;
								posInOriginal++;
							}
							else
							{
								// end of line
								equal = true;
							}

							if (equal != common)
							{
								// switch to another state
								if (!common)
									InvalidateCells(startCol, y, x - startCol, 1);

								common = equal;
								startCol = x;
							}
						}
					}

					this.RenderChanges();
				}
			}
		}

		#region actions
		// ==============================================================================
		/// <summary>
		/// Invalidates entire view.
		/// </summary>
		internal virtual void InvalidateAll()
		{ }

		// ==============================================================================
		/// <summary>
		/// Happens when changes are to be rendered.
		/// </summary>
		internal virtual void RenderChanges()
		{ }



		// ==============================================================================
		/// <summary>
		/// Invalidates settings (character, colors, attributes) of cells in specified area.
		/// </summary>
		/// <param name="x">The left position of the rectangle.</param>
		/// <param name="y">The top position of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		internal virtual void InvalidateCells(int x, int y, int width, int height)
		{ }

		// ==============================================================================
		/// <summary>
		/// Invalidates settings (character, colors, attributes) of cells in specified area.
		/// Rectangle is expanded with one position from start and one position from end.
		/// </summary>
		/// <param name="x">The left position of the rectangle.</param>
		/// <param name="y">The top position of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		internal virtual void InvalidateCellsExpanded(int x, int y, int width, int height)
		{ }

		// ==============================================================================
		/// <summary>
		/// Moves the specified area to the new place.
		/// </summary>
		/// <param name="x">The left position of the source rectangle.</param>
		/// <param name="y">The top position of the source rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		/// <param name="destX">The destination for left position of the rectangle.</param>
		/// <param name="destY">The destination for top position of the rectangle.</param>
		internal virtual void MoveViewArea(int x, int y, int width, int height, int destX, int destY)
		{ }



		// ==============================================================================
		/// <summary>
		/// Moves contents of one area to another without validate events (copy-paste).
		/// </summary>
		private void CopyArea(int sx, int sy, int width, int height, int tx, int ty)
		{
			// copy
			TerminalCell[] copy = new TerminalCell[width * height];
			for (int i = 0; i < height; i++)
			{
				Array.Copy(_cells, (i + sy) * _width + sx, copy, i * width, width);
			}

			// paste
			for (int i = 0; i < height; i++)
			{
				Array.Copy(copy, i * width, _cells, (i + ty) * _width + tx, width);
			}
		}

		// ==============================================================================
		/// <summary>
		/// Fills part of console with empty characters.
		/// </summary>
		/// <param name="x">The left position of the rectangle.</param>
		/// <param name="y">The top position of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		private void FillEmpty(int x, int y, int width, int height)
		{
			TerminalCell empty = new TerminalCell();
			empty.Character = ' ';
			empty.BackColor = this._backIndex;
			empty.ForeColor = this._foreIndex;
			empty.Italic = false;
			empty.Underline = ConsoleUnderline.None;
			empty.Bold = false;

			int targetIndex = y * this._width + x;
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < width; j++)
				{
					_cells[targetIndex + j] = empty;
				}
				targetIndex += this._width;
			}
		}

		// ==============================================================================
		/// <summary>
		/// Checks range of specified area and returns true if the area is OK.
		/// </summary>
		private bool IsValidArea(int x, int y, int width, int height)
		{
			if (x < 0)
				return false;
			if (y < 0)
				return false;
			int ie = x + width;
			if (ie > _width)
				return false;
			int ye = y + height;
			if (ye > _height)
				return false;
			return true;
		}


		// ==============================================================================
		/// <summary>
		/// Clears character screen in the specified area (background color is applied).
		/// Text cursor is not moved. Areas out of console range are ignored.
		/// </summary>
		/// <param name="x">The left position of the rectangle.</param>
		/// <param name="y">The top position of the rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		public void ClearArea(int x, int y, int width, int height)
		{
			if (!IsValidArea(x, y, width, height))
				return;

			lock (this._sync)
			{
				this.ClearSelection();
				this.FillEmpty(x, y, width, height);

				if (this._buffering <= (BufferingMode)1)
				{
					this.RenderChanges();
					this.InvalidateCellsExpanded(x, y + this._position, width, height);
					if (this._buffering <= BufferingMode.Normal)
					{
						this.ShowCursor();
					}
					else
					{
						this._cursorOriginal.Y -= this._scrolled;
						this._scrolled = 0;
						if (
							 (this._cursorOriginal.X >= 0)
						  && (this._cursorOriginal.Y >= 0)
						  && (this._cursorOriginal.X < x + width)
						  && (this._cursorOriginal.Y < y + height))
						{
							this._cursorVisibleOriginal = false;
						}
					}
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Clears the parts of the specified rectangle that lie outside of the invalid rectangle
		/// (the whole rectangle when the invalid rectangle is empty).
		/// </summary>
		/// <param name="rectangle">The rectangle (in characters) to clear.</param>
		/// <param name="invalid">The rectangle (in characters) to keep.</param>
		private void ClearDifference(Rectangle rectangle, Rectangle invalid)
		{
			// clear whole area at once
			if (invalid.IsEmpty)
			{
				ClearArea(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
				return;
			}

			// clear only differences
			_rectangles[0] = new Rectangle(0, 0, _width, invalid.Top);
			_rectangles[1] = new Rectangle(0, invalid.Bottom, _width, _height - invalid.Bottom);
			_rectangles[2] = new Rectangle(0, invalid.Top, invalid.Left, invalid.Height);
			_rectangles[3] = new Rectangle(invalid.Right, invalid.Top, _width - invalid.Right, invalid.Height);

			for (int i = 0; i < 4; i++)
			{
				Rectangle rect = Rectangle.Intersect(_rectangles[i], rectangle);
				if (!rect.IsEmpty)
					ClearArea(rect.X, rect.Y, rect.Width, rect.Height);
			}
		}

		// ==============================================================================
		/// <summary>
		/// Moves the rectangle in the screen buffer to the specified position.
		/// </summary>
		/// <param name="x">The left position of the source rectangle.</param>
		/// <param name="y">The top position of the source rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		/// <param name="x2">The destination for left position of the rectangle.</param>
		/// <param name="y2">The destination for top position of the rectangle.</param>
		/// <exception cref="TerminalException">Cannot perform the operation because the screen buffer is not locked.</exception>
		public void MoveArea(int x, int y, int width, int height, int x2, int y2)
		{
			if (!IsValidArea(x, y, width, height))
				return;
			if (!IsValidArea(x2, y2, width, height))
				return;

			// copy and paste
			Rectangle first = new Rectangle(x, y, width, height);
			Rectangle second = new Rectangle(x2, y2, width, height);
			Rectangle intersection = Rectangle.Intersect(first, second);

			lock (this._sync)
			{
				if (this._buffering < BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is not locked.");
				}

				ClearSelection();

				if (this._buffering > (BufferingMode)1)
				{
					this.CopyArea(x, y, width, height, x2, y2);
					this.ClearDifference(first, intersection);
				}
				else
				{
					RenderChanges();

					// if not buffering, hide cursor
					if (this._buffering <= BufferingMode.Normal)
					{
						HideCursor();
					}

					// paste
					this.CopyArea(x, y, width, height, x2, y2);

					// invalidate moved area
					if (_position > 0)
					{
						int height2 = _height - _position;
						if (height2 > 0)
						{
							int invalidhei = Math.Min(Math.Max(0, Math.Max(first.Bottom, second.Bottom) - height2), height);
							int moveHei = height - invalidhei;
							if (invalidhei < height)
								this.MoveViewArea(x, y + this._position, width, moveHei, x2, y2 + this._position);
							if (invalidhei > 0)
								InvalidateCells(x2, y2 + this._position + height - invalidhei, width, invalidhei);
						}
					}
					else
					{
						this.MoveViewArea(x, y + this._position, width, height, x2, y2 + this._position);
					}

					this.ClearDifference(first, intersection);
					this.RenderChanges();

					// if not buffering, show cursor
					if (this._buffering <= BufferingMode.Normal)
					{
						this.ShowCursor();
					}
				}
			}
		}

		#endregion

		#region older stuff

		// ==============================================================================
		/// <summary>
		/// Clones specified line.
		/// </summary>
		private TerminalCell[] CloneLine(int y)
		{
			int lineindex = y * _width;

			// find the last non empty cell
			for (int i = _width - 1; i >= 0; i--)
			{
				if (_cells[lineindex + i].Character != ' ' || _cells[lineindex + i].BackColor != 0)
				{
					TerminalCell[] arr = new TerminalCell[i + 1];
					Array.Copy(_cells, lineindex, arr, 0, i + 1);
					return arr;
				}
			}
			return new TerminalCell[0];
		}

		// ==============================================================================
		/// <summary>
		/// Performs linefeed (new line) command.
		/// </summary>
		/// <exception cref="TerminalException">Cannot perform the operation because the screen buffer is not locked.</exception>
		private void LineFeed()
		{
			if (this._areaTop != 0 || this._areaBottom != _height)
			{
				this.MoveArea(0, this._areaTop + 1, this._width, this._areaBottom - this._areaTop - 1, 0, this._areaTop);
				this._cursor.Y--;
				return;
			}

			bool invalidate = false;
			if (_buffering <= (BufferingMode)1)
			{
				this.RenderChanges();
				invalidate = true;
			}
			else if (_scrolled == 0)
			{
				invalidate = true;
			}

			if (invalidate && this._cursorVisibleOriginal)
			{
				this._cursorVisibleOriginal = false;
				bool visible = this._cursorVisible;
				this._cursorVisible = false;
				this.InvalidateCells(this._cursorOriginal.X, this._cursorOriginal.Y + this._position, 1, 1);
				this.RenderChanges();
				this._cursorVisible = visible;
			}

			if (this._activeBuffer == ScreenBufferType.Normal)
			{
				if (_historyMax > 0)
					this._history.Insert(0, CloneLine(0));

				if (this._history.Count >= this._historyMax)
					this._history.RemoveRange(this._historyMax, this._history.Count - this._historyMax);
			}

			this.CopyArea(0, 1, _width, _height - 1, 0, 0);
			this.FillEmpty(0, _height - 1, _width, 1);


			if (this._position == 0)
			{
				if (this._buffering <= (BufferingMode)1)
				{
					this._cursor.Y--;
					this.ScrollSelection(1);
					this.MoveViewArea(0, 1, this._width, _height - 1, 0, 0);
					this.InvalidateCellsExpanded(0, _height - 1, this._width, 1);

					if (this._buffering < (BufferingMode)1)
						this.ShowCursor();
				}
				else
				{
					// cursor would be invalidated by entire screen (buffered)
					this._cursor.Y--;
				}
				this._scrolled++;
			}
			else
			{
				if (this._activeBuffer == ScreenBufferType.Normal)
				{
					this._cursor.Y--;
					this._position++;
					ScrollSelection(1);
				}
				else
				{
					this._cursor.Y--;
					ScrollSelection(1);
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Clears character screen (background color is applied) and optionally the backlog,
		/// cursor moves to the left upper corner.
		/// </summary>
		public void Clear(bool scrollback)
		{
			lock (this._sync)
			{
				this.SetCursorPosition(0, 0);
				this.ClearArea(0, 0, _width, _height);

				if (scrollback)
				{
					ClearSelection();
					this._history.Clear();
					this.ScrollTo(0);
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Switches buffer.
		/// </summary>
		/// <param name="bufferType">New buffer.</param>
		/// <param name="clear">Determines if the buffer should be cleared.</param>
		/// <exception cref="TerminalException">Cannot perform the operation because the screen buffer is not locked.</exception>
		public void SwitchBuffer(ScreenBufferType bufferType, bool clear)
		{
			lock (this._sync)
			{
				if (this._buffering < BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is not locked.");
				}
				if (this._activeBuffer == bufferType)
				{
					return;
				}

				switch (bufferType)
				{
					case ScreenBufferType.Normal:
					case ScreenBufferType.Alternate:
						BufferingMode orig = this._buffering;
						if (orig <= (BufferingMode)1)
						{
							EndBuffering();
							ClearSelection();
							BeginBuffering(BufferingMode.Normal);
						}
						else if ((_scrolled > 0 && _scrolled < _height) || _selection >= 0)
						{
							EndBuffering();
							ClearSelection();
							BeginBuffering(orig);
						}

						// invalidates history
						bool historyChanged = false;
						if (_position != 0)
						{
							_position = 0;
							historyChanged = true;
						}

						if (bufferType == ScreenBufferType.Alternate)
						{
							if (_history.Count < _historyMax - 1)
								historyChanged = true;
							for (int i = 0; i < _height; i++)
								_history.Insert(0, CloneLine(i));
						}
						else
						{
							_history.RemoveRange(0, Math.Min(_height, _history.Count));
							if (_history.Count < _historyMax - 1)
								historyChanged = true;
						}

						if (historyChanged)
							InvalidateAll();


						// switch to new buffer
						TerminalCell[] temp = _cells;
						_cells = _cellsBack;
						_cellsBack = temp;

						_activeBuffer = bufferType;

						if (clear)
						{
							FillEmpty(0, 0, _width, _height);
						}
						return;
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets horizontal position of cursor inside console window.
		/// </summary>
		public int CursorX
		{
			get
			{
				lock (this._sync)
				{
					return Math.Min(this._cursor.X, this._width - 1);
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets vertical position of cursor inside console window.
		/// </summary>
		public int CursorY
		{
			get { return this._cursor.Y; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets or sets value determining if the cursor is visible or not.
		/// </summary>
		public bool CursorVisible
		{
			get { return this._cursorVisible; }
			set
			{
				lock (this._sync)
				{
					if (this._cursorVisible == value)
					{
						return;
					}
					this._cursorVisible = value;
					if (this._buffering <= BufferingMode.Normal)
					{
						this.InvalidateCells(this._cursor.X, this._cursor.Y + this._position, 1, 1);
					}
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Hides terminal cursor.
		/// </summary>
		private void HideCursor()
		{
			if (this._cursorVisible)
			{
				this._cursorVisible = false;
				if (this._cursor.X < _width)
				{
					this.InvalidateCells(this._cursor.X, this._cursor.Y + this._position, 1, 1);
					this.RenderChanges();
				}
				this._cursorVisible = true;
			}
		}

		// ==============================================================================
		/// <summary>
		/// Shows terminal cursor, if needed.
		/// </summary>
		private void ShowCursor()
		{
			if (this._cursorVisible)
			{
				this.InvalidateCells(this._cursor.X, this._cursor.Y + this._position, 1, 1);
				this.RenderChanges();
			}
		}

		// ==============================================================================
		/// <summary>
		/// Gets height of the terminal in characters.
		/// </summary>
		public int Height
		{
			get { return _height; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets width of the terminal in characters.
		/// </summary>
		public int Width
		{
			get { return _width; }
		}

		// ==============================================================================
		/// <summary>
		/// Gets buffer of terminal characters and attributes. 
		/// Buffer is array with size of height * width.
		/// </summary>
		public TerminalCell[] Cells
		{
			get { return _cells; }
		}

		// ==============================================================================
		/// <summary>
		/// Sets cursor to the new position (limited to the current console size).
		/// </summary>
		/// <param name="x">The horizontal position of the cursor in characters.</param>
		/// <param name="y">The vertical position of the cursor in characters.</param>
		public void SetCursorPosition(int x, int y)
		{
			lock (this._sync)
			{
				int oldX = this._cursor.X;
				int oldY = this._cursor.Y;
				this._cursor.X = Math.Max(Math.Min(x, _width - 1), 0);
				this._cursor.Y = Math.Max(Math.Min(y, _height - 1), 0);
				if (this._cursorVisible && this._buffering <= BufferingMode.Normal)
				{
					this.InvalidateCells(oldX, oldY + this._position, 1, 1);
					this.InvalidateCells(this._cursor.X, this._cursor.Y + this._position, 1, 1);
				}
			}
		}

		// ==============================================================================
		/// <summary>
		/// Moves the cursor to a new line (or to the start of the line for carriage return)
		/// and invalidates the written part of the current line.
		/// </summary>
		private void NewLine(char ch, bool hideCursor, ref int invalW1, ref int invalW2)
		{
			if (this._cursor.X >= _width)
			{
				if (ch == '\n')
					ch = '\0';
			}

			if ((this._buffering <= (BufferingMode)1) && (invalW2 >= invalW1))
			{
				this.InvalidateCells(invalW1, this._cursor.Y + this._position, invalW2 - invalW1 + 1, 1);
			}

			if (ch != '\n')
			{
				this._cursor.X = 0;
			}

			invalW1 = this._cursor.X;
			invalW2 = this._cursor.X;

			if (ch != '\r')
			{
				this._cursor.Y++;
				if (this._cursor.Y == this._areaBottom)
				{
					this.LineFeed();
					return;
				}
				if (this._cursor.Y >= _height)
				{
					this._cursor.Y = _height - 1;
				}
			}

			if (hideCursor && (invalW1 < _width))
				invalW2++;
		}

		// ==============================================================================
		/// <summary>
		/// Writes string to the screen buffer at the cursor position.
		/// </summary>
		/// <param name="text">The string to write.</param>
		/// <exception cref="TerminalException">Cannot perform the operation because the screen buffer is not locked.</exception>
		public void Write(string text)
		{
			lock (this._sync)
			{
				if (this._buffering < BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is not locked.");
				}

				int invalW1 = this._cursor.X;
				int invalW2 = this._cursor.X;

				bool hideCursor;

				if (this._buffering < (BufferingMode)1)
				{
					hideCursor = this._cursorVisible;
					if (hideCursor && (this._cursor.X < _width))
						invalW2++;
				}
				else
				{
					hideCursor = false;
				}

				TerminalCell fill = new TerminalCell();
				fill.BackColor = this._backIndex;
				fill.ForeColor = this._foreIndex;
				fill.Italic = this._italic;
				fill.Underline = this._underline;
				fill.Bold = this._intensity == TextIntensity.Bold;

				for (int index = 0; index < text.Length; index++)
				{
					char ch = text[index];
					switch (ch)
					{
						case '\a':
							continue; // ignore

						case '\b':
						case '\x007f':
							// backspace / del
							if (this._cursor.X > 0)
							{
								this._cursor.X--;
								if (ch == '\x007f')
								{
									fill.Character = ' ';
									this._cells[(this._cursor.Y * _width) + this._cursor.X] = fill;
								}
								if (this._cursor.X < invalW1)
								{
									invalW1 = this._cursor.X;
								}
								continue;
							}

							// back line wraps
							if (this._cursor.Y <= 0 || !this._options.BackspaceWrap)
								continue;

							// invalidate the rest of current line
							if (this._buffering <= (BufferingMode)1)
							{
								if (invalW2 > invalW1)
									this.InvalidateCells(invalW1, this._cursor.Y + this._position, invalW2 - invalW1, 1);
								invalW1 = _width - 1;
								if (!hideCursor)
									invalW2 = invalW1;
								else
									invalW2 = _width;
							}

							this._cursor.Y--;
							this._cursor.X = this._width - 1;
							if (ch == '\x007f')
							{
								fill.Character = ' ';
								this._cells[(this._cursor.Y * _width) + this._cursor.X] = fill;
							}
							continue;

						case '\n':
						case '\r':
							NewLine(ch, hideCursor, ref invalW1, ref invalW2);
							continue;

						case '\t':
							// shift to next tab stop
							this._cursor.X = (this._cursor.X | 7) + 1;
							if (this._cursor.X >= this._width)
							{
								if (this._options.AutoWrap)
								{
									// new line past the edge; old way: use new line to show tab on the end of line
									if (this._cursor.X > this._width || this._options.DosWrap)
										NewLine(ch, hideCursor, ref invalW1, ref invalW2);
									continue;
								}
								this._cursor.X = this._width - 1;
							}
							int tabEnd = this._cursor.X;
							if (hideCursor && (tabEnd < _width))
								tabEnd++;
							if (tabEnd > invalW2)
								invalW2 = tabEnd;
							continue;
					}

					// regular character
					if (this._cursor.X >= _width)
					{
						// wrap to a new line and write the character there
						index--;
						NewLine(ch, hideCursor, ref invalW1, ref invalW2);
						continue;
					}

					int dim;

					// tab
					if (ch == '\t')
					{
						// compute tab size to next tab stop
						dim = ((this._cursor.X | 7) + 1) - this._cursor.X;
					}
					else
					{
						dim = 1;
					}
					if (ch < ' ')
					{
						ch = ' ';
					}
					fill.Character = ch;
					bool newLine = false;
					for (int i = 0; i < dim; i++)
					{
						this._cells[(this._cursor.Y * _width) + this._cursor.X] = fill;
						this._cursor.X++;
						if (this._cursor.X >= _width)
						{
							if (this._options.AutoWrap)
							{
								// old way: use new line to show tab on the end of line
								newLine = this._cursor.X > this._width || this._options.DosWrap;
								break;
							}
							this._cursor.X = this._width - 1;
						}
					}
					if (newLine)
					{
						NewLine(ch, hideCursor, ref invalW1, ref invalW2);
						continue;
					}

					int end = this._cursor.X;
					if (hideCursor && (end < _width))
						end++;

					if (end > invalW2)
						invalW2 = end;
				}

				if ((this._buffering <= (BufferingMode)1) && (invalW2 > invalW1))
				{
					this.InvalidateCells(invalW1, this._cursor.Y + this._position, invalW2 - invalW1, 1);
				}
				if (this._buffering <= BufferingMode.Normal)
				{
					this.RenderChanges();
				}
			}
		}
		#endregion

		// ==============================================================================
		/// <summary>
		/// Renders current console window (using font) to new bitmap.
		/// </summary>
		/// <param name="font">The terminal font to use.</param>
		/// <returns>Rendered bitmap image of current terminal state.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		public Bitmap DrawToBitmap(TerminalFont font)
		{
			lock (this._sync)
			{
				Bitmap bitmap = new Bitmap(_width * font.Width, _height * font.Height);
				Graphics g = Graphics.FromImage(bitmap);
				try
				{
					this.Draw(g, font, 0, 0, this._width, this._height);
				}
				finally
				{
					if (g != null)
					{
						g.Dispose();
					}
				}
				return bitmap;
			}
		}

		// ==============================================================================
		/// <summary>
		/// Renders current console window (using font) to specified graphics.
		/// </summary>
		/// <param name="g">The graphics device.</param>
		/// <param name="font">The terminal font to use.</param>
		/// <param name="x">The horizontal position of the graphics device.</param>
		/// <param name="y">The vertical position of the graphics device.</param>
		/// <param name="width">The width of the displayed area (in characters).</param>
		/// <param name="height">The height of the displayed area (in characters).</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Draw(Graphics g, TerminalFont font, int x, int y, int width, int height)
		{
			lock (this._sync)
			{
				ColorBrush fontBack = this._brushes[0];

				if (this._options.ColorScheme != ColorScheme.Terminal)
				{
					int foreground = 0;
					int background = 0;
					FontStyle style;
					this._options.GetConsoleColors(this._palette, false, ConsoleUnderline.None, false, ref foreground, ref background, out style);
					if (background < 16)
					{
						if (this._brushes[background] == null)
							this._brushes[background] = new ColorBrush(this._palette.GetColor(background));
						fontBack = this._brushes[background];
					}
				}

				int lastBack = 0;
				ColorBrush back = this._brushes[0];

				int lastFont = 0;
				ColorBrush fore = this._brushes[0];

				IntPtr hdc = g.GetHdc();
				try
				{
					DeviceContextSettings.SetTextAlignment(hdc, 6);
					DeviceContextSettings.SetBackgroundMode(hdc, 2);

					font.PrepareStyles();
					int fontWidth = font.Width;
					int fontHeight = font.Height;

					int position = (y - this._position) * _width + x;
					int ypos = y;

					for (int j = 0; j < height; j++)
					{
						int xpos = x;
						TerminalCell[] historyLine = null;
						if (position < 0)
						{
							int historyIndex = (-position - 1) / _width;
							if (historyIndex < _history.Count)
							{
								historyLine = (TerminalCell[])_history[historyIndex];
							}
							else
							{
								historyLine = new TerminalCell[0];
							}
						}

						if (ypos < 0 || ypos >= _height)
						{
							// out of extent
							font.FillCells(hdc, (xpos) * fontWidth, ypos * fontHeight, width, fontBack);
							position += _width;
							ypos++;
							continue;
						}

						// additional rendering for cursor and selection
						bool hasCursor = this._cursorVisible && (this._buffering <= BufferingMode.Normal) && ypos == this._cursor.Y + this._position;

						int startSelection = _width;
						int endSelection = -1;

						int line = ypos - _position;
						if ((_selection >= 0) && (_selectionStart.Y <= line) && (line <= _selectionEnd.Y))
						{
							if (line == this._selectionStart.Y || _selection == TextSelectionMode.Block)
								startSelection = this._selectionStart.X;
							else
								startSelection = 0;

							if (line == this._selectionEnd.Y || _selection == TextSelectionMode.Block)
								endSelection = this._selectionEnd.X+1;
							else
								endSelection = _width;
						}

						// --- render the line
						for (int i = 0; i < width; i++)
						{
							if (xpos < 0)
							{
								font.FillCells(hdc, (xpos) * fontWidth, ypos * fontHeight, Math.Min(width, -xpos), fontBack);
								i = -xpos;

								// done?
								if (i >= width)
									break;
							}

							TerminalCell current;
							FontStyle style = FontStyle.Regular;

							// check what to write
							if (position >= 0)
							{
								if (xpos >= this._width)
								{
									// beyond the console, clear to EOL
									font.FillCells(hdc, (xpos) * fontWidth, ypos * fontHeight, width - i, fontBack);
									continue;
								}

								// get char
								current = _cells[position + i];
							}
							else
							{
								// out of console history, take EOL characters (empty)
								if (xpos >= historyLine.Length)
								{
									current = _empty[0];
								}
								else
								{
									current = historyLine[xpos];
								}
							}

							// first compute attributes
							int foreColor = current.ForeColor;
							int backColor = current.BackColor;

							if (this._options.ColorScheme == ColorScheme.Terminal)
							{
								if (current.Italic)
									style |= FontStyle.Italic;
								if (current.Underline != ConsoleUnderline.None)
									style |= FontStyle.Underline;
								if (current.Bold)
									style |= FontStyle.Bold;
							}
							else
							{
								this._options.GetConsoleColors(this._palette, current.Italic, current.Underline, current.Bold, ref foreColor, ref backColor, out style);
							}

							bool cursor = false;
							bool inverted = false;

							// cursor?
							if (hasCursor && xpos == this._cursor.X)
							{
								cursor = true;
								// create cursor
								if (backColor != 3)
								{
									backColor = 10;
									foreColor = 0;
								}
								else
								{
									backColor = 11;
									foreColor = 0;
								}
							}
							// selected?
							else if (xpos >= startSelection && xpos < endSelection)
							{
								// swap colors
								int temp = foreColor;
								foreColor = backColor;
								backColor = temp;

								if (foreColor == backColor)
									backColor = 7;
								else if (foreColor == 7)
									backColor = 0;

								inverted = true;
							}

							// ------------------------------------------------------
							// now render the character
							if (lastBack != backColor)
							{
								if (lastBack >= 16)
									back.Dispose();

								if (backColor >= 16)
									back = new ColorBrush(this._palette.GetColor(backColor));
								else
								{
									if (this._brushes[backColor] == null)
										this._brushes[backColor] = new ColorBrush(this._palette.GetColor(backColor));
									back = this._brushes[backColor];
								}
								lastBack = backColor;
							}
							char chr = current.Character;

							// bulk fill optimization
							if (!cursor && chr == ' ')
							{
								// search for more characters
								int drawSpan = 1;
								for (; xpos + drawSpan < _width; drawSpan++)
								{
									if (i + drawSpan >= width)
										break;

									if (ypos == this._cursor.Y + this._position && (xpos + drawSpan) == this._cursor.X)
									{
										// there is a cursor, it is not empty
										break;
									}

									if (inverted)
									{
										// end of selection range?
										if ((xpos + drawSpan) >= endSelection)
											break;
									}
									else if ((xpos + drawSpan) >= startSelection && (xpos + drawSpan) < endSelection)
									{
										// start of selection range
										break;
									}

									TerminalCell span;
									if (position >= 0)
									{
										span = _cells[position + i + drawSpan];
									}
									else
									{
										if ((xpos + drawSpan) >= historyLine.Length)
											span = _empty[0];
										else
											span = historyLine[xpos + drawSpan];
									}

									if (span.Character != chr)
										break;

									if (span.BackColor != current.BackColor)
										break;
								}

								// draw
								font.FillCells(hdc, xpos * fontWidth, ypos * fontHeight, drawSpan, back);

								xpos += drawSpan;
								i += (drawSpan - 1);
								continue;
							}

							if (lastFont != foreColor)
							{
								if (lastFont >= 16)
									fore.Dispose();

								if (foreColor >= 16)
									fore = new ColorBrush(this._palette.GetColor(foreColor));
								else
								{
									if (this._brushes[foreColor] == null)
										this._brushes[foreColor] = new ColorBrush(this._palette.GetColor(foreColor));
									fore = this._brushes[foreColor];
								}

								lastFont = foreColor;
							}

							// single character drawing
							font.DrawCharacter(hdc, chr, (xpos) * fontWidth, ypos * fontHeight, style, fore, back);
							xpos++;
						} //- width

						position += _width;
						ypos++;
					} // - height

				}
				finally
				{
					g.ReleaseHdc(hdc);

					if (lastFont >= 16)
						fore.Dispose();

					if (lastBack >= 16)
						back.Dispose();
				}
			}
		}
		#region capture implementations


		// ==============================================================================
		/// <summary>
		/// Outputs current console as text.
		/// </summary>
		/// <param name="output">The destination stream.</param>
		/// <param name="cells">The cell buffer to capture.</param>
		/// <param name="history">If set to <b>true</b>, console history will be captured too.</param>
		private void CaptureText(Stream output, TerminalCell[] cells, bool history)
		{
			#region checks
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (cells == null)
			{
				throw new ArgumentNullException("cells");
			}
			#endregion
			lock (this._sync)
			{
				StreamWriter writer = new StreamWriter(output);
				ArrayList lines = new ArrayList();
				if (history)
				{
					lines.AddRange(_history);
				}
				int column = 0;
				TerminalCell[] line = new TerminalCell[_width];
				for (int i = 0; i < cells.Length; i++)
				{
					if (column >= _width)
					{
						lines.Insert(0, line);
						column = 0;
						line = new TerminalCell[_width];
					}
					line[column] = cells[i];
					column++;
				}
				lines.Insert(0, line);
				for (int j = lines.Count - 1; j >= 0; j--)
				{
					TerminalCell[] row = (TerminalCell[])lines[j];
					for (int k = 0; k < row.Length; k++)
					{
						char ch = row[k].Character;
						writer.Write((ch < ' ') ? ' ' : ch);
					}
					writer.WriteLine();
				}
				writer.Flush();
			}
		}

		// ==============================================================================
		/// <summary>
		/// Outputs current console as ANSI text.
		/// </summary>
		/// <param name="output">The destination stream.</param>
		/// <param name="cells">The cell buffer to capture.</param>
		/// <param name="history">If set to <b>true</b>, console history will be captured too.</param>
		/// <param name="lockSize">Maintain console dimensions.</param>
		private void CaptureAnsi(Stream output, TerminalCell[] cells, bool history, bool lockSize)
		{
			#region checks
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (cells == null)
			{
				throw new ArgumentNullException("cells");
			}
			#endregion
			lock (this._sync)
			{
				StreamWriter writer = new StreamWriter(output);
				if (lockSize)
				{
					writer.Write("\x001b[{0}$|\x001b[{1}*|", _width, _height);
				}
				ArrayList lines = new ArrayList();
				if (history)
				{
					lines.AddRange(_history);
				}
				int column = 0;
				TerminalCell[] line = new TerminalCell[_width];
				for (int i = 0; i < cells.Length; i++)
				{
					if (column >= _width)
					{
						lines.Insert(0, line);
						column = 0;
						line = new TerminalCell[_width];
					}
					line[column] = cells[i];
					column++;
				}
				lines.Insert(0, line);
				ArrayList codes = new ArrayList();
				int lastBack = -1;
				int lastFore = -1;
				ConsoleUnderline underline = ConsoleUnderline.None;
				for (int j = lines.Count - 1; j >= 0; j--)
				{
					TerminalCell[] row = (TerminalCell[])lines[j];
					for (int k = 0; k < row.Length; k++)
					{
						if (lastBack != row[k].BackColor)
						{
							lastBack = row[k].BackColor;
							codes.Add(TerminalPalette.GetSgrCode(lastBack, false));
						}
						if (lastFore != row[k].ForeColor)
						{
							lastFore = row[k].ForeColor;
							codes.Add(TerminalPalette.GetSgrCode(lastFore, true));
						}
						if (underline != row[k].Underline)
						{
							underline = row[k].Underline;
							switch (underline)
							{
								case ConsoleUnderline.None:
									codes.Add(24);
									break;

								case ConsoleUnderline.Single:
									codes.Add(4);
									break;

								case ConsoleUnderline.Double:
									codes.Add(21);
									break;
							}
						}
						if (codes.Count > 0)
						{
							writer.Write("\x001b[{0}", codes[0]);
							for (int m = 1; m < codes.Count; m++)
							{
								writer.Write(";{0}", codes[m]);
							}
							writer.Write("m");
							codes.Clear();
						}
						char ch = row[k].Character;
						writer.Write((ch < ' ') ? ' ' : ch);
					}

					if (j == 0)
					{
						// end (last line ANSI reset)
						writer.Write("\x001b[m");
					}
					else
					{
						// reset attributes and start a new line
						writer.Write("\x001b[m{0}\r\n", (row.Length == 0) ? "" : "\b");
					}
					lastBack = lastFore = -1;
					underline = ConsoleUnderline.None;
				}
				writer.Flush();
			}
		}

		// ==============================================================================
		/// <summary>
		/// Outputs current console as HTML document.
		/// </summary>
		/// <param name="output">The destination stream.</param>
		/// <param name="cells">The cell buffer to capture.</param>
		/// <param name="history">If set to <b>true</b>, console history will be captured too.</param>
		private void CaptureHtml(Stream output, TerminalCell[] cells, bool history)
		{
			#region checks
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (cells == null)
			{
				throw new ArgumentNullException("cells");
			}
			#endregion
			lock (this._sync)
			{
				StreamWriter writer = new StreamWriter(output);
				writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
				writer.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
				writer.WriteLine("<head>");
				writer.WriteLine("<title>Terminal</title>");
				writer.WriteLine("</head>");
				writer.WriteLine("<body style=\"font-family: courier new; font-size: 11pt\">");
				writer.WriteLine();
				ArrayList lines = new ArrayList();
				if (history)
				{
					lines.AddRange(_history);
				}
				int column = 0;
				TerminalCell[] line = new TerminalCell[_width];
				for (int i = 0; i < cells.Length; i++)
				{
					if (column >= _width)
					{
						lines.Insert(0, line);
						column = 0;
						line = new TerminalCell[_width];
					}
					line[column] = cells[i];
					column++;
				}
				lines.Insert(0, line);
				bool first = true;
				int lastBack = 0;
				int lastFore = 0;
				ConsoleUnderline underline = ConsoleUnderline.None;
				for (int j = lines.Count - 1; j >= 0; j--)
				{
					TerminalCell[] row = (TerminalCell[])lines[j];
					for (int k = 0; k < row.Length; k++)
					{
						if ((lastBack != row[k].BackColor) || (lastFore != row[k].ForeColor) || first)
						{
							lastBack = row[k].BackColor;
							lastFore = row[k].ForeColor;
							if (!first)
							{
								if (underline != ConsoleUnderline.None)
								{
									underline = ConsoleUnderline.None;
									writer.Write("</u>");
								}
								writer.Write("</span>");
							}
							Color foreColor = this._palette.GetColor(lastFore);
							Color backColor = this._palette.GetColor(lastBack);
							writer.Write("<span style=\"background-color: #{0:x2}{1:x2}{2:x2}; color: #{3:x2}{4:x2}{5:x2}\">", new object[] { backColor.R, backColor.G, backColor.B, foreColor.R, foreColor.G, foreColor.B });
						}
						if ((underline != row[k].Underline) || first)
						{
							if (!first && (underline != ConsoleUnderline.None))
							{
								writer.Write("</u>");
							}
							underline = row[k].Underline;
							if (underline != ConsoleUnderline.None)
							{
								writer.Write("<u>");
							}
						}
						char ch = row[k].Character;
						if (ch <= ' ')
						{
							writer.Write("&nbsp;");
						}
						else
						{
							switch (ch)
							{
								case '<':
								case '>':
								case '&':
								case '"':
									writer.Write("&#{0};", (int)ch);
									break;

								default:
									writer.Write(ch);
									break;
							}
						}
						if (first)
						{
							first = false;
						}
					}
					writer.WriteLine("<br />");
				}
				writer.WriteLine("</span>");
				writer.WriteLine();
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");
				writer.Flush();
			}
		}

		// ==============================================================================
		/// <summary>
		/// Outputs current console as GIF/PNG/BMP/JPG/TIFF image.
		/// </summary>
		/// <param name="output">The destination stream.</param>
		/// <param name="font">The bitmap font to use.</param>
		/// <param name="format">The format of image.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		private void CaptureImage(Stream output, TerminalFont font, ImageFormat format)
		{
			using (Bitmap bitmap = DrawToBitmap(font))
			{
				bitmap.Save(output, format);
			}
		}

		// ==============================================================================
		/// <summary>
		/// Captures console to image in specified stream according to parameters.
		/// </summary>
		/// <param name="output">The destination stream.</param>
		/// <param name="format">The file format of the output.</param>
		/// <param name="captureOptions">Capture options.</param>
		/// <param name="font">Font to use when rendering to an image.</param>
		/// <param name="buffer">Select buffer to capture.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Capture(Stream output, TerminalCaptureFormat format, TerminalCaptureOptions captureOptions, TerminalFont font, CaptureBuffer buffer)
		{
			TerminalCell[] cells;
			lock (this._sync)
			{
				if (output == null)
					throw new ArgumentNullException("output");

				if (this._buffering >= BufferingMode.Normal)
				{
					throw new TerminalException(TerminalExceptionStatus.ProcessingError, "Cannot perform the operation because the screen buffer is locked.");
				}

				switch (buffer)
				{
					case CaptureBuffer.Buffer:
						cells = _cells;
						break;

					case CaptureBuffer.BackBuffer:
						cells = _cellsBack;
						break;

					default:
						throw ExceptionHelper.ArgumentOutOfRange("buffer", buffer, "Argument is out of range of valid values.");
				}

				_cursorVisibleOriginal = _cursorVisible;
				try
				{
					if ((captureOptions & TerminalCaptureOptions.DoNotHideCursor) == 0)
					{
						this._cursorVisible = false;
					}

					bool history = (captureOptions & TerminalCaptureOptions.SaveHistory) != 0;

					switch (format)
					{
						case TerminalCaptureFormat.Html:
							CaptureHtml(output, cells, history);
							break;

						case TerminalCaptureFormat.Text:
							CaptureText(output, cells, history);
							break;

						case TerminalCaptureFormat.Ansi:
							CaptureAnsi(output, cells, history, (captureOptions & TerminalCaptureOptions.SaveTerminalResolution) != 0);
							break;

						case TerminalCaptureFormat.Gif:
							CaptureImage(output, font, ImageFormat.Gif);
							break;

						case TerminalCaptureFormat.Png:
							CaptureImage(output, font, ImageFormat.Png);
							break;

						case TerminalCaptureFormat.Bmp:
							CaptureImage(output, font, ImageFormat.Bmp);
							break;

						case TerminalCaptureFormat.Jpeg:
							CaptureImage(output, font, ImageFormat.Jpeg);
							break;

						case TerminalCaptureFormat.Tiff:
							CaptureImage(output, font, ImageFormat.Tiff);
							break;

						default:
							throw ExceptionHelper.ArgumentOutOfRange("format", format, "Unknown capture format.");
					}
				}
				finally
				{
					_cursorVisible = _cursorVisibleOriginal;
				}
			}
		}

		#endregion
	}
}

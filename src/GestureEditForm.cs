/*
 * Edits one gesture in a modal dialog: the user draws on the embedded DrawPad, whose own
 * GestureRecognizer turns the stroke into a direction string, or types that string, then picks an
 * action, its parameter and a display name. The pad reports each new sequence through
 * SequenceChanged, which writes the sequence text box, and every text change redraws the arrow
 * label through GestureRecognizer.ToArrows. Changing the action relabels and enables or disables
 * the parameter row, and may refill the name. Result starts as a clone of the given item, and only
 * Commit, run by the OK button, writes the edited fields into it after it checks the sequence.
 */
namespace MouseGesture;

/// <summary>編輯單一手勢：可以直接在「繪圖區」上按住左鍵畫出手勢，
/// 也可以自己打方向序列（R / L / U / D，以及啟用對角時的 Q E Z C），
/// 再選要綁定的動作。</summary>
internal sealed class GestureEditForm : Form
{
    /// <summary>
    /// Holds the edited gesture; callers read it after the dialog returns OK, because Commit is
    /// what copies the control values into it.
    /// </summary>
    public GestureItem Result { get; private set; }

    private readonly DrawPad _pad;
    private readonly Label _lblSeq = new();
    private readonly TextBox _txtSeq = new();
    private readonly ComboBox _cboAction = new();
    private readonly Label _lblParam = new();
    private readonly TextBox _txtParam = new();
    private readonly Button _btnBrowse = new();
    private readonly TextBox _txtName = new();

    public GestureEditForm(GestureItem item, int minSegment, bool diagonals)
    {
        // Result comes from item.Clone() rather than from item itself, and the controls below take
        // their starting values from it.
        Result = item.Clone();
        Text = "編輯手勢";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(430, 430);
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = new Font("Microsoft JhengHei UI", 9F);

        // The pad gets the minSegment and diagonals values that the caller passed in, so a drawn
        // stroke splits into directions with those settings.
        _pad = new DrawPad(minSegment, diagonals) { Location = new Point(14, 14), Size = new Size(402, 180) };
        // Drawing writes the sequence into the text box, which also raises TextChanged, so the
        // arrow label updates whether the sequence was drawn or typed.
        _pad.SequenceChanged += seq => { _txtSeq.Text = seq; UpdateSeqLabel(); };
        Controls.Add(_pad);

        var hint = new Label
        {
            Text = "在上面的區域按住左鍵畫出手勢，或直接在下面輸入方向序列",
            Location = new Point(14, 200),
            Size = new Size(402, 20),
            ForeColor = SystemColors.GrayText
        };
        Controls.Add(hint);

        int y = 228;

        // ---- 方向序列 ----
        var lblSeq = new Label { Text = "方向序列", Location = new Point(14, y + 4), Size = new Size(70, 20) };
        _txtSeq.Location = new Point(92, y);
        _txtSeq.Size = new Size(120, 24);
        // Letters show in upper case while the user types; Commit upper-cases again with the
        // invariant culture before it checks them.
        _txtSeq.CharacterCasing = CharacterCasing.Upper;
        _txtSeq.Text = Result.Sequence;
        _txtSeq.TextChanged += (_, _) => UpdateSeqLabel();

        _lblSeq.Location = new Point(222, y + 2);
        _lblSeq.Size = new Size(194, 24);
        _lblSeq.Font = new Font("Segoe UI", 13F, FontStyle.Bold);

        Controls.Add(lblSeq);
        Controls.Add(_txtSeq);
        Controls.Add(_lblSeq);

        y += 38;

        // ---- 動作 ----
        var lblAct = new Label { Text = "動作", Location = new Point(14, y + 4), Size = new Size(70, 20) };
        _cboAction.Location = new Point(92, y);
        _cboAction.Size = new Size(324, 24);
        _cboAction.DropDownStyle = ComboBoxStyle.DropDownList;
        _cboAction.DisplayMember = "Text";
        _cboAction.ValueMember = "Type";
        // The list binds Text for display and Type as value, so SelectedValue can be set straight
        // from an ActionType. The data source must be set first, and the list needs the form's
        // binding context before that, as it is not on the form yet.
        _cboAction.BindingContext = BindingContext;
        _cboAction.DataSource = Enum.GetValues<ActionType>()
            .Select(a => new ActionEntry(a, ActionExecutor.Describe(a)))
            .ToList();
        // Selects the entry whose Type equals the saved action, through ValueMember.
        _cboAction.SelectedValue = Result.Action;
        _cboAction.SelectedIndexChanged += (_, _) => OnActionChanged();

        Controls.Add(lblAct);
        Controls.Add(_cboAction);

        y += 38;

        // ---- 參數（動作需要時）----
        _lblParam.Text = "參數";
        _lblParam.Location = new Point(14, y + 4);
        _lblParam.Size = new Size(70, 20);
        _txtParam.Location = new Point(92, y);
        _txtParam.Size = new Size(240, 24);
        _txtParam.Text = Result.Param;
        _btnBrowse.Text = "瀏覽…";
        _btnBrowse.Location = new Point(340, y - 1);
        _btnBrowse.Size = new Size(76, 26);
        _btnBrowse.Click += (_, _) => Browse();
        Controls.Add(_lblParam);
        Controls.Add(_txtParam);
        Controls.Add(_btnBrowse);

        y += 38;

        // ---- 顯示名稱 ----
        var lblName = new Label { Text = "顯示名稱", Location = new Point(14, y + 4), Size = new Size(70, 20) };
        _txtName.Location = new Point(92, y);
        _txtName.Size = new Size(324, 24);
        _txtName.Text = Result.Name;
        Controls.Add(lblName);
        Controls.Add(_txtName);

        // ---- 確定 / 取消 ----
        var btnOk = new Button { Text = "確定", Location = new Point(238, 386), Size = new Size(86, 30), DialogResult = DialogResult.OK };
        var btnCancel = new Button { Text = "取消", Location = new Point(330, 386), Size = new Size(86, 30), DialogResult = DialogResult.Cancel };
        // Commit runs on the OK click; when the check fails it resets DialogResult to None so the
        // dialog stays open.
        btnOk.Click += (_, _) => Commit();
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        AcceptButton = btnOk;
        CancelButton = btnCancel;

        var btnClear = new Button { Text = "清除軌跡", Location = new Point(14, 386), Size = new Size(96, 30) };
        // Clearing the pad also sends an empty sequence, which empties the text box.
        btnClear.Click += (_, _) => _pad.ClearPad();
        Controls.Add(btnClear);

        // Runs both refreshers once so the arrow label, the parameter row and, when it is empty or
        // still automatic, the display name match the loaded gesture.
        UpdateSeqLabel();
        OnActionChanged();
    }

    private void UpdateSeqLabel()
    {
        string seq = _txtSeq.Text.Trim();
        // Only the trimmed text is shown here; whether its letters are valid is checked later, in
        // Commit.
        _lblSeq.Text = GestureRecognizer.ToArrows(seq);
    }

    private void OnActionChanged()
    {
        // When no ActionEntry is selected, the controls are left as they are.
        if (_cboAction.SelectedItem is not ActionEntry entry)
        {
            return;
        }

        // When the action takes no parameter, the parameter row is disabled rather than hidden;
        // the Browse button is shown only for LaunchApp.
        bool needsParam = ActionExecutor.NeedsParam(entry.Type);
        _lblParam.Enabled = needsParam;
        _txtParam.Enabled = needsParam;
        _btnBrowse.Visible = entry.Type is ActionType.LaunchApp;
        _lblParam.Text = entry.Type switch
        {
            ActionType.SendKeys => "按鍵",
            ActionType.LaunchApp => "程式",
            ActionType.OpenUrl => "網址",
            _ => "參數"
        };
        _txtParam.PlaceholderText = entry.Type switch
        {
            ActionType.SendKeys => "例如 Ctrl+Shift+T、Alt+Left、F5",
            ActionType.LaunchApp => @"例如 C:\Windows\notepad.exe|參數",
            ActionType.OpenUrl => "例如 https://www.google.com",
            _ => ""
        };

        // 顯示名稱只有在使用者沒自己改過時才跟著動作走
        if (string.IsNullOrWhiteSpace(_txtName.Text) || IsAutoName(_txtName.Text))
        {
            _txtName.Text = entry.Text;
        }
    }

    /// <summary>
    /// A name counts as automatic when it equals the description of any action, not just the
    /// selected one; for example, switching from SendKeys to OpenUrl replaces a name that still
    /// reads as the SendKeys description, but keeps any custom text.
    /// </summary>
    private static bool IsAutoName(string name) => Enum.GetValues<ActionType>()
        .Any(a => ActionExecutor.Describe(a) == name);

    private void Browse()
    {
        // The chosen path replaces the whole parameter text, including anything the user typed
        // after a separator.
        using var dlg = new OpenFileDialog { Filter = "程式 (*.exe)|*.exe|所有檔案 (*.*)|*.*" };
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            _txtParam.Text = dlg.FileName;
        }
    }

    private void Commit()
    {
        string seq = _txtSeq.Text.Trim().ToUpperInvariant();
        // An empty sequence, or any letter outside R L U D Q E Z C, is rejected; for example "RUX"
        // fails on X. Diagonal letters pass here even when the pad was built without diagonals.
        if (seq.Length == 0 || seq.Any(c => !"RLUDQEZC".Contains(c)))
        {
            MessageBox.Show(this, "方向序列只能由 R L U D（以及對角 Q E Z C）組成，且不能是空的。",
                "滑鼠手勢", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // The OK button set DialogResult to OK before this Click handler ran; setting it back
            // to None keeps the form open so the user can correct the sequence.
            DialogResult = DialogResult.None;
            return;
        }
        Result.Sequence = seq;
        // The action is read from the selected entry's Type, the same property that ValueMember
        // binds.
        Result.Action = ((ActionEntry)_cboAction.SelectedItem!).Type;
        // The parameter and the name are stored trimmed, and the parameter is kept even when the
        // action does not need one.
        Result.Param = _txtParam.Text.Trim();
        Result.Name = _txtName.Text.Trim();
    }

    /// <summary>
    /// Combo item that pairs an action with its description; ValueMember and DisplayMember refer to
    /// the property names Type and Text.
    /// </summary>
    private sealed record ActionEntry(ActionType Type, string Text);

    /// <summary>繪圖區：按住滑鼠左鍵畫一筆，徒手畫的曲線也看得懂。</summary>
    private sealed class DrawPad : Panel
    {
        /// <summary>
        /// Raised with the recognizer's current sequence: during drawing when Add reports true,
        /// once on mouse-up, and with an empty string on clear.
        /// </summary>
        public event Action<string>? SequenceChanged;

        private readonly GestureRecognizer _rec = new();
        /// <summary>
        /// Every raw point of the current stroke, kept only for painting; the recognition state
        /// lives in _rec.
        /// </summary>
        private readonly List<Point> _pts = [];
        private bool _drawing;

        public DrawPad(int minSegment, bool diagonals)
        {
            // MinSegment never drops below 8; for example, a value of 5 becomes 8.
            _rec.MinSegment = Math.Max(8, minSegment);
            _rec.Diagonals = diagonals;
            BackColor = Color.FromArgb(250, 250, 252);
            BorderStyle = BorderStyle.FixedSingle;
            // Double buffering keeps the repaint that follows each mouse move from flickering.
            DoubleBuffered = true;
            Cursor = Cursors.Cross;
        }

        public void ClearPad()
        {
            _pts.Clear();
            _rec.Reset();
            Invalidate();
            SequenceChanged?.Invoke("");
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // Each left press starts a new stroke and discards the previous points and recognizer
            // state, so the pad only ever shows one gesture.
            _drawing = true;
            _pts.Clear();
            _rec.Reset();
            _pts.Add(e.Location);
            _rec.Add(e.Location);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!_drawing)
            {
                return;
            }
            _pts.Add(e.Location);
            // Every point is stored for drawing, but listeners are told only when Add reports
            // true.
            if (_rec.Add(e.Location))
            {
                SequenceChanged?.Invoke(_rec.Sequence);
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!_drawing)
            {
                return;
            }
            _drawing = false;
            // Sends the final sequence even if it did not change, so the text box ends with
            // whatever the recognizer holds.
            SequenceChanged?.Invoke(_rec.Sequence);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // DrawLines needs at least two points, so an empty or one-point stroke shows the hint
            // text instead.
            if (_pts.Count < 2)
            {
                using var hint = new SolidBrush(Color.FromArgb(150, 150, 160));
                using var f = new Font("Microsoft JhengHei UI", 10F);
                using var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString("在這裡按住左鍵畫出手勢", f, hint, ClientRectangle, sf);
                return;
            }

            using var pen = new Pen(Color.FromArgb(255, 0x4A, 0x9E, 0xFF), 4f)
            {
                StartCap = System.Drawing.Drawing2D.LineCap.Round,
                EndCap = System.Drawing.Drawing2D.LineCap.Round,
                LineJoin = System.Drawing.Drawing2D.LineJoin.Round
            };
            g.DrawLines(pen, _pts.ToArray());
            using var dot = new SolidBrush(Color.FromArgb(255, 0xF0, 0x5A, 0x5A));
            // Marks where the stroke started with an 8-pixel dot centred on the first point,
            // spanning X-4 to X+4.
            g.FillEllipse(dot, _pts[0].X - 4, _pts[0].Y - 4, 8, 8);
        }
    }
}

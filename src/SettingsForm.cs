/*
 * Edits a working clone of the application config in a two-tab form and passes a further clone to
 * ConfigApplied subscribers when OK or Apply is pressed. The gesture tab's list view is rebuilt
 * from _cfg.Gestures after every add, edit, delete or restore. Each row is tagged with its
 * GestureItem, so check boxes and edits reach the config list at once. The general tab's controls
 * are filled by LoadToUi once, at construction, and read back only in Apply. So gesture changes
 * land in _cfg immediately, while general settings wait for Apply. Cancel closes without raising
 * the event.
 */
using System.Text.Json;

namespace MouseGesture;

/// <summary>
/// 完整的設定介面：手勢表格（可編輯名稱、參數、啟用）、一般設定、
/// 觸發鍵、靈敏度與軌跡樣式。
/// 變更寫入設定的副本，並在「確定 / 套用」時呼叫 <see cref="ConfigApplied"/>。
/// </summary>
internal sealed class SettingsForm : Form
{
    private AppConfig _cfg;
    public event Action<AppConfig>? ConfigApplied;

    private readonly ListView _lv = new();
    private readonly ComboBox _cboTrigger = new();
    private readonly NumericUpDown _numMinSeg = new();
    private readonly CheckBox _chkDiagonals = new();
    private readonly CheckBox _chkTrail = new();
    private readonly Button _btnColor = new();
    private readonly NumericUpDown _numWidth = new();
    private readonly CheckBox _chkLabel = new();
    private readonly CheckBox _chkRocker = new();
    private readonly TextBox _txtExcluded = new();
    // Set while the button of a double-click is down: the double-click edits the row, and the
    // check that it also toggles is put back.
    private bool _doubleClick;
    // The first column holds arrow glyphs, drawn in a larger font than the form's; one for all rows.
    private readonly Font _arrowFont = new("Segoe UI", 11f);

    public SettingsForm(AppConfig cfg)
    {
        // All edits target this clone; the caller sees them only through ConfigApplied.
        _cfg = cfg.Clone();

        Text = "滑鼠手勢 — 設定";
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(760, 540);
        MinimumSize = new Size(700, 480);
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = new Font("Microsoft JhengHei UI", 9f);
        Icon = AppIcon.Create(enabled: true);
        Disposed += (_, _) => _arrowFont.Dispose();

        var tabs = new TabControl { Dock = DockStyle.Fill, Padding = new Point(12, 6) };
        tabs.TabPages.Add(BuildGesturePage());
        tabs.TabPages.Add(BuildGeneralPage());

        // ── 底部按鈕 ──
        var bottom = new Panel { Dock = DockStyle.Bottom, Height = 52 };
        var btnOk = new Button { Text = "確定", Size = new Size(90, 30), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
        var btnApply = new Button { Text = "套用", Size = new Size(90, 30), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
        var btnCancel = new Button { Text = "取消", Size = new Size(90, 30), Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
        // Positions come from the panel's width at construction, and right anchoring keeps them at
        // the edge on resize. The offsets 296, 200 and 104 give 90-pixel buttons 6-pixel gaps and
        // a 14-pixel right margin.
        btnOk.Location = new Point(bottom.Width - 296, 11);
        btnApply.Location = new Point(bottom.Width - 200, 11);
        btnCancel.Location = new Point(bottom.Width - 104, 11);
        // OK closes the form only when Apply reports success; Apply alone leaves the form open for
        // further edits.
        btnOk.Click += (_, _) => { if (Apply()) Close(); };
        btnApply.Click += (_, _) => Apply();
        btnCancel.Click += (_, _) => Close();
        bottom.Controls.AddRange(new Control[] { btnOk, btnApply, btnCancel });

        var lblPath = new Label
        {
            Text = "設定檔：" + AppConfig.ConfigPath,
            Location = new Point(12, 18),
            AutoSize = true,
            ForeColor = SystemColors.GrayText
        };
        bottom.Controls.Add(lblPath);

        // The Fill control is added before the Bottom-docked panel, so the panel claims its 52
        // pixels and the tabs take the rest.
        Controls.Add(tabs);
        Controls.Add(bottom);
        CancelButton = btnCancel;

        // This must run after both pages are built: it writes into their controls, and it clamps
        // against the ranges set in BuildGeneralPage.
        LoadToUi();
    }

    // ══════════════════════════════════════════════════════════════
    // 「手勢」分頁
    // ══════════════════════════════════════════════════════════════

    private TabPage BuildGesturePage()
    {
        var page = new TabPage("手勢") { Padding = new Padding(10), UseVisualStyleBackColor = true };

        _lv.Dock = DockStyle.Fill;
        _lv.View = View.Details;
        _lv.FullRowSelect = true;
        _lv.CheckBoxes = true;
        _lv.MultiSelect = false;
        _lv.HideSelection = false;
        _lv.Columns.Add("手勢", 110);
        _lv.Columns.Add("序列", 70);
        _lv.Columns.Add("動作", 150);
        _lv.Columns.Add("參數", 180);
        _lv.Columns.Add("名稱", 160);
        _lv.DoubleClick += (_, _) => EditSelected();
        _lv.MouseDown += (_, e) => _doubleClick = e.Clicks > 1;
        _lv.MouseUp += (_, _) => _doubleClick = false;
        _lv.ItemChecked += (_, e) =>
        {
            // Setting Checked below raises ItemChecked again. The flag is cleared first, so that
            // second event takes the normal path and writes the restored state to the gesture.
            if (_doubleClick)
            {
                _doubleClick = false;
                e.Item.Checked = !e.Item.Checked;
                return;
            }
            // The check box writes straight through to the GestureItem inside _cfg, without
            // waiting for Apply.
            if (e.Item.Tag is GestureItem g) g.Enabled = e.Item.Checked;
        };
        _lv.KeyDown += (_, e) => { if (e.KeyCode == Keys.Delete) DeleteSelected(); };

        var panel = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.TopDown,
            Width = 130,
            Padding = new Padding(10, 0, 0, 0)
        };
        panel.Controls.Add(MakeButton("新增…", AddNew));
        panel.Controls.Add(MakeButton("編輯…", EditSelected));
        panel.Controls.Add(MakeButton("刪除", DeleteSelected));
        panel.Controls.Add(new Label { Height = 16, Width = 110 });
        panel.Controls.Add(MakeButton("還原預設值", RestoreDefaults));

        page.Controls.Add(_lv);
        page.Controls.Add(panel);
        return page;
    }

    private static Button MakeButton(string text, Action onClick)
    {
        var b = new Button { Text = text, Size = new Size(112, 30), Margin = new Padding(0, 0, 0, 8) };
        b.Click += (_, _) => onClick();
        return b;
    }

    /// <summary>
    /// Rebuilds every row from _cfg.Gestures in list order. When selectSequence is given, the row
    /// whose sequence matches exactly is selected and scrolled into view, so an added or edited
    /// gesture stays highlighted.
    /// </summary>
    private void RefreshList(string? selectSequence = null)
    {
        _lv.BeginUpdate();
        _lv.Items.Clear();
        foreach (var g in _cfg.Gestures)
        {
            var item = new ListViewItem(GestureRecognizer.ToArrows(g.Sequence))
            {
                Checked = g.Enabled,
                Tag = g
            };
            item.SubItems.Add(g.Sequence);
            item.SubItems.Add(ActionExecutor.Describe(g.Action));
            item.SubItems.Add(g.Param);
            item.SubItems.Add(g.Name);
            // The item font also applies to the sub-items, because of the default
            // UseItemStyleForSubItems. So the whole row uses the arrow font.
            item.Font = _arrowFont;
            _lv.Items.Add(item);
            if (selectSequence != null && g.Sequence == selectSequence)
            {
                item.Selected = true;
                item.EnsureVisible();
            }
        }
        _lv.EndUpdate();
    }

    private void AddNew()
    {
        var g = new GestureItem { Enabled = true };
        // The dialog receives the sensitivity and diagonal settings currently on screen, not the
        // saved ones. Recording therefore follows what the user has just set, even before Apply.
        using var dlg = new GestureEditForm(g, (int)_numMinSeg.Value, _chkDiagonals.Checked);
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // With a null self, any existing gesture with the same sequence blocks the add, and the
        // dialog's result is discarded.
        if (!EnsureUnique(dlg.Result.Sequence, null)) return;

        _cfg.Gestures.Add(dlg.Result);
        RefreshList(dlg.Result.Sequence);
    }

    private void EditSelected()
    {
        if (_lv.SelectedItems.Count == 0) return;
        if (_lv.SelectedItems[0].Tag is not GestureItem g) return;

        using var dlg = new GestureEditForm(g, (int)_numMinSeg.Value, _chkDiagonals.Checked);
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Passing g as self excludes the edited gesture, so keeping its own sequence is not a
        // conflict.
        if (!EnsureUnique(dlg.Result.Sequence, g)) return;

        // The dialog's result replaces the original object at its position. If g is no longer in
        // the list, the index is -1, nothing is stored, and the list is still refreshed.
        var idx = _cfg.Gestures.IndexOf(g);
        if (idx >= 0) _cfg.Gestures[idx] = dlg.Result;
        RefreshList(dlg.Result.Sequence);
    }

    private bool EnsureUnique(string sequence, GestureItem? self)
    {
        // Self is identified by reference, so another gesture with equal field values still counts
        // as a conflict. Sequences that differ only in letter case are treated as the same
        // gesture.
        var conflict = _cfg.Gestures.FirstOrDefault(g =>
            !ReferenceEquals(g, self) &&
            string.Equals(g.Sequence, sequence, StringComparison.OrdinalIgnoreCase));
        if (conflict == null) return true;

        MessageBox.Show(this,
            $"手勢 {GestureRecognizer.ToArrows(sequence)} 已經被「{conflict.Name}」用掉了，請換一個。",
            "滑鼠手勢", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }

    private void DeleteSelected()
    {
        if (_lv.SelectedItems.Count == 0) return;
        if (_lv.SelectedItems[0].Tag is not GestureItem g) return;

        var r = MessageBox.Show(this,
            $"確定要刪除「{GestureRecognizer.ToArrows(g.Sequence)} {g.Name}」嗎？",
            "滑鼠手勢", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (r != DialogResult.Yes) return;

        _cfg.Gestures.Remove(g);
        // No selection is passed because the deleted row is gone.
        RefreshList();
    }

    private void RestoreDefaults()
    {
        var r = MessageBox.Show(this,
            "會用預設手勢覆蓋目前整份清單，確定嗎？",
            "滑鼠手勢", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (r != DialogResult.Yes) return;

        // Replaces the whole list. Nothing from the current gestures is merged, including their
        // enabled states.
        _cfg.Gestures = AppConfig.Defaults();
        RefreshList();
    }

    // ══════════════════════════════════════════════════════════════
    // 「一般」分頁
    // ══════════════════════════════════════════════════════════════

    private TabPage BuildGeneralPage()
    {
        var page = new TabPage("一般") { Padding = new Padding(16), UseVisualStyleBackColor = true, AutoScroll = true };

        // left is the x of the input column. y grows by a fixed step after each row, and labels
        // sit 4 pixels lower to line up with their control's text.
        const int left = 130;
        int y = 14;

        AddLabel(page, "觸發鍵", 4, y + 4);
        _cboTrigger.DropDownStyle = ComboBoxStyle.DropDownList;
        _cboTrigger.Items.AddRange(new object[] { "滑鼠右鍵", "滑鼠中鍵" });
        _cboTrigger.Location = new Point(left, y);
        _cboTrigger.Size = new Size(160, 24);
        page.Controls.Add(_cboTrigger);
        y += 36;

        AddLabel(page, "方向靈敏度", 4, y + 4);
        // Sensitivity runs from 8 to 200 pixels. LoadToUi clamps the saved value into this range,
        // because NumericUpDown throws for a Value outside Minimum and Maximum.
        _numMinSeg.Minimum = 8; _numMinSeg.Maximum = 200;
        _numMinSeg.Location = new Point(left, y);
        _numMinSeg.Size = new Size(80, 24);
        page.Controls.Add(_numMinSeg);
        page.Controls.Add(new Label
        {
            Text = "像素。數值越小越靈敏，但也越容易誤判",
            Location = new Point(left + 90, y + 4),
            AutoSize = true,
            ForeColor = SystemColors.GrayText
        });
        y += 36;

        _chkDiagonals.Text = "啟用對角方向（↖ Q、↗ E、↙ Z、↘ C）";
        _chkDiagonals.Location = new Point(left, y);
        _chkDiagonals.AutoSize = true;
        page.Controls.Add(_chkDiagonals);
        y += 32;

        _chkRocker.Text = "搖桿手勢：按住右鍵時點左鍵 = 上一頁";
        _chkRocker.Location = new Point(left, y);
        _chkRocker.AutoSize = true;
        page.Controls.Add(_chkRocker);
        y += 40;

        // ── 軌跡 ──
        AddLabel(page, "軌跡顯示", 4, y, bold: true);
        y += 26;
        _chkTrail.Text = "畫出滑鼠軌跡";
        _chkTrail.Location = new Point(left, y);
        _chkTrail.AutoSize = true;
        // LoadToUi also calls UpdateTrailEnabled directly. Assigning Checked its current value
        // raises no CheckedChanged, so the dependent controls would otherwise keep their default
        // enabled state.
        _chkTrail.CheckedChanged += (_, _) => UpdateTrailEnabled();
        page.Controls.Add(_chkTrail);
        y += 32;

        AddLabel(page, "軌跡顏色", 4, y + 4);
        _btnColor.Location = new Point(left, y);
        _btnColor.Size = new Size(80, 26);
        _btnColor.FlatStyle = FlatStyle.Flat;
        _btnColor.Click += (_, _) => PickColor();
        page.Controls.Add(_btnColor);

        AddLabel(page, "線寬", 230, y + 4);
        // Trail width is limited to 1–20; LoadToUi clamps the saved width the same way.
        _numWidth.Minimum = 1; _numWidth.Maximum = 20;
        _numWidth.Location = new Point(275, y);
        _numWidth.Size = new Size(60, 24);
        page.Controls.Add(_numWidth);
        y += 36;

        _chkLabel.Text = "在游標旁顯示手勢與對應動作";
        _chkLabel.Location = new Point(left, y);
        _chkLabel.AutoSize = true;
        page.Controls.Add(_chkLabel);
        y += 40;

        // ── 排除程序 ──
        AddLabel(page, "排除的程序（一行一個，不含 .exe）", 4, y, bold: true);
        y += 26;
        _txtExcluded.Multiline = true;
        _txtExcluded.ScrollBars = ScrollBars.Vertical;
        _txtExcluded.Location = new Point(left, y);
        _txtExcluded.Size = new Size(280, 110);
        page.Controls.Add(_txtExcluded);
        page.Controls.Add(new Label
        {
            Text = "在這些程式裡完全不攔截滑鼠，\n適合放遊戲、或會用到右鍵拖曳的軟體。",
            Location = new Point(left + 292, y + 2),
            AutoSize = true,
            ForeColor = SystemColors.GrayText
        });

        return page;
    }

    private void UpdateTrailEnabled()
    {
        _btnColor.Enabled = _chkTrail.Checked;
        _numWidth.Enabled = _chkTrail.Checked;
        _chkLabel.Enabled = _chkTrail.Checked;
    }

    private void PickColor()
    {
        using var dlg = new ColorDialog
        {
            Color = _cfg.GetTrailColor(),
            FullOpen = true
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The alpha is forced to 255, so the stored colour is opaque. Unlike the other general
        // settings, the colour goes into _cfg immediately. The button then shows the value read
        // back from the config.
        _cfg.SetTrailColor(Color.FromArgb(255, dlg.Color));
        _btnColor.BackColor = _cfg.GetTrailColor();
    }

    // ══════════════════════════════════════════════════════════════
    // 載入 / 套用
    // ══════════════════════════════════════════════════════════════

    private void LoadToUi()
    {
        // Any trigger other than Right is shown as the middle button. Apply maps index 1 to Middle
        // and everything else to Right.
        _cboTrigger.SelectedIndex = _cfg.Trigger != TriggerButton.Right ? 1 : 0;
        // A stored value outside the range is shown, and later saved by Apply, at the nearest
        // limit. For example, 300 becomes 200 and 5 becomes 8.
        _numMinSeg.Value = Math.Clamp(_cfg.MinSegment, (int)_numMinSeg.Minimum, (int)_numMinSeg.Maximum);
        _chkDiagonals.Checked = _cfg.Diagonals;
        _chkRocker.Checked = _cfg.RockerGestures;
        _chkTrail.Checked = _cfg.ShowTrail;
        _btnColor.BackColor = _cfg.GetTrailColor();
        _numWidth.Value = Math.Clamp(_cfg.TrailWidth, (int)_numWidth.Minimum, (int)_numWidth.Maximum);
        _chkLabel.Checked = _cfg.ShowLabel;
        // One excluded process name per line; Apply parses the lines back.
        _txtExcluded.Lines = _cfg.ExcludedProcesses.ToArray();
        UpdateTrailEnabled();
        RefreshList();
    }

    private bool Apply()
    {
        // Copies every general-tab control back into the clone. Gesture edits and the trail colour
        // are already there.
        _cfg.Trigger = _cboTrigger.SelectedIndex == 1 ? TriggerButton.Middle : TriggerButton.Right;
        _cfg.MinSegment = (int)_numMinSeg.Value;
        _cfg.Diagonals = _chkDiagonals.Checked;
        _cfg.RockerGestures = _chkRocker.Checked;
        _cfg.ShowTrail = _chkTrail.Checked;
        _cfg.TrailWidth = (int)_numWidth.Value;
        _cfg.ShowLabel = _chkLabel.Checked;
        // Lines are trimmed, blank ones are dropped, and duplicates that differ only in case are
        // removed, keeping the first spelling. For example, " Game ", "", "game" yields ["Game"].
        _cfg.ExcludedProcesses = _txtExcluded.Lines
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Subscribers receive a new clone rather than _cfg, which the form keeps editing after
        // Apply.
        ConfigApplied?.Invoke(_cfg.Clone());
        return true;
    }

    // 標籤小幫手
    private void AddLabel(TabPage p, string text, int x, int y, bool bold = false)
    {
        var label = new Label
        {
            Text = text,
            Location = new Point(x, y),
            AutoSize = true
        };
        // Bold headings use the form's current font with a bold style.
        if (bold) label.Font = new Font(Font, FontStyle.Bold);
        p.Controls.Add(label);
    }
}

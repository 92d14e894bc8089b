/* ===========================================================================
   Form_Init_Selection.cs
   - 선택 Init 전용 창. Category/Range 를 3단 TreeView 체크박스로 표시하고
     선택한 항목만 Init 을 수행한다.
   - UI는 코드(InitializeComponent)로 구성한다.
   =========================================================================== */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>선택되어 Init 실행 대상이 된 항목 하나.</summary>
    public class InitTarget
    {
        /// <summary>
        /// Filled from the top-level node's Text in CollectTargets, so it matches one entry of
        /// InitSelectForm.Groups.
        /// </summary>
        public string Group { get; set; }      // Source / Measure / Limit (Range로 소속 확정)
        /// <summary>
        /// CollectTargets takes this from the category node's Tag, which holds the raw category key
        /// and not the label built by Main.CategoryDisplay. Consumers therefore get the key even
        /// when the shown text differs.
        /// </summary>
        public string Category { get; set; }   // dropDown2 항목 (= Range JSON 섹션 키 겸용)
        /// <summary>
        /// Copied from the range node's Text, which BuildTree sets to the same string it stores in
        /// that node's Tag.
        /// </summary>
        public string Range { get; set; }      // 현재 range 문자열
        /// <summary>
        /// Stays "Base" for a range that has no sub-nodes. Otherwise it is the Tag of one checked
        /// part node, such as "Minus", or "Plus" followed by a level number taken from
        /// Main.ExtraPlusMinusLevels.
        /// </summary>
        public string Part { get; set; } = "Base"; // Base / Minus / Plus / Reference / MinusN / PlusN / ReferenceN
        public override string ToString() => $"{Group} / {Category} / {Range} / {Part}";
    }

    /// <summary>
    /// Modal picker that shows a checkbox tree of group, category, range and optional part nodes,
    /// and keeps parent and child checks consistent. On Run it returns one InitTarget per checked
    /// leaf through SelectedTargets, and it exposes the EEPROM checkbox through SaveEeprom.
    /// </summary>
    public class InitSelectForm : Form
    {
        /// <summary>
        /// Fixes the top-level order of the tree. A group whose categories all have empty range
        /// lists is left out.
        /// </summary>
        private static readonly string[] Groups = { "Source", "Measure", "Limit" };

        // ---- UI ----
        private ModernTreeView tree;
        private Panel topPanel;
        private Button btnExpand;
        private Button btnNone;
        private Button btnAll;
        private Panel bottomPanel;
        private Button btnCancel;
        private Button btnRun;
        private Label countLabel;
        private CheckBox eepromCheck;
        /// <summary>
        /// This reads the checkbox live, so after the dialog closes it returns whatever state the
        /// box was left in.
        /// </summary>
        public bool SaveEeprom => eepromCheck.Checked;

        /// <summary>
        /// Setting Checked in code raises AfterCheck again. While this flag is true,
        /// Tree_AfterCheck returns at once, so programmatic cascades neither recurse nor recount.
        /// </summary>
        private bool _suppressAfterCheck = false;

        /// <summary>실행 후(DialogResult==OK) 선택된 항목 목록.</summary>
        public List<InitTarget> SelectedTargets { get; private set; } = new List<InitTarget>();

        public InitSelectForm()
        {
            // Order matters here. The controls must exist before BuildTree fills tree, and the
            // count label is only meaningful once the nodes are in place.
            InitializeComponent();
            BuildTree();
            UpdateCountLabel();
        }

        // ---------------------------------------------------------------
        // 트리 구성: Group -> Category(dropDown2) -> Range(dropDown3), 본문에 명세된 것만
        // ---------------------------------------------------------------
        private void BuildTree()
        {
            // The try/finally makes sure drawing resumes even if a Main lookup throws partway
            // through the build.
            tree.BeginUpdate();
            try
            {
                foreach (string group in Groups)
                {
                    TreeNode groupNode = new TreeNode(group);

                    foreach (string category in Main.CategoriesForGroup(group))
                    {
                        string[] ranges = Main.GetRangesForCombo2(category);
                        // Skipping empty categories means every category node in the tree has at
                        // least one range child.
                        if (ranges.Length == 0) continue; // 명세 외(빈 dropDown2)는 트리에 넣지 않음

                        // The node shows the display text, but its Tag keeps the raw key that
                        // CollectTargets copies into InitTarget.Category.
                        TreeNode catNode = new TreeNode(Main.CategoryDisplay(category, group))
                        {
                            Tag = category
                        };

                        foreach (string r in ranges)
                        {
                            TreeNode rangeNode = new TreeNode(r) { Tag = r };

                            // +/- 확장 대상은 Base/Minus/Plus/Reference 서브노드를 자식으로 둔다.
                            // Base까지 넣어 부모 전체선택이 +/- 까지 전파되게 한다.
                            if (Main.IsPlusMinusExtensionNode(group, category, r))
                            {
                                // This child shows the range text, but its Tag is "Base", which
                                // CollectTargets reads as the Part.
                                rangeNode.Nodes.Add(new TreeNode(r) { Tag = "Base" });
                                rangeNode.Nodes.Add(new TreeNode("Minus") { Tag = "Minus" });
                                rangeNode.Nodes.Add(new TreeNode("Plus") { Tag = "Plus" });
                                rangeNode.Nodes.Add(new TreeNode("Reference") { Tag = "Reference" });
                                // The empty array makes this loop do nothing unless
                                // RangeHasExtraLevels is true. If ExtraPlusMinusLevels held {2},
                                // the node would gain Minus2, Plus2 and Reference2 after the four
                                // fixed parts.
                                foreach (int lv in Main.RangeHasExtraLevels(r) ? Main.ExtraPlusMinusLevels : new int[0])
                                {
                                    rangeNode.Nodes.Add(new TreeNode("Minus" + lv) { Tag = "Minus" + lv });
                                    rangeNode.Nodes.Add(new TreeNode("Plus" + lv) { Tag = "Plus" + lv });
                                    rangeNode.Nodes.Add(new TreeNode("Reference" + lv) { Tag = "Reference" + lv });
                                }
                            }

                            catNode.Nodes.Add(rangeNode);
                        }

                        groupNode.Nodes.Add(catNode);
                    }

                    // A group is only added when it has at least one category, so the tree never
                    // shows an empty top node.
                    if (groupNode.Nodes.Count > 0) tree.Nodes.Add(groupNode);
                }
            }
            finally
            {
                tree.EndUpdate();
            }

            // Only the group nodes are expanded. New category nodes start collapsed, so ranges
            // stay hidden until the user opens them.
            foreach (TreeNode n in tree.Nodes) n.Expand();
        }

        // ---------------------------------------------------------------
        // 체크 전파: 하위 전체 선택/해제 + 상위 자동 갱신
        // ---------------------------------------------------------------
        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_suppressAfterCheck) return;

            _suppressAfterCheck = true;
            try
            {
                // The update runs downward first and then upward. Descendants take the new state,
                // and then each ancestor is recomputed from its children while the guard is still
                // set.
                SetChildrenChecked(e.Node, e.Node.Checked);
                UpdateParentsChecked(e.Node);
            }
            finally
            {
                _suppressAfterCheck = false;
            }

            // Runs once per user click, after the whole cascade has settled, rather than once per
            // node touched.
            UpdateCountLabel();
        }

        /// <summary>
        /// Forces every descendant to the same state by recursion. Callers hold
        /// _suppressAfterCheck, so the per-child AfterCheck events are ignored.
        /// </summary>
        private void SetChildrenChecked(TreeNode node, bool isChecked)
        {
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = isChecked;
                SetChildrenChecked(child, isChecked);
            }
        }

        /// <summary>
        /// A parent counts as checked when at least one child is checked, not all of them. For
        /// example, checking only Minus under a range also checks that range, its category and its
        /// group. Unchecking Minus clears them again only if no sibling is still checked.
        /// </summary>
        private void UpdateParentsChecked(TreeNode node)
        {
            TreeNode parent = node.Parent;
            while (parent != null)
            {
                bool anyChecked = false;
                foreach (TreeNode child in parent.Nodes)
                {
                    if (child.Checked) { anyChecked = true; break; }
                }

                if (parent.Checked == anyChecked) break; // 변화 없으면 더 올라가지 않음
                parent.Checked = anyChecked;
                parent = parent.Parent;
            }
        }

        // ---------------------------------------------------------------
        // 버튼 동작
        // ---------------------------------------------------------------
        private void BtnAll_Click(object sender, EventArgs e) => SetAllChecked(true);
        private void BtnNone_Click(object sender, EventArgs e) => SetAllChecked(false);

        /// <summary>
        /// Sets every node from the roots down while the guard is held, so no upward recomputation
        /// runs. Invalidate then repaints the owner-drawn tree so the new check marks appear.
        /// </summary>
        private void SetAllChecked(bool isChecked)
        {
            _suppressAfterCheck = true;
            try
            {
                foreach (TreeNode top in tree.Nodes)
                {
                    top.Checked = isChecked;
                    SetChildrenChecked(top, isChecked);
                }
            }
            finally
            {
                _suppressAfterCheck = false;
            }
            tree.Invalidate();
            UpdateCountLabel();
        }

        private void BtnExpand_Click(object sender, EventArgs e)
        {
            // 하나라도 접혀 있으면 모두 펼치고, 모두 펼쳐져 있으면 그룹만 남기고 접는다
            bool anyCollapsed = false;
            // Only category nodes are tested. The break ends just the inner loop, so later groups
            // are still scanned, but they cannot clear a flag that is already set.
            foreach (TreeNode group in tree.Nodes)
                foreach (TreeNode cat in group.Nodes)
                    if (!cat.IsExpanded) { anyCollapsed = true; break; }

            if (anyCollapsed)
            {
                // ExpandAll also opens range nodes, which shows their part children.
                tree.ExpandAll();
            }
            else
            {
                foreach (TreeNode group in tree.Nodes)
                {
                    group.Expand(); // 그룹(최상단)만 펼치고
                    foreach (TreeNode cat in group.Nodes) cat.Collapse(); // 하위는 접는다
                }
            }
        }

        // ---------------------------------------------------------------
        // 집계 / 실행
        // ---------------------------------------------------------------
        private List<InitTarget> CollectTargets()
        {
            // Walks exactly the levels BuildTree creates. A range without children yields one Base
            // target when it is checked. A range with part children ignores its own check and
            // yields one target per checked part. For example, a range with Minus and Plus checked
            // gives two targets that share Group, Category and Range.
            var list = new List<InitTarget>();
            foreach (TreeNode group in tree.Nodes)
            {
                foreach (TreeNode cat in group.Nodes)
                {
                    foreach (TreeNode range in cat.Nodes)
                    {
                        if (range.Nodes.Count == 0)
                        {
                            if (range.Checked)
                                list.Add(new InitTarget { Group = group.Text, Category = (string)cat.Tag, Range = range.Text, Part = "Base" });
                        }
                        else
                        {
                            foreach (TreeNode partNode in range.Nodes)
                                if (partNode.Checked)
                                    list.Add(new InitTarget { Group = group.Text, Category = (string)cat.Tag, Range = range.Text, Part = (string)partNode.Tag });
                        }
                    }
                }
            }
            return list;
        }

        private void UpdateCountLabel()
        {
            // Rebuilds the full target list just to count it, so the number shown always matches
            // what Run would return.
            countLabel.Text = $"선택된 항목: {CollectTargets().Count} 개";
        }

        /// <summary>
        /// Returns one line per node in depth-first order: a two-space margin, two more spaces per
        /// depth level, then [V] or [ ] and the node text. For example, a checked node at depth 1
        /// appears as "    [V] " followed by its text.
        /// </summary>
        public string DumpCheckState()
        {
            var sb = new StringBuilder();
            DumpCheckStateDfs(sb, tree.Nodes, 0);
            return sb.ToString();
        }

        private static void DumpCheckStateDfs(StringBuilder sb, TreeNodeCollection nodes, int depth)
        {
            foreach (TreeNode n in nodes)
            {
                sb.AppendLine($"  {new string(' ', depth * 2)}[{(n.Checked ? "V" : " ")}] {n.Text}");
                DumpCheckStateDfs(sb, n.Nodes, depth + 1);
            }
        }

        private void BtnRun_Click(object sender, EventArgs e)
        {
            // An empty selection keeps the dialog open and shows a message. As a result, an OK
            // result always comes with at least one target.
            var targets = CollectTargets();
            if (targets.Count == 0)
            {
                MessageBox.Show(this, "초기화할 항목을 하나 이상 선택하세요.", "선택 Init",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The Cancel path goes through btnCancel's DialogResult.Cancel and CancelButton. That
            // path never reaches this line, so SelectedTargets stays the empty list.
            SelectedTargets = targets;
            DialogResult = DialogResult.OK;
            Close();
        }

        // ---------------------------------------------------------------
        // UI 구성 (코드)
        // ---------------------------------------------------------------
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree is added to Controls first with DockStyle.Fill, then the Top and Bottom panels.
        /// Docking is applied to the last-added controls first, so the panels claim their strips
        /// and the tree fills the space left between them. The AfterCheck handler and the button
        /// Click handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.topPanel = new System.Windows.Forms.Panel();
            this.btnExpand = new System.Windows.Forms.Button();
            this.btnNone = new System.Windows.Forms.Button();
            this.btnAll = new System.Windows.Forms.Button();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.countLabel = new System.Windows.Forms.Label();
            this.eepromCheck = new System.Windows.Forms.CheckBox();
            this.tree = new ModernTreeView();
            this.topPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();

            // topPanel
            this.topPanel.Controls.Add(this.btnExpand);
            this.topPanel.Controls.Add(this.btnNone);
            this.topPanel.Controls.Add(this.btnAll);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(420, 32);
            this.topPanel.TabIndex = 2;

            // btnExpand
            this.btnExpand.Location = new System.Drawing.Point(190, 3);
            this.btnExpand.Name = "btnExpand";
            this.btnExpand.Size = new System.Drawing.Size(95, 25);
            this.btnExpand.TabIndex = 2;
            this.btnExpand.Text = "펼치기/접기";
            this.btnExpand.UseVisualStyleBackColor = true;
            this.btnExpand.Click += new System.EventHandler(this.BtnExpand_Click);

            // btnNone
            this.btnNone.Location = new System.Drawing.Point(100, 3);
            this.btnNone.Name = "btnNone";
            this.btnNone.Size = new System.Drawing.Size(85, 25);
            this.btnNone.TabIndex = 1;
            this.btnNone.Text = "전체 해제";
            this.btnNone.UseVisualStyleBackColor = true;
            this.btnNone.Click += new System.EventHandler(this.BtnNone_Click);

            // btnAll
            this.btnAll.Location = new System.Drawing.Point(10, 3);
            this.btnAll.Name = "btnAll";
            this.btnAll.Size = new System.Drawing.Size(85, 25);
            this.btnAll.TabIndex = 0;
            this.btnAll.Text = "전체 선택";
            this.btnAll.UseVisualStyleBackColor = true;
            this.btnAll.Click += new System.EventHandler(this.BtnAll_Click);

            // bottomPanel
            this.bottomPanel.Controls.Add(this.btnCancel);
            this.bottomPanel.Controls.Add(this.btnRun);
            this.bottomPanel.Controls.Add(this.countLabel);
            this.bottomPanel.Controls.Add(this.eepromCheck);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 553);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(420, 76);
            this.bottomPanel.TabIndex = 0;

            // btnCancel
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(316, 34);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 30);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "취소";
            this.btnCancel.UseVisualStyleBackColor = true;

            // btnRun
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(220, 34);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(90, 30);
            this.btnRun.TabIndex = 2;
            this.btnRun.Text = "실행";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.BtnRun_Click);

            // countLabel
            this.countLabel.AutoSize = true;
            this.countLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.countLabel.Location = new System.Drawing.Point(12, 32);
            this.countLabel.Name = "countLabel";
            this.countLabel.Size = new System.Drawing.Size(0, 15);
            this.countLabel.TabIndex = 1;

            // eepromCheck
            this.eepromCheck.AutoSize = true;
            this.eepromCheck.Location = new System.Drawing.Point(12, 8);
            this.eepromCheck.Name = "eepromCheck";
            this.eepromCheck.Size = new System.Drawing.Size(72, 19);
            this.eepromCheck.TabIndex = 0;
            this.eepromCheck.Text = "EEPROM";
            this.eepromCheck.UseVisualStyleBackColor = true;

            // tree (owner-draw 스타일)
            this.tree.BackColor = System.Drawing.Color.White;
            this.tree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.tree.FullRowSelect = true;
            this.tree.HideSelection = false;
            this.tree.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(244)))), ((int)(((byte)(252)))));
            this.tree.ItemHeight = 34;
            this.tree.Location = new System.Drawing.Point(0, 32);
            this.tree.Name = "tree";
            this.tree.NodeTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(33)))), ((int)(((byte)(33)))));
            this.tree.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(232)))), ((int)(((byte)(252)))));
            this.tree.ShowCheckBoxesCustom = true;
            this.tree.ShowLines = false;
            this.tree.ShowPlusMinus = false;
            this.tree.ShowRootLines = false;
            this.tree.Size = new System.Drawing.Size(420, 521);
            this.tree.TabIndex = 3;
            this.tree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Tree_AfterCheck);

            // InitSelectForm
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(420, 629);
            this.Controls.Add(this.tree);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.bottomPanel);
            this.Font = new System.Drawing.Font("맑은 고딕", 9F);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(360, 400);
            this.Name = "InitSelectForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "선택 Init";
            this.topPanel.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

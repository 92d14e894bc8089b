/*
 * Builds and edits the calibration tree in the main form and turns its nodes into calibration
 * items. Tree building runs from the combo boxes: each Add fills a group/category/range path under
 * the All root. A separate Init root sits first in the tree, and its checks are saved to and
 * restored from settings.InitSelections as "Group::Category::Range::Part" strings. Check
 * propagation, Init restore and bulk toggling share the _suppressAfterCheck flag so programmatic
 * Checked changes don't re-enter the AfterCheck handler. Selecting or double-clicking a range maps
 * the node to a CalibrationItem and renders it to a grid. The power-on helpers pick one of three
 * output-on orders for limit items from two setting flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        // ===================== 출력 ON 순서 =====================

        /// <summary>
        /// 셋업 후 출력을 켠다. Limit 항목은 설정에 따라 DAC 선행 방식 또는 0 에서 출력 ON 방식을 쓴다.
        /// </summary>
        private async System.Threading.Tasks.Task PowerOnAfterSetupAsync(System.Threading.CancellationToken token,
            CalibrationItem item = null, string firstLimitValue = null, bool oppositeFromValue = false)
        {
            // Only non-Aux items flagged IsLimit count as limit items; Aux items and a null item
            // always take the plain path below.
            bool isLimit = item != null && item.AuxType == null && item.IsLimit;
            // LimitDacsBeforeOutputOn is checked first and returns, so it wins when both it and
            // LimitPowerOnAtZero are set.
            if (isLimit && LimitDacsBeforeOutputOn)
            {
                await PowerOnLimitDacsFirstAsync(token, item, firstLimitValue, oppositeFromValue);
                return;
            }
            if (isLimit && LimitPowerOnAtZero)
            {
                await PowerOnLimitAtZeroAsync(token, item, firstLimitValue, oppositeFromValue);
                return;
            }
            // Plain items start dac0 at "0", while limit items start it at their LimitStep before
            // the DAC output-amplitude command is sent.
            state.TargetVoltage = isLimit ? item.LimitStep : "0";
            await command.SendTransmitDacOutputAmplAsync();
            if (isLimit)
            {
                // The opposite-side limit is written before the point-1 limit, and both come after
                // dac0 in this path.
                await SendOppositeLimitAsync(item, oppositeFromValue);
                // A null, empty or whitespace point value skips the point-1 limit write, leaving
                // only the opposite limit set.
                if (!string.IsNullOrWhiteSpace(firstLimitValue)) await SendLimitDacAsync(item, firstLimitValue);
                Console.WriteLine("[Limit] 출력 전 셋업: dac0=" + item.LimitStep + ", 반대쪽=" + OppositeLimitBoxValue(item, oppositeFromValue) + ", 포인트1=" + firstLimitValue);
            }
            // Waits 1 s after setup; cancelling the token ends the wait with a
            // TaskCanceledException, so no output-on is sent.
            await System.Threading.Tasks.Task.Delay(1000, token);
            // When UsesEarlyPowerOn(item) is true, this method sends no output-on and no second
            // delay; only the setup above is done.
            if (!UsesEarlyPowerOn(item))
            {
                await command.SendTransmitOutputOnAsync();
                await System.Threading.Tasks.Task.Delay(1000, token);
            }
        }

        /// <summary>Limit DAC 값들을 먼저 쓴 뒤 LimitDacToOutputOnMs 만큼 기다렸다가 출력 ON.</summary>
        private async System.Threading.Tasks.Task PowerOnLimitDacsFirstAsync(System.Threading.CancellationToken token,
            CalibrationItem item, string firstLimitValue, bool oppositeFromValue = false)
        {
            // Order here is opposite limit, then point-1 limit, then dac0, so both limit DACs are
            // in place before dac0 and before output-on.
            await SendOppositeLimitAsync(item, oppositeFromValue);
            if (!string.IsNullOrWhiteSpace(firstLimitValue)) await SendLimitDacAsync(item, firstLimitValue);
            state.TargetVoltage = item.LimitStep;
            await command.SendTransmitDacOutputAmplAsync();
            Console.WriteLine("[Limit] DAC 선행: 반대쪽=" + OppositeLimitBoxValue(item, oppositeFromValue) + ", "
                + $"포인트1={firstLimitValue}, dac0={item.LimitStep} → {LimitDacToOutputOnMs}ms 뒤 출력 ON");
            // The gap before output-on is the configurable LimitDacToOutputOnMs; Task.Delay
            // rejects negative values other than -1.
            await System.Threading.Tasks.Task.Delay(LimitDacToOutputOnMs, token);
            // Unlike the plain path, output-on is sent here without consulting UsesEarlyPowerOn.
            await command.SendTransmitOutputOnAsync();
            await System.Threading.Tasks.Task.Delay(1000, token);
        }

        /// <summary>dac0 을 0 에 둔 채 출력 ON 한 뒤, 포인트 값과 반대쪽 Limit, dac0 을 차례로 쓴다.</summary>
        private async System.Threading.Tasks.Task PowerOnLimitAtZeroAsync(System.Threading.CancellationToken token,
            CalibrationItem item, string firstLimitValue, bool oppositeFromValue = false)
        {
            // Output is switched on with dac0 at 0 first, and the limits and real dac0 are applied
            // only afterwards.
            state.TargetVoltage = "0";
            await command.SendTransmitDacOutputAmplAsync();
            await System.Threading.Tasks.Task.Delay(1000, token);
            await command.SendTransmitOutputOnAsync();
            await System.Threading.Tasks.Task.Delay(1000, token);
            // Without a point value nothing else is written: no limit DACs, no opposite limit, and
            // dac0 stays at 0 with output on.
            if (string.IsNullOrWhiteSpace(firstLimitValue))
            {
                Console.WriteLine("[Limit] 포인트 값이 없어 dac0 을 0 에 둔 채 진행한다.");
                return;
            }
            // In this path the point-1 limit is written before the opposite limit, the reverse of
            // the other two paths.
            await SendLimitDacAsync(item, firstLimitValue);
            await SendOppositeLimitAsync(item, oppositeFromValue);
            // dac0 is raised to LimitStep last, once both limits are set, then given 1 s to
            // settle.
            state.TargetVoltage = item.LimitStep;
            await command.SendTransmitDacOutputAmplAsync();
            await System.Threading.Tasks.Task.Delay(1000, token);
            Console.WriteLine("[Limit] 0 에서 출력 ON → 포인트1=" + firstLimitValue + ", 반대쪽=" + OppositeLimitBoxValue(item, oppositeFromValue) + ", dac0=" + item.LimitStep);
        }

        /// <summary>
        /// Wires the tree-builder controls and events once, then fills the group combo.
        /// </summary>
        private void InitTreeBuilderCombos()
        {
            // DropDownList restricts the combos to their listed items, so SelectedItem is either a
            // listed string or null.
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox3.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            comboBox2.SelectedIndexChanged += comboBox2_SelectedIndexChanged;
            TreeViewAdd.Click += TreeViewAdd_Click;
            TreeViewDelete.Click += TreeViewDelete_Click;
            treeView1.AfterCheck += treeView1_AfterCheck;
            treeView1.AfterSelect += treeView1_AfterSelect;
            treeView1.NodeDoubleActivated += treeView1_NodeDoubleActivated;
            EditCheckBox.CheckedChanged += EditCheckBox_CheckedChanged;

            // After Clear the selected index is -1, so setting it to 0 raises SelectedIndexChanged
            // through the handler subscribed above; an empty Combo1Items makes the assignment
            // throw.
            comboBox1.Items.Clear();
            comboBox1.Items.AddRange(Combo1Items);
            comboBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// 그룹별 Combo2 카테고리 키 목록. Limit 그룹은 Limit 전용 목록을 쓰고,
        /// Measure 그룹은 Aux 를 지원하면 Aux 항목을 덧붙인다.
        /// </summary>
        public static IEnumerable<string> CategoriesForGroup(string group)
        {
            // Returns a new list on each call so callers can't change the shared arrays. "Limit"
            // gets only the limit list, "Measure" gets the common list plus the extra items when
            // IsAuxSupported() is true, and any other group gets the common list.
            if (group == "Limit") return new List<string>(Combo2LimitItems);
            var list = new List<string>(Combo2CommonItems);
            if (group == "Measure" && IsAuxSupported()) list.AddRange(Combo2MeasureExtraItems);
            return list;
        }

        /// <summary>
        /// Linear search by Text; the first match is returned, and a new child is added only when
        /// none matches.
        /// </summary>
        private TreeNode FindOrAddChild(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode n in nodes)
                if (n.Text == text) return n;
            return nodes.Add(text);
        }

        /// <summary>
        /// Matches on the Tag key, not on Text, because the displayed name differs from the key
        /// (for example "CC High Limit" shows as "Voltage High"). Nodes without a string Tag never
        /// match.
        /// </summary>
        private TreeNode FindOrAddCategory(TreeNodeCollection nodes, string key, string group)
        {
            foreach (TreeNode n in nodes)
                if ((n.Tag as string) == key) return n;
            var node = nodes.Add(CategoryDisplay(key, group));
            node.Tag = key;
            return node;
        }

        /// <summary>
        /// Falls back to the node text when the Tag isn't a string.
        /// </summary>
        private static string CategoryKey(TreeNode categoryNode) =>
            categoryNode.Tag as string ?? categoryNode.Text;

        /// <summary>카테고리 키를 트리에 보일 표시명으로 변환한다.</summary>
        public static string CategoryDisplay(string key, string group)
        {
            // Limit keys map crosswise: CC limits show as voltage names and CV limits as current
            // names. Other keys go through Combo2Display.
            switch (key)
            {
                case "CV 2p": return "Voltage 2Probe";
                case "CV 4p": return "Voltage 4Probe";
                case "CC": return "Current";
                case "CC High Limit": return "Voltage High";
                case "CC Low Limit": return "Voltage Low";
                case "CV High Limit": return "Current High";
                case "CV Low Limit": return "Current Low";
                default: return Combo2Display(key);
            }
        }

        /// <summary>
        /// Example: ("Source", "CC", "10mA", true) gives "Test: Source - Current - 10mA".
        /// </summary>
        private static string BuildDetailTitle(string group, string category, string range, bool isTest) =>
            (isTest ? "Test: " : "") + group + " - " + CategoryDisplay(category, group) + " - " + range;

        /// <summary>Combo2 콤보 표시명 변환: "V Aux" → "Aux Voltage", "C Aux" → "Aux Current".</summary>
        private static string Combo2Display(string key)
        {
            // Unknown keys come back unchanged, so the ordinary category keys display as
            // themselves.
            switch (key)
            {
                case "V Aux": return "Aux Voltage";
                case "C Aux": return "Aux Current";
                default: return key;
            }
        }

        /// <summary>
        /// Inverse of Combo2Display. Unknown text, and null, pass through unchanged, which lets the
        /// Add handler treat a null selection as empty.
        /// </summary>
        private static string Combo2Key(string display)
        {
            switch (display)
            {
                case "Aux Voltage": return "V Aux";
                case "Aux Current": return "C Aux";
                default: return display;
            }
        }

        /// <summary>
        /// Creates the level-0 All root on first use and reuses it afterwards.
        /// </summary>
        private TreeNode EnsureAllRoot() => FindOrAddChild(treeView1.Nodes, AllRootText);

        // ===================== Init 트리 =====================

        private static bool IsInitRoot(TreeNode n) =>
            n != null && n.Level == 0 && n.Text == InitRootText;

        /// <summary>
        /// Walks up the parent chain, so any node under the Init root, or the root itself, counts.
        /// </summary>
        private static bool InInitSubtree(TreeNode n)
        {
            for (var c = n; c != null; c = c.Parent) if (IsInitRoot(c)) return true;
            return false;
        }

        /// <summary>
        /// Returns the first top-level node that is the Init root, or null if the tree has none.
        /// </summary>
        private TreeNode FindInitRoot()
        {
            foreach (TreeNode n in treeView1.Nodes) if (IsInitRoot(n)) return n;
            return null;
        }

        /// <summary>treeView1 우클릭 메뉴: 펼치기/접기/체크. Init 서브트리는 대상에서 제외한다.</summary>
        private void SetupTreeContextMenu()
        {
            // Each menu action walks only the top-level nodes that are not the Init root.
            var cm = new ContextMenuStrip();
            cm.Items.Add("전체 펼치기", null, (s, e) => ExpandAllExceptInit());
            cm.Items.Add("전체 접기", null, (s, e) => CollapseAllExceptInit());
            cm.Items.Add(new ToolStripSeparator());
            cm.Items.Add("전체 체크", null, (s, e) => ToggleCheckAllExceptInit());
            cm.Items.Add("Test만 체크", null, (s, e) => CheckTestLeavesOnly());
            treeView1.ContextMenuStrip = cm;
        }

        private void ExpandAllExceptInit()
        {
            // BeginUpdate/EndUpdate sit in try/finally so redrawing resumes even if expanding
            // throws.
            treeView1.BeginUpdate();
            try { foreach (TreeNode n in treeView1.Nodes) if (!IsInitRoot(n)) n.ExpandAll(); }
            finally { treeView1.EndUpdate(); }
        }

        private void CollapseAllExceptInit()
        {
            treeView1.BeginUpdate();
            try { foreach (TreeNode n in treeView1.Nodes) if (!IsInitRoot(n)) CollapseRecursive(n); }
            finally { treeView1.EndUpdate(); }
        }

        /// <summary>
        /// Collapses descendants deepest first, then the node itself, so each level is collapsed
        /// explicitly.
        /// </summary>
        private static void CollapseRecursive(TreeNode node)
        {
            foreach (TreeNode c in node.Nodes) CollapseRecursive(c);
            node.Collapse();
        }

        /// <summary>Init 외 leaf 가 모두 체크돼 있으면 전체 해제, 아니면 전체 체크.</summary>
        private void ToggleCheckAllExceptInit()
        {
            // The target is decided before anything changes: every non-Init leaf checked means
            // uncheck all, otherwise check all. A tree with no non-Init leaves reports false, so
            // the target is true.
            bool target = !AllLeavesCheckedExceptInit();
            treeView1.BeginUpdate();
            // Suppresses the AfterCheck handler so each assignment isn't propagated one node at a
            // time. Every node, parents included, is set directly instead.
            _suppressAfterCheck = true;
            try {
                foreach (TreeNode n in treeView1.Nodes) if (!IsInitRoot(n)) SetCheckedRecursive(n, target);
            } finally {
                _suppressAfterCheck = false;
                treeView1.EndUpdate();
            }
            // Repaints once after EndUpdate so the new check boxes show at once.
            treeView1.Invalidate();
        }

        /// <summary>
        /// Sets the node before its children, applying one value to the whole subtree.
        /// </summary>
        private static void SetCheckedRecursive(TreeNode node, bool value)
        {
            node.Checked = value;
            foreach (TreeNode c in node.Nodes) SetCheckedRecursive(c, value);
        }

        private bool AllLeavesCheckedExceptInit()
        {
            // any starts false, so a tree without leaves returns false; all stays true until an
            // unchecked leaf is found.
            bool any = false, all = true;
            foreach (TreeNode n in treeView1.Nodes)
                if (!IsInitRoot(n)) LeafCheckStateDfs(n, ref any, ref all);
            return any && all;
        }

        /// <summary>
        /// Only nodes without children count as leaves; the check state of parent nodes is ignored.
        /// </summary>
        private static void LeafCheckStateDfs(TreeNode node, ref bool anyLeaf, ref bool allChecked)
        {
            if (node.Nodes.Count == 0) { anyLeaf = true; if (!node.Checked) allChecked = false; }
            else foreach (TreeNode c in node.Nodes) LeafCheckStateDfs(c, ref anyLeaf, ref allChecked);
        }

        /// <summary>
        /// Init 루트를 1회 구성해 트리 맨 앞에 넣는다.
        /// 노드의 Tag: 카테고리 = 카테고리 키, 레인지 = 레인지 이름, leaf = "Base"/"Plus"/"Minus"/"Reference"/
        /// "Minus{N}|Plus{N}|Reference{N}".
        /// </summary>
        private void EnsureInitRoot()
        {
            // Idempotent: if an Init root already exists the tree is left alone and saved checks
            // are not re-applied.
            if (FindInitRoot() != null) return;
            treeView1.BeginUpdate();
            try
            {
                var init = new TreeNode(InitRootText);
                // Groups are built in this fixed order, so the Init tree always lists Source,
                // Measure and Limit in that sequence.
                foreach (string group in new[] { "Source", "Measure", "Limit" })
                {
                    var groupNode = new TreeNode(group);
                    foreach (string categoryKey in CategoriesForGroup(group))
                    {
                        // A category with no ranges is skipped entirely and gets no node.
                        string[] ranges = GetRangesForCombo2(categoryKey);
                        if (ranges.Length == 0) continue;
                        var catNode = new TreeNode(CategoryDisplay(categoryKey, group)) { Tag = categoryKey };
                        foreach (string rangeName in ranges)
                        {
                            var rangeNode = new TreeNode(rangeName) { Tag = rangeName };
                            // Only plus/minus extension ranges get leaf children. Any other range
                            // node is itself the leaf, and its Init part is "Base".
                            if (IsPlusMinusExtensionNode(group, categoryKey, rangeName))
                            {
                                // The first leaf repeats the range name as its text, but its Tag
                                // is "Base", which is what is saved and restored.
                                rangeNode.Nodes.Add(new TreeNode(rangeName) { Tag = "Base" });
                                rangeNode.Nodes.Add(new TreeNode("Minus") { Tag = "Minus" });
                                rangeNode.Nodes.Add(new TreeNode("Plus") { Tag = "Plus" });
                                rangeNode.Nodes.Add(new TreeNode("Reference") { Tag = "Reference" });
                                // Extra levels are added only when RangeHasExtraLevels is true;
                                // each level N adds "MinusN", "PlusN" and "ReferenceN" leaves,
                                // with the tag equal to the text.
                                bool extra = RangeHasExtraLevels(rangeName);
                                foreach (int level in extra ? ExtraPlusMinusLevels : new int[0])
                                {
                                    rangeNode.Nodes.Add(new TreeNode($"Minus{level}") { Tag = $"Minus{level}" });
                                    rangeNode.Nodes.Add(new TreeNode($"Plus{level}") { Tag = $"Plus{level}" });
                                    rangeNode.Nodes.Add(new TreeNode($"Reference{level}") { Tag = $"Reference{level}" });
                                }
                            }
                            catNode.Nodes.Add(rangeNode);
                        }
                        groupNode.Nodes.Add(catNode);
                    }
                    // Groups whose categories were all skipped are left out of the Init root.
                    if (groupNode.Nodes.Count > 0) init.Nodes.Add(groupNode);
                }
                // Inserted at index 0 so the Init root comes before the All root and is attached
                // to the tree before checks are restored.
                treeView1.Nodes.Insert(0, init);
                RestoreInitChecks(init);
            }
            finally { treeView1.EndUpdate(); }
        }

        /// <summary>저장해 둔 Init 선택(AppSettings.InitSelections)을 트리 체크박스에 적용한다.</summary>
        private void RestoreInitChecks(TreeNode init)
        {
            // With no saved selections the Init tree keeps all boxes unchecked.
            if (settings.InitSelections == null || settings.InitSelections.Count == 0) return;
            var set = new HashSet<string>(settings.InitSelections);
            // Without the flag, each Checked assignment would run propagation and
            // SaveInitSelections, overwriting settings.InitSelections before the restore finishes.
            _suppressAfterCheck = true;
            try
            {
                foreach (TreeNode groupNode in init.Nodes)
                    foreach (TreeNode catNode in groupNode.Nodes)
                        foreach (TreeNode rangeNode in catNode.Nodes)
                        {
                            // The path uses the group text, the category Tag key and the range
                            // text; for example "Source::CC::10mA".
                            string path = groupNode.Text + "::" + (string)catNode.Tag + "::" + rangeNode.Text;
                            if (rangeNode.Nodes.Count == 0)
                            {
                                // A plain range is checked by either "path::Base" or the bare
                                // path.
                                if (set.Contains(path + "::Base") || set.Contains(path)) rangeNode.Checked = true;
                            }
                            else
                            {
                                // On an extension range, a bare path entry checks every leaf;
                                // otherwise each leaf needs its own "path::Tag" entry.
                                bool all = set.Contains(path);
                                foreach (TreeNode leaf in rangeNode.Nodes)
                                    if (all || set.Contains(path + "::" + (string)leaf.Tag)) leaf.Checked = true;
                            }
                        }
                // 부모 상태 재계산(leaf → 레인지 → 카테고리 → 그룹 → init)
                foreach (TreeNode groupNode in init.Nodes)
                {
                    foreach (TreeNode catNode in groupNode.Nodes)
                    {
                        foreach (TreeNode rangeNode in catNode.Nodes)
                            if (rangeNode.Nodes.Count > 0) rangeNode.Checked = AnyChildChecked(rangeNode);
                        catNode.Checked = AnyChildChecked(catNode);
                    }
                    groupNode.Checked = AnyChildChecked(groupNode);
                }
                init.Checked = AnyChildChecked(init);
            }
            finally { _suppressAfterCheck = false; }
        }

        /// <summary>
        /// Returns false for a node without children.
        /// </summary>
        private static bool AnyChildChecked(TreeNode n)
        {
            foreach (TreeNode c in n.Nodes) if (c.Checked) return true;
            return false;
        }

        /// <summary>
        /// Returns an empty list when there is no Init root. Only range nodes and their leaves are
        /// read; group and category check states are ignored.
        /// </summary>
        private List<InitTarget> CollectInitTargets()
        {
            var list = new List<InitTarget>();
            var init = FindInitRoot();
            if (init == null) return list;
            foreach (TreeNode groupNode in init.Nodes)
                foreach (TreeNode catNode in groupNode.Nodes)
                    foreach (TreeNode rangeNode in catNode.Nodes)
                    {
                        // A checked plain range yields Part "Base"; extension ranges yield one
                        // target per checked leaf, with the leaf Tag as Part.
                        if (rangeNode.Nodes.Count == 0)
                        {
                            if (rangeNode.Checked) list.Add(new InitTarget { Group = groupNode.Text, Category = (string)catNode.Tag, Range = rangeNode.Text, Part = "Base" });
                        }
                        else
                            foreach (TreeNode leaf in rangeNode.Nodes)
                                if (leaf.Checked) list.Add(new InitTarget { Group = groupNode.Text, Category = (string)catNode.Tag, Range = rangeNode.Text, Part = (string)leaf.Tag });
                    }
            return list;
        }

        /// <summary>체크 변경 시 현재 상태를 AppSettings 에 저장(재시작 후 복원).</summary>
        private void SaveInitSelections()
        {
            // Uses the same "Group::Category::Range::Part" form that RestoreInitChecks reads.
            // Plain ranges are stored with "::Base", which the restore accepts.
            settings.InitSelections = CollectInitTargets()
                .Select(t => t.Group + "::" + t.Category + "::" + t.Range + "::" + t.Part).ToList();
        }

        /// <summary>
        /// 선택된 Init 항목마다 identity 보정 명령을 만들어 전송한다.
        /// 매핑이 없으면 생략하고, 실패는 기록한 뒤 다음 항목으로 넘어간다.
        /// </summary>
        private async System.Threading.Tasks.Task RunInitPrestepAsync(System.Threading.CancellationToken token)
        {
            // With nothing selected in the Init tree, nothing is sent and nothing is logged.
            var targets = CollectInitTargets();
            if (targets.Count == 0) return;
            Console.WriteLine($"[Start-Init] 실행 전 선택 Init {targets.Count}건 (identity 되돌림)");
            int sent = 0, skipped = 0, failed = 0;
            foreach (var t in targets)
            {
                // Cancellation is checked between items only, so a send already in progress is
                // awaited to completion.
                token.ThrowIfCancellationRequested();
                string cmd = BuildIdentityCalCommand(t);
                // A null command from BuildIdentityCalCommand counts as skipped, not failed.
                if (cmd == null) { skipped++; Console.WriteLine($"[Start-Init] 매핑 없음/미지원 — 생략: {t}"); continue; }
                // Every exception from a send is caught and counted, so one failing item does not
                // stop the remaining ones.
                try { await command.SendCalCommandAsync(cmd); sent++; }
                catch (Exception ex) { failed++; Console.WriteLine($"[Start-Init] 실패: {t} — {ex.Message}"); }
            }
            Console.WriteLine($"[Start-Init] 완료 — 전송 {sent} / 생략 {skipped} / 실패 {failed}");
        }

        /// <summary>
        /// Each level is found or created, so adding the same path twice reuses the nodes and only
        /// re-checks them.
        /// </summary>
        private void AddTreePath(string group, string category, string range)
        {
            var allNode = EnsureAllRoot();
            var groupNode = FindOrAddChild(allNode.Nodes, group);
            var catNode = FindOrAddCategory(groupNode.Nodes, category, group);
            var rangeNode = FindOrAddChild(catNode.Nodes, range);
            // Every LeafTypes leaf is created if missing and checked, including leaves that
            // existed before and had been unchecked.
            foreach (var leaf in LeafTypes)
                FindOrAddChild(rangeNode.Nodes, leaf).Checked = true;   // Add 시 체크 자동 포함
            // The ancestors are checked explicitly so the whole path from the All root down ends
            // up checked.
            rangeNode.Checked = true;
            catNode.Checked = true;
            groupNode.Checked = true;
            allNode.Checked = true;
        }

        /// <summary>
        /// Adds every range of every category in the group; a category with no ranges adds nothing.
        /// </summary>
        private void AddWholeGroup(string group)
        {
            foreach (string categoryKey in CategoriesForGroup(group))
            {
                var ranges = GetRangesForCombo2(categoryKey);
                foreach (string r in ranges)
                    AddTreePath(group, categoryKey, r);
            }
        }

        private void TreeViewAdd_Click(object sender, EventArgs e)
        {
            // SelectedItem is read as a string, so a missing selection gives null and goes to the
            // per-category branch.
            string group = comboBox1.SelectedItem as string;   // Source/Measure/Limit/ALL

            treeView1.BeginUpdate();
            try
            {
                // "ALL" adds all three groups in full, ignoring the category and range combos.
                if (group == "ALL")
                {
                    AddWholeGroup("Source");
                    AddWholeGroup("Measure");
                    AddWholeGroup("Limit");
                }
                else
                {
                    // The combo shows display names such as "Aux Voltage", so the text is turned
                    // back into the key used by the tree and settings.
                    string categoryKey = Combo2Key(comboBox2.SelectedItem as string);
                    if (string.IsNullOrEmpty(categoryKey) || categoryKey == "ALL")
                    {
                        AddWholeGroup(group);
                    }
                    else
                    {
                        string rangeSel = comboBox3.SelectedItem as string;
                        // An empty or "ALL" range selection adds every range of the chosen
                        // category.
                        if (string.IsNullOrEmpty(rangeSel) || rangeSel == "ALL")
                        {
                            foreach (string r in GetRangesForCombo2(categoryKey))
                                AddTreePath(group, categoryKey, r);
                        }
                        else
                        {
                            AddTreePath(group, categoryKey, rangeSel);
                        }
                    }
                }
            }
            finally { treeView1.EndUpdate(); }
            // Expand and repaint run after EndUpdate, so the new nodes are already laid out.
            ExpandToRangeLevel();          // 레인지 노드가 보이도록 펼친다
            treeView1.Invalidate();        // 즉시 화면 갱신
        }

        /// <summary>
        /// Init 을 제외한 루트부터 그룹, 카테고리까지 펼쳐 레인지 노드가 보이게 한다.
        /// </summary>
        private void ExpandToRangeLevel()
        {
            // Expands levels 0 to 2 so range nodes (level 3) are visible; range nodes themselves
            // stay collapsed.
            foreach (TreeNode allNode in treeView1.Nodes)
            {
                if (IsInitRoot(allNode)) continue;   // Init 은 사용자가 펼치는 구간이므로 건드리지 않는다
                allNode.Expand();
                foreach (TreeNode group in allNode.Nodes)
                {
                    group.Expand();
                    foreach (TreeNode cat in group.Nodes)
                        cat.Expand();
                }
            }
        }

        /// <summary>
        /// Removes the selected node with its whole subtree, then prunes ancestors that were left
        /// with no children.
        /// </summary>
        private void TreeViewDelete_Click(object sender, EventArgs e)
        {
            var selected = treeView1.SelectedNode;
            if (selected == null) return;
            treeView1.BeginUpdate();
            try
            {
                TreeNode parent = selected.Parent;
                selected.Remove();
                // 비운 상위 노드(카테고리/그룹/ALL)도 함께 정리
                while (parent != null && parent.Nodes.Count == 0)
                {
                    // The grandparent is read before Remove because a removed node no longer has a
                    // parent.
                    TreeNode grand = parent.Parent;
                    parent.Remove();
                    parent = grand;
                }
            }
            finally { treeView1.EndUpdate(); }
            treeView1.Invalidate();
        }
        
        // ===================== 측정 시작 =====================

        /// <summary>
        /// CheckBox로 체크된 항목만 유효하며,
        /// 경로별로 최상위 체크 노드만 골라 반환한다.
        /// </summary>
        private void CollectTopmostChecked(TreeNodeCollection nodes, List<TreeNode> result)
        {
            // A checked node is added and its descendants are not visited; an unchecked node is
            // searched further down. A checked category yields just that category, not its ranges.
            foreach (TreeNode n in nodes)
            {
                if (n.Checked)
                    result.Add(n);
                else
                    CollectTopmostChecked(n.Nodes, result);
            }
        }

        // ===================== TreeView 체크 로직 (WinForms TreeView CheckBox) =====================

        /// <summary>
        /// 체크 이벤트 핸들러 — 체크 시 하위 모두 체크(Case 1), 하위 변경 시 상위 반영(Case 2).
        /// </summary>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Setting Checked inside this handler raises AfterCheck again, so the flag stops the
            // nested calls from propagating a second time.
            if (_suppressAfterCheck) return;
            _suppressAfterCheck = true;
            try
            {
                // Case 1: 체크된 노드의 모든 하위 자식도 동일하게 체크
                SetChildrenChecked(e.Node, e.Node.Checked);
                // Case 2: 하위 체크 변경 시 상위 상태 갱신
                UpdateParentsChecked(e.Node);
            }
            finally
            {
                // Cleared in finally so a throw during propagation doesn't leave the handler
                // disabled for good.
                _suppressAfterCheck = false;
            }
            // Saving runs once per change, after propagation, so the saved Init selection already
            // reflects the updated children.
            if (InInitSubtree(e.Node)) SaveInitSelections();   // Init 체크 변경 시 재시작 후 복원용 저장
        }

        /// <summary>
        /// Applies the value to every descendant, depth first.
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
        /// A parent is checked when any child is checked. The walk stops as soon as a parent
        /// already has the right state, since nothing higher can change then. Unchecking the last
        /// checked leaf of a range unchecks the range and keeps climbing while each level has no
        /// other checked child.
        /// </summary>
        private void UpdateParentsChecked(TreeNode node)
        {
            var parent = node.Parent;
            while (parent != null)
            {
                bool anyChecked = false;
                foreach (TreeNode child in parent.Nodes)
                {
                    if (child.Checked) { anyChecked = true; break; }
                }

                if (parent.Checked == anyChecked) return;
                parent.Checked = anyChecked;
                parent = parent.Parent;
            }
        }

        // ===================== 선택/미리보기 =====================

        /// <summary>레인지(또는 그 아래 leaf) 선택 시 해당 항목을 Grid2 에 표시한다. 측정 중에는 무시한다.</summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Levels are 0 root, 1 group, 2 category, 3 range and 4 leaf. Init nodes never drive
            // the detail grid.
            var node = e.Node;
            if (node == null) return;
            if (InInitSubtree(node)) return;
            // Only a level-4 leaf named "Test" selects the test view; any other leaf is treated as
            // its parent range.
            bool isTest = node.Level == 4 && node.Text == "Test";
            if (node.Level == 4) node = node.Parent;
            if (node.Level != 3) return;
            string range = node.Text;
            string category = CategoryKey(node.Parent);
            string group = node.Parent.Parent.Text;
            string key = NodeKey(group, category, range);
            // While calibration is running, selection is ignored and the grid and current key are
            // left unchanged.
            if (_calRunning) return;

            _currentKey = key;
            _followRunning = false;
            // The item can be null when no matching entry exists in the calibration list, and is
            // passed on as is.
            var item = GetItemForNode(group, category, range);
            string title = BuildDetailTitle(group, category, range, isTest);
            if (isTest) RenderTestToGrid2(dataGridView2, item, group, category, range, title);
            else RenderItemToGrid2(dataGridView2, item, title, true);
        }

        /// <summary>측정 중 실행 항목이 아닌 레인지를 더블클릭하면 읽기전용 미리보기 창을 띄운다.</summary>
        private void treeView1_NodeDoubleActivated(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Works only while calibration is running, the opposite of the selection handler,
            // which works only while it is not.
            if (!_calRunning) return;
            var node = e.Node;
            if (node == null) return;
            if (InInitSubtree(node)) return;
            bool isTest = node.Level == 4 && node.Text == "Test";
            if (node.Level == 4) node = node.Parent;
            if (node.Level != 3) return;
            string range = node.Text;
            string category = CategoryKey(node.Parent);
            string group = node.Parent.Parent.Text;
            string key = NodeKey(group, category, range);
            // The running item is matched by both its key and its Test flag, so the Test leaf and
            // the range of the same key are told apart.
            bool isRunning = _runningItem != null && _runningKey == key && isTest == _runningIsTest;
            if (isRunning) return;
            ShowRangeSnapshot(group, category, range, isTest);
        }

        /// <summary>
        /// Shows the range in one reusable read-only window; nothing opens when no item is found.
        /// </summary>
        private void ShowRangeSnapshot(string group, string category, string range, bool isTest)
        {
            var item = GetItemForNode(group, category, range);
            if (item == null) return;
            EnsureSnapshotForm();
            string title = BuildDetailTitle(group, category, range, isTest);
            if (isTest) RenderTestToGrid2(_snapshotGrid, item, group, category, range, title);
            else RenderItemToGrid2(_snapshotGrid, item, title, false);
            _snapshotGrid.ClearSelection();
            _snapshotForm.Text = title + " — 미리보기 (읽기전용)";
            // Show(this) opens the preview non-modally and owned by the main form.
            if (!_snapshotForm.Visible)
            {
                _snapshotForm.Show(this);
            }
            else
            {
                // A minimized preview is restored before being brought to the front.
                if (_snapshotForm.WindowState == FormWindowState.Minimized) _snapshotForm.WindowState = FormWindowState.Normal;
                _snapshotForm.BringToFront();
            }
        }

        private void EnsureSnapshotForm()
        {
            // The window is built again only when it was never made or has been disposed.
            if (_snapshotForm != null && !_snapshotForm.IsDisposed) return;
            _snapshotGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersWidth = 60,
                ColumnHeadersHeight = 30,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                EditMode = DataGridViewEditMode.EditProgrammatically,
            };
            // Rows and font are set after the grid is created, and the two text columns hold
            // recipe names and parameter values.
            _snapshotGrid.RowTemplate.Height = 35;
            _snapshotGrid.DefaultCellStyle.Font = new Font("Roboto", 12.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            _snapshotGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Recipe", Width = 350 });
            _snapshotGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Parameter", Width = 250 });

            _snapshotForm = new Form
            {
                Text = "미리보기 (읽기전용)",
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(680, 640),
                MinimizeBox = true,
                MaximizeBox = true,
                ShowInTaskbar = false,
            };
            _snapshotForm.Controls.Add(_snapshotGrid);
            // 사용자가 닫으면 숨기기만 해서 다음 미리보기에 재사용한다
            _snapshotForm.FormClosing += (s, e) =>
            {
                // Only a user close is turned into Hide; other close reasons go ahead and dispose
                // the form, after which EnsureSnapshotForm builds a new one.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    _snapshotForm.Hide();
                }
            };
        }

        // ===================== 노드 → 항목 =====================

        private CalCategory MapCategory(string group, string category)
        {
            // Limit keys map to one category whatever the group, and each CC limit maps to its 2P
            // variant. Unknown keys fall back to CV_Source_2P.
            bool isMeasure = group == "Measure";
            switch (category)
            {
                case "CV 2p": return isMeasure ? CalCategory.CV_Measure_2P : CalCategory.CV_Source_2P;
                case "CV 4p": return isMeasure ? CalCategory.CV_Measure_4P : CalCategory.CV_Source_4P;
                case "CC": return isMeasure ? CalCategory.CC_Measure : CalCategory.CC_Source;
                case "CC High Limit": return CalCategory.CC_High_Limit_2P;
                case "CC Low Limit": return CalCategory.CC_Low_Limit_2P;
                case "CV High Limit": return CalCategory.CV_High_Limit;
                case "CV Low Limit": return CalCategory.CV_Low_Limit;
                default: return CalCategory.CV_Source_2P;
            }
        }

        /// <summary>
        /// Aux categories build an item from AuxSettings and limit categories from CalSettings, so
        /// both are new objects on each call. Other categories take the first matching entry in
        /// _fullCalibrationList, or null.
        /// </summary>
        private CalibrationItem GetItemForNode(string group, string category, string range)
        {
            CalibrationItem item;
            if (category == "V Aux")
                item = MakeAuxItem(range, CalCategory.CV_Measure_2P, "VAux");
            else if (category == "C Aux")
                item = MakeAuxItem(range, CalCategory.CC_Measure, "CAux");
            else
            {
                var cat = MapCategory(group, category);
                if (IsLimitCategory(cat))
                    item = MakeLimitItem(range, cat, false);
                else
                    item = _fullCalibrationList.FirstOrDefault(it => it.Category == cat && it.RangeName == range);
            }
            LoadItemResult(item);
            return item;
        }

        /// <summary>
        /// True for the six high/low limit categories, both 2P and 4P; false for all others.
        /// </summary>
        private bool IsLimitCategory(CalCategory cat)
        {
            switch (cat)
            {
                case CalCategory.CC_High_Limit_2P:
                case CalCategory.CC_Low_Limit_2P:
                case CalCategory.CC_High_Limit_4P:
                case CalCategory.CC_Low_Limit_4P:
                case CalCategory.CV_High_Limit:
                case CalCategory.CV_Low_Limit:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Settings are looked up by range name; a range without a config yields an item with only
        /// range, category and MeasureOverride set.
        /// </summary>
        private CalibrationItem MakeLimitItem(string range, CalCategory cat, bool isMeasure)
        {
            var item = new CalibrationItem { RangeName = range, Category = cat, MeasureOverride = isMeasure };
            if (settings.CalSettings.ContainsKey(range))
            {
                var config = settings.CalSettings[range];
                // Each property name is the category prefix plus a fixed suffix such as
                // "_StableDelay", resolved by reflection.
                string prefix = ConfigPrefix(cat);
                item.SourceDelay = ParseConfigInt(config, prefix + "_StableDelay");
                item.SamplingDelay = ParseConfigInt(config, prefix + "_SamplingDelay");
                item.AverageCount = ParseConfigInt(config, prefix + "_AverageCount");
                item.TargetDac1 = GetConfigStr(config, prefix + "_TargetDac1");
                item.TargetDac2 = GetConfigStr(config, prefix + "_TargetDac2");
                item.LimitStep = GetConfigStr(config, prefix + "_LimitStep");
            }
            return item;
        }

        /// <summary>
        /// Looks up a public property by name; a missing property, a null value or a non-string
        /// value all give "".
        /// </summary>
        private string GetConfigStr(RangeConfig config, string propName)
        {
            var prop = config.GetType().GetProperty(propName);
            return prop?.GetValue(config) as string ?? "";
        }

        /// <summary>
        /// An empty or non-numeric value parses to 0.
        /// </summary>
        private int ParseConfigInt(RangeConfig config, string propName) =>
            int.TryParse(GetConfigStr(config, propName), out int value) ? value : 0;

        /// <summary>
        /// Any value other than "VAux" is reported as "Current".
        /// </summary>
        private static string AuxQuantity(string auxType) => auxType == "VAux" ? "Voltage" : "Current";

        /// <summary>
        /// Missing AuxSettings, or no entry for the range, yields an item with only range, category
        /// and AuxType set.
        /// </summary>
        private CalibrationItem MakeAuxItem(string range, CalCategory layoutCat, string auxType)
        {
            var item = new CalibrationItem { RangeName = range, Category = layoutCat, AuxType = auxType };
            if (settings.AuxSettings != null && settings.AuxSettings.ContainsKey(range))
            {
                var config = settings.AuxSettings[range];
                item.SourceDelay = int.TryParse(config.StableDelay, out int stable) ? stable : 0;
                // If StableDelay2 doesn't parse, the StableDelay value is used; for example
                // StableDelay "50" and StableDelay2 "" both give 50. An unparsable StableDelay
                // gives 0 for both.
                item.SourceDelay2 = int.TryParse(config.StableDelay2, out int stable2) ? stable2 : stable;   // 없으면 StableDelay 값을 따른다
                item.SamplingDelay = int.TryParse(config.SamplingDelay, out int sampling) ? sampling : 0;
                item.AverageCount = int.TryParse(config.AverageCount, out int average) ? average : 0;
                item.TargetDac1 = config.TargetDac1;
                item.TargetDac2 = config.TargetDac2;
            }
            return item;
        }

        // ===================== Limit 전용 =====================

        private static string LimitStepLabel(CalibrationItem item) =>
            item.UsesVoltageRange ? "Current Limit Step (A)" : "Voltage Limit Step (V)";

        /// <summary>
        /// IsHighLimit picks the high-limit command; every other item is sent as a low limit.
        /// </summary>
        private System.Threading.Tasks.Task SendLimitDacAsync(CalibrationItem item, string value) =>
            item.IsHighLimit ? command.SendTransmitHighLimitAsync(value) : command.SendTransmitLowLimitAsync(value);
    }
}

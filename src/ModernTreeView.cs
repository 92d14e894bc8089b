/*
 * Replaces the native tree painting and clicking with a custom row renderer and matching mouse
 * handling. OnDrawNode and OnMouseDown both start from ChevronLeft and the width constants, so a
 * click on the chevron or check slot hits exactly what was painted. NodeAtY maps a pointer y to a
 * visible row for both clicks and hover tracking. Callers fill a per-node status dictionary
 * through SetNodeStatus, and painting reads it to draw the dot. Each state change calls
 * Invalidate, so the whole control repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// Owner-drawn TreeView: expand chevrons, an optional check glyph, hover and selection fills
    /// and a run-status dot at the right end of each row. A row is laid out left to right as
    /// indent, chevron (16 px), check glyph (20 px, only with ShowCheckBoxesCustom), text.
    /// </summary>
    public class ModernTreeView : TreeView
    {
        /// <summary>
        /// None is never stored: SetNodeStatus removes the entry instead, and GetNodeStatus reports
        /// None for any node without an entry.
        /// </summary>
        public enum NodeRunStatus { None, Running, Done, Error, Skipped }

        private const int Pad = 4;
        private const int ChevronWidth = 16;
        private const int GlyphWidth = 20;

        /// <summary>
        /// Holds only the nodes that have a non-None status, keyed by node reference; a node
        /// without an entry draws no dot.
        /// </summary>
        private readonly Dictionary<TreeNode, NodeRunStatus> _status = new Dictionary<TreeNode, NodeRunStatus>();
        /// <summary>
        /// Row under the pointer from the last mouse move, or null after the pointer leaves; it
        /// gets HoverColor unless it is selected.
        /// </summary>
        private TreeNode _hoverNode;

        /// <summary>노드를 더블클릭했을 때 (TreeNodeMouseClickEventArgs 그대로 전달).</summary>
        public event TreeNodeMouseClickEventHandler NodeDoubleActivated;

        private Color _hoverColor = Color.FromArgb(236, 244, 252);
        [Browsable(true), Category("Appearance")]
        public Color HoverColor { get => _hoverColor; set { _hoverColor = value; Invalidate(); } }

        private Color _nodeTextColor = Color.FromArgb(33, 33, 33);
        [Browsable(true), Category("Appearance")]
        public Color NodeTextColor { get => _nodeTextColor; set { _nodeTextColor = value; Invalidate(); } }

        private Color _selectionColor = Color.FromArgb(207, 232, 252);
        [Browsable(true), Category("Appearance")]
        public Color SelectionColor { get => _selectionColor; set { _selectionColor = value; Invalidate(); } }

        private bool _showCheckBoxesCustom;
        [Browsable(true), Category("Appearance"), Description("직접 그리는 체크 글리프 표시 (클릭 시 Checked 토글 → AfterCheck)")]
        public bool ShowCheckBoxesCustom { get => _showCheckBoxesCustom; set { _showCheckBoxesCustom = value; Invalidate(); } }

        public ModernTreeView()
        {
            // OwnerDrawAll sends all row painting through OnDrawNode; FullRowSelect makes
            // selection cover the row the fill is drawn across.
            DrawMode = TreeViewDrawMode.OwnerDrawAll;
            ShowLines = false;
            ShowPlusMinus = false;
            ShowRootLines = false;
            FullRowSelect = true;
            DoubleBuffered = true;
        }

        // ---- 실행 상태 ----
        public void SetNodeStatus(TreeNode node, NodeRunStatus status)
        {
            if (node == null) return;
            // Removing rather than storing None keeps the dictionary limited to rows that actually
            // show a dot.
            if (status == NodeRunStatus.None) _status.Remove(node);
            else _status[node] = status;
            Invalidate();
        }

        public NodeRunStatus GetNodeStatus(TreeNode node)
        {
            return node != null && _status.TryGetValue(node, out NodeRunStatus s) ? s : NodeRunStatus.None;
        }

        public void ClearNodeStatuses()
        {
            _status.Clear();
            Invalidate();
        }

        /// <summary>Running 만 지운다. Done/Error/Skipped 는 남긴다.</summary>
        public void ClearRunningStatuses()
        {
            var running = new List<TreeNode>();
            // The keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (var kv in _status) if (kv.Value == NodeRunStatus.Running) running.Add(kv.Key);
            foreach (TreeNode n in running) _status.Remove(n);
            Invalidate();
        }

        // ---- 그리기 ----
        private int ChevronLeft(TreeNode node) => Pad + node.Level * Indent;

        private static Color StatusColor(NodeRunStatus s)
        {
            switch (s)
            {
                case NodeRunStatus.Running: return Color.FromArgb(33, 150, 243);
                case NodeRunStatus.Done: return Color.FromArgb(67, 160, 71);
                case NodeRunStatus.Error: return Color.FromArgb(229, 57, 53);
                case NodeRunStatus.Skipped: return Color.FromArgb(158, 158, 158);
                default: return Color.Empty;
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            TreeNode node = e.Node;
            // Hidden nodes can arrive with an empty rectangle; there is nothing to draw then.
            if (node == null || e.Bounds.Height <= 0) return;

            Graphics g = e.Graphics;
            // The row spans the full client width, not e.Bounds, so the background also covers the
            // indent and the status-dot area.
            Rectangle row = new Rectangle(0, e.Bounds.Y, ClientSize.Width, e.Bounds.Height);
            // Selection wins over hover, and hover wins over the plain BackColor.
            Color back = node.IsSelected ? _selectionColor : node == _hoverNode ? _hoverColor : BackColor;
            using (SolidBrush br = new SolidBrush(back)) g.FillRectangle(br, row);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The chevron, check box, dot and text are all centred on this y.
            int cy = row.Y + row.Height / 2;
            // For example, with Indent 19 a level-2 node starts at 4 + 2 × 19 = 42; the chevron
            // occupies 42–57, the glyph 58–77 and the text starts at 80.
            int x = ChevronLeft(node);

            // 펼침 chevron: 접힘 '>' / 펼침 'v'
            if (node.Nodes.Count > 0)
            {
                int cx = x + ChevronWidth / 2;
                using (Pen p = new Pen(Color.FromArgb(110, 110, 110), 1.6f))
                {
                    // Expanded draws a downward V and collapsed a right-pointing >, each 8 px
                    // across around cx = x + 8.
                    if (node.IsExpanded)
                        g.DrawLines(p, new[] { new Point(cx - 4, cy - 2), new Point(cx, cy + 2), new Point(cx + 4, cy - 2) });
                    else
                        g.DrawLines(p, new[] { new Point(cx - 2, cy - 4), new Point(cx + 2, cy), new Point(cx - 2, cy + 4) });
                }
            }
            // Leaves also advance by ChevronWidth, so their text lines up with siblings that have
            // children.
            x += ChevronWidth;

            // 체크 글리프
            if (_showCheckBoxesCustom)
            {
                // The 14 px box starts 1 px into the 20 px glyph slot and is vertically centred by
                // cy - 7.
                Rectangle box = new Rectangle(x + 1, cy - 7, 14, 14);
                if (node.Checked)
                {
                    using (SolidBrush br = new SolidBrush(Color.FromArgb(33, 150, 243))) g.FillRectangle(br, box);
                    using (Pen p = new Pen(Color.White, 2f))
                        g.DrawLines(p, new[] { new Point(box.X + 3, cy), new Point(box.X + 6, cy + 3), new Point(box.X + 11, cy - 3) });
                }
                else
                {
                    using (SolidBrush br = new SolidBrush(Color.White)) g.FillRectangle(br, box);
                    using (Pen p = new Pen(Color.FromArgb(150, 150, 150))) g.DrawRectangle(p, box);
                }
                x += GlyphWidth;
            }

            // 상태 점 (오른쪽 끝)
            NodeRunStatus status = GetNodeStatus(node);
            if (status != NodeRunStatus.None)
            {
                // The 10 px dot spans row.Right - 18 to row.Right - 8.
                using (SolidBrush br = new SolidBrush(StatusColor(status)))
                    g.FillEllipse(br, row.Right - 18, cy - 5, 10, 10);
            }

            // 24 px are kept free on the right for the dot, and Math.Max stops deep nodes from
            // producing a negative width. With width 200 and x 80, the text gets 96 px starting at
            // 82.
            Rectangle textRect = new Rectangle(x + 2, row.Y, Math.Max(0, row.Right - 24 - x), row.Height);
            // NoPrefix keeps '&' literal, and EndEllipsis truncates long names.
            TextRenderer.DrawText(g, node.Text, node.NodeFont ?? Font, textRect, _nodeTextColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        // ---- 마우스 ----
        /// <summary>
        /// Finds the row under y by walking the visible nodes, so the whole row width counts
        /// whatever the native hit test thinks of the indent area.
        /// </summary>
        private TreeNode NodeAtY(int y)
        {
            // The walk ends at the first node whose top lies below the client area, since later
            // visible nodes are lower still.
            for (TreeNode n = TopNode; n != null; n = n.NextVisibleNode)
            {
                int top = n.Bounds.Top;
                if (top > ClientSize.Height) break;
                // The hit band is half-open [top, top + ItemHeight), so adjacent rows never both
                // match.
                if (y >= top && y < top + ItemHeight) return n;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button can toggle or check; other buttons go straight to the base
            // handling.
            TreeNode node = e.Button == MouseButtons.Left ? NodeAtY(e.Y) : null;
            if (node != null)
            {
                int x = ChevronLeft(node);
                // These are the same x ranges OnDrawNode uses, and a toggle is applied only where
                // a chevron was drawn.
                if (e.X >= x && e.X < x + ChevronWidth && node.Nodes.Count > 0)
                {
                    node.Toggle();
                }
                else if (_showCheckBoxesCustom && e.X >= x + ChevronWidth && e.X < x + ChevronWidth + GlyphWidth)
                {
                    // Setting Checked raises BeforeCheck/AfterCheck, which the owners rely on.
                    node.Checked = !node.Checked;
                    Invalidate();
                }
            }
            // Base handling still runs after a toggle or check, so native selection and mouse
            // events keep working.
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            TreeNode node = NodeAtY(e.Y);
            // The control is repainted only when the hovered row changes, not on every move.
            if (node != _hoverNode) { _hoverNode = node; Invalidate(); }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hoverNode != null) { _hoverNode = null; Invalidate(); }
            base.OnMouseLeave(e);
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            // Raised after the base call, so NodeMouseDoubleClick subscribers run before
            // NodeDoubleActivated ones.
            NodeDoubleActivated?.Invoke(this, e);
        }
    }
}

/*
 * A Windows Forms control that draws the navigation mesh around a focus point and lets the user
 * pan, zoom and cast rays over it. OnPaint chooses between a dungeon view and a 3×3 block of
 * terrain regions, and draws objects, edges and cells through DrawDungeon, DrawTerrain and
 * DrawObject. Each step stacks a Graphics transform and then undoes it by inverting the same
 * matrix. The mouse handlers share _trans1 (the view focus), _trans2 (the cursor position),
 * _raycast and _elementScale, and each change calls Invalidate. Context menu items switch the
 * _show* flags that the draw methods read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using vBot.Core.Controls;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Dungeon;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.Object;
using vBot.NavMeshApi.Terrain;
using RectangleF = vBot.NavMeshApi.Mathematics.RectangleF;

namespace Map.Renderer
{
    /// <summary>
    /// Paints the mesh in world units of the focus region. The region size is 76.8 units, and the
    /// mouse handlers invert the same mapping to turn pixels back into offsets.
    /// </summary>
    public class NavMeshRenderer : DoubleBufferedControl
    {
        /// <summary>
        /// True between a middle-button press and its release. While it is set, OnMouseMove pans
        /// the view.
        /// </summary>
        private bool _ismoving;
        /// <summary>
        /// The last mouse position seen while panning. It is updated on each move, so each delta
        /// counts only the movement since the previous event.
        /// </summary>
        private Point _mousedownevent;
        /// <summary>
        /// The view focus. The paint transform centres on its Offset, and its Region selects which
        /// terrain or dungeon is drawn.
        /// </summary>
        private NavMeshTransform _trans1;
        /// <summary>
        /// The mesh position under the mouse cursor. OnMouseMove rebuilds it, and it is the end
        /// point of the raycast.
        /// </summary>
        private NavMeshTransform _trans2;
        /// <summary>
        /// The last hit from UpdateRaycast. It is cleared when the view is panned or a new raycast
        /// starts.
        /// </summary>
        private NavMeshRaycastHit _raycast;

        private readonly Font _boldfont;
        private readonly Font _font;

        /// <summary>
        /// A zoom factor that multiplies pixels per world unit. OnMouseWheel keeps it between 1 and
        /// 16, and toggling the raycast item resets it to 7.
        /// </summary>
        private float _elementScale = 7.0f;
        private bool _showID = true;
        private bool _showOff = true;
        private bool _showTerrainEdges = true;
        private bool _showTerrainInternalEdges = true;
        private bool _showObjectEdges = true;
        private bool _showObjectInternalEdges = true;
        private bool _showObjectCells = true;
        private bool _showTerrainQuadIDs = false;
        private bool _showTerrainEdgeIDs = false;
        private bool _showTerrainInternalEdgeIDs = false;
        private bool _showObjectCellIDs = false;
        private bool _showObjectEdgeIDs = false;
        private bool _showObjectInternalEdgeIDs = false;
        /// <summary>
        /// When true, OnPaint draws the focus-to-cursor line and any hit, a left click raycasts,
        /// and the mouse wheel does not zoom.
        /// </summary>
        private bool _raycastMode = false;
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip DisplayMenu;
        private ToolStripMenuItem rendererSettingsToolStripMenuItem;
        private ToolStripMenuItem showIDsToolStripMenuItem;
        private ToolStripMenuItem showOffsetToolStripMenuItem;
        private ToolStripMenuItem terrainToolStripMenuItem;
        private ToolStripMenuItem showTerrainEdgesToolStripMenuItem;
        private ToolStripMenuItem showTerrainInternalEdgesToolStripMenuItem;
        private ToolStripMenuItem objectsToolStripMenuItem;
        private ToolStripMenuItem showObjectEdgesToolStripMenuItem;
        private ToolStripMenuItem showObjectInternalEdgesToolStripMenuItem;
        private ToolStripMenuItem showObjectCellsToolStripMenuItem;
        private ToolStripMenuItem showTerrainQuadIDsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem showTerrainEdgeIDsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem showTerrainInternalEdgeIDsToolStripMenuItem;
        private ToolStripMenuItem showObjectCellIDsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem showObjectEdgeIDsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem showObjectInternalEdgeIDsToolStripMenuItem;
        private ToolStripMenuItem raycastToolStripMenuItem;


        public NavMeshRenderer()
        {
            InitializeComponent();
            // In the designer the constructor stops here, so the fonts and transforms stay null.
            // OnPaint then returns at once because _trans1 is null.
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

            _boldfont = new Font(SystemFonts.MessageBoxFont.FontFamily.Name, 14f);
            _font = new Font(SystemFonts.MessageBoxFont.FontFamily.Name, 8f);
            // With no player, both transforms are built from the default (zero) position.
            _trans1 = vBot.Core.Navigation.NavMesh.ToTransform(vBot.Core.Game.Player?.Position ?? default);
            _trans2 = vBot.Core.Navigation.NavMesh.ToTransform(vBot.Core.Game.Player?.Position ?? default);
        }

        /// <summary>
        /// Moves the view to a new focus and resets the cursor transform to the player's position.
        /// </summary>
        public void SetFocusTransform(NavMeshTransform trans)
        {
            // A new focus is ignored while Vector3.Distance reports under 7.0 for it against the
            // current one. In that case _trans2 is not reset and nothing is repainted.
            if (_trans1 != null && Vector3.Distance(trans.WorldPosition, _trans1.WorldPosition) < 7.0f) return;

            _trans1 = trans;
            _trans2 = vBot.Core.Navigation.NavMesh.ToTransform(vBot.Core.Game.Player?.Position ?? default);

            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            graphics.Clear(Color.Black);
        }

        /// <summary>
        /// Draws the mesh in world coordinates, then draws the focus, cursor and hit as text in
        /// pixel coordinates.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Nothing is drawn before a focus with a non-zero region id exists.
            if (_trans1 == null || (_trans1.Region?.Id ?? 0) == 0) return; // Not initialized

            var graphics = e.Graphics;

            var matrix = new Matrix();
            // With the default Prepend order, the translate applies first: a world offset p maps
            // to (p + 76.8 - focus) * Width / 76.8 * scale. For Width 293 at scale 7 that is about
            // 26.7 pixels per unit, and pixel 0 lands at focus - 76.8.
            matrix.Scale(Width / 76.8f * _elementScale, Height / 76.8f * _elementScale);
            matrix.Translate(76.8f - _trans1.Offset.X, 76.8f - _trans1.Offset.Z);
            graphics.MultiplyTransform(matrix);

            // Collects the InstanceIDs already drawn, so an object listed by several regions is
            // painted only once in a frame.
            HashSet<int> drawQueue = new HashSet<int>();

            if (_trans1.Region!.IsDungeon)
            {
                // If Holder417.fqw gives no dungeon, the method returns, and neither the lines nor
                // the text overlay are drawn.
                if (!Holder417.fqw(_trans1.Region, out NavMeshDungeon dungeon)) return;

                DrawDungeon(drawQueue, graphics, dungeon);
            }
            else
            {
                // Visits the focus region and its eight neighbours. Regions that Holder419.fra
                // cannot supply are skipped.
                for (int row = _trans1.Region.Z - 1; row < _trans1.Region.Z + 2; row++)
                {
                    for (int column = _trans1.Region.X - 1; column < _trans1.Region.X + 2; column++)
                    {
                        // The byte casts wrap in an unchecked context. For example, column -1 next
                        // to region X 0 becomes 255.
                        if (!Holder419.fra(new RID((byte)column, (byte)row), out NavMeshTerrain terrain)) continue;

                        foreach (var edge in terrain.Edges)
                            _ = edge.Flag;

                        DrawTerrain(drawQueue, graphics, terrain);
                    }
                }
            }

            // The cursor offset is passed together with both regions. The result is drawn in the
            // same frame as _trans1.Offset.
            var rtTrans = Helper.PositionFromTransform(_trans2.Offset, _trans1.Region, _trans2.Region);

            if (_raycastMode)
            {
                // A yellow line runs from the focus to the cursor, and a red line runs from the
                // focus to the last hit.
                graphics.DrawLine(Pens.Yellow, _trans1.Offset.X, _trans1.Offset.Z, rtTrans.X, rtTrans.Z);

                if (_raycast != null)
                {
                    var trn3 = Helper.PositionFromTransform(_raycast.Offset, _trans1.Region, _raycast.Region);
                    graphics.DrawLine(Pens.Red, _trans1.Offset.X, _trans1.Offset.Z, trn3.X, trn3.Z);
                }
            }

            // Inverting and multiplying cancels the world transform, so the text below is placed
            // in plain pixels.
            matrix.Invert();
            graphics.MultiplyTransform(matrix);

            using (var fillBrush = new SolidBrush(Color.White))
            {
                graphics.DrawString($"Trans1: {_trans1}", SystemFonts.DefaultFont, fillBrush, 0, 0);
                graphics.DrawString($"Trans2: {_trans2}", SystemFonts.DefaultFont, fillBrush, 0, 24);
                if (_raycast != null)
                    graphics.DrawString($"Raycast: {_raycast}", SystemFonts.DefaultFont, Brushes.Red, 0, 59);
            }
        }

        /// <summary>
        /// Draws every block that shares the InstanceID of the block under the focus. If that block
        /// is not a NavMeshInstBlock, nothing is drawn.
        /// </summary>
        void DrawDungeon(HashSet<int> drawQueue, Graphics graphics, NavMeshDungeon dungeon)
        {
            var origin = Helper.BlockFromTransform(_trans1);
            var originf = origin as NavMeshInstBlock;
            if (originf == null) return;

            foreach (var block in dungeon.Blocks.Where(k => k.InstanceID == originf.InstanceID))
            {
                var matrix = new Matrix();
                // The order matters. Translate is prepended, so object-local points are moved to
                // the block position first and then rotated by Yaw, converted to degrees, about
                // that same point.
                matrix.RotateAt(block.Yaw * (180f / MathF.PI), block.Position.ToPoint());
                matrix.Translate(block.Position.X, block.Position.Z);
                graphics.MultiplyTransform(matrix);

                DrawObject(graphics, block.InstanceID, block.Object);

                // Undoes this block's transform before the next block, so transforms never add up
                // across the loop.
                matrix.Invert();
                graphics.MultiplyTransform(matrix);

                drawQueue.Add(block.InstanceID);

                // These red lines are drawn after the block transform is removed, so their Start
                // and End are used in the outer frame.
                foreach (var collision in Holder444.fsy(block))
                    graphics.DrawLine(Pens.Red, new LineF(collision.Start, collision.End));
            }
        }

        /// <summary>
        /// Draws one terrain region. It is shifted by whole 76.8-unit steps from the focus region,
        /// so a region whose X is one greater sits 76.8 units to the right.
        /// </summary>
        void DrawTerrain(HashSet<int> drawQueue, Graphics graphics, NavMeshTerrain terrain)
        {
            var region = terrain.Region;

            var height = (region.X - _trans1.Region.X) * 76.8f;
            var length = (region.Z - _trans1.Region.Z) * 76.8f;

            var matrix = new Matrix();
            matrix.Translate(height, length);
            graphics.MultiplyTransform(matrix);

            if (_showOff)
                graphics.DrawRectangle(Pens.White, 0, 0, 152, 152);

            if (_showTerrainQuadIDs)
                foreach (var cellQuad in terrain.Quads)
                    graphics.DrawString($"{cellQuad}",
                        _font,
                        Brushes.White,
                        ((RectangleF)cellQuad).BetweenPoints().ToPoint()
                    );

            if (_showTerrainEdges)
            {
                foreach (var edge in terrain.Edges)
                {
                    var pen = Helper.GetEdgeColor(edge.Flag);
                    graphics.DrawLine(pen, (LineF)edge);

                    if (_showTerrainEdgeIDs)
                    {
                        var line = (LineF)edge;
                        graphics.DrawString($"{edge}",
                            _font,
                            Brushes.White,
                            line.BetweenPoints().ToPoint()
                        );
                    }
                }
            }

            if (_showTerrainInternalEdges)
            {
                foreach (var edge in terrain.InternalEdges)
                {
                    var pen = Helper.GetEdgeColor(edge.Flag);
                    graphics.DrawLine(pen, (LineF)edge);

                    if (_showTerrainInternalEdgeIDs)
                    {
                        var line = (LineF)edge;
                        graphics.DrawString($"{edge}",
                            _font,
                            Brushes.White,
                            line.BetweenPoints().ToPoint()
                        );
                    }
                }
            }

            foreach (var inst in terrain.Objects)
            {
                // Skips objects already drawn from a neighbouring region. Each drawn ID is added
                // after its draw.
                if (drawQueue.Contains(inst.InstanceID)) continue;

                var instMatrix = new Matrix();
                instMatrix.RotateAt(inst.Yaw * (180f / MathF.PI), inst.Position.ToPoint());
                instMatrix.Translate(inst.Position.X, inst.Position.Z);
                graphics.MultiplyTransform(instMatrix);

                DrawObject(graphics, inst.InstanceID, inst.Object);

                instMatrix.Invert();
                graphics.MultiplyTransform(instMatrix);

                drawQueue.Add(inst.InstanceID);
            }

            if (_showID)
            {
                // The region label is drawn at the region's local origin, its top-left corner.
                var helptext = $"{terrain.Region}";
                graphics.DrawString(helptext, _boldfont, Brushes.White, 0, 0);
            }

            matrix.Invert();
            graphics.MultiplyTransform(matrix);
        }

        /// <summary>
        /// Draws an object's cells, edges and internal edges in whatever transform the caller has
        /// set. The cell colour is chosen from the instance id.
        /// </summary>
        void DrawObject(Graphics graphics, int id, NavMeshObj obj)
        {
            if (_showObjectCells)
            {
                using (var brush = new SolidBrush(Helper.GetObjectColor(id)))
                {
                    foreach (var cells in obj.Cells)
                    {
                        graphics.FillPolygon(brush, Helper.GetBoundsFromCell(cells));

                        if (_showObjectCellIDs)
                        {
                            string label;
                            var zone = cells.EventZone;
                            // A missing or Empty event zone gives a plain label. Otherwise the
                            // label also shows the name at NameIndex in obj.EventZoneNames and the
                            // zone flag.
                            if (!zone.HasValue || zone.Value == NavMeshEventZone.Empty)
                            {
                                label = $"{cells}";
                            }
                            else
                            {
                                var eventZone = zone.Value;
                                label = $"{cells}, {obj.EventZoneNames[eventZone.NameIndex]}, [{eventZone.Flag}]";
                            }
                            graphics.DrawString(label, _font, Brushes.White, Helper.GetBoundsFromCell(cells).BetweenPoints().ToPoint());
                        }
                    }
                }
            }

            if (_showObjectEdges)
            {
                foreach (var edge in obj.Edges)
                {
                    graphics.DrawLine(Helper.GetEdgeColor(edge.Flag), (LineF)edge);

                    if (_showObjectEdgeIDs)
                    {
                        string label;
                        var zone = edge.EventZone;
                        // The same labelling rule as for cells, applied to edges.
                        if (!zone.HasValue || zone.Value == NavMeshEventZone.Empty)
                        {
                            label = $"{edge}";
                        }
                        else
                        {
                            var eventZone = zone.Value;
                            label = $"{edge}, {obj.EventZoneNames[eventZone.NameIndex]}, [{eventZone.Flag}]";
                        }

                        var line = (LineF)edge;
                        graphics.DrawString(label, _font, Brushes.White, line.BetweenPoints().ToPoint());
                    }
                }
            }

            if (_showObjectInternalEdges)
            {
                foreach (var edge in obj.InternalEdges)
                {
                    graphics.DrawLine(Helper.GetEdgeColor(edge.Flag), (LineF)edge);

                    if (_showObjectInternalEdgeIDs)
                    {
                        string label;
                        var zone = edge.EventZone;
                        // The same labelling rule, applied to internal edges.
                        if (!zone.HasValue || zone.Value == NavMeshEventZone.Empty)
                        {
                            label = $"{edge}";
                        }
                        else
                        {
                            var eventZone = zone.Value;
                            label = $"{edge}, {obj.EventZoneNames[eventZone.NameIndex]}, [{eventZone.Flag}]";
                        }

                        var line = (LineF)edge;
                        graphics.DrawString(label, _font, Brushes.White, line.BetweenPoints().ToPoint());
                    }
                }
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (_raycastMode) return;

            // One notch of a typical wheel reports a Delta of 120, which changes the scale by 1.2.
            // For example, 7 becomes 8.2. The clamps below stop it at 1 or 16.
            _elementScale += e.Delta * 0.01f;

            if (_elementScale < 1) _elementScale = 1;
            if (_elementScale > 16) _elementScale = 16;

            Invalidate();
        }

        /// <summary>
        /// Runs on every move, not only while panning, so the cursor transform and the repaint
        /// follow the mouse at all times.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_ismoving)
            {
                var deltaX = _mousedownevent.X - e.X;
                var deltaY = _mousedownevent.Y - e.Y;

                _mousedownevent = e.Location;

                // Converts pixels to world units with 76.8 / (Width * _elementScale). For example,
                // Width 293 at scale 7 gives about 0.0374 units per pixel.
                _trans1.Offset = Vector3.Add(_trans1.Offset, new Vector3(
                    deltaX * (76.8f / (Width * _elementScale)),
                    0,
                    deltaY * (76.8f / (Height * _elementScale))
                ));

                _trans1.Normalize();
                // A pan moves the ray's start, so the old hit is dropped.
                _raycast = null;
            }

            // The cursor offset is computed relative to the focus region, so the region is copied
            // before the offset is set.
            _trans2.Region = _trans1.Region;

            // Inverts the paint mapping. For Width 293 at scale 7, pixel X 0 gives
            // _trans1.Offset.X - 76.8.
            var width = Width / 76.8f * _elementScale;
            var height = Height / 76.8f * _elementScale;

            _trans2.Offset = new Vector3(
                (e.X / width) - 76.8f + _trans1.Offset.X,
                0,
                (e.Y / height) - 76.8f + _trans1.Offset.Z
            );

            _trans2.Normalize();
            _trans1.Resolve();
            _trans2.Resolve();
            Invalidate();
        }

        /// <summary>
        /// A left click raycasts when raycast mode is on, a right click opens the menu, and a
        /// middle press starts panning from the press point.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                if (_raycastMode)
                {
                    try
                    {
                        UpdateRaycast();
                    }
                    catch (Exception exception)
                    {
                        // A failed raycast is logged and reported in a dialog, and _raycast stays
                        // null because UpdateRaycast cleared it first.
                        Log.Error($"Raycast failed: {exception}");
                        MessageBox.Show(this, "The raycast could not be performed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            if (e.Button == MouseButtons.Right)
                DisplayMenu.Show(this, e.Location);

            if (e.Button == MouseButtons.Middle)
            {
                _mousedownevent = e.Location;
                _ismoving = true;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Middle)
            {
                _ismoving = false;
            }
        }


        /// <summary>
        /// Casts from the focus to the cursor using Clone() results rather than the fields
        /// themselves. No repaint is requested here, so a hit appears at the next Invalidate, such
        /// as the next mouse move.
        /// </summary>
        private void UpdateRaycast()
        {
            // Cleared first, so a throw or a cast with no hit leaves no stale result.
            _raycast = null;

            var start = _trans1.Clone();
            var end = _trans2.Clone();

            // The hit is kept only when NavMeshManager.Raycast returns false and still yields a hit.
            if (!NavMeshManager.Raycast(start, end, NavMeshRaycastType.Complicated, out var hit) && hit != null)
                _raycast = hit;
        }

        private void showIDsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The item has CheckOnClick set, so this handler copies the item's Checked state into
            // the flag and repaints.
            _showID = showIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showOffsetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showOff = showOffsetToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showTerrainEdgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showTerrainEdges = showTerrainEdgesToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showTerrainInternalEdgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showTerrainInternalEdges = showTerrainInternalEdgesToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectEdgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showObjectEdges = showObjectEdgesToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectInternalEdgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showObjectInternalEdges = showObjectInternalEdgesToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _showObjectCells = showObjectCellsToolStripMenuItem.Checked;
            Invalidate();
        }

        /// <summary>
        /// The ID items are wired to CheckedChanged rather than Click. They still copy Checked into
        /// their flag and repaint.
        /// </summary>
        private void showTerrainQuadIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showTerrainQuadIDs = showTerrainQuadIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showTerrainEdgeIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showTerrainEdgeIDs = showTerrainEdgeIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showTerrainInternalEdgeIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showTerrainInternalEdgeIDs = showTerrainInternalEdgeIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectCellIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showObjectCellIDs = showObjectCellIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectEdgeIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showObjectEdgeIDs = showObjectEdgeIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void showObjectInternalEdgeIDsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _showObjectInternalEdgeIDs = showObjectInternalEdgeIDsToolStripMenuItem.Checked;
            Invalidate();
        }

        private void raycastToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checking this item turns raycast mode on. The zoom resets to 7 because the wheel is
            // ignored in that mode.
            _raycastMode = raycastToolStripMenuItem.Checked;
            _elementScale = 7.0f;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns DisplayMenu, so disposing it also disposes the context menu.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer code
        /// <summary>
        /// Builds the context menu. The initial Checked states match the field defaults: IDs,
        /// offset, terrain edges, internal edges, object cells and object edges start checked,
        /// while every ID label and the raycast item start unchecked. Keep them in step if either
        /// side changes.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DisplayMenu = new ContextMenuStrip(components);
            rendererSettingsToolStripMenuItem = new ToolStripMenuItem();
            showIDsToolStripMenuItem = new ToolStripMenuItem();
            showOffsetToolStripMenuItem = new ToolStripMenuItem();
            terrainToolStripMenuItem = new ToolStripMenuItem();
            showTerrainQuadIDsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            showTerrainEdgesToolStripMenuItem = new ToolStripMenuItem();
            showTerrainEdgeIDsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            showTerrainInternalEdgesToolStripMenuItem = new ToolStripMenuItem();
            showTerrainInternalEdgeIDsToolStripMenuItem = new ToolStripMenuItem();
            objectsToolStripMenuItem = new ToolStripMenuItem();
            showObjectCellIDsToolStripMenuItem = new ToolStripMenuItem();
            showObjectCellsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripSeparator();
            showObjectEdgesToolStripMenuItem = new ToolStripMenuItem();
            showObjectEdgeIDsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem4 = new ToolStripSeparator();
            showObjectInternalEdgesToolStripMenuItem = new ToolStripMenuItem();
            showObjectInternalEdgeIDsToolStripMenuItem = new ToolStripMenuItem();
            raycastToolStripMenuItem = new ToolStripMenuItem();
            DisplayMenu.SuspendLayout();
            SuspendLayout();
            // 
            // DisplayMenu
            // 
            DisplayMenu.Items.AddRange(new ToolStripItem[] { rendererSettingsToolStripMenuItem, raycastToolStripMenuItem });
            DisplayMenu.Name = "rightClick";
            DisplayMenu.Size = new Size(242, 254);
            // 
            // rendererSettingsToolStripMenuItem
            // 
            rendererSettingsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { showIDsToolStripMenuItem, showOffsetToolStripMenuItem, terrainToolStripMenuItem, objectsToolStripMenuItem });
            rendererSettingsToolStripMenuItem.Name = "renderer";
            rendererSettingsToolStripMenuItem.Size = new Size(193, 24);
            rendererSettingsToolStripMenuItem.Text = "Renderer Settings";
            // 
            // showIDsToolStripMenuItem
            // 
            showIDsToolStripMenuItem.Checked = true;
            showIDsToolStripMenuItem.CheckOnClick = true;
            showIDsToolStripMenuItem.CheckState = CheckState.Checked;
            showIDsToolStripMenuItem.Name = "showID";
            showIDsToolStripMenuItem.Size = new Size(170, 24);
            showIDsToolStripMenuItem.Text = "Show ID's";
            showIDsToolStripMenuItem.Click += showIDsToolStripMenuItem_Click;
            // 
            // showOffsetToolStripMenuItem
            // 
            showOffsetToolStripMenuItem.Checked = true;
            showOffsetToolStripMenuItem.CheckOnClick = true;
            showOffsetToolStripMenuItem.CheckState = CheckState.Checked;
            showOffsetToolStripMenuItem.Name = "showOffset";
            showOffsetToolStripMenuItem.Size = new Size(170, 24);
            showOffsetToolStripMenuItem.Text = "Show Offset";
            showOffsetToolStripMenuItem.Click += showOffsetToolStripMenuItem_Click;
            // 
            // terrainToolStripMenuItem
            // 
            terrainToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { showTerrainQuadIDsToolStripMenuItem, toolStripMenuItem1, showTerrainEdgesToolStripMenuItem, showTerrainEdgeIDsToolStripMenuItem, toolStripMenuItem2, showTerrainInternalEdgesToolStripMenuItem, showTerrainInternalEdgeIDsToolStripMenuItem });
            terrainToolStripMenuItem.Name = "terrain";
            terrainToolStripMenuItem.Size = new Size(170, 24);
            terrainToolStripMenuItem.Text = "Terrain";
            // 
            // showTerrainQuadIDsToolStripMenuItem
            // 
            showTerrainQuadIDsToolStripMenuItem.CheckOnClick = true;
            showTerrainQuadIDsToolStripMenuItem.Name = "terrain_quad_ids";
            showTerrainQuadIDsToolStripMenuItem.Size = new Size(177, 24);
            showTerrainQuadIDsToolStripMenuItem.Text = "Show Cell IDs";
            showTerrainQuadIDsToolStripMenuItem.CheckedChanged += showTerrainQuadIDsToolStripMenuItem_CheckedChanged;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(174, 6);
            // 
            // showTerrainEdgesToolStripMenuItem
            // 
            showTerrainEdgesToolStripMenuItem.Checked = true;
            showTerrainEdgesToolStripMenuItem.CheckOnClick = true;
            showTerrainEdgesToolStripMenuItem.CheckState = CheckState.Checked;
            showTerrainEdgesToolStripMenuItem.Name = "terrain_edges";
            showTerrainEdgesToolStripMenuItem.Size = new Size(177, 24);
            showTerrainEdgesToolStripMenuItem.Text = "Show Edges";
            showTerrainEdgesToolStripMenuItem.Click += showTerrainEdgesToolStripMenuItem_Click;
            // 
            // showTerrainEdgeIDsToolStripMenuItem
            // 
            showTerrainEdgeIDsToolStripMenuItem.CheckOnClick = true;
            showTerrainEdgeIDsToolStripMenuItem.Name = "terrain_edge_ids";
            showTerrainEdgeIDsToolStripMenuItem.Size = new Size(177, 24);
            showTerrainEdgeIDsToolStripMenuItem.Text = "Show Edge IDs";
            showTerrainEdgeIDsToolStripMenuItem.CheckedChanged += showTerrainEdgeIDsToolStripMenuItem_CheckedChanged;
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(174, 6);
            // 
            // showTerrainInternalEdgesToolStripMenuItem
            // 
            showTerrainInternalEdgesToolStripMenuItem.Checked = true;
            showTerrainInternalEdgesToolStripMenuItem.CheckOnClick = true;
            showTerrainInternalEdgesToolStripMenuItem.CheckState = CheckState.Checked;
            showTerrainInternalEdgesToolStripMenuItem.Name = "terrain_internal_edges";
            showTerrainInternalEdgesToolStripMenuItem.Size = new Size(177, 24);
            showTerrainInternalEdgesToolStripMenuItem.Text = "Show Internal Edges";
            showTerrainInternalEdgesToolStripMenuItem.Click += showTerrainInternalEdgesToolStripMenuItem_Click;
            // 
            // showTerrainInternalEdgeIDsToolStripMenuItem
            // 
            showTerrainInternalEdgeIDsToolStripMenuItem.CheckOnClick = true;
            showTerrainInternalEdgeIDsToolStripMenuItem.Name = "terrain_internal_edge_ids";
            showTerrainInternalEdgeIDsToolStripMenuItem.Size = new Size(177, 24);
            showTerrainInternalEdgeIDsToolStripMenuItem.Text = "Show Internal Edge IDs";
            showTerrainInternalEdgeIDsToolStripMenuItem.CheckedChanged += showTerrainInternalEdgeIDsToolStripMenuItem_CheckedChanged;
            // 
            // objectsToolStripMenuItem
            // 
            objectsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { showObjectCellIDsToolStripMenuItem, showObjectCellsToolStripMenuItem, toolStripMenuItem3, showObjectEdgesToolStripMenuItem, showObjectEdgeIDsToolStripMenuItem, toolStripMenuItem4, showObjectInternalEdgesToolStripMenuItem, showObjectInternalEdgeIDsToolStripMenuItem });
            objectsToolStripMenuItem.Name = "dungeon";
            objectsToolStripMenuItem.Size = new Size(170, 24);
            objectsToolStripMenuItem.Text = "Objects";
            // 
            // showObjectCellIDsToolStripMenuItem
            // 
            showObjectCellIDsToolStripMenuItem.CheckOnClick = true;
            showObjectCellIDsToolStripMenuItem.Name = "object_cell_ids";
            showObjectCellIDsToolStripMenuItem.Size = new Size(177, 24);
            showObjectCellIDsToolStripMenuItem.Text = "Show Cell IDs";
            showObjectCellIDsToolStripMenuItem.CheckedChanged += showObjectCellIDsToolStripMenuItem_CheckedChanged;
            // 
            // showObjectCellsToolStripMenuItem
            // 
            showObjectCellsToolStripMenuItem.Checked = true;
            showObjectCellsToolStripMenuItem.CheckOnClick = true;
            showObjectCellsToolStripMenuItem.CheckState = CheckState.Checked;
            showObjectCellsToolStripMenuItem.Name = "object_cells";
            showObjectCellsToolStripMenuItem.Size = new Size(177, 24);
            showObjectCellsToolStripMenuItem.Text = "Show Cells";
            showObjectCellsToolStripMenuItem.Click += showObjectCellsToolStripMenuItem_Click;
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(174, 6);
            // 
            // showObjectEdgesToolStripMenuItem
            // 
            showObjectEdgesToolStripMenuItem.Checked = true;
            showObjectEdgesToolStripMenuItem.CheckOnClick = true;
            showObjectEdgesToolStripMenuItem.CheckState = CheckState.Checked;
            showObjectEdgesToolStripMenuItem.Name = "object_edges";
            showObjectEdgesToolStripMenuItem.Size = new Size(177, 24);
            showObjectEdgesToolStripMenuItem.Text = "Show Edges";
            showObjectEdgesToolStripMenuItem.Click += showObjectEdgesToolStripMenuItem_Click;
            // 
            // showObjectEdgeIDsToolStripMenuItem
            // 
            showObjectEdgeIDsToolStripMenuItem.CheckOnClick = true;
            showObjectEdgeIDsToolStripMenuItem.Name = "object_edge_ids";
            showObjectEdgeIDsToolStripMenuItem.Size = new Size(177, 24);
            showObjectEdgeIDsToolStripMenuItem.Text = "Show Edge IDs";
            showObjectEdgeIDsToolStripMenuItem.CheckedChanged += showObjectEdgeIDsToolStripMenuItem_CheckedChanged;
            // 
            // toolStripMenuItem4
            // 
            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new Size(174, 6);
            // 
            // showObjectInternalEdgesToolStripMenuItem
            // 
            showObjectInternalEdgesToolStripMenuItem.Checked = true;
            showObjectInternalEdgesToolStripMenuItem.CheckOnClick = true;
            showObjectInternalEdgesToolStripMenuItem.CheckState = CheckState.Checked;
            showObjectInternalEdgesToolStripMenuItem.Name = "object_internal_edges";
            showObjectInternalEdgesToolStripMenuItem.Size = new Size(177, 24);
            showObjectInternalEdgesToolStripMenuItem.Text = "Show Internal Edges";
            showObjectInternalEdgesToolStripMenuItem.Click += showObjectInternalEdgesToolStripMenuItem_Click;
            // 
            // showObjectInternalEdgeIDsToolStripMenuItem
            // 
            showObjectInternalEdgeIDsToolStripMenuItem.CheckOnClick = true;
            showObjectInternalEdgeIDsToolStripMenuItem.Name = "object_internal_edge_ids";
            showObjectInternalEdgeIDsToolStripMenuItem.Size = new Size(177, 24);
            showObjectInternalEdgeIDsToolStripMenuItem.Text = "Show Internal Edge IDs";
            showObjectInternalEdgeIDsToolStripMenuItem.CheckedChanged += showObjectInternalEdgeIDsToolStripMenuItem_CheckedChanged;
            // 
            // raycastToolStripMenuItem
            // 
            raycastToolStripMenuItem.CheckOnClick = true;
            raycastToolStripMenuItem.Name = "disable_raycast";
            raycastToolStripMenuItem.Size = new Size(193, 24);
            raycastToolStripMenuItem.Text = "Disable Raycasts";
            raycastToolStripMenuItem.Click += raycastToolStripMenuItem_Click;
            // 
            // NavMeshRenderer
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ActiveCaptionText;
            ContextMenuStrip = DisplayMenu;
            DoubleBuffered = true;
            Margin = new Padding(3, 4, 3, 4);
            Name = "Renderer";
            Size = new Size(293, 341);
            DisplayMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

    }
}

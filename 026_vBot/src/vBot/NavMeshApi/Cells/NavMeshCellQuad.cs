/*
 * Implements a rectangular cell whose geometry is held in a RectangleF. Containment checks and
 * moving a point toward the center are both passed to that rectangle. Edges are collected in a
 * hash set as the mesh adds them, and other code assigns the instance list and the blocked flag.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.Terrain;

namespace vBot.NavMeshApi.Cells
{
    /// <summary>
    /// A NavMeshCell in the shape of a rectangle.
    /// </summary>
    [DebuggerDisplay("NavMeshCellQuad: {Index}")]
    public class NavMeshCellQuad : NavMeshCell
    {
        private readonly HashSet<NavMeshEdge> _edges = [];

        private RectangleF _rectangleF;
        private List<NavMeshInstObj> _instances = [];
        private bool _isBlocked;

        public NavMeshCellQuad(NavMeshTerrain mesh, int index)
        {
            NavMesh = mesh;
            Index = index;
        }

        public override IEnumerable<NavMeshEdge> Edges => _edges;

        public RectangleF RectangleF
        {
            get => _rectangleF;
            set => _rectangleF = value;
        }

        public List<NavMeshInstObj> Instances
        {
            get => _instances;
            set => _instances = value;
        }

        public bool IsBlocked
        {
            get => _isBlocked;
            set => _isBlocked = value;
        }

        /// <summary>
        /// The side argument is not used here. EdgeCount rises on every call, even when the set
        /// already holds the edge, so it can exceed the number of Edges.
        /// </summary>
        internal override void AddEdge(NavMeshEdge e, NavMeshCellSide side)
        {
            _edges.Add(e);
            EdgeCount++;
        }

        /// <summary>
        /// Updates the caller's vector in place, while the overload below returns the moved
        /// position instead.
        /// </summary>
        public override void MoveTowardsCenter(ref Vector3 vPos) => _rectangleF.MoveTowardsCenter(ref vPos);

        public Vector3 MoveTowardsCenter(Vector3 vPos) => _rectangleF.MoveTowardsCenter(vPos);

        public override bool Contains(Vector3 pos) => _rectangleF.Contains(pos);

        /// <summary>
        /// Lets a cell be cast to its bounding rectangle.
        /// </summary>
        public static explicit operator RectangleF(NavMeshCellQuad cell) => cell.RectangleF;

        public override string ToString() => $"NavMeshCellQuad: {Index}";
    }
}

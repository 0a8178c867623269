/*
 * Defines the abstract base for navigation mesh cells. The base stores the owning mesh, the cell's
 * index and a count of edges. Subclasses decide how edges are stored, how a position is moved
 * toward the cell's center and how containment is tested.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using vBot.NavMeshApi.Edges;

namespace vBot.NavMeshApi.Cells
{
    [DebuggerDisplay("NavMeshCell: {Index}")]
    public abstract class NavMeshCell
    {
        private NavMesh _navMesh;
        private int _index;
        private int _edgeCount;

        public NavMesh NavMesh
        {
            get => _navMesh;
            set => _navMesh = value;
        }

        /// <summary> Index of this cell </summary>
        public int Index
        {
            get => _index;
            set => _index = value;
        }

        public int EdgeCount
        {
            get => _edgeCount;
            // The setter is private protected, so only derived classes in this assembly change the
            // count, typically from their AddEdge overrides.
            private protected set => _edgeCount = value;
        }

        internal abstract void AddEdge(NavMeshEdge e, NavMeshCellSide side);

        public abstract IEnumerable<NavMeshEdge> Edges { get; }

        public abstract void MoveTowardsCenter(ref Vector3 vPos);

        public abstract bool Contains(Vector3 position);

        /// <summary>
        /// Null when the cell belongs to no event zone.
        /// </summary>
        public NavMeshEventZone? EventZone { get; set; }

        public override string ToString() => $"NavMeshCell: {Index}";
    }
}

/*
 * Plain data holders for quest places: a QuestArea pairs a title and a label with an ordered list
 * of Waypoint positions, and each Waypoint holds a region number, three float coordinates and a
 * heading.
 */
using System.Collections.Generic;

namespace vBot.Quest.Data
{
    public class QuestArea
    {
        #region Properties

        public string Title { get; set; }
        public string Label { get; set; }
        public List<Waypoint> Waypoints { get; set; } = new List<Waypoint>();
        /// <summary>
        /// Read-only alias that always returns the current Title.
        /// </summary>
        public string Name => Title;
        /// <summary>The code name of the area's NPC.</summary>
        public string NpcCode => Label;
        #endregion

        #region Constructors

        public QuestArea()
        {
        }

        public QuestArea(string title, string label, Waypoint[] waypoints)
        {
            Title = title;
            Label = label;
            // The array is copied into a new list, so later changes to the caller's array do not
            // reach Waypoints.
            Waypoints = new List<Waypoint>(waypoints);
        }
        #endregion
    }

    public class Waypoint
    {
        #region Properties

        public int Region { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public int Heading { get; set; }
        #endregion

        #region Constructors

        public Waypoint()
        {
        }

        /// <summary>
        /// Heading defaults to 0 when the caller leaves it out.
        /// </summary>
        public Waypoint(int region, float x, float y, float z, int heading = 0)
        {
            Region = region;
            X = x;
            Y = y;
            Z = z;
            Heading = heading;
        }
        #endregion
    }
}

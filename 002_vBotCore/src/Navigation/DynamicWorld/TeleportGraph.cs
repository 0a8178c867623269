/*
 * Builds and queries a graph of teleports from reference records. BuildFromReference turns
 * teleport records into nodes keyed by teleport id, link records into directed edges with an
 * optional level range, and building records plus world-object locations into position rows
 * grouped by object id. Two static tables of known ferries and gates then give nodes an object id
 * where they have none, add a building at a known position when no row lies near it, and add an
 * edge to the ferry's target for ferries. Queries follow a node's AssocRefObjId into those
 * building lists to pick one row by region and distance, or convert its landing coordinates to a
 * world position. Edges are a flat list, so each outgoing or level query scans every link.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace vBot.Core.Navigation.DynamicWorld;

/// <summary>
/// Graph aller Teleporter für die Pfadsuche von A nach B.
///
/// Node   = TeleportId
/// Edge   = Ziel-TeleportId + optionale Level-Range
/// Building = physisches Objekt in der Welt mit Position (REF-Building wenn
///            vorhanden, sonst synthetisiert aus Weltdaten bzw. KnownFerryData /
///            KnownGateData).
///
/// Quelle sind die im ReferenceManager geladenen REF-Records (RefTeleport,
/// RefTeleportLink, RefTeleportBuilding).
/// </summary>
public sealed class TeleportGraph
{
    /// <summary>
    /// Offset for made-up object ids given to known ferries and gates whose teleport record names
    /// no object: teleport id 35 becomes 20000035, which keeps these apart from small reference ids
    /// and unique per teleport.
    /// </summary>
    private const uint SyntheticRefObjIdBase = 20000000u;

    /// <summary>
    /// Bekannte Ferry-Teleports mit Position des Ferry-NPCs und Ziel-TeleportId.
    /// </summary>
    private static readonly IReadOnlyDictionary<uint, KnownFerryInfo> KnownFerryData =
        new Dictionary<uint, KnownFerryInfo>
        {
            [(uint)ConstantProvider.ned(7)]   = new("ASI_TELEPORTER_PORTUS_DOCK_TENDER_FERRY_01_A", (ushort)ConstantProvider.ned(393), (short)ConstantProvider.ned(394), (short)ConstantProvider.ned(395), 0, (uint)ConstantProvider.ned(8)),
            [(uint)ConstantProvider.ned(8)]   = new("ASI_TELEPORTER_JANGANG_DOCK_TENDER_FERRY_03_A", (ushort)ConstantProvider.ned(396), (short)ConstantProvider.ned(397), (short)ConstantProvider.ned(398), 0, (uint)ConstantProvider.ned(7)),
            [(uint)ConstantProvider.ned(10)]  = new("ASI_TELEPORTER_DONWHANG_DOCK_TENDER_FERRY_06_A", (ushort)ConstantProvider.ned(399), (short)ConstantProvider.ned(400), (short)ConstantProvider.ned(401), 0, (uint)ConstantProvider.ned(13)),
            [(uint)ConstantProvider.ned(13)]  = new("ASI_TELEPORTER_BUYEO_DOCK_TENDER_FERRY_06_A", (ushort)ConstantProvider.ned(402), (short)ConstantProvider.ned(403), (short)ConstantProvider.ned(404), 0, (uint)ConstantProvider.ned(10)),
            [(uint)ConstantProvider.ned(16)]  = new("ASI_TELEPORTER_NUSA_TENGGARA_DOCK_TENDER_FERRY_01_A", (ushort)ConstantProvider.ned(405), (short)ConstantProvider.ned(406), (short)ConstantProvider.ned(407), 0, (uint)ConstantProvider.ned(18)),
            [(uint)ConstantProvider.ned(17)]  = new("ASI_TELEPORTER_LUXON_DOCK_TENDER_FERRY_02_A", (ushort)ConstantProvider.ned(408), (short)ConstantProvider.ned(409), (short)ConstantProvider.ned(410), 0, (uint)ConstantProvider.ned(19)),
            [(uint)ConstantProvider.ned(18)]  = new("ASI_TELEPORTER_LANTIS_DOCK_TENDER_FERRY_01_A", (ushort)ConstantProvider.ned(411), (short)ConstantProvider.ned(412), (short)ConstantProvider.ned(413), 0, (uint)ConstantProvider.ned(16)),
            [(uint)ConstantProvider.ned(19)]  = new("ASI_TELEPORTER_RODELAMIO_DOCK_TENDER_FERRY_01_A", (ushort)ConstantProvider.ned(414), (short)ConstantProvider.ned(415), (short)ConstantProvider.ned(416), 0, (uint)ConstantProvider.ned(17)),
            [(uint)ConstantProvider.ned(25)]  = new("ASI_TELEPORTER_SHIPWRECKED_LOCKUP_FERRY_06_A", (ushort)ConstantProvider.ned(417), (short)ConstantProvider.ned(418), (short)ConstantProvider.ned(389), 0, (uint)ConstantProvider.ned(26)),
            [(uint)ConstantProvider.ned(26)]  = new("ASI_TELEPORTER_BOSSKA_SHIPWRECKED_LOCKUP_FERRY_00_A", (ushort)ConstantProvider.ned(419), (short)ConstantProvider.ned(420), (short)ConstantProvider.ned(421), 0, (uint)ConstantProvider.ned(25)),
            [(uint)ConstantProvider.ned(27)]  = new("ASI_TELEPORTER_NUSA_TENGGARA_SMUGGLER_FERRY_08_A", (ushort)ConstantProvider.ned(422), (short)ConstantProvider.ned(423), (short)ConstantProvider.ned(95), 0, (uint)ConstantProvider.ned(25)),
            [(uint)ConstantProvider.ned(424)] = new("ASI_TELEPORTER_MOONLIGHT_SHIP_SULIYAH_01_A", (ushort)ConstantProvider.ned(425), (short)ConstantProvider.ned(426), (short)ConstantProvider.ned(427), 0, (uint)ConstantProvider.ned(428)),
            [(uint)ConstantProvider.ned(20)]  = new("ASI_TELEPORTER_ARMIA_DOCK_01_A", (ushort)ConstantProvider.ned(429), (short)ConstantProvider.ned(430), (short)ConstantProvider.ned(31), 0, (uint)ConstantProvider.ned(22)),
            [(uint)ConstantProvider.ned(21)]  = new("ASI_TELEPORTER_ARMIA_FERRY_01_A", (ushort)ConstantProvider.ned(431), (short)ConstantProvider.ned(432), (short)ConstantProvider.ned(433), 0, (uint)ConstantProvider.ned(22)),
            [(uint)ConstantProvider.ned(22)]  = new("ASI_TELEPORTER_RODELAMIO_DOCK_TENDER_FERRY_02_A", (ushort)ConstantProvider.ned(434), (short)ConstantProvider.ned(435), (short)ConstantProvider.ned(436), 0, (uint)ConstantProvider.ned(20)),
            [(uint)ConstantProvider.ned(23)]  = new("ASI_TELEPORTER_LUXON_ARMIA_FERRY_01_A", (ushort)ConstantProvider.ned(437), (short)ConstantProvider.ned(400), (short)ConstantProvider.ned(438), 0, (uint)ConstantProvider.ned(20)),
            [(uint)ConstantProvider.ned(28)]  = new("ASI_TELEPORTER_IGUANA_FERRY_01_A", (ushort)ConstantProvider.ned(439), (short)ConstantProvider.ned(440), (short)ConstantProvider.ned(66), 0, (uint)ConstantProvider.ned(35)),
            [(uint)ConstantProvider.ned(32)]  = new("ASI_TELEPORTER_ARMIA_FERRY_TO_SURA_01_A", (ushort)ConstantProvider.ned(441), (short)ConstantProvider.ned(442), (short)ConstantProvider.ned(279), 0, (uint)ConstantProvider.ned(20)),
            [(uint)ConstantProvider.ned(35)]  = new("ASI_TELEPORTER_SURA_FERRY_TO_ARMIA_01_A", (ushort)ConstantProvider.ned(443), (short)ConstantProvider.ned(444), (short)ConstantProvider.ned(445), 0, (uint)ConstantProvider.ned(28)),
        };

    /// <summary>
    /// Gate-Teleport-IDs mit bekanntem In-World-Objekt.
    /// </summary>
    private static readonly IReadOnlyDictionary<uint, KnownGateInfo> KnownGateData =
        new Dictionary<uint, KnownGateInfo>
        {
            [1] = new("TELEPORTER_SUMEUN_GATE_00_A", (ushort)ConstantProvider.ned(381), (short)ConstantProvider.ned(183), (short)ConstantProvider.ned(446), (short)ConstantProvider.ned(105), (short)ConstantProvider.ned(14)),
            [(uint)ConstantProvider.ned(6)] = new("TELEPORTER_ALNAMERIA_GATE_00_A", (ushort)ConstantProvider.ned(447), (short)ConstantProvider.ned(448), (short)ConstantProvider.ned(12), (short)ConstantProvider.ned(449), (short)ConstantProvider.ned(44)),
            [(uint)ConstantProvider.ned(9)] = new("TELEPORTER_CAPCITY_DONWHANG_GATE_01_A", (ushort)ConstantProvider.ned(450), (short)ConstantProvider.ned(451), (short)ConstantProvider.ned(452), (short)ConstantProvider.ned(453), (short)ConstantProvider.ned(34)),
            [(uint)ConstantProvider.ned(24)] = new("TELEPORTER_ELMOREDEN_GATE_00_A", (ushort)ConstantProvider.ned(454), (short)ConstantProvider.ned(372), (short)ConstantProvider.ned(455), (short)ConstantProvider.ned(92), (short)ConstantProvider.ned(2)),
            [(uint)ConstantProvider.ned(29)] = new("ASI_TELEPORTER_KARAMBOSA_GATE_00_B", (ushort)ConstantProvider.ned(456), (short)ConstantProvider.ned(457), (short)ConstantProvider.ned(458), (short)ConstantProvider.ned(96), (short)ConstantProvider.ned(54)),
            [(uint)ConstantProvider.ned(428)] = new("ASI_TELEPORTER_MORNINGRAY_GATE_00_K", (ushort)ConstantProvider.ned(459), (short)ConstantProvider.ned(460), (short)ConstantProvider.ned(461), (short)ConstantProvider.ned(462), 0),
            [(uint)ConstantProvider.ned(463)] = new("ASI_TELEPORTER_WIDESEA_GATE_00_K", (ushort)ConstantProvider.ned(464), (short)ConstantProvider.ned(465), (short)ConstantProvider.ned(466), (short)ConstantProvider.ned(467), 0),
            [(uint)ConstantProvider.ned(468)] = new("ASI_TELEPORTER_FLYPLANE_A", (ushort)ConstantProvider.ned(469), (short)ConstantProvider.ned(470), (short)ConstantProvider.ned(471), (short)ConstantProvider.ned(472), 0),
            [(uint)ConstantProvider.ned(473)] = new("ASI_TELEPORTER_FLYPLANE_B", (ushort)ConstantProvider.ned(474), (short)ConstantProvider.ned(475), (short)ConstantProvider.ned(476), (short)ConstantProvider.ned(475), 0),
            [(uint)ConstantProvider.ned(477)] = new("ASI_BATTLEFIELD_FORTESS_OF_RIVIA_PORTAL_GATE_00_A", (ushort)ConstantProvider.ned(478), (short)ConstantProvider.ned(479), (short)ConstantProvider.ned(480), (short)ConstantProvider.ned(142), 0),
            [(uint)ConstantProvider.ned(481)] = new("ASI_BATTLEFIELD_RIVIA_DOCK_TELEPORTER_00_A", (ushort)ConstantProvider.ned(482), (short)ConstantProvider.ned(483), (short)ConstantProvider.ned(484), (short)ConstantProvider.ned(142), 0),
            [(uint)ConstantProvider.ned(485)] = new("ASI_BATTLEFIELD_SIDONIA_DOCK_TELEPORTER_00_C", (ushort)ConstantProvider.ned(486), (short)ConstantProvider.ned(487), (short)ConstantProvider.ned(488), (short)ConstantProvider.ned(489), 0),
            [(uint)ConstantProvider.ned(490)] = new("ASI_BATTLEFIELD_SIDONIA_GATE_00_A", (ushort)ConstantProvider.ned(491), (short)ConstantProvider.ned(492), (short)ConstantProvider.ned(493), (short)ConstantProvider.ned(489), 0),
            [(uint)ConstantProvider.ned(494)] = new("ASI_BATTLEFIELD_SHAMBALA_DOCK_TELEPORTER_00_B", (ushort)ConstantProvider.ned(495), (short)ConstantProvider.ned(496), (short)ConstantProvider.ned(497), (short)ConstantProvider.ned(498), 0),
            [(uint)ConstantProvider.ned(499)] = new("ASI_BATTLEFIELD_SHAMBALA_GATE_00_A", (ushort)ConstantProvider.ned(500), (short)ConstantProvider.ned(501), (short)ConstantProvider.ned(502), (short)ConstantProvider.ned(498), 0),
            [(uint)ConstantProvider.ned(503)] = new("ASI_BATTLEFIELD_GATE_PORTAL_00_A", (ushort)ConstantProvider.ned(504), (short)ConstantProvider.ned(505), (short)ConstantProvider.ned(506), (short)ConstantProvider.ned(507), 0),
        };

    /// <summary>
    /// Teleport id to node; BuildFromReference may have replaced a node with a copy carrying a
    /// synthetic AssocRefObjId.
    /// </summary>
    private readonly Dictionary<uint, Node> _nodes;
    /// <summary>
    /// Directed links in reference order, followed by any ferry links appended during the build.
    /// </summary>
    private readonly List<Edge> _edges;
    /// <summary>
    /// Object id to every known position of that object; a single teleport object can stand in
    /// several places or regions.
    /// </summary>
    private readonly Dictionary<uint, List<Building>> _buildings;

    /// <summary>
    /// Takes the three collections as they are. The builder below is the usual source, and the
    /// queries assume its layout: building lists keyed by the same ids that nodes carry in
    /// AssocRefObjId.
    /// </summary>
    public TeleportGraph(
        Dictionary<uint, Node> nodes,
        List<Edge> edges,
        Dictionary<uint, List<Building>> buildings)
    {
        // Stored without copying, so later changes the caller makes to these collections show
        // through every query and view.
        _nodes = nodes;
        _edges = edges;
        _buildings = buildings;
    }

    /// <summary>
    /// Read-only views over the same instances; the building lists inside are still
    /// List&lt;Building&gt; and can be changed through this property.
    /// </summary>
    public IReadOnlyDictionary<uint, Node> Nodes => _nodes;
    public IReadOnlyList<Edge> Edges => _edges;
    public IReadOnlyDictionary<uint, List<Building>> Buildings => _buildings;

    /// <summary>
    /// Picks one building row for an object id. An id of 0 or one without rows gives false and
    /// null; otherwise the result is always true.
    /// </summary>
    public bool TryGetBestBuilding(uint refObjId, Objects.Position near, out Building? building)
    {
        building = null;
        if (refObjId == 0)
            return false;

        // A missing key and an empty list are treated alike.
        if (!_buildings.TryGetValue(refObjId, out var rows) || rows.Count == 0)
            return false;

        // Bevorzugt Buildings in der Region von near, jeweils das nächstgelegene.
        var sameRegion = rows.Where(b => b.RegionId == near.Region.Id).ToList();
        // Region takes priority over distance: a row in near's region wins even when a row in
        // another region lies closer.
        if (sameRegion.Count > 0)
        {
            // Ties in distance keep the earlier row, since OrderBy is a stable sort.
            building = sameRegion
                .OrderBy(b => GetBuildingPosition(b).DistanceTo(near))
                .First();
            return true;
        }

        // No row shares near's region, so the nearest row of any region is used instead.
        building = rows
            .OrderBy(b => GetBuildingPosition(b).DistanceTo(near))
            .First();
        return true;
    }

    /// <summary>
    /// Picks the building a bot should walk to for a teleport. Gates are checked first, then
    /// ferries, and any other teleport, or a ferry with no row in its region, falls through to
    /// TryGetBestBuilding on the node's object id.
    /// </summary>
    public bool TryGetBestBuildingForTeleport(
        uint teleportId,
        Objects.Position near,
        out Building? building)
    {
        building = null;
        // An id without a node, including one skipped by IsExcludedFromGraphParsing, gives false
        // even when the static tables list it.
        if (!_nodes.TryGetValue(teleportId, out var teleportNode))
            return false;

        if (KnownGateData.TryGetValue(teleportId, out var gate))
        {
            // Gate: REF-Building-Row bevorzugen und mit den Gate-Namen anreichern,
            // sonst synthetisches Objekt aus den bekannten Gate-Daten.
            if (teleportNode.AssocRefObjId != 0 && _buildings.TryGetValue(teleportNode.AssocRefObjId, out var gateRows) &&
                gateRows.Count > 0)
            {
                // The first row in the gate's region is chosen in list order, not by distance.
                // Only when no row is in that region does distance to near decide.
                var level = gateRows.FirstOrDefault(b => b.RegionId == gate.RegionId) ??
                            gateRows.OrderBy(b => GetBuildingPosition(b).DistanceTo(near)).First();

                // A copy is returned and the stored row stays unchanged. Both names come from the
                // gate table. The row's radius is kept when positive: a row radius of 0 with a
                // table radius of 5 yields 5.
                var enriched = level with
                {
                    CodeName = gate.NpcCodeName,
                    NpcRef = gate.NpcCodeName,
                    BCRadius = level.BCRadius > 0 ? level.BCRadius : gate.BCRadius
                };
                building = enriched;
                return true;
            }

            // The same id rule as the gate pass in BuildFromReference, so the synthetic building
            // matches the id that pass gave the node.
            var syntheticRefObjId = teleportNode.AssocRefObjId != 0
                ? teleportNode.AssocRefObjId
                : SyntheticRefObjIdBase + teleportId;
            // Built fresh on each call from the gate table; it is not added to _buildings.
            building = new Building(
                RefObjId: syntheticRefObjId,
                CodeName: gate.NpcCodeName,
                NpcRef: gate.NpcCodeName,
                RegionId: gate.RegionId,
                X: gate.X,
                Y: gate.Y,
                Z: gate.Z)
            {
                BCRadius = gate.BCRadius
            };
            return true;
        }

        // Ferries keep the stored row unchanged; no names are copied in.
        if (KnownFerryData.TryGetValue(teleportId, out var ferry))
        {
            // Ferry: das Building in der Ferry-Region, das der bekannten
            // Ferry-Position am nächsten liegt.
            if (teleportNode.AssocRefObjId != 0 && _buildings.TryGetValue(teleportNode.AssocRefObjId, out var ferryRows) &&
                ferryRows.Count > 0)
            {
                // Rows outside the ferry's region are dropped. The rest rank by X plus Y offset
                // from the table position, with Z ignored: a row at (100, 50) against a ferry at
                // (90, 70) scores 10 + 20 = 30. Distance to near only breaks ties.
                var delivery = ferryRows
                    .Where(b => b.RegionId == ferry.RegionId)
                    .OrderBy(b => Math.Abs(b.X - ferry.X) + Math.Abs(b.Y - ferry.Y))
                    .ThenBy(b => GetBuildingPosition(b).DistanceTo(near))
                    .FirstOrDefault();

                // Null means no row lies in the ferry's region, and control falls through to the
                // general pick below.
                if (delivery != null)
                {
                    building = delivery;
                    return true;
                }
            }
        }

        // An AssocRefObjId of 0 makes this return false.
        return TryGetBestBuilding(teleportNode.AssocRefObjId, near, out building);
    }

    /// <summary>
    /// Alle direkt erreichbaren Ziel-TeleportIds ab teleportId (ohne Level-
    /// Filterung – für Level-Filterung siehe <see cref="GetLevelRestriction"/>
    /// und <see cref="CanUseTeleportAtLevel"/>).
    /// </summary>
    // The names the managers and the town graph use for the members above.
    public static TeleportGraph FromReference(Client.ReferenceManager reference) => BuildFromReference(reference);

    /// <summary>
    /// Same result as GetLandingPosition.
    /// </summary>
    public Objects.Position GetArrivalPositionForTownTeleport(uint teleportId) => GetLandingPosition(teleportId);

    /// <summary>
    /// Same result as GetNearestBuildingForTeleport, including its (null, start-value) answer when
    /// nothing qualifies.
    /// </summary>
    public (Building? Building, float Distance) FindBestEdge(uint teleportId, Objects.Position from) => GetNearestBuildingForTeleport(teleportId, from);

    /// <summary>
    /// Lazily yields each link's target in list order, with no level check. Two links with the same
    /// pair yield that target twice, and an id with no links yields nothing.
    /// </summary>
    public IEnumerable<uint> GetOutgoing(uint teleportId)
    {
        foreach (var edge in _edges)
        {
            if (edge.OwnerTeleportId == (int)teleportId)
                yield return (uint)edge.TargetTeleportId;
        }
    }

    /// <summary>
    /// Level-Range (MinLevel/MaxLevel) eines Edges, identifiziert über das
    /// geordnete Paar (ownerTeleportId, targetTeleportId). Bei mehreren
    /// Edge-Records mit derselben Paarung wird der erste gefunden.
    /// </summary>
    public (int MinLevel, int MaxLevel) GetLevelRestriction(int ownerTeleportId, int targetTeleportId)
    {
        var edge = _edges.FirstOrDefault(e =>
            e.OwnerTeleportId == ownerTeleportId && e.TargetTeleportId == targetTeleportId);

        // A missing edge and an unrestricted edge both give (0, 0). CanUseTeleportAtLevel
        // separates them, since it returns false for a missing edge.
        return edge == null ? (0, 0) : (edge.MinLevel, edge.MaxLevel);
    }

    /// <summary>
    /// Prüft, ob das Edge (ownerTeleportId, targetTeleportId) existiert und
    /// seine Level-Range den <paramref name="playerLevel"/> erfüllt.
    /// </summary>
    public bool CanUseTeleportAtLevel(int ownerTeleportId, int targetTeleportId, int playerLevel)
    {
        var edge = _edges.FirstOrDefault(e =>
            e.OwnerTeleportId == ownerTeleportId && e.TargetTeleportId == targetTeleportId);

        // With several links for the pair, only the first one's range counts, as in
        // GetLevelRestriction.
        return edge != null && edge.CanUseAtLevel(playerLevel);
    }

    /// <summary>
    /// Statistische Validierung des Graphen: Anzahl Knoten/Kanten und Links
    /// ohne gültigen Owner- oder Target-Node.
    /// </summary>
    public ValidationResult Validate()
    {
        var orphanOwner = 0;
        var orphanTarget = 0;

        // A link with both ends missing counts once in each counter.
        foreach (var edge in _edges)
        {
            if (!_nodes.ContainsKey((uint)edge.OwnerTeleportId))
                orphanOwner++;

            if (!_nodes.ContainsKey((uint)edge.TargetTeleportId))
                orphanTarget++;
        }

        // The same test as the loop above, kept as a list so the result can hold the offending
        // links.
        var issues = _edges.Where(e => !_nodes.ContainsKey((uint)e.OwnerTeleportId) || !_nodes.ContainsKey((uint)e.TargetTeleportId)).ToList();

        // Each counter fills two fields, so the Orphan and Missing fields for one end always hold
        // the same number.
        return new ValidationResult(
            TotalTeleports: _nodes.Count,
            TotalLinks: _edges.Count,
            OrphanOwnerLinks: orphanOwner,
            OrphanTargetLinks: orphanTarget,
            LinksWithMissingOwnerNode: orphanOwner,
            LinksWithMissingTargetNode: orphanTarget)
        {
            Issues = issues,
            Missing = issues.SelectMany(e => new[] { (uint)e.OwnerTeleportId, (uint)e.TargetTeleportId }).Where(id => !_nodes.ContainsKey(id)).Distinct().ToList(),
        };
    }

    /// <summary>
    /// Builds in a fixed order: nodes, edges, REF buildings, world-object buildings, then the ferry
    /// and gate tables. The table passes have to run last, because they only add a building when
    /// none from the earlier steps lies near the known position.
    /// </summary>
    public static TeleportGraph BuildFromReference(Client.ReferenceManager reference)
    {
        // TeleportNodes aus RefTeleport aufbauen.
        var nodes = new Dictionary<uint, Node>();
        // A repeated teleport ID overwrites the earlier node, so the last record wins.
        foreach (var t in reference.GetTeleports())
        {
            // Such records get no node, but their links still become edges below, and Validate
            // then reports them as orphans.
            if (IsExcludedFromGraphParsing(t.CodeName))
                continue;

            // Verified when the record names no object, or when the named object exists in the
            // reference data.
            bool isVerified = t.AssocRefObjId is 0 || reference.GetCharObj(t.AssocRefObjId) != null;

            nodes[t.ID] = new Node(
                TeleportId: t.ID,
                CodeName: t.CodeName ?? string.Empty,
                AssocRefObjId: t.AssocRefObjId,
                LandingRegionId: t.GenRegionID,
                LandingX: t.GenPos_X,
                LandingY: t.GenPos_Y,
                LandingZ: t.GenPos_Z,
                IsVerifiedObject: isVerified);
        }

        // Edges aus RefTeleportLink übernehmen.
        var edges = new List<Edge>(reference.GetTeleportLinks().Count);
        // Links are kept whether or not both ends have a node.
        foreach (var link in reference.GetTeleportLinks())
        {
            int minLevel = 0;
            int maxLevel = 0;

            // The five restriction slots are tried in order and the first set to exactly 1
            // supplies the range. Restrict1 = 0 with Restrict2 = 1 takes Data2_1..Data2_2. If none
            // is 1, the range stays 0/0, which CanUseAtLevel treats as unrestricted.
            if (link.Restrict1 == 1)
            {
                minLevel = link.Data1_1;
                maxLevel = link.Data1_2;
            }
            else if (link.Restrict2 == 1)
            {
                minLevel = link.Data2_1;
                maxLevel = link.Data2_2;
            }
            else if (link.Restrict3 == 1)
            {
                minLevel = link.Data3_1;
                maxLevel = link.Data3_2;
            }
            else if (link.Restrict4 == 1)
            {
                minLevel = link.Data4_1;
                maxLevel = link.Data4_2;
            }
            else if (link.Restrict5 == 1)
            {
                minLevel = link.Data5_1;
                maxLevel = link.Data5_2;
            }

            edges.Add(new Edge(
                OwnerTeleportId: (int)link.OwnerTeleport,
                TargetTeleportId: (int)link.TargetTeleport,
                MinLevel: minLevel,
                MaxLevel: maxLevel));
        }

        // Buildings aus RefTeleportBuilding.
        var buildings = new Dictionary<uint, List<Building>>(reference.GetTeleportBuildings().Count);
        foreach (var row in reference.GetTeleportBuildings().Values)
        {
            // Null names become empty strings, so Building never holds null names.
            var codeName = row.CodeName ?? string.Empty;
            var npcRef = row.NPCRef ?? string.Empty;
            var building = new Building(
                RefObjId: row.ID,
                CodeName: codeName,
                NpcRef: npcRef,
                RegionId: row.GenRegionID,
                X: row.GenPos_X,
                Y: row.GenPos_Y,
                Z: row.GenPos_Z);
            // BCRadius is not a constructor parameter, so it has to be set on a copy.
            building = building with { BCRadius = row.BCRadius };
            // REF rows go in before world rows. An exact duplicate found later is then dropped,
            // and the REF row with its radius is kept.
            AddBuildingIfAbsent(building);
        }

        // Positionen der von Nodes referenzierten Objekte aus den Weltdaten
        // als zusätzliche Buildings aufnehmen.
        var referencedCharRefObjIds = nodes.Values
            .Select(n => n.AssocRefObjId)
            .Where(id => id != 0)
            .Distinct()
            .ToHashSet();
        // The id set is taken before the table passes, so synthetic ids are never looked up in the
        // world data.
        var locations = WorldObjectLoader.LoadLocations(referencedCharRefObjIds);
        // A null result skips the world step; the table passes below still run.
        if (locations != null)
        {
            foreach (var refObjId in referencedCharRefObjIds)
            {
                if (!locations.TryGetValue(refObjId, out var mapLocations) || mapLocations.Count == 0)
                    continue;

                // The name is looked up once per object, outside the per-location loop.
                var charCodeName = reference.GetCharObj(refObjId)?.CodeName ?? string.Empty;
                foreach (var location in mapLocations)
                {
                    // With no name from the reference data, object 5123 is labelled REFOBJ_5123
                    // and its NpcRef stays empty.
                    var codeName = string.IsNullOrEmpty(charCodeName) ? $"REFOBJ_{refObjId}" : charCodeName;
                    // World rows have BCRadius 0.
                    AddBuildingIfAbsent(new Building(
                        RefObjId: refObjId,
                        CodeName: codeName,
                        NpcRef: string.IsNullOrEmpty(charCodeName) ? string.Empty : charCodeName,
                        RegionId: location.RegionId,
                        X: location.X,
                        Y: location.Y,
                        Z: location.Z));
                }
            }
        }

        // (a) Ferries: Node mit Building versehen (ggf. synthetische refObjId)
        //     und Link zum Ferry-Ziel ergänzen.
        foreach (var kvp in KnownFerryData)
        {
            var teleportId = kvp.Key;
            var info = kvp.Value;
            // Table entries whose teleport has no node are ignored.
            if (!nodes.TryGetValue(teleportId, out var node))
                continue;

            var lookupRid = node.AssocRefObjId;
            // The node takes the synthetic id, and it is written back so later lookups through
            // AssocRefObjId find the building added below. Writing to nodes is allowed here
            // because the loop iterates the static table, not nodes.
            if (lookupRid == 0)
            {
                lookupRid = SyntheticRefObjIdBase + teleportId;
                nodes[teleportId] = node with { AssocRefObjId = lookupRid };
            }

            // The table position is added only when no row for this id already lies near it in the
            // same region; an existing row is left unchanged.
            if (!_HasNearbyBuilding(buildings, lookupRid, info.RegionId, info.X, info.Y))
            {
                AddBuildingIfAbsent(new Building(
                    RefObjId: lookupRid,
                    CodeName: info.NpcCodeName,
                    NpcRef: info.NpcCodeName,
                    RegionId: info.RegionId,
                    X: info.X,
                    Y: info.Y,
                    Z: info.Z));
            }

            // Link aus dem Ferry-NPC zum Ferry-Ziel-Teleport anhängen, wenn noch
            // nicht im Graph (idempotent).
            if (nodes.ContainsKey(info.TargetTeleportId) &&
                !edges.Any(e => e.OwnerTeleportId == (int)teleportId && e.TargetTeleportId == (int)info.TargetTeleportId))
            {
                // Added with no level range, so it counts as unrestricted. It is added only when
                // the target has a node and the pair is not already linked, so a REF link with its
                // own range is kept.
                edges.Add(new Edge(
                    OwnerTeleportId: (int)teleportId,
                    TargetTeleportId: (int)info.TargetTeleportId));
            }
        }

        // (b) Gates: Node mit Building versehen (ggf. synthetische refObjId).
        foreach (var kvp in KnownGateData)
        {
            var teleportId = kvp.Key;
            var info = kvp.Value;
            // Gates get no edges here; their links come only from the reference records.
            if (!nodes.TryGetValue(teleportId, out var node))
                continue;

            var rid = node.AssocRefObjId;
            if (rid == 0)
            {
                rid = SyntheticRefObjIdBase + teleportId;
                nodes[teleportId] = node with { AssocRefObjId = rid };
            }

            // Unlike the ferry pass, a gate with a nearby row skips straight to the next entry.
            if (_HasNearbyBuilding(buildings, rid, info.RegionId, info.X, info.Y))
                continue;

            AddBuildingIfAbsent(new Building(
                RefObjId: rid,
                CodeName: info.NpcCodeName,
                NpcRef: info.NpcCodeName,
                RegionId: info.RegionId,
                X: info.X,
                Y: info.Y,
                Z: info.Z)
            {
                BCRadius = info.BCRadius
            });
        }

        // Reached after both table passes, so the nodes given here already carry their synthetic
        // ids.
        return new TeleportGraph(nodes, edges, buildings);

        // Keeps one row per object per exact region and X/Y/Z position. The first row stored wins,
        // so a later row at the same spot with another name or radius is dropped.
        void AddBuildingIfAbsent(Building building)
        {
            if (!buildings.TryGetValue(building.RefObjId, out var list))
            {
                list = new List<Building>();
                buildings[building.RefObjId] = list;
            }

            if (!list.Any(x =>
                    x.RegionId == building.RegionId &&
                    x.X == building.X &&
                    x.Y == building.Y &&
                    x.Z == building.Z))
            {
                list.Add(building);
            }
        }
    }

    /// <summary>
    /// Prüft, ob für refObjId bereits ein Building in derselben RegionId in der
    /// Nähe von (x, y) vorliegt.
    /// </summary>
    private static bool _HasNearbyBuilding(Dictionary<uint, List<Building>> buildings, uint refObjId,
        ushort regionId, short x, short y)
    {
        // No rows for the id means nothing is near.
        if (!buildings.TryGetValue(refObjId, out var rows) || rows.Count == 0)
            return false;

        foreach (var b in rows)
        {
            if (b.RegionId != regionId)
                continue;
            // A box test, not a distance: both the X and the Y offset must be within the same
            // tolerance. Z is not checked.
            if (Math.Abs(b.X - x) > ConstantProvider.ned(24)
                || Math.Abs(b.Y - y) > ConstantProvider.ned(24))
                continue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// CodeName-Teilstrings, deren Einträge nicht als RefTeleport-Knoten
    /// angelegt werden.
    /// </summary>
    private static bool IsExcludedFromGraphParsing(string codeName)
    {
        // Null or empty code names are never excluded.
        if (string.IsNullOrEmpty(codeName))
            return false;

        // Upper-casing first and then comparing ordinally makes the substring test
        // case-insensitive.
        var upper = codeName.ToUpperInvariant();
        return upper.Contains("USE_FERRY_NPC", StringComparison.Ordinal) ||
               upper.Contains("USE_FERRYTEELPORT", StringComparison.Ordinal) ||
               upper.Contains("USE_FERRY_TELEPORT", StringComparison.Ordinal) ||
               upper.Contains("USE_FERRY", StringComparison.Ordinal) ||
               upper.Contains("BATTLEFIELD", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_DANSUNG_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_DANSUNG_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_DONWHANG_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_DONWHANG_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_HOTAN_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_HOTAN_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_JANGAN_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_JANGAN_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_BUYEO_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_BUYEO_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_SAMARKAND_A2_TEAM1", StringComparison.Ordinal) ||
               upper.Contains("BA_CODE_TELEPORT_TO_SAMARKAND_A2_TEAM2", StringComparison.Ordinal) ||
               upper.Contains("AUX_OBJECTS", StringComparison.Ordinal) ||
               upper.Contains("JANGAN_STABLE", StringComparison.Ordinal) ||
               upper.Contains("STABLE_ENTERING", StringComparison.Ordinal) ||
               upper.Contains("JANGANISLAND_CENTER", StringComparison.Ordinal) ||
               upper.Contains("JANGAN_DOCK_ENTRY", StringComparison.Ordinal) ||
               upper.Contains("JANGAN_DOCK_EXIT", StringComparison.Ordinal) ||
               upper.Contains("JANGAN_MAP_CHANGE", StringComparison.Ordinal) ||
               upper.Contains("COASTTELEPORTER_TV_SHIP", StringComparison.Ordinal) ||
               upper.Contains("_CASTLE_PRISON", StringComparison.Ordinal);
    }

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------
    /// <summary>The reference data's Y is the height, its Z the ground's north: Position takes (x, north, height).</summary>
    public static Objects.Position ToWorldPosition(ushort regionId, short localX, short localY, short localZ)
        => new(
            RegionLookup.spp(regionId),
            localX,
            localZ,
            localY);

    /// <summary>
    /// Converts a building row using the axis order noted on ToWorldPosition. A row with X=100,
    /// Y=5, Z=-30 becomes a position with x 100, north -30 and height 5.
    /// </summary>
    public static Objects.Position GetBuildingPosition(Building building)
        => ToWorldPosition(building.RegionId, building.X, building.Y, building.Z);

    /// <summary>
    /// Landungsposition eines Teleports aus den RefTeleport-Landing-Koordinaten
    /// des Knotens.
    /// </summary>
    public Objects.Position GetLandingPosition(uint teleportId)
    {
        // An unknown id gives default(Position) rather than throwing, so callers must check the id
        // themselves.
        if (!_nodes.TryGetValue(teleportId, out var node))
            return default;

        return ToWorldPosition(
            node.LandingRegionId,
            node.LandingX,
            node.LandingY,
            node.LandingZ);
    }

    /// <summary>
    /// Buildings, die dem Teleport über seine AssocRefObjId zugeordnet sind.
    /// </summary>
    public IReadOnlyList<Building> GetBuildingsForTeleport(uint teleportId)
    {
        // Each of the three misses (no node, no object id, no rows) gives the same shared empty
        // array.
        if (!_nodes.TryGetValue(teleportId, out var node))
            return Array.Empty<Building>();

        if (node.AssocRefObjId == 0)
            return Array.Empty<Building>();

        if (!_buildings.TryGetValue(node.AssocRefObjId, out var list))
            return Array.Empty<Building>();

        // The stored list itself, not a copy; it is the same instance that the Buildings property
        // exposes.
        return list;
    }

    /// <summary>
    /// Nächstgelegenes Building des Teleports relativ zur Position <paramref name="from"/>.
    /// </summary>
    public (Building? Building, float Distance) GetNearestBuildingForTeleport(uint teleportId, Objects.Position from)
    {
        var buildings = GetBuildingsForTeleport(teleportId);
        // The pair's distance is the same start value in both miss cases, so callers test Building
        // for null, not the distance.
        if (buildings.Count == 0)
            return (null, ConstantProvider.nef(40));

        Building? best = null;
        // Only rows strictly closer than this start value can win. If every row is at least that
        // far away, the result is (null, start value).
        float bestDist = ConstantProvider.nef(40);
        foreach (var b in buildings)
        {
            var p = GetBuildingPosition(b);
            var dist = (float)from.DistanceTo(p);
            // The comparison is strict, so among rows at equal distance the first in list order is
            // kept.
            if (dist < bestDist)
            {
                bestDist = dist;
                best = b;
            }
        }

        return (best, bestDist);
    }

    /// <summary>
    /// One row of the static ferry table: where its NPC stands and which teleport it leads to.
    /// Every entry in the table gives Z as 0.
    /// </summary>
    private sealed record KnownFerryInfo(
        string NpcCodeName,
        ushort RegionId,
        short X,
        short Y,
        short Z,
        uint TargetTeleportId);

    /// <summary>
    /// One row of the static gate table. The radius defaults to 0, and several entries keep that
    /// default.
    /// </summary>
    private sealed record KnownGateInfo(
        string NpcCodeName,
        ushort RegionId,
        short X,
        short Y,
        short Z,
        short BCRadius = 0);

    /// <summary>
    /// A graph node. AssocRefObjId keys into the building lists, and 0 means the node has no
    /// object. The landing fields hold the record's raw coordinates and go through ToWorldPosition.
    /// </summary>
    public sealed record Node(
        uint TeleportId,
        string CodeName,
        uint AssocRefObjId,
        ushort LandingRegionId,
        short LandingX,
        short LandingY,
        short LandingZ,
        bool IsVerifiedObject = true)
    {
        /// <summary>
        /// Alias for TeleportId.
        /// </summary>
        public uint Id => TeleportId;

        /// <summary>The display name of the teleport's NPC (its code name when the reference data has none).</summary>
        public string TargetNameHint => Game.ReferenceManager?.GetCharObj(AssocRefObjId)?.GetRealName() ?? CodeName;
    }

    /// <summary>
    /// A directed link from owner to target. The ids are signed here while nodes use uint, so the
    /// lookups cast between the two.
    /// </summary>
    public sealed record Edge(
        int OwnerTeleportId,
        int TargetTeleportId,
        int MinLevel = 0,
        int MaxLevel = 0)
    {
        public bool CanUseAtLevel(int playerLevel)
        {
            // A 0/0 range means no restriction, a 0 maximum no upper bound. Otherwise both bounds are
            // inclusive: with 20..40, levels 20 and 40 pass and 41 fails.
            if (MinLevel == 0 && MaxLevel == 0)
                return true;

            // With MinLevel 0 and MaxLevel 30, any level from 0 to 30 passes; with MinLevel 10 and
            // MaxLevel 0, level 9 fails and level 90 passes.
            if (playerLevel >= MinLevel)
                return MaxLevel == 0 || playerLevel <= MaxLevel;

            return false;
        }
    }

    /// <summary>
    /// One position of a teleport object. X, Y and Z are raw local coordinates in the order of the
    /// reference data; GetBuildingPosition converts them.
    /// </summary>
    public sealed record Building(
        uint RefObjId,
        string CodeName,
        string NpcRef,
        ushort RegionId,
        short X,
        short Y,
        short Z)
    {
        /// <summary>
        /// Init-only and outside the positional list, so it is set through an initializer or a with
        /// copy. It still takes part in record equality.
        /// </summary>
        public short BCRadius { get; init; }
    }

    /// <summary>
    /// Summary built by Validate. Issues and Missing default to empty arrays when a caller builds
    /// one without them.
    /// </summary>
    public sealed record ValidationResult(
        int TotalTeleports,
        int TotalLinks,
        int OrphanOwnerLinks,
        int OrphanTargetLinks,
        int LinksWithMissingOwnerNode,
        int LinksWithMissingTargetNode)
    {
        /// <summary>The links with an end that no node holds.</summary>
        public IReadOnlyList<Edge> Issues { get; init; } = Array.Empty<Edge>();

        /// <summary>The teleport ids those links name and no node holds.</summary>
        public IReadOnlyList<uint> Missing { get; init; } = Array.Empty<uint>();
    }
}

using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;

namespace vBot.Core.Navigation.Autowalk;

/// <summary>
/// Provides NavMesh-based autowalk functionality for moving to destinations.
/// </summary>
public sealed partial class NavMeshAutowalker
{
    /// <summary>
    /// Walks to the given coordinates unless the player is already within the arrival tolerance.
    /// </summary>
    /// <returns>True when the walk succeeded or the player ended up within the tolerance.</returns>
    public async Task<bool> EnsureArrivedAsync(float x, float z, float arrivalTolerance, CancellationToken token)
    {
        var lastPosition = new Position(x, z, default(Region));
        // The target takes the player's current height, so a height difference never adds to the
        // distance checks or the walk target.
        lastPosition.Z = Player.Movement.Source.Z;

        // No walk is started when the player is already close enough.
        if (Player.Movement.Source.DistanceTo(lastPosition) <= arrivalTolerance)
            return true;

        var result = await WalkToPositionAsync(lastPosition, new AutowalkOptions { ArrivalTolerance = arrivalTolerance }, token);

        if (result.IsSuccess)
            return true;

        // A failed walk can still leave the player inside the tolerance, so the distance is
        // checked again before reporting failure.
        return Player.Movement.Source.DistanceTo(lastPosition) <= arrivalTolerance;
    }

    /// <summary>
    /// Walks to the given coordinates at the player's current height.
    /// </summary>
    /// <returns>True when the walk succeeded or the player ended up within the tolerance.</returns>
    public async Task<bool> WalkToCoordinatesAsync(float x, float z, float arrivalTolerance, CancellationToken token)
    {
        var lastPosition = new Position(x, z, default(Region));
        lastPosition.Z = Player.Movement.Source.Z;

        if (Player.Movement.Source.DistanceTo(lastPosition) <= arrivalTolerance)
            return true;

        var result = await WalkToPositionAsync(lastPosition, new AutowalkOptions { ArrivalTolerance = arrivalTolerance }, token);

        if (result.IsSuccess)
            return true;

        return Player.Movement.Source.DistanceTo(lastPosition) <= arrivalTolerance;
    }

    /// <summary>
    /// Walks close enough to the given coordinates to interact with something there.
    /// </summary>
    /// <returns>True when the walk succeeded or the player ended up within the interaction radius.</returns>
    public async Task<bool> WalkIntoInteractionRangeAsync(float x, float z, float interactionRadius, CancellationToken token)
    {
        var position = new Position(x, z, default(Region));
        position.Z = Player.Movement.Source.Z;

        if (Player.Movement.Source.DistanceTo(position) <= interactionRadius)
            return true;

        var result = await WalkToPositionAsync(position, new AutowalkOptions { ArrivalTolerance = interactionRadius }, token);

        if (result.IsSuccess)
            return true;

        // A failed walk counts as arrival if the player already stopped within the interaction
        // radius.
        if (Player.Movement.Source.DistanceTo(position) <= interactionRadius)
            return true;

        return false;
    }

    /// <summary>
    /// Yields the given region id followed by the ids of its valid neighbouring regions.
    /// Dungeon regions have no neighbours.
    /// </summary>
    private static IEnumerable<ushort> GetSurroundingRegionIds(ushort regionId)
    {
        var regionKey = new RID(regionId);
        // The region's own id always comes first, even for a dungeon.
        yield return regionId;

        if (regionKey.IsDungeon)
            yield break;

        for (var offsetY = -1; offsetY <= 1; offsetY++)
        {
            for (var offsetX = -1; offsetX <= 1; offsetX++)
            {
                // The centre was already yielded above.
                if (offsetX == 0 && offsetY == 0)
                    continue;

                var x = regionKey.X + offsetX;
                var y = regionKey.Y + offsetY;

                // Neighbours off the grid are skipped, so X stays within 0..255 and Y within
                // 0..127. An edge region yields 5 neighbours and a corner region yields 3, instead
                // of 8.
                if (x < 0 || x > 255 || y < 0 || y > 127)
                    continue;

                yield return new RID((byte)x, (byte)y).Id;
            }
        }
    }
}

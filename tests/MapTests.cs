/*
 * Checks the stage map data and MapController's coordinate handling. The first test parses every
 * variant of stages 1 to 5 from StageSets and requires each one to match its stage's size with no
 * empty cell. The second builds a controller that uses one tile object for every prefab. It then
 * checks conversion between game positions and array indices, front-cell lookups and map edits.
 */
using UnityEngine;
using Xunit;

public class MapTests
{
    static MapController Map(int stage, int variant)
    {
        Engine.Reset();
        var mc = new GameObject("Map Controller").AddComponent<MapController>();
        mc.mainCamera = new GameObject("Main Camera");
        mc.playGround = new GameObject("Play Ground");
        // Every prefab slot gets the same empty object, because only the map contents are checked.
        mc.grassPrefab = mc.waterPrefab = mc.sandPrefab = mc.bogPrefab = mc.treesPrefab = mc.rocksPrefab = mc.facilityPrefab = mc.turretPrefab = new GameObject("Tile");
        mc.CreateMap(stage, variant);
        return mc;
    }

    [Fact]
    public void EveryMapVariantParsesToItsSize()
    {
        var sets = new StageSets(1);
        Assert.Equal(new[] { 16, 16 }, sets.GetSize(0));
        for (int stage = 1; stage <= 5; stage++)
            for (int variant = 0; variant < sets.GetMapLength(stage); variant++)
            {
                var map = stage switch
                {
                    1 => sets.GetStage1(1, variant), 2 => sets.GetStage2(2, variant), 3 => sets.GetStage3(3, variant),
                    4 => sets.GetStage4(4, variant), _ => sets.GetStage5(5, variant),
                };
                Assert.Equal(sets.GetSize(stage), new[] { map.GetLength(0), map.GetLength(1) });
                foreach (var cell in map) Assert.False(string.IsNullOrEmpty(cell));
            }
        // The 16 by 16 battle map has its two bases in opposite corners.
        Assert.Equal("X2", sets.GetBattleMap(0)[0, 15]);
        Assert.Equal("X1", sets.GetBattleMap(0)[15, 0]);
    }

    [Fact]
    public void CoordinatesFrontCellsAndOffMap()
    {
        var mc = Map(1, 0);
        // On this 8-row map, position (x, y) is array [7 − y, x]: y counts up from the last row.
        // So (1, 0) becomes [7, 1], and (0, 1) below becomes [6, 0].
        Assert.Equal(new[] { 7, 1 }, mc.ConvertPositionToArrayIndex(new[] { 1, 0 }));
        Assert.Equal(new[] { 1, 0 }, mc.ConvertArrayIndexToPosition(new[] { 7, 1 }));
        Assert.Equal("X2", mc.GetThing(7, 7));
        Assert.Equal("R", mc.GetThing(0, 7));
        // Heading 180 points down, so the cell in front of (2, 3) is (2, 2).
        Assert.Equal(new[] { 2, 2 }, mc.GetFrontPosition(2, 3, 180));
        Assert.Equal("X2", mc.GetFrontThing(6, 7, 90));
        // Heading 90 from (7, 7) and heading 180 from (0, 0) both leave the map. Off-map cells
        // read as N, as (-1, 3) does.
        Assert.Equal("N", mc.GetFrontThing(7, 7, 90));
        Assert.Equal("N", mc.GetFrontThing(0, 0, 180));
        Assert.Equal("N", mc.GetThing(-1, 3));

        mc.SetMap(0, 1, "A1");
        Assert.Equal("A1", mc.GetMap()[6, 0]);
        mc.ChangeTile(0, 0, "W");
        Assert.Equal("W", mc.GetThing(0, 0));
    }
}

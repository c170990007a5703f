/*
 * Unit tests fix the exact outputs of the grid, bounds, keyed string transform, CSV export and
 * machine-data comparison helpers for small hand-picked inputs. The CSV test reads its file back
 * from dataPath, which comes from the GameTest base.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class UtilsAndCatalogTests : GameTest
{
    [Fact]
    public void GridCellsRoundToTheNearestCellAndMapBackToItsPoint()
    {
        // 2.9/2 is 1.45 and 5.1/2 is 2.55, giving cell (1,0,3).
        Assert.Equal(new Vector3Int(1, 0, 3), Utils.WorldToGridCell(new Vector3(2.9f, 0f, 5.1f), 2f));
        // The halfway values 0.5 and 2.5 are expected to give 0 and 2, so ties go to the even
        // neighbour.
        Assert.Equal(new Vector3Int(0, 0, 2), Utils.WorldToGridCell(new Vector3(1f, 0f, 5f), 2f));
        // Mapping back multiplies by the cell size, so the result is the cell's point (2,0,6), not
        // the original input.
        Assert.Equal(new Vector3(2f, 0f, 6f), Utils.GridCellToWorld(new Vector3Int(1, 0, 3), 2f));
    }

    [Fact]
    public void BoundToPointDistanceIsSignedByDirection()
    {
        Bounds box = new Bounds(Vector3.zero, Vector3.one);
        // The unit box spans -0.5 to 0.5, so the point at x=2 is 2 - 0.5 = 1.5 along +x, and its y
        // of 5 has no effect.
        Assert.Equal(1.5f, Utils.BoundToPointDistance(box, new Vector3(2f, 5f, 0f), Vector3.right), 4);
        Assert.Equal(-2.5f, Utils.BoundToPointDistance(box, new Vector3(2f, 0f, 0f), -Vector3.right), 4);
        // Points inside the box give negative values: the centre is 0.5 inside the +x face.
        Assert.Equal(-0.5f, Utils.BoundToPointDistance(box, Vector3.zero, Vector3.right), 4);
        Assert.Equal(-0.25f, Utils.BoundToPointDistance(box, new Vector3(0.25f, 0f, 0f), Vector3.right), 4);
    }

    [Fact]
    public void GetBoundsLeavesOutVisualAidChildren()
    {
        GameObject root = new GameObject("Root");
        GameObject part = new GameObject("Part", typeof(MeshRenderer));
        part.transform.SetParent(root.transform);
        part.transform.position = new Vector3(2f, 0f, 0f);
        GameObject aid = new GameObject("Aid", typeof(MeshRenderer)) { tag = "VisualAid" };
        aid.transform.SetParent(root.transform);
        aid.transform.position = new Vector3(10f, 0f, 0f);

        Bounds bounds = Utils.getBounds(root);
        // The expected box runs from the root's origin to the part's unit box at x=2 and does not
        // reach toward the aid at x=10.
        Assert.Equal(new Vector3(0f, -0.5f, -0.5f), bounds.min);
        Assert.Equal(new Vector3(2.5f, 0.5f, 0.5f), bounds.min + bounds.size);
    }

    [Fact]
    public void EncryptDecryptRoundTripsWithTheSameKey()
    {
        string hidden = Utils.EncryptDecrypt("factory save", "key");
        Assert.NotEqual("factory save", hidden);
        Assert.Equal("factory save", Utils.EncryptDecrypt(hidden, "key"));
        // An empty key must return the text unchanged.
        Assert.Equal("plain", Utils.EncryptDecrypt("plain", ""));
    }

    [Fact]
    public void WriteListToCSVWritesPropertiesWithDashForNull()
    {
        Utils.WriteListToCSV(new List<UIManager.SaveFile> { new UIManager.SaveFile("first", "today"), new UIManager.SaveFile("second", null) }, "saves");
        // The header comes from the SaveFile property names, and a null value is written as a
        // dash.
        Assert.Equal(new[] { "fileName,lastSave", "first,today", "second,-" }, File.ReadAllLines(Path.Combine(dataPath, "saves.csv")));
    }

    [Fact]
    public void CompareMachinesDataListsEachChangedField()
    {
        ConstructableMachineData a = new ConstructableMachineData { MachineName = "Cross", hotKey = 1, Size = Vector3Int.zero, UniqueID = 1, PrefabName = "C" };
        ConstructableMachineData b = new ConstructableMachineData { MachineName = "Cross", hotKey = 2, Size = new Vector3Int(1, 1, 1), UniqueID = 1, PrefabName = "C" };
        // Comparing a machine with itself gives an empty string.
        Assert.Equal("", ConstructableMachineData.CompareMachinesData(a, a));
        // Each difference follows a "name vs name ===>" prefix and ends in a semicolon.
        Assert.Equal("Cross vs Cross ===> ID changed: 1 vs 2;Size changed: (0, 0, 0) vs (1, 1, 1);", ConstructableMachineData.CompareMachinesData(a, b));
    }
}

/*
 * Checks how the conveyor cross moves items, when it accepts them and when it throws, using scenes
 * built with GameTest's Cross and the item line. Items are followed through ItemsIn and
 * itemPathPosition, which is near 1 at the end of a cross's path, and through the crosses' output
 * counters.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ConveyCrossTests : GameTest
{
    [Fact]
    public void AnItemReachesTheSecondOfThreeAndWaitsAtItsEnd()
    {
        ConveyCross first = Cross(0, 0), second = Cross(1, 0), third = Cross(2, 0);
        // The item is expected to stop at the end of the middle cross, parented to it, with only
        // the first cross counting an output.
        Run("item 0 0", "frames 100");
        Assert.Empty(first.ItemsIn);
        Assert.Empty(third.ItemsIn);
        Item item = Assert.Single(second.ItemsIn);
        Assert.InRange(item.itemPathPosition, 0.99f, 1f);
        Assert.Equal(1, first.totalItemsOutput);
        Assert.Equal(0, second.totalItemsOutput);
        Assert.Equal(second.transform, item.transform.parent);
    }

    [Fact]
    public void TwoItemsEnteringTogetherTakeTheMiddleInTurn()
    {
        // This cross has neighbours along both x and z, and two items entering together get path
        // indices 0 and 1.
        ConveyCross cross = Cross(0, 0);
        Cross(1, 0);
        Cross(2, 0);
        Cross(0, 1);
        Cross(0, 2);
        Run("item 0 0", "item 0 0");
        Assert.Equal(new[] { 0, 1 }, cross.ItemsIn.Select(i => i.pathToFollowIndex));
        // Each frame at most one item may be in the middle zone, 0.25 to 0.75; oneWaited records a
        // frame where one item was there and the other was held before 0.25, and by the end both
        // have left.
        bool oneWaited = false;
        for (int frame = 0; frame < 60; frame++)
        {
            Run("frames 1");
            float[] positions = cross.ItemsIn.Select(i => i.itemPathPosition).ToArray();
            Assert.True(positions.Count(p => p >= 0.25f && p < 0.75f) <= 1, string.Join(", ", positions));
            oneWaited |= positions.Length == 2 && positions.Any(p => p >= 0.25f && p < 0.75f) && positions.Any(p => p < 0.25f);
        }
        Assert.True(oneWaited);
        Assert.Equal(2, cross.totalItemsOutput);
    }

    [Fact]
    public void CanTakeItemRefusesWhileTheEntryZoneIsTakenOrTheExitIsLoose()
    {
        ConveyCross cross = Cross(0, 0);
        Cross(1, 0);
        // A fresh cross accepts entry 0 but refuses entry 1; once an item enters, entry 0 is
        // refused until ten frames carry the item on.
        Assert.True(cross.CanTakeItem(0));
        Assert.False(cross.CanTakeItem(1));
        Run("item 0 0");
        Assert.False(cross.CanTakeItem(0));
        Run("frames 10");
        Assert.True(cross.CanTakeItem(0));
    }

    [Fact]
    public void MisbuiltCrossesAndStrayItemsThrow()
    {
        ConveyCross cross = Cross(0, 0);
        Item stray = new GameObject("Stray", typeof(Item)).GetComponent<Item>();
        // An entry point away from the cross gives no path to follow, which throws
        // InvalidOperationException.
        stray.entryPoint = new Vector3(5f, 0f, 5f);
        Assert.Throws<InvalidOperationException>(() => cross.DeterminePathToFollow(stray));

        GameObject shelf = new GameObject("Shelf");
        // The copy is made under an inactive parent, and only the later instantiation of the
        // altered copy raises the cross's error about its inputs and outputs.
        shelf.SetActive(false);
        GameObject misbuilt = UnityEngine.Object.Instantiate(Scene.crossTemplate, shelf.transform);
        misbuilt.transform.Find("InputSouth").localEulerAngles = new Vector3(0f, 90f, 0f);
        Exception error = Assert.Throws<Exception>(() => UnityEngine.Object.Instantiate(misbuilt));
        Assert.Equal("ConveyorCross has incorrect inputs and outputs", error.Message);
    }
}

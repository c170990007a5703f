/*
 * Drives the building tools with the same input lines a player sends through Run, then checks the
 * factory's grid and connection-point occupancy, the machines in the scene and the selection cells
 * the tool shows. Each test starts from the fresh scene that GameTest builds. Selected and Row
 * turn the scene's selection cells and the expected rows into sorted grid cells, so they can be
 * compared as arrays. Drag presses on one cell and releases on another, so a one-cell drag is a
 * single click.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class BuildTests : GameTest
{
    /// <summary>
    /// Maps each SelectionCell's world position to its grid cell at cell size 1, then sorts by x
    /// and then z, so the order the scene returns them in doesn't matter and a straight row
    /// compares equal to Row's output.
    /// </summary>
    private static Vector3Int[] Selected()
    {
        return Object.FindObjectsByType<SelectionCell>(FindObjectsSortMode.None)
            .Select(cell => Utils.WorldToGridCell(cell.transform.position, 1f)).OrderBy(c => c.x).ThenBy(c => c.z).ToArray();
    }

    /// <summary>
    /// Keeps the given x order at height 0 and depth z, so Row(2, 0, 1) gives (0, 0, 2) then (1, 0,
    /// 2).
    /// </summary>
    private static Vector3Int[] Row(int z, params int[] xs)
    {
        return xs.Select(x => new Vector3Int(x, 0, z)).ToArray();
    }

    [Fact]
    public void ClicksAndDragsBuildCrossesThatConnect()
    {
        // Slot 1 picks the cross, so the drags below build machines.
        Run("SelectSlot1");
        // The cross lands on the cell's corner (0, 0, 0), not on the cell centre that MouseAt aims
        // at.
        Drag(0, 0, 0, 0);
        MachineBase first = MachineAt(0, 0);
        Assert.Equal(new Vector3(0f, 0f, 0f), first.transform.position);
        Drag(1, 0, 1, 0);
        MachineBase second = MachineAt(1, 0);
        // The neighbour's input and the first cross's output are expected to point at each other,
        // and the output is registered in connsOccupancy at their shared edge, half a cell along x
        // from the first cross's origin.
        Assert.Same(second.inputPoints[0], first.outputPoints[0].inputPoint);
        Assert.Same(first.outputPoints[0], second.inputPoints[0].outputPoint);
        Assert.Contains(first.outputPoints[0], Scene.factory.connsOccupancy[new Vector3(0.5f, 0f, 0f)].connectPoints);

        // Clicking an occupied cell again must not add a third machine.
        Drag(1, 0, 1, 0);
        Assert.Equal(2, Machines().Length);
        // Filtering the row down to its occupied cells and comparing it with the full row checks
        // that none of the four cells is missing.
        Drag(0, 2, 3, 2);
        Assert.Equal(Row(2, 0, 1, 2, 3), Row(2, 0, 1, 2, 3).Where(Scene.factory.gridOccupancy.ContainsKey));
        // Crosses built in one drag connect just as separately clicked ones do.
        Assert.Same(MachineAt(3, 2).inputPoints[0], MachineAt(2, 2).outputPoints[0].inputPoint);
    }

    [Fact]
    public void DestructionDragRemovesMachinesItemsAndConnections()
    {
        Run("SelectSlot1");
        Drag(0, 0, 2, 0);
        MachineBase third = MachineAt(2, 0);
        // After 30 frames the item placed at (0, 0) is expected to sit in the middle cross, one of
        // the two about to be destroyed.
        Run("item 0 0", "frames 30");
        Item item = MachineAt(1, 0).ItemsIn.Single();
        // Collected before destruction, because MachineAt can no longer reach the removed machines
        // afterwards.
        ConnectPointBase[] removedPoints = MachineAt(0, 0).allConnectPoints.Values.Concat(MachineAt(1, 0).allConnectPoints.Values).ToArray();

        Run("DestructionModeToggle");
        // The destruction drag covers the rectangle from (0, 0) to (1, 1), which takes the first
        // two crosses and leaves the third.
        Drag(0, 0, 1, 1);
        Assert.Equal(new[] { third }, Machines());
        Assert.True(item == null);
        // The surviving cross's input is expected to lose its link to the destroyed neighbour's
        // output.
        Assert.Null(third.inputPoints[0].outputPoint);
        Assert.DoesNotContain(Scene.factory.connsOccupancy.Values.SelectMany(c => c.connectPoints), removedPoints.Contains);
        Assert.False(Scene.factory.gridOccupancy.ContainsKey(new Vector3Int(0, 0, 0)));
    }

    [Fact]
    public void RouteSelectionGoesAroundMachinesAndOverBeltsOnlyWithOverlap()
    {
        // This cross stands on the straight line from (0, 0) to (4, 0).
        Cross(2, 0);
        // Moving to (4, 0) with the button still held shows a route instead of building.
        Run("SelectSlot1", MouseAt(0, 0), "MouseActionButton 1", MouseAt(4, 0));
        // Without overlap the route must avoid the occupied cell, so it bends off the row and
        // needs more than the five straight cells.
        Vector3Int[] route = Selected();
        Assert.DoesNotContain(new Vector3Int(2, 0, 0), route);
        Assert.Contains(new Vector3Int(0, 0, 0), route);
        Assert.Contains(new Vector3Int(4, 0, 0), route);
        Assert.True(route.Length > 5);

        // With the overlap modifier on, the route runs straight over the cross; the cells are then
        // read by index, expecting route order, so index 1 is (1, 0) before the cross and index 3
        // is (3, 0) after it.
        Run("ModifierOverlap 1");
        Assert.Equal(Row(0, 0, 1, 2, 3, 4), Selected());
        SelectionCell beforeCross = Object.FindObjectsByType<SelectionCell>(FindObjectsSortMode.None)[1];
        // The cell before the cross shows an outgoing arrow on its right edge and none on its
        // left; the cell after shows an incoming arrow on its left edge.
        Assert.Equal(DirectionalArrow.ArrowMovingDirection.Out, beforeCross.right.GetComponentInChildren<DirectionalArrow>().direction);
        Assert.Null(beforeCross.left.GetComponentInChildren<DirectionalArrow>());
        SelectionCell afterCross = Object.FindObjectsByType<SelectionCell>(FindObjectsSortMode.None)[3];
        Assert.Equal(DirectionalArrow.ArrowMovingDirection.In, afterCross.left.GetComponentInChildren<DirectionalArrow>().direction);

        DirectionalArrow inward = afterCross.left.GetComponentInChildren<DirectionalArrow>();
        Run("frames 10");
        // After ten frames the incoming arrow is expected to have moved more than 0.05 along x
        // past its edge.
        Assert.True(inward.transform.position.x > afterCross.left.transform.position.x + 0.05f);

        Run("MouseActionButton 0");
        // Five machines means the four free cells were built and the existing cross at (2, 0) was
        // neither doubled nor removed.
        Assert.Equal(5, Machines().Length);
        Run("Exit");
        // Exit is expected to remove every arrow the selection made.
        Assert.Empty(Object.FindObjectsByType<DirectionalArrow>(FindObjectsSortMode.None));
    }

    [Fact]
    public void FreeCellsReportTheirNeighboursPointsAndWalledInEndsHaveNoRoute()
    {
        Cross(0, 0);
        FactoryManager factory = Scene.factory;
        // Each free neighbour reports the connection type on its edge that faces the cross at the
        // origin: an output on the left of (1, 0), an input on the right of (-1, 0), an output on
        // the bottom of (0, 1).
        Assert.Equal(ConnectionType.output, factory.RefreshInputOutputAtGridPosition(new Vector3Int(1, 0, 0)).cellInputOutput.left);
        Assert.Equal(ConnectionType.input, factory.RefreshInputOutputAtGridPosition(new Vector3Int(-1, 0, 0)).cellInputOutput.right);
        Assert.Equal(ConnectionType.output, factory.RefreshInputOutputAtGridPosition(new Vector3Int(0, 0, 1)).cellInputOutput.bottom);
        // The occupied cell itself reports not free and a default CellInputOutput.
        CellProperties own = factory.RefreshInputOutputAtGridPosition(Vector3Int.zero);
        Assert.False(own.isFree);
        Assert.Equal(new CellInputOutput(), own.cellInputOutput);

        // These four crosses wall (5, 5) in on every side, so no route to it is expected and
        // finalPath stays empty.
        Cross(4, 5);
        Cross(6, 5);
        Cross(5, 4);
        Cross(5, 6);
        PathFinder pathFinder = new PathFinder(factory);
        pathFinder.findPathQuickSearch(new Vector3Int(0, 0, 3), new Vector3Int(5, 0, 5));
        Assert.Empty(pathFinder.finalPath);
        pathFinder.findPathQuickSearch(new Vector3Int(0, 0, 3), new Vector3Int(3, 0, 3));
        // The path is listed from the goal back to the start: (3, 0, 3), (2, 0, 3), (1, 0, 3), (0,
        // 0, 3).
        Assert.Equal(Row(3, 3, 2, 1, 0), pathFinder.finalPath);

        // With (0, 0), (0, 2) and (-1, 1) taken, the start (0, 1) can only be left through (1, 1),
        // which is expected second to last, with the goal first.
        Cross(0, 2);
        Cross(-1, 1);
        pathFinder.findPathQuickSearch(new Vector3Int(0, 0, 1), new Vector3Int(2, 0, 6));
        Assert.Equal(new Vector3Int(2, 0, 6), pathFinder.finalPath.First());
        Assert.Equal(new Vector3Int(1, 0, 1), pathFinder.finalPath[^2]);
    }

    [Fact]
    public void ConstructEffectTintsANewMachineThenRestoresItsMaterials()
    {
        MachineBase cross = Cross(0, 0);
        Renderer belt = cross.GetComponentInChildren<Renderer>();
        ConstructEffect effect = cross.GetComponentInChildren<ConstructEffect>();
        // Two frames in, the belt carries the effect's material, whose _Progreess float matches
        // the effect's progress strictly between the ends; 60 frames later progress is 1 and the
        // gray Belt material is back.
        Run("frames 2");
        Assert.Equal("ConstructEffect", belt.material.name);
        Assert.Equal(effect.progress, belt.material.GetFloat("_Progreess"));
        Assert.InRange(effect.progress, 0.01f, 0.99f);
        Run("frames 60");
        Assert.Equal(1f, effect.progress);
        Assert.True(effect.isFinished);
        Assert.Equal("Belt", belt.material.name);
        Assert.Equal(Color.gray, belt.material.color);
    }

    [Fact]
    public void ModesSlotsRotationAndDebug()
    {
        BuildSystemBase build = Scene.buildSystem;
        // Slot 3 is expected to leave the build system inactive.
        Run("SelectSlot3");
        Assert.False(build.active);
        // Cell (0, 22) appears in the info text, yet it gets no selection cell and a click there
        // builds nothing.
        Run("SelectSlot1", MouseAt(0, 22));
        Assert.Equal("0, 22", Scene.infoPosition.text);
        Assert.Empty(Selected());
        Drag(0, 22, 0, 22);
        Assert.Empty(Machines());
        Run("Exit");
        // Exit while the button is held keeps only the route's end cells selected and the system
        // active; the release then builds nothing, and a second Exit deactivates it and clears the
        // cells.
        Run("SelectSlot1", MouseAt(0, 0), "MouseActionButton 1", MouseAt(3, 0), "Exit");
        Assert.Equal(Row(0, 3), Selected());
        Assert.True(build.active);
        Run("MouseActionButton 0");
        Assert.Empty(Machines());
        Run("Exit");
        Assert.False(build.active);
        Assert.Empty(Selected());

        // Rotating with Left Shift held turns the next cross to 270, the other way from plain
        // RotateObj; ActivateDebug flags the machines built while it is on.
        Run("ConstructModeToggle", "key LeftShift 1", "RotateObj", "key LeftShift 0", "ActivateDebug");
        Drag(0, 0, 0, 0);
        Assert.Equal(270f, MachineAt(0, 0).transform.rotation.eulerAngles.y, 2);
        Assert.True(MachineAt(0, 0).debugMe);
        // Two plain steps of 90 take 270 to 450, which reads as 90; the second ActivateDebug
        // clears the flag on both the new cross and the older one.
        Run("RotateObj", "RotateObj", "ActivateDebug");
        Drag(2, 0, 2, 0);
        Assert.Equal(90f, MachineAt(2, 0).transform.rotation.eulerAngles.y, 2);
        Assert.False(MachineAt(0, 0).debugMe);
        Assert.False(MachineAt(2, 0).debugMe);
    }
}

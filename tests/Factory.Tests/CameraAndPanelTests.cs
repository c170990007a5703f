/*
 * Sends camera, mouse and panel input lines through Run, then checks the rig's transform, the
 * camera's local position and tilt, the info text and the UI manager's panel flags. Rig is the
 * transform that pans and turns. Cam is the camera under it, whose local position and x angle hold
 * zoom and tilt; it starts 10 up and 10 back, a distance of √200.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class CameraAndPanelTests : GameTest
{
    private static Transform Rig => Scene.rig.transform;
    private static Transform Cam => Scene.camera.transform;

    [Fact]
    public void KeysPanTurnAndResetTheCamera()
    {
        // Ten frames of movement carry the rig 1 along x; with sprint held the same ten frames add
        // 3 more, triple the speed.
        Run("MoveKeyboard 1 0", "frames 10", "MoveKeyboard 0 0");
        Assert.Equal(1f, Rig.position.x, 3);
        Run("Sprint 1", "MoveKeyboard 1 0", "frames 10", "MoveKeyboard 0 0", "Sprint 0");
        Assert.Equal(4f, Rig.position.x, 3);
        // Two five-frame spans of horizontal rotation turn the rig 2 degrees in all.
        Run("RotateHorizontalKeyboard 1", "frames 5", "RotateHorizontalKeyboard 1", "frames 5");
        Assert.Equal(2f, Rig.rotation.eulerAngles.y, 3);

        // Within 300 frames the reset restores the pan, the turn and the camera's start offset.
        Run("ResetPlayerPosition", "frames 300");
        Assert.Equal(0f, Rig.position.x, 3);
        Assert.Equal(0f, Rig.rotation.eulerAngles.y, 3);
        Assert.Equal(new Vector3(0f, 10f, -10f), Cam.localPosition);
    }

    [Fact]
    public void TiltSnapsToStepsOfFiveBetween15And90AndKeepsTheDistance()
    {
        // A three-frame tilt nudge followed by settling frames leaves the angle above 45.5 and on
        // a multiple of five.
        Run("RotateVerticalKeyboard -1", "frames 3", "RotateVerticalKeyboard 0", "frames 100");
        float tilt = Cam.localEulerAngles.x;
        Assert.True(tilt > 45.5f && Mathf.Abs(tilt - Mathf.RoundToInt(tilt / 5f) * 5f) < 0.01f, $"tilt {tilt}");
        // Long holds drive the tilt to its limits, 90 one way and 15 the other, while the camera's
        // distance from the rig stays √200.
        Run("RotateVerticalKeyboard -1", "frames 200", "RotateVerticalKeyboard 0", "frames 100");
        Assert.Equal(90f, Cam.localEulerAngles.x, 1);
        Run("RotateVerticalKeyboard 1", "frames 200", "RotateVerticalKeyboard 0", "frames 300");
        Assert.Equal(15f, Cam.localEulerAngles.x, 1);
        Assert.Equal(MathF.Sqrt(200f), Cam.localPosition.magnitude, 2);

        // At 15 degrees the top of the screen looks above the horizon, off the floor.
        Run("mouse 960 1070");
        // A pointer ray that misses the floor shows "-" in place of a cell.
        Assert.Equal("-", Scene.infoPosition.text);
    }

    [Fact]
    public void ZoomIsRefusedBelowTheFloor()
    {
        // Two frames of zoom out add 50 to the distance; the longer zoom back in stops at √200
        // instead of passing it, with the camera still above the floor.
        Run("Zoom 1", "frames 2", "Zoom 0", "frames 200");
        Assert.Equal(MathF.Sqrt(200f) + 50f, Cam.localPosition.magnitude, 2);
        Run("Zoom -1", "frames 10", "Zoom 0", "frames 300");
        Assert.Equal(MathF.Sqrt(200f), Cam.localPosition.magnitude, 2);
        Assert.True(Cam.localPosition.y > 0f);
    }

    [Fact]
    public void MouseDragPansAndMouseLookTurnsUnlessFrozen()
    {
        // Moving the pointer 100 pixels up with the move button held pans the rig back along z by
        // more than 1 and leaves x alone.
        Run("MouseMoveButton 1", "mouse 960 540", "mouse 960 640", "frames 1", "MouseMoveButton 0");
        Assert.True(Rig.position.z < -1f, $"rig {Rig.position}");
        Assert.Equal(0f, Rig.position.x, 3);

        // Mouse look turns the rig to 5 degrees; after HoldLooking the next move turns nothing,
        // and a second HoldLooking lets the following move add 5 more, so it toggles a freeze.
        Run("MouseLookButton 1", "mouse 1000 640", "mouse 1100 640", "frames 1");
        Assert.Equal(5f, Rig.rotation.eulerAngles.y, 2);
        Run("HoldLooking", "mouse 1200 640", "frames 1");
        Assert.Equal(5f, Rig.rotation.eulerAngles.y, 2);
        Run("HoldLooking", "mouse 1300 640", "frames 1");
        Assert.Equal(10f, Rig.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void TheInfoTextShowsTheCellUnderThePointer()
    {
        // MouseAt aims at the cell's centre, and the info text is expected to name that cell as x,
        // z.
        Run(MouseAt(3, -2));
        Assert.Equal("3, -2", Scene.infoPosition.text);
    }

    [Fact]
    public void PanelsOpenCloseAndBlockCameraInput()
    {
        UIManager ui = Scene.uiManager;
        // The game info panel starts shown, so the first toggle hides it.
        Run("ShowGameInfo");
        Assert.False(ui.isShowingGameInfo);
        Run("ShowGameInfo");
        Assert.True(ui.isShowingGameInfo);

        // While the key mappings panel is open, movement input leaves the rig at x 0; Exit closes
        // one panel, and after the save panel closes movement works again.
        Run("Help", "MoveKeyboard 1 0", "frames 5", "MoveKeyboard 0 0");
        Assert.True(ui.isShowingKeyMappings);
        Assert.Equal(0f, Rig.position.x);
        Run("Exit", "SaveLoadUI");
        Assert.False(ui.isShowingKeyMappings);
        Assert.True(ui.isShowingLoadSave);
        Run("Exit", "MoveKeyboard 1 0", "frames 5");
        Assert.False(ui.isShowingLoadSave);
        Assert.True(Rig.position.x > 0f);
    }

    [Fact]
    public void ShowGridBuildsTheNumbersOnceThenHidesAndShowsThem()
    {
        // The numbers are built on the first ShowGrid and only hidden and shown after that: the
        // third call finds the same TextMesh objects as the first.
        Run("ShowGrid");
        TextMesh[] numbers = Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None);
        // 14 lines each way (every third of 41), each with 41 labels.
        Assert.Equal(2 * 14 * 41, numbers.Length);
        Run("ShowGrid");
        Assert.Empty(Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None));
        Run("ShowGrid");
        Assert.Equal(numbers, Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None));
    }

    [Fact]
    public void QuitGameLoadsSceneZeroAnew()
    {
        // QuitGame reloads scene zero as a new FactoryScene: the old rig is destroyed, no machines
        // remain and the rig is back at x 0 despite the movement before.
        FactoryScene first = Scene;
        Cross(0, 0);
        Run("MoveKeyboard 1 0", "frames 5", "QuitGame", "frames 1");
        Assert.NotSame(first, Scene);
        Assert.True(first.rig == null);
        Assert.Empty(Machines());
        Assert.Equal(0f, Rig.position.x);
    }
}

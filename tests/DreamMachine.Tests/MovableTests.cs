/*
 * Checks movable level objects under simulated finger input, and the removal of faces hidden
 * between touching blocks. Movable builds a dragable or rotatable object at (3, 0, 0) that rotates
 * its own transform. The tests call StartMove, MoveObject and StopMove in that order with screen
 * points, then run the engine so snapping can finish. Cube supplies a face-ordered mesh whose
 * index counts show which faces a block dropped.
 */
using UnityEngine;
using Xunit;

// Movable level objects, and the hidden faces between blocks
public class MovableTests : Game
{
    static MovableLevelObject Movable(Transform level, string name, MovableLevelObject.MovableType type, Vector3 allow)
    {
        MovableLevelObject movable = Scenes.Make(name, level, new Vector3(3, 0, 0)).AddComponent<MovableLevelObject>();
        movable.MoveType = type;
        movable.AllowMove = allow;
        movable.RotateObject = movable.transform;
        return movable;
    }

    [Fact]
    public void ADraggedPlatformStopsAtItsLimitAndATurntableSettlesOnItsSnapAngle()
    {
        PlayLevel(level =>
        {
            // On rails a step along
            Movable(Scenes.Make("Rails", level, new Vector3(0, 0, 1)).transform, "Platform", MovableLevelObject.MovableType.Dragable, new Vector3(0, 0, 2));
            Movable(level, "Turntable", MovableLevelObject.MovableType.Rotatable, new Vector3(0, 1, 0));
        });
        EngineHost.Step();

        MovableLevelObject platform = Find<MovableLevelObject>("Platform");
        // The loop feeds twenty moves of 5 pixels to the right, 100 pixels in all, from this
        // starting point.
        platform.StartMove(new Vector3(100, 100, 0));
        // Along z, the finger's sideways moves drive it
        for (int x = 105; x <= 200; x += 5)
        {
            platform.MoveObject(new Vector3(x, 100, 0));
        }
        platform.StopMove();
        // Steps of 0.4 up to the first past the limit
        Assert.Equal(2.4f, platform.transform.localPosition.z, 3);
        // x keeps its starting 3, because AllowMove is 0 on that axis.
        Assert.Equal(3f, platform.transform.localPosition.x);

        MovableLevelObject turntable = Find<MovableLevelObject>("Turntable");
        // Finger positions are built around the turntable's screen-space centre. The finger starts
        // 50 pixels to the right, then moves to (25, -43.3), which is 50 pixels at 60 degrees
        // round, so the turntable follows to 60.
        Vector3 centre = Camera.main.WorldToScreenPoint(turntable.transform.position);
        turntable.StartMove(new Vector3(centre.x + 50, centre.y, 0));
        // A finger 60 degrees round from where it started
        turntable.MoveObject(new Vector3(centre.x + 25, centre.y - 43.3f, 0));
        Assert.Equal(60f, turntable.transform.localRotation.eulerAngles.y, 0);
        turntable.StopMove();
        // After release, the turntable settles over a second to 90 in this case, and Moving turns
        // false.
        EngineHost.Run(1.0f);
        Assert.Equal(90f, turntable.transform.localRotation.eulerAngles.y, 1);
        Assert.False(turntable.Moving());
    }

    // A unit cube: two triangles a face, each vertex with its face's normal
    static Mesh Cube()
    {
        // Face f owns vertices 4f to 4f+3 and indices 6f to 6f+5. So +x uses vertices 0 to 3, and
        // -x uses 4 to 7.
        Vector3[] faces = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
        Vector3[] normals = new Vector3[24];
        int[] triangles = new int[36];
        for (int f = 0; f < 6; f++)
        {
            for (int v = 0; v < 4; v++)
            {
                normals[f * 4 + v] = faces[f];
            }
            // Two triangles, 0-1-2 and 0-2-3, cover each quad.
            int[] quad = { 0, 1, 2, 0, 2, 3 };
            for (int i = 0; i < 6; i++)
            {
                triangles[f * 6 + i] = f * 4 + quad[i];
            }
        }
        Mesh mesh = new Mesh { normals = normals };
        mesh.SetTriangles(triangles, 0);
        return mesh;
    }

    [Fact]
    public void TouchingBlocksLoseTheFacesBetweenThem()
    {
        Mesh original = Cube();
        PlayLevel(level =>
        {
            // Blocks at 0 and one unit to the right share a face; the block at z 3 touches
            // neither.
            foreach (Vector3 position in new[] { Vector3.zero, Vector3.right, new Vector3(0, 0, 3) })
            {
                LevelObject block = Scenes.Block(level, position);
                // Every block has the same OriginalMesh, while each MeshFilter gets a Cube of its
                // own for removal to cut.
                block.OriginalMesh = original;
                block.gameObject.AddComponent<MeshFilter>().sharedMesh = Cube();
            }
        });
        EngineHost.Step();

        // Faces are removed only after a step, once all three blocks are in the level.
        foreach (LevelObject block in EngineHost.Find("TestLevel").GetComponentsInChildren<LevelObject>())
        {
            block.RemoveInternalFaces();
        }

        // One face's 6 indices taken from 36 leaves 30. Block_0_0_0 loses its +x face (vertex 0
        // gone), Block_1_0_0 loses its -x face (vertex 4 gone), and the lone block keeps all 36.
        Assert.Equal(30, Find<MeshFilter>("Block_0_0_0").sharedMesh.GetTriangles(0).Length);
        Assert.DoesNotContain(0, Find<MeshFilter>("Block_0_0_0").sharedMesh.GetTriangles(0));
        Assert.Equal(30, Find<MeshFilter>("Block_1_0_0").sharedMesh.GetTriangles(0).Length);
        Assert.DoesNotContain(4, Find<MeshFilter>("Block_1_0_0").sharedMesh.GetTriangles(0));
        Assert.Equal(36, Find<MeshFilter>("Block_0_0_3").sharedMesh.GetTriangles(0).Length);
    }
}

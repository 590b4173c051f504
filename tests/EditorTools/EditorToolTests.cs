/*
 * Exercises editor tools: drive creation, negative-scale correction, splitting a mesh into
 * connected pieces, and hiding renderers. A local helper builds unit cubes whose faces share no
 * vertices, so the separator has to join faces by position. A long strip mesh checks a single
 * piece beyond the 16-bit vertex range.
 */
using dalnebex;
using UnityEngine;
using Xunit;
using static Scene.SceneKit;

namespace Tests.EditorTools;

public class EditorToolTests
{
    [Fact]
    public void CreateDrives_AddsTheMissingDrivesOnly()
    {
        CreateDrives creator = null;
        Host.LoadScene(() => (creator = Add<CreateDrives>("Drives")).NumDrives = 3);
        Host.PressButton(creator, "Create");
        // The second press adds nothing: three drives named by index and three speed components
        // remain.
        Host.PressButton(creator, "Create");
        Assert.Equal(new[] { "0", "1", "2" }, creator.GetComponentsInChildren<Drive>().Select(d => d.name));
        Assert.Equal(3, creator.GetComponentsInChildren<Drive_Speed>().Length);
    }

    [Fact]
    public void FixNegativeScale_MakesScaleAndColliderPositiveFlipsTheMeshAndKeepsChildrenInPlace()
    {
        FixNegativeScale fix = null;
        Transform child = null;
        // Three vertices at the origin are enough, because only normals and winding are checked.
        var mesh = new Mesh { vertices = new Vector3[3], normals = new[] { Vector3.up, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
        Host.LoadScene(() =>
        {
            fix = Add<FixNegativeScale>("Part", null, new Vector3(1, 0, 0));
            // Only x is negative, so only x should flip.
            fix.transform.localScale = new Vector3(-2, 1, 1);
            fix.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            // The collider size is negative too, to check that it is made positive.
            fix.gameObject.AddComponent<BoxCollider>().size = new Vector3(-1, 2, 3);
            child = Obj("Child", fix.gameObject, new Vector3(1, 1, 0)).transform;
        });
        // Taken before the button is pressed, so the child's world position can be compared
        // afterwards.
        var childPosition = child.position;
        Host.PressButton(fix, "Fix");
        Assert.Equal(new Vector3(2, 1, 1), fix.transform.localScale);
        Assert.Equal(new Vector3(1, 2, 3), fix.GetComponent<BoxCollider>().size);
        // Normals are negated, and the triangle (0,1,2) becomes (1,0,2), which reverses its
        // winding.
        Assert.Equal(new[] { -Vector3.up, -Vector3.up, -Vector3.right }, mesh.normals);
        Assert.Equal(new[] { 1, 0, 2 }, mesh.triangles);
        Assert.Same(fix.transform, child.parent);
        Assert.Equal(Vector3.one, child.localScale);
        // The child keeps its parent, a unit scale and its world position to within 1e-5.
        Assert.True(Vector3.Distance(childPosition, child.position) < 1e-5f);
    }

    static void Cube(List<Vector3> vertices, List<int> triangles, Vector3 centre)
    {
        // Six faces of four vertices each: faces share corners only by position.
        foreach (var n in new[] { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward })
        {
            // For the up and down faces u is right, for the others up, so u is never parallel to n
            // and v = n × u is never zero.
            var u = Mathf.Abs(n.y) > 0 ? Vector3.right : Vector3.up;
            var v = Vector3.Cross(n, u);
            int first = vertices.Count;
            foreach (var (a, b) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                vertices.Add(centre + (n + u * a + v * b) * 0.5f);
            // Two triangles per face, (0,1,2) and (0,2,3) of its four corners.
            triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
        }
    }

    [Fact]
    public void MeshSeparator_SplitsTwoCubesIntoCentredComponentsAndMeshHiderHidesThem()
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        Cube(vertices, triangles, new Vector3(0, 0, 0));
        Cube(vertices, triangles, new Vector3(5, 1, 0));
        var mesh = new Mesh();
        mesh.SetVertices(vertices);
        mesh.SetNormals(vertices.Select(p => Vector3.up).ToList());
        mesh.SetUVs(0, vertices.Select(p => new Vector2(0, 0)).ToList());
        mesh.SetTriangles(triangles, 0);
        var material = new Material(Shader.Find("Standard"));

        // Each cube's faces meet only at equal positions, yet each cube is expected to come out as
        // one piece.
        var parts = MeshSeparatorEditor.SeparateMeshIntoComponents(mesh, new[] { material }, 0.001f);

        Assert.Equal(2, parts.Count);
        Assert.Equal(new Vector3(0, 0, 0), parts[0].centroid);
        Assert.Equal(new Vector3(5, 1, 0), parts[1].centroid);
        Assert.All(parts, p =>
        {
            Assert.Equal(24, p.mesh.vertices.Length);
            Assert.Equal(36, p.mesh.triangles.Length);
            // Each piece's vertices sum to about zero, so its mesh is centred on the centroid
            // reported beside it.
            Assert.True(p.mesh.vertices.Aggregate(Vector3.zero, (s, v) => s + v).magnitude < 1e-4f);
            Assert.Equal(new[] { material }, p.materials);
        });

        // One piece of more than 65535 vertices keeps all its triangles.
        var strip = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        // A zigzag of 65538 points; triangle i uses i, i+1 and i+2, so neighbouring triangles
        // share two vertices and the whole strip is one piece.
        var points = Enumerable.Range(0, 65538).Select(i => new Vector3(i * 0.01f, i % 2 * 0.01f, 0)).ToList();
        strip.SetVertices(points);
        strip.SetNormals(points);
        strip.SetUVs(0, points.Select(p => new Vector2(0, 0)).ToList());
        strip.SetTriangles(Enumerable.Range(0, 65536).SelectMany(i => new[] { i, i + 1, i + 2 }).ToList(), 0);
        var piece = Assert.Single(MeshSeparatorEditor.SeparateMeshIntoComponents(strip, new[] { material }, 0.001f));
        // All 65536 triangles, 196608 indices, must come back in the single piece.
        Assert.Equal(65536 * 3, piece.mesh.triangles.Length);

        MeshHider hider = null;
        Host.LoadScene(() =>
        {
            hider = Add<MeshHider>("Machine");
            foreach (var p in parts)
                Add<MeshRenderer>("Piece", hider.gameObject);
        });
        // Hide disables every renderer under the hider, one per separated piece here.
        hider.Hide();
        Assert.All(hider.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
    }
}

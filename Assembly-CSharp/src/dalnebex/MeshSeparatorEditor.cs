/*
 * Splits a mesh into its connected pieces. Vertices closer than weldThreshold are merged to a
 * representative using a spatial hash. Triangles that share a representative are linked, and a
 * depth-first search groups them into components. Each component becomes a new Mesh with its own
 * vertices, moved so their centroid is the origin. It has one submesh per source material it uses
 * and is returned with those materials and the centroid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Placing mesh at centroid, in the source mesh's space, puts its vertices back where they
    /// were.
    /// </summary>
    public class ComponentData
    {
        public Mesh mesh;
        public Material[] materials;
        public Vector3 centroid;
    }
    public static class MeshSeparatorEditor
    {
        private const float weldThreshold = 0.0001f;
        public static List<ComponentData> SeparateMeshIntoComponents(
            Mesh sourceMesh, Material[] sourceMaterials,  float weldThreshold)
        {
            var verts = sourceMesh.vertices;
            var normals = sourceMesh.normals;
            var uvs = sourceMesh.uv;
            int vertexCount = verts.Length;
            // Comparing squared distances avoids a square root per candidate.
            float thrSq = weldThreshold * weldThreshold;
            int[] parent = new int[vertexCount];
            var hashMap = new Dictionary<Vector3Int, List<int>>(vertexCount);

            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 pos = verts[i];
                // The cell size equals the threshold, so any vertex within the threshold lies in
                // the same cell or one of the 26 neighbours. With a threshold of 0.001, x = 0.0025
                // falls in cell 2.
                var cell = new Vector3Int(
                    Mathf.FloorToInt(pos.x / weldThreshold),
                    Mathf.FloorToInt(pos.y / weldThreshold),
                    Mathf.FloorToInt(pos.z / weldThreshold));
                int nearestRep = -1;

                // The loop conditions stop scanning as soon as one match is found.
                for (int dx = -1; dx <= 1 && nearestRep < 0; dx++)
                    for (int dy = -1; dy <= 1 && nearestRep < 0; dy++)
                        for (int dz = -1; dz <= 1 && nearestRep < 0; dz++)
                        {
                            var neighbor = new Vector3Int(cell.x + dx, cell.y + dy, cell.z + dz);
                            if (!hashMap.TryGetValue(neighbor, out var list))
                                continue;
                            foreach (int idx in list)
                            {
                                var diff = verts[idx] - pos;
                                if (diff.sqrMagnitude <= thrSq)
                                {
                                    // Takes the match's representative rather than the match
                                    // itself. Every stored parent is a vertex that points to
                                    // itself, so welded chains end up on the earliest vertex.
                                    nearestRep = parent[idx];
                                    break;
                                }
                            }
                        }

                parent[i] = nearestRep >= 0 ? nearestRep : i;

                if (!hashMap.TryGetValue(cell, out var lst))
                {
                    lst = new List<int>();
                    hashMap[cell] = lst;
                }

                // Added only after the search, so a vertex never matches itself.
                lst.Add(i);
            }

            // Build triangle structs
            var allTris = new List<Triangle>();
            for (int sub = 0, sc = sourceMesh.subMeshCount; sub < sc; sub++)
            {
                var tris = sourceMesh.GetTriangles(sub);
                for (int t = 0; t < tris.Length; t += 3)
                {
                    int i0 = tris[t],
                        i1 = tris[t + 1],
                        i2 = tris[t + 2];
                    int r0 = parent[i0],
                        r1 = parent[i1],
                        r2 = parent[i2];
                    // Drops triangles whose three corners weld into one point; a triangle with
                    // only two welded corners is kept.
                    if (r0 == r1 && r1 == r2) continue;
                    // Original indices keep the vertex attributes, representative indices give
                    // connectivity, and the submesh index becomes the material index.
                    allTris.Add(new Triangle(new[] { i0, i1, i2 }, new[] { r0, r1, r2 }, sub));
                }
            }

            // Group triangles via shared rep-vertices
            var triangleByRep = new Dictionary<int, List<int>>();
            // Maps each representative to the triangles touching it; a triangle appears twice in a
            // list if two of its corners share that representative.
            for (int ti = 0; ti < allTris.Count; ti++)
                foreach (int rv in allTris[ti].RepIndices)
                {
                    if (!triangleByRep.TryGetValue(rv, out var bag))
                        triangleByRep[rv] = bag = new List<int>();
                    bag.Add(ti);
                }

            bool[] visited = new bool[allTris.Count];
            var components = new List<List<int>>();
            // Iterative depth-first search. Triangles are marked visited when pushed, so each one
            // lands in exactly one component.
            for (int start = 0; start < allTris.Count; start++)
            {
                if (visited[start]) continue;
                var stack = new Stack<int>();
                var comp = new List<int>();
                visited[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int curr = stack.Pop();
                    comp.Add(curr);
                    foreach (int rv in allTris[curr].RepIndices)
                    foreach (int nb in triangleByRep[rv])
                    {
                        if (!visited[nb])
                        {
                            visited[nb] = true;
                            stack.Push(nb);
                        }
                    }
                }

                components.Add(comp);
            }

            // Build sub-meshes as Unity assets
            var output = new List<ComponentData>(components.Count);

            foreach (var comp in components)
            {
                // Map original indices to new welded list
                var origToNew = new Dictionary<int, int>();
                var newVerts = new List<Vector3>();
                var newNorms = new List<Vector3>();
                var newUVs = new List<Vector2>();
                // Group triangles by material
                var matBuckets = new Dictionary<int, List<int>>();
                foreach (int triIdx in comp)
                {
                    var tri = allTris[triIdx];
                    if (!matBuckets.TryGetValue(tri.MaterialIndex, out var bucket))
                        matBuckets[tri.MaterialIndex] = bucket = new List<int>();
                    foreach (int oi in tri.OriginalIndices)
                    {
                        if (!origToNew.TryGetValue(oi, out int ni))
                        {
                            ni = newVerts.Count;
                            origToNew[oi] = ni;
                            newVerts.Add(verts[oi]);
                            newNorms.Add(normals[oi]);
                            // Expects normals and UVs to exist for every vertex; shorter arrays
                            // make this indexing fail.
                            newUVs.Add(uvs[oi]);
                        }

                        // Three indices per triangle in source order, so winding is preserved.
                        bucket.Add(ni);
                    }
                }

                // Compute pivot as centroid and move vertices relative to it
                Vector3 pivot = Vector3.zero;
                foreach (var v in newVerts) pivot += v;
                // An unweighted mean of the distinct vertices used: (0,0,0), (2,0,0) and (0,2,0)
                // give (2/3, 2/3, 0).
                pivot /= newVerts.Count;

                for (int i = 0; i < newVerts.Count; i++)
                    newVerts[i] = newVerts[i] - pivot;

                // Build final Mesh
                var subMesh = new Mesh { name = "ComponentMesh" };
                // A 16-bit index buffer addresses at most 65535 vertices.
                subMesh.indexFormat = newVerts.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
                subMesh.SetVertices(newVerts);
                subMesh.SetNormals(newNorms);
                subMesh.SetUVs(0, newUVs);
                // One submesh for each distinct material the component's triangles use.
                subMesh.subMeshCount = matBuckets.Count;

                // Build Material[]
                var matListFinal = new List<Material>(matBuckets.Count);
                int smIdx = 0;
                // Submesh k and materials[k] are filled in the same loop iteration, so they stay
                // paired whatever order the dictionary yields.
                foreach (var kv in matBuckets)
                {
                    subMesh.SetTriangles(kv.Value, smIdx++);
                    // Indexed by the source submesh index, so sourceMaterials needs at least
                    // subMeshCount entries.
                    matListFinal.Add(sourceMaterials[kv.Key]);
                }
                // Normals are copied from the source, not recalculated; only the bounds are
                // rebuilt.
                subMesh.RecalculateBounds();

                output.Add(new ComponentData
                {
                    mesh = subMesh,
                    materials = matListFinal.ToArray(),
                    centroid = pivot
                });


            }

            return output;
        }

        /// <summary>
        /// Holds a triangle's corners twice: source indices and welded representatives.
        /// </summary>
        struct Triangle
        {
            public readonly int[] OriginalIndices;
            public readonly int[] RepIndices;
            public readonly int MaterialIndex;
            public Triangle(int[] orig, int[] rep, int mat)
            {
                OriginalIndices = orig;
                RepIndices = rep;
                MaterialIndex = mat;
            }
        }
    }
}

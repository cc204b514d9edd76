/*
 * Turns a carpet's 2D outline into a flat mesh. Create takes the material from the carpet prefab
 * and maps each point (x, y) to a vertex (x, 0, y). It then hands the points to Triangulate, which
 * orders the ring counter-clockwise and clips ears one at a time, using PointInTri to reject any
 * ear that holds another remaining vertex.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Layout;

/// <summary>
/// Baut eine flache Teppich-Fläche aus einem Polygon: ein Dreiecksmesh auf fester Höhe
/// mit dem Material des Teppich-Prefabs.
/// </summary>
public static class CarpetSurface
{
    public static GameObject? Create(Transform parent, CasinoLayoutData.CarpetData carpet)
    {
        GameObject? source = CasinoBundle.Get(carpet.Prefab);
        // Uses the shared material of the first Renderer under the prefab, including inactive
        // ones. A missing prefab and a prefab without a renderer both lead to the warning and a
        // null return.
        Material? mat = source != null ? source.GetComponentInChildren<Renderer>(true)?.sharedMaterial : null;
        if (mat == null)
        {
            CasinoLog.Warning($"[Carpet] Material von '{carpet.Prefab}' fehlt.");
            return null;
        }

        Vector2[] pts = carpet.Points.ToArray();
        var verts = new Vector3[pts.Length];
        var uvs = new Vector2[pts.Length];
        for (int i = 0; i < pts.Length; i++)
        {
            verts[i] = new Vector3(pts[i].x, 0f, pts[i].y);
            // UVs are the outline coordinates divided by Tile, so the texture repeats every Tile
            // units; with a Tile of 2, the point (4, 2) gets UV (2, 1).
            uvs[i] = pts[i] / carpet.Tile;
        }

        var tris = Triangulate(pts);
        if (carpet.Down)
        {
            System.Array.Reverse(tris);   // Wicklung umdrehen: Fläche zeigt nach unten
        }

        var mesh = new Mesh { name = "Carpet_" + carpet.Prefab, vertices = verts, uv = uvs, triangles = tris };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        var go = new GameObject("Carpet_" + carpet.Prefab);
        go.transform.SetParent(parent, false);
        // Set after parenting and in world space, so the parent's position does not shift the
        // carpet's height or origin.
        go.transform.position = new Vector3(0f, carpet.Y, 0f);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = mat;
        return go;
    }

    /// <summary>Ear-Clipping, funktioniert für konvexe wie konkave Polygone.</summary>
    private static int[] Triangulate(Vector2[] p)
    {
        int n = p.Length;
        float area = 0f;
        for (int i = 0; i < n; i++)
        {
            // Shoelace sum, which is twice the signed area and positive for a counter-clockwise
            // ring; for the square (0,0), (1,0), (1,1), (0,1) the terms are 0, 1, 1, 0, giving 2.
            area += p[i].x * p[(i + 1) % n].y - p[(i + 1) % n].x * p[i].y;
        }
        // Indizes gegen den Uhrzeigersinn ordnen
        var idx = new List<int>(n);
        for (int i = 0; i < n; i++)
        {
            idx.Add(area > 0f ? i : n - 1 - i);
        }

        var tris = new List<int>();
        int safety = 0;
        // Each pass clips at most one ear and then restarts the scan at index 0. The loop ends at
        // three vertices, after 10,000 clips, or when a full pass finds no ear, and any ring still
        // left then gets no triangles.
        while (idx.Count > 3 && safety++ < 10_000)
        {
            bool clipped = false;
            for (int i = 0; i < idx.Count; i++)
            {
                int ia = idx[(i + idx.Count - 1) % idx.Count];
                int ib = idx[i];
                int ic = idx[(i + 1) % idx.Count];
                Vector2 a = p[ia], b = p[ib], c = p[ic];
                float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
                if (cross <= 1e-6f)
                {
                    continue;   // reflex, kein Ohr
                }
                bool hollow = false;
                foreach (int j in idx)
                {
                    // Compared by index, not by position, so a repeated point stored at another
                    // index counts as inside and blocks this ear.
                    if (j == ia || j == ib || j == ic)
                    {
                        continue;
                    }
                    if (PointInTri(p[j], a, b, c))
                    {
                        hollow = true;
                        break;
                    }
                }
                if (hollow)
                {
                    continue;
                }
                tris.Add(ia); tris.Add(ic); tris.Add(ib);
                idx.RemoveAt(i);
                clipped = true;
                break;
            }
            if (!clipped)
            {
                break;
            }
        }
        // Fewer than three input points never reach this case, so they yield no triangles.
        if (idx.Count == 3)
        {
            tris.Add(idx[0]); tris.Add(idx[2]); tris.Add(idx[1]);
        }
        return tris.ToArray();
    }

    /// <summary>
    /// True when p lies inside the triangle or on its edge. Only mixed signs among the three edge
    /// cross products mean outside, and zero counts as neither sign, so a corner point returns
    /// true; this is why Triangulate skips the triangle's own indices.
    /// </summary>
    private static bool PointInTri(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
        float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
        float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
        bool neg = d1 < 0f || d2 < 0f || d3 < 0f;
        bool pos = d1 > 0f || d2 > 0f || d3 > 0f;
        return !(neg && pos);
    }
}

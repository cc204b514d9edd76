/*
 * Opens a passage through the grate of the object at AirportPath by finding the triangles in the
 * grate plane and rebuilding meshes without them. Open runs CutCollider on every MeshCollider and
 * CutRenderer on every MeshFilter below the airport, inactive ones included. Colliders lose all
 * matching triangles. Visible meshes lose them only in submeshes whose material looks like a
 * grate. A collider mesh that cannot be read can only be switched off whole, and only when its
 * bounds lie flat in the plane. If no collider was cut or switched off, a GatePassage on the
 * airport's own collider is used instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Layout
{
    /// <summary>
    /// Öffnet das Gitter am Flughafen: die Dreiecke der Gitterebene werden aus dem Collider und
    /// aus dem sichtbaren Mesh entfernt. Lässt sich kein Collider-Dreieck entfernen, übernimmt
    /// GatePassage den Durchgang.
    /// </summary>
    public static class VanillaGate
    {
        private const string AirportPath = "Map/BL_Airport/Main Meshes/Airport";
        /// <summary>
        /// The world z of the grate plane; all three vertices of a triangle must lie within 0.04 of
        /// it.
        /// </summary>
        private const float PlaneZ = 122.9f;
        private const float MinX = -13.95f, MaxX = 1.10f;
        private const float BelowY = 7f;     // nur die Sperre schneiden - oben am Träger bleibt es heil

        /// <summary>Öffnet die Passage im Gitter am Flughafen.</summary>
        public static bool Open()
        {
            GameObject airport = GameObject.Find(AirportPath);
            if (airport == null)
            {
                CasinoLog.Warning("[Gate] 'Map/BL_Airport/Main Meshes/Airport' fehlt - Gitter bleibt zu.");
                return false;
            }

            int removedCol = 0;
            foreach (MeshCollider col in airport.GetComponentsInChildren<MeshCollider>(true))
                removedCol += CutCollider(col);

            int removedRen = 0;
            foreach (MeshFilter mf in airport.GetComponentsInChildren<MeshFilter>(true))
                removedRen += CutRenderer(mf);
            CasinoLog.Info($"[Gate] Gitter offen: {removedCol} Kollisions-, {removedRen} Bild-Dreiecke entfernt.");

            // removedCol counts removed triangles and also colliders switched off whole, so a
            // disabled unreadable collider returns here as well.
            if (removedCol > 0)
                return true;   // die Lücke sitzt IM festen Collider selbst

            // Fallback: kein Collider-Dreieck entfernt - GatePassage übernimmt den Durchgang.
            var col0 = airport.GetComponent<MeshCollider>();
            // GetComponent checks only the airport object itself, not its children.
            if (col0 == null) { CasinoLog.Warning("[Gate] Kein Flughafen-Collider gefunden - Gitter bleibt fest."); return false; }
            Layout.GatePassage.Create(col0);
            return true;
        }

        private static bool InGrate(Vector3 a, Vector3 b, Vector3 c)
        {
            // For example, a vertex at z 122.95 passes and one at 123.0 fails.
            if (Mathf.Abs(a.z - PlaneZ) > 0.04f || Mathf.Abs(b.z - PlaneZ) > 0.04f || Mathf.Abs(c.z - PlaneZ) > 0.04f)
                return false;
            float minX = Mathf.Min(a.x, Mathf.Min(b.x, c.x));
            float maxX = Mathf.Max(a.x, Mathf.Max(b.x, c.x));
            float minY = Mathf.Min(a.y, Mathf.Min(b.y, c.y));
            // The x limits are strict, so a triangle touching -13.95 exactly is kept. Only the
            // lowest vertex has to be below BelowY, so a tall triangle that starts under it is
            // removed whole.
            return minX > MinX && maxX < MaxX && minY < BelowY;
        }

        /// <summary>Schneidet den festen Collider neu: ein Klon ohne die Dreiecke der Gitterebene.</summary>
        private static int CutCollider(MeshCollider col)
        {
            Mesh shared = col.sharedMesh;
            if (shared == null) return 0;

            // The vertices of an unreadable mesh cannot be read, so no triangle cut is possible.
            if (!shared.isReadable)
            {
                // Nicht lesbar: nur einen flachen Collider direkt in der Gitterebene abschalten.
                Bounds nb = col.bounds;
                // The collider counts as the grate only if it is less than 0.4 deep in z, centred
                // within 0.4 of the plane, and inside an x window a little wider than MinX to
                // MaxX.
                bool nearGate = nb.size.z < 0.4f && Mathf.Abs(nb.center.z - PlaneZ) < 0.4f
                                && nb.min.x > -14.55f && nb.max.x < 1.7f;
                CasinoLog.Info($"[Gate] Collider '{col.name}' (Mesh '{shared.name}', nicht lesbar) {nb.min} - {nb.max}{(nearGate ? " -> abgeschaltet" : " -> bleibt")}.");
                if (!nearGate) return 0;
                col.enabled = false;
                return 1;
            }

            Matrix4x4 l2w = col.transform.localToWorldMatrix;
            Vector3[] v0 = shared.vertices;
            Vector3[] v  = new Vector3[v0.Length];
            // The vertices are turned into world space because InGrate tests world coordinates.
            for (int i = 0; i < v0.Length; i++) v[i] = l2w.MultiplyPoint3x4(v0[i]);

            // The clone keeps the shared mesh asset, which other objects may use, unchanged; only
            // this collider gets the cut copy.
            Mesh replacement = Object.Instantiate(shared);
            int removed = 0;
            for (int s = 0; s < shared.subMeshCount; s++)
            {
                int[] t = shared.GetTriangles(s);
                var keep = new List<int>(t.Length);
                // A trailing group of fewer than three indices is neither tested nor kept.
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    if (InGrate(v[t[i]], v[t[i + 1]], v[t[i + 2]])) { removed++; continue; }
                    keep.Add(t[i]); keep.Add(t[i + 1]); keep.Add(t[i + 2]);
                }
                replacement.SetTriangles(keep, s);
            }
            // Nothing matched, so the clone is thrown away and the collider keeps its mesh.
            if (removed == 0) { Object.Destroy(replacement); return 0; }
            col.sharedMesh = replacement;
            return removed;
        }

        // Nur Gitter-Materialien: sonst fielen auch andere Dreiecke in der Ebene weg.
        private static bool IsGrateMaterial(Material mat)
        {
            if (mat == null) return false;
            string n = mat.name.ToLowerInvariant();
            // Matches parts of the lower-case name; for example, "ChainLink_Mat" matches "chain".
            if (n.Contains("schaffold") || n.Contains("fence") || n.Contains("grate")
                || n.Contains("grid")   || n.Contains("chain") || n.Contains("net"))
                return true;
            // Failing a name match, cutout materials count: the alpha-test keyword, _AlphaClip
            // above 0.5, or a render queue from 2450 up to below 3000.
            if (mat.IsKeywordEnabled("_ALPHATEST_ON")) return true;
            if (mat.HasProperty("_AlphaClip") && mat.GetFloat("_AlphaClip") > 0.5f) return true;
            return mat.renderQueue >= 2450 && mat.renderQueue < 3000;
        }

        /// <summary>
        /// Entfernt die Dreiecke der Gitterebene aus einem lesbaren sichtbaren Mesh, aber nur in
        /// Untermeshes mit Gitter-Material.
        /// </summary>
        private static int CutRenderer(MeshFilter mf)
        {
            Mesh shared = mf.sharedMesh;
            MeshRenderer ren = mf.GetComponent<MeshRenderer>();
            if (shared == null || ren == null || !shared.isReadable)
                return 0;
            Bounds wb = ren.bounds;
            // A quick test: this box spans x -13.95 to 1.10 (the same as MinX and MaxX), y 0 to 8,
            // and is 0.2 deep around PlaneZ.
            if (!wb.Intersects(new Bounds(new Vector3(-6.425f, 4.0f, PlaneZ), new Vector3(15.05f, 8.0f, 0.2f))))
                return 0;

            Matrix4x4 l2w = mf.transform.localToWorldMatrix;
            Vector3[] v0 = shared.vertices;
            Vector3[] v  = new Vector3[v0.Length];
            for (int i = 0; i < v0.Length; i++) v[i] = l2w.MultiplyPoint3x4(v0[i]);

            Material[] mats = ren.sharedMaterials;
            // The mesh is cloned only when the first grate submesh actually changes.
            Mesh replacement = null;
            int removed = 0;

            for (int s = 0; s < shared.subMeshCount; s++)
            {
                int[] t = shared.GetTriangles(s);
                var keep = new List<int>(t.Length);
                int rm = 0;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    if (InGrate(v[t[i]], v[t[i + 1]], v[t[i + 2]])) { rm++; continue; }
                    keep.Add(t[i]); keep.Add(t[i + 1]); keep.Add(t[i + 2]);
                }
                if (rm == 0) continue;

                // A submesh with no matching material entry gets null and keeps its triangles.
                Material mat = s < mats.Length ? mats[s] : null;
                bool isGrate = IsGrateMaterial(mat);
                CasinoLog.Info($"[Gate] {mf.name} Untermesh {s} ({(mat != null ? mat.name : "-")}): {rm} Dreiecke in der Gitterebene{(isGrate ? " -> entfernt" : " -> bleibt")}.");
                // A submesh with a non-grate material keeps every triangle and is only logged.
                if (!isGrate) continue;

                if (replacement == null) replacement = Object.Instantiate(shared);
                replacement.SetTriangles(keep, s);
                removed += rm;
            }

            if (replacement != null)
                mf.sharedMesh = replacement;
            // The count covers only triangles actually removed from grate submeshes, not the ones
            // that were only logged.
            return removed;
        }
    }
}

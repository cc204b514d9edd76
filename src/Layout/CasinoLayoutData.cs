/*
 * Reads an embedded JSON layout into plain lists of pieces, games, coins, carpets, wander loops
 * and watchers, plus an optional audio zone. Load finds the resource by name and gives its text to
 * FromJson, which parses it with MiniJson and reads each section through small tolerant helpers. A
 * missing or wrongly typed key becomes null, 0, an empty list or a fallback vector instead of an
 * error. Elements of the wrong shape are skipped, and carpets or wander loops that are too small
 * are dropped. Load turns any failure, including a missing resource, into a logged null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PeakCasino.Layout
{
    /// <summary>
    /// Lesendes Abbild einer im Editor gebauten Layout-Datei. Der Mod ändert nichts mehr.
    /// </summary>
    public sealed class CasinoLayoutData
    {
        public string Format;
        public string Name;
        public readonly List<PieceData> Pieces = new List<PieceData>();
        public readonly List<GameData>  Games  = new List<GameData>();
        public readonly List<CoinData>  Coins  = new List<CoinData>();
        public readonly List<CarpetData> Carpets = new List<CarpetData>();
        /// <summary>Geschlossene Polygone in Raum-Koordinaten (x/z) - der Boden innerhalb ist der Teppich.</summary>
        public sealed class CarpetData
        {
            public string Prefab;
            public float Y;
            /// <summary>
            /// Points are x/z pairs, and FromJson keeps a carpet only when it has at least three.
            /// </summary>
            public readonly List<Vector2> Points = new List<Vector2>();
            /// <summary>Kachelbreite der Textur - kleiner = engeres Muster.</summary>
            public float Tile = 10f;
            public bool Down;
        }

        public readonly List<WanderData> Wander = new List<WanderData>();

        /// <summary>Eine geschlossene Schleife, auf der Zuschauer laufen (z.B. nur die Ränder).</summary>
        public sealed class WanderData
        {
            public readonly List<Vector3> Path = new List<Vector3>();
            /// <summary>
            /// A loop is kept only when Count is above 0 and Path holds at least two points.
            /// </summary>
            public int Count;
        }
        public readonly List<WatcherData> Watchers = new List<WatcherData>();

        public sealed class WatcherData
        {
            public Vector3 Pos;
            public float Yaw;
        }
        /// <summary>
        /// Stays null when the JSON has no "audioZone" object.
        /// </summary>
        public Bounds? AudioZone;

        public sealed class PieceData
        {
            public string Prefab;
            public Vector3 Pos;
            public float Yaw;
            /// <summary>
            /// FromJson passes Vector3.one as the fallback, so a piece with no "scale" keeps its
            /// normal size.
            /// </summary>
            public Vector3 Scale = Vector3.one;
        }

        public sealed class CoinData
        {
            public Vector3 Pos;
            public string Kind = "CoinPickup"; // CoinPickup | CoinStack | CoinScatter
            /// <summary>
            /// "CoinStack" is worth 5 and "CoinScatter" 3. Every other string, including an unknown
            /// kind, is worth 1. The comparison is case-sensitive.
            /// </summary>
            public int Value => Kind == "CoinStack" ? 5 : (Kind == "CoinScatter" ? 3 : 1);
        }

        public sealed class GameData
        {
            public string Game;
            public int Tier;
            public Vector3 Pos;
            public float Yaw;
        }

        public static CasinoLayoutData Load(string layoutName)
        {
            // The name is inserted unchanged; for example, "Main" looks up
            // "PeakCasino.Layouts.Main.json".
            string resource = "PeakCasino.Layouts." + layoutName + ".json";
            try
            {
                using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
                if (stream == null) { CasinoLog.Error($"[Layout] Ressource '{resource}' fehlt."); return null; }
                using var reader = new StreamReader(stream);
                var data = FromJson(reader.ReadToEnd());
                // FromJson throws instead of returning null, so data needs no null check here.
                CasinoLog.Info($"[Layout] {layoutName}: {data.Pieces.Count} Teile, {data.Games.Count} Spiele, {data.Coins.Count} Muenzen.");
                return data;
            }
            catch (Exception ex) { CasinoLog.Error($"[Layout] '{resource}' nicht lesbar: {ex}"); return null; }
        }

        public static CasinoLayoutData FromJson(string json)
        {
            // A top-level array, number or string fails this cast and throws; Load catches it and
            // returns null.
            var root = MiniJson.Parse(json) as Dictionary<string, object>
                       ?? throw new FormatException("Layout ist kein Objekt");
            // Format and Name stay null when they are missing or are not strings.
            var d = new CasinoLayoutData { Format = Str(root, "format"), Name = Str(root, "name") };

            foreach (object o in List(root, "pieces"))
            {
                if (!(o is Dictionary<string, object> p)) continue;
                d.Pieces.Add(new PieceData
                {
                    Prefab = Str(p, "prefab"),
                    Pos = Vec(p, "pos", Vector3.zero),
                    Yaw = Num(p, "yaw"),
                    Scale = Vec(p, "scale", Vector3.one),
                });
            }
            foreach (object o in List(root, "games"))
            {
                if (!(o is Dictionary<string, object> g)) continue;
                d.Games.Add(new GameData
                {
                    Game = Str(g, "game"),
                    Tier = (int)Num(g, "tier"),
                    Pos = Vec(g, "pos", Vector3.zero),
                    Yaw = Num(g, "yaw"),
                });
            }
            foreach (object o in List(root, "coins"))
            {
                if (!(o is Dictionary<string, object> c)) continue;
                // A "kind" that is missing or not a string becomes "CoinPickup". An unknown string
                // is kept as it is and is worth 1.
                d.Coins.Add(new CoinData { Pos = Vec(c, "pos", Vector3.zero), Kind = Str(c, "kind") ?? "CoinPickup" });
            }
            foreach (object o in List(root, "carpets"))
            {
                if (!(o is Dictionary<string, object> c)) continue;
                // Down is true only for a literal JSON true; a missing key, a string or a number
                // leave it false.
                var cd = new CarpetData { Prefab = Str(c, "prefab"), Y = Num(c, "y"), Tile = Num(c, "tile"),
                                          Down = c.TryGetValue("down", out object dv) && dv is bool db && db };
                foreach (object pt in List(c, "points"))
                    if (pt is List<object> xy && xy.Count >= 2)
                        cd.Points.Add(new Vector2(Convert.ToSingle(xy[0]), Convert.ToSingle(xy[1])));
                // A missing tile reads as 0 and would overwrite the field's default, so 0 or a
                // negative value falls back to 10 here.
                if (cd.Tile <= 0f) cd.Tile = 10f;
                // Fewer than three points cannot enclose any floor, so such a carpet is dropped.
                if (cd.Points.Count >= 3) d.Carpets.Add(cd);
            }
            foreach (object o in List(root, "wander"))
            {
                if (!(o is Dictionary<string, object> w)) continue;
                // A missing "count" reads as 0, and the check below then drops the loop.
                var wd = new WanderData { Count = (int)Num(w, "count") };
                foreach (object pt in List(w, "path"))
                    if (pt is List<object> xyz && xyz.Count >= 3)
                        wd.Path.Add(new Vector3(Convert.ToSingle(xyz[0]), Convert.ToSingle(xyz[1]), Convert.ToSingle(xyz[2])));
                if (wd.Path.Count >= 2 && wd.Count > 0) d.Wander.Add(wd);
            }
            foreach (object o in List(root, "watchers"))
            {
                if (!(o is Dictionary<string, object> w)) continue;
                d.Watchers.Add(new WatcherData { Pos = Vec(w, "pos", Vector3.zero), Yaw = Num(w, "yaw") });
            }
            if (root.TryGetValue("audioZone", out object zone) && zone is Dictionary<string, object> z)
            {
                // A missing min or max falls back to the origin, so the zone only makes sense when
                // both are given.
                var b = new Bounds(); b.SetMinMax(Vec(z, "min", Vector3.zero), Vec(z, "max", Vector3.zero));
                d.AudioZone = b;
            }
            return d;
        }

        private static string Str(Dictionary<string, object> d, string key)
            => d.TryGetValue(key, out object v) ? v as string : null;

        /// <summary>
        /// Accepts only doubles, which is what MiniJson gives for every number. A string such as
        /// "5" or a boolean reads as 0.
        /// </summary>
        private static float Num(Dictionary<string, object> d, string key)
            => d.TryGetValue(key, out object v) && v is double dv ? (float)dv : 0f;

        /// <summary>
        /// Gives a fresh empty list for a missing or non-list key, so the foreach loops never get
        /// null.
        /// </summary>
        private static List<object> List(Dictionary<string, object> d, string key)
            => d.TryGetValue(key, out object v) && v is List<object> l ? l : new List<object>();

        private static Vector3 Vec(Dictionary<string, object> d, string key, Vector3 fallback)
        {
            // Needs at least three entries and ignores any beyond the third; a shorter list gives
            // the fallback.
            if (!d.TryGetValue(key, out object v) || !(v is List<object> l) || l.Count < 3) return fallback;
            return new Vector3(Convert.ToSingle(l[0]), Convert.ToSingle(l[1]), Convert.ToSingle(l[2]));
        }
    }
}

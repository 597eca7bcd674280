/*
 * Keeps the player's captured layout points and turns them into a Lua placement chunk. There are
 * two kinds: per-item anchors in Anchors, capped at maxAnchors, and at most one bulk point per
 * BulkCategory in _groups, told apart in the file by a reserved key. Load rebuilds both from
 * anchors.tsv, and every changing method then rewrites the whole file through Save. BuildLua reads
 * the same state and emits a chunk defining place(item), which returns x, y, z and rotation for an
 * item, or nothing when no point applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ShipSortNexus
{
    /// <summary>
    /// The captured anchors and bulk points, kept in folder/anchors.tsv. Every change is written
    /// at once so a crash or a forced quit never loses a capture.
    /// </summary>
    public sealed class AnchorStore
    {
        /// <summary>
        /// Matched ignoring case here, and written lowercased into the Lua chunk, whose place
        /// function lowercases the item name before looking it up.
        /// </summary>
        private static readonly HashSet<string> ForcedToolNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Shotgun", "Ammo", "Kitchen knife" };

        private readonly string _folder;
        private readonly string _path;
        /// <summary>
        /// Caps only the per-item list; bulk points are never counted against it.
        /// </summary>
        private readonly int _maxAnchors;
        /// <summary>
        /// At most one point per category; setting a category again replaces its point.
        /// </summary>
        private readonly Dictionary<BulkCategory, LayoutAnchor> _groups = new Dictionary<BulkCategory, LayoutAnchor>();

        public AnchorStore(string folder, int maxAnchors)
        {
            _folder = folder;
            _path = Path.Combine(folder, "anchors.tsv");
            _maxAnchors = maxAnchors;
        }

        public List<LayoutAnchor> Anchors { get; } = new List<LayoutAnchor>();

        /// <summary>
        /// Counts bulk points too, so HasAnyLayout is true when only a bulk point is set.
        /// </summary>
        public int LayoutPointCount => Anchors.Count + _groups.Count;

        public bool HasAnyLayout => LayoutPointCount > 0;

        /// <summary>
        /// The game flags these as scrap although they are used as tools, so they sort with the
        /// tools.
        /// </summary>
        public static bool IsForcedToolName(string name)
        {
            return name != null && ForcedToolNames.Contains(name);
        }

        public void Load()
        {
            // Both collections are emptied first, so a missing file gives an empty store rather
            // than keeping earlier points.
            Anchors.Clear();
            _groups.Clear();
            if (!File.Exists(_path))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(_path))
            {
                // Rows that fail to parse are skipped without a message.
                LayoutAnchor anchor = ParseRow(line);
                if (anchor == null)
                {
                    continue;
                }

                // A bulk-key row replaces any earlier row for its category. Per-item rows beyond
                // the cap are dropped, and the next Save leaves them out of the file.
                BulkCategory? category = CategoryOfKey(anchor.Key);
                if (category.HasValue)
                {
                    _groups[category.Value] = anchor;
                }
                else if (Anchors.Count < _maxAnchors)
                {
                    Anchors.Add(anchor);
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(_folder);
            var lines = new List<string>();
            foreach (LayoutAnchor anchor in Anchors)
            {
                lines.Add(FormatRow(anchor, anchor.Key));
            }

            // The row's key, not the anchor's, says which bulk point it is on load, so it is
            // written from the category whatever key the caller gave the point.
            foreach (KeyValuePair<BulkCategory, LayoutAnchor> group in _groups)
            {
                lines.Add(FormatRow(group.Value, BulkKey(group.Key)));
            }

            // The whole file is rewritten each time, per-item rows first, then bulk rows.
            File.WriteAllLines(_path, lines);
        }

        public bool Add(LayoutAnchor anchor)
        {
            // At the cap nothing is added and the file is left as it is.
            if (Anchors.Count >= _maxAnchors)
            {
                return false;
            }

            Anchors.Add(anchor);
            Save();
            return true;
        }

        public bool Remove(LayoutAnchor anchor)
        {
            // An anchor not in the list returns false without a save.
            if (!Anchors.Remove(anchor))
            {
                return false;
            }

            Save();
            return true;
        }

        public void Clear()
        {
            Anchors.Clear();
            _groups.Clear();
            Save();
        }

        public void SetTypeLeader(LayoutAnchor anchor, bool leader)
        {
            // Turning leader on clears the flag from every other anchor with the same key
            // (compared ordinally), which keeps at most one leader per key. Turning it off touches
            // only this anchor.
            if (leader)
            {
                foreach (LayoutAnchor other in Anchors)
                {
                    if (other != anchor && string.Equals(other.Key, anchor.Key, StringComparison.Ordinal))
                    {
                        other.FollowFirst = false;
                    }
                }
            }

            anchor.FollowFirst = leader;
            Save();
        }

        public void SetGroup(BulkCategory category, LayoutAnchor anchor)
        {
            // The anchor is kept as given and its own Key is not changed, because Save writes the
            // category's key for it.
            _groups[category] = anchor;
            Save();
        }

        public void ClearGroup(BulkCategory category)
        {
            _groups.Remove(category);
            Save();
        }

        public LayoutAnchor GetGroup(BulkCategory category)
        {
            return _groups.TryGetValue(category, out LayoutAnchor anchor) ? anchor : null;
        }

        public LayoutAnchor FindLeader(string key)
        {
            // Searched in list order. Load does not enforce one leader per key, so when several
            // rows are flagged the earliest wins.
            return Anchors.FirstOrDefault(a => a.FollowFirst && string.Equals(a.Key, key, StringComparison.Ordinal));
        }

        public LayoutAnchor FindFirst(string key)
        {
            return Anchors.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.Ordinal));
        }

        /// <summary>
        /// The nearest one wins, so a capture between two close anchors updates the one it was
        /// meant for.
        /// </summary>
        public LayoutAnchor FindNear(string key, Vector3 local, float radius)
        {
            LayoutAnchor best = null;
            // Starting from the squared radius means only anchors within the radius qualify.
            // Example: radius 0.5 gives 0.25, and anchors 0.3 and 0.4 away score 0.09 and 0.16, so
            // the first wins. On equal distances the later anchor wins because of the
            // less-or-equal test.
            float bestSqr = radius * radius;
            foreach (LayoutAnchor anchor in Anchors)
            {
                if (!string.Equals(anchor.Key, key, StringComparison.Ordinal))
                {
                    continue;
                }

                float sqr = (anchor.LocalPosition - local).sqrMagnitude;
                if (sqr <= bestSqr)
                {
                    best = anchor;
                    bestSqr = sqr;
                }
            }

            return best;
        }

        public int IndexOf(LayoutAnchor anchor)
        {
            return Anchors.IndexOf(anchor);
        }

        /// <summary>
        /// The chunk is run fresh for every ShipSort call, so its locals (the dealing counters
        /// among them) start over with each call.
        /// </summary>
        public string BuildLua(float spread, float rotation, bool jitter, int index = 0)
        {
            // place(item) first tries the tool bulk point for a tool, meaning an item that is not
            // scrap or has a forced name. Next it tries the item's own anchors, using the leader
            // if there is one; otherwise it deals them round-robin, so with three anchors the
            // first four items of that name get anchors 1, 2, 3, 1. Last, for scrap, it tries the
            // two-hand or one-hand bulk point. A tool with no tool bulk point still uses its own
            // anchors.
            var lua = new StringBuilder();
            // Floats are written with "R" and the invariant culture, so Lua reads back the exact
            // values. Example: spread 0.25, rotation 15, jitter on and index 0 give "local spread,
            // turn, jitter, fixed = 0.25, 15, true, 0". An index above zero makes every item hash
            // the same number and so get the same offset; zero lets each item use its own
            // item.index.
            lua.Append("local spread, turn, jitter, fixed = ").Append(Num(spread)).Append(", ").Append(Num(rotation))
                .Append(", ").Append(jitter ? "true" : "false").Append(", ").Append(index.ToString(CultureInfo.InvariantCulture)).Append('\n');

            lua.Append("local forced = {");
            foreach (string name in ForcedToolNames)
            {
                lua.Append(" [").Append(Str(name.ToLowerInvariant())).Append("] = true,");
            }
            lua.Append(" }\n");

            // A category with no point is written as nil, which fails its test in place and skips
            // that step.
            lua.Append("local bulkTool, bulkOne, bulkTwo = ").Append(Point(GetGroup(BulkCategory.Tool))).Append(", ")
                .Append(Point(GetGroup(BulkCategory.OneHandScrap))).Append(", ").Append(Point(GetGroup(BulkCategory.TwoHandScrap))).Append('\n');

            lua.Append("local anchors, leaders = {}, {}\n");
            // Anchors with a null key are grouped under the empty string. Each key's table keeps
            // list order, which sets the dealing order.
            foreach (IGrouping<string, LayoutAnchor> byKey in Anchors.GroupBy(a => a.Key ?? string.Empty, StringComparer.Ordinal))
            {
                string key = Str(byKey.Key);
                lua.Append("anchors[").Append(key).Append("] = {");
                foreach (LayoutAnchor anchor in byKey)
                {
                    lua.Append(' ').Append(Point(anchor)).Append(',');
                }
                lua.Append(" }\n");
                // A leader also gets its own entry, so every item of that name goes to that one
                // point instead of being dealt.
                LayoutAnchor leader = FindLeader(byKey.Key);
                if (leader != null)
                {
                    lua.Append("leaders[").Append(key).Append("] = ").Append(Point(leader)).Append('\n');
                }
            }

            // The offset is a hash of the item's number rather than a random draw, so applying
            // the same layout twice puts every item in the same spot. Angle plus radius keeps the
            // offset within spread in every direction.
            lua.Append(
                "local dealt = {}\n" +
                "local function hash(n, k)\n" +
                "  local v = math.sin(n * 12.9898 + k * 78.233) * 43758.5453\n" +
                "  return v - math.floor(v)\n" +
                "end\n" +
                "local function at(p, n)\n" +
                "  if not jitter then return p[1], p[2], p[3], p[4] end\n" +
                "  local angle = hash(n, 1) * 2 * math.pi\n" +
                "  local radius = hash(n, 2) * spread\n" +
                "  return p[1] + math.cos(angle) * radius, p[2], p[3] + math.sin(angle) * radius, p[4] + (hash(n, 3) * 2 - 1) * turn\n" +
                "end\n" +
                "function place(item)\n" +
                "  local name = item.name or \"\"\n" +
                "  local n = fixed > 0 and fixed or (item.index or 0)\n" +
                "  local tool = forced[string.lower(name)] or not item.scrap\n" +
                "  if tool and bulkTool then return at(bulkTool, n) end\n" +
                "  local own = anchors[name]\n" +
                "  if own then\n" +
                "    local p = leaders[name]\n" +
                "    if not p then\n" +
                "      dealt[name] = (dealt[name] or 0) + 1\n" +
                "      p = own[(dealt[name] - 1) % #own + 1]\n" +
                "    end\n" +
                "    return at(p, n)\n" +
                "  end\n" +
                "  if not tool then\n" +
                "    local p = bulkOne\n" +
                "    if item.twoHanded then p = bulkTwo end\n" +
                "    if p then return at(p, n) end\n" +
                "  end\n" +
                "end\n");
            // In the returned chunk, hash gives the fractional part, in [0, 1). So the offset
            // angle covers a full turn, the radius stays below spread, height is unchanged, and
            // the rotation offset stays within plus or minus turn degrees.
            return lua.ToString();
        }

        internal static string BulkKey(BulkCategory category)
        {
            // Group keys are built from the category name. Example: OneHandScrap gives
            // "__BULK_ONEHANDSCRAP__".
            return "__BULK_" + category.ToString().ToUpperInvariant() + "__";
        }

        private static BulkCategory? CategoryOfKey(string key)
        {
            // Exact ordinal match against each category's key, so a key that differs only in case
            // is kept as an ordinary anchor.
            foreach (BulkCategory category in Enum.GetValues(typeof(BulkCategory)))
            {
                if (string.Equals(key, BulkKey(category), StringComparison.Ordinal))
                {
                    return category;
                }
            }

            return null;
        }

        private static string FormatRow(LayoutAnchor anchor, string key)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Nine tab-separated cells: key, display, type, x, y, z, rotation, leader flag and
            // capture time. The "R" and "o" formats round-trip, so a load reads back the same
            // floats and time.
            return string.Join("\t",
                Cell(key), Cell(anchor.Display), Cell(anchor.Type),
                anchor.X.ToString("R", inv), anchor.Y.ToString("R", inv), anchor.Z.ToString("R", inv),
                anchor.Rotation.ToString(inv), anchor.FollowFirst ? "True" : "False",
                anchor.CapturedAt.ToString("o", inv));
        }

        /// <summary>
        /// A tab or line break inside a name would split the row or start a new one.
        /// </summary>
        private static string Cell(string text)
        {
            return (text ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private static LayoutAnchor ParseRow(string line)
        {
            string[] cols = line.Split('\t');
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Fewer than nine cells, or any cell that does not parse, rejects the whole row; cells
            // beyond nine are ignored. A time with no zone is read as UTC.
            if (cols.Length < 9
                || !float.TryParse(cols[3], NumberStyles.Float, inv, out float x)
                || !float.TryParse(cols[4], NumberStyles.Float, inv, out float y)
                || !float.TryParse(cols[5], NumberStyles.Float, inv, out float z)
                || !int.TryParse(cols[6], NumberStyles.Integer, inv, out int rotation)
                || !bool.TryParse(cols[7], out bool followFirst)
                || !DateTime.TryParse(cols[8], inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime capturedAt))
            {
                return null;
            }

            return new LayoutAnchor { Key = cols[0], Display = cols[1], Type = cols[2], X = x, Y = y, Z = z, Rotation = rotation, FollowFirst = followFirst, CapturedAt = capturedAt };
        }

        private static string Point(LayoutAnchor anchor)
        {
            // nil lets the Lua side test for a missing point with a plain if.
            if (anchor == null)
            {
                return "nil";
            }

            return "{ " + Num(anchor.X) + ", " + Num(anchor.Y) + ", " + Num(anchor.Z) + ", " + anchor.Rotation.ToString(CultureInfo.InvariantCulture) + " }";
        }

        private static string Num(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Str(string text)
        {
            // Builds a double-quoted Lua string literal. Backslash and quote are escaped, a
            // newline becomes \n, and other control characters become a three-digit decimal
            // escape, so a tab (code 9) is written \009.
            var lua = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c == '\\' || c == '"') lua.Append('\\').Append(c);
                else if (c == '\n') lua.Append("\\n");
                else if (c < ' ' || c == '\u007f') lua.Append('\\').Append(((int)c).ToString("000", CultureInfo.InvariantCulture));
                else lua.Append(c);
            }

            return lua.Append('"').ToString();
        }
    }
}

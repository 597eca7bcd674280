using System;
using UnityEngine;

namespace ShipSortNexus
{
    /// <summary>
    /// One captured layout point in HangarShip-local space: an item anchor, or a bulk point when
    /// Type is GROUP.
    /// </summary>
    public sealed class LayoutAnchor
    {
        public string Key { get; set; } = string.Empty;
        public string Display { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public int Rotation { get; set; }
        public bool FollowFirst { get; set; }
        public DateTime CapturedAt { get; set; }

        // X, Y and Z are the stored values; the vector is a view over them so the file and the
        // menu never see two copies that could drift apart.
        public Vector3 LocalPosition
        {
            get { return new Vector3(X, Y, Z); }
            set { X = value.x; Y = value.y; Z = value.z; }
        }

        public string PrettyName => string.IsNullOrWhiteSpace(Display) ? Key : Display;
    }
}

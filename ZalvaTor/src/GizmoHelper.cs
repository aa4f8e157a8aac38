using UnityEngine;

/// <summary>
/// Editor drawing helpers built from gizmo lines.
/// </summary>
public static class GizmoHelper {
    /// <summary>
    /// A line from one point to the other with a two-stroke head at the end.
    /// </summary>
    public static void DrawArrow(Vector3 from, Vector3 to) {
        Gizmos.DrawLine(from, to);

        Vector3 back = (from - to).normalized * 0.25f;
        Gizmos.DrawLine(to, to + Quaternion.Euler(0, 30, 0) * back);
        Gizmos.DrawLine(to, to + Quaternion.Euler(0, -30, 0) * back);
    }

    /// <summary>
    /// The twelve edges of a turned box.
    /// </summary>
    public static void DrawBorderedCube(Vector3 center, Vector3 size, Quaternion rotation) {
        Vector3[] corners = new Vector3[8];
        for(int i = 0; i < 8; i++) {
            Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            corners[i] = center + rotation * Vector3.Scale(corner, size);
        }

        for(int i = 0; i < 8; i++) {
            for(int bit = 1; bit < 8; bit <<= 1) {
                if((i & bit) == 0) {
                    Gizmos.DrawLine(corners[i], corners[i | bit]);
                }
            }
        }
    }
}

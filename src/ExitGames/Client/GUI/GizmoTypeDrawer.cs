#if UNITY_4_7 || UNITY_5 || UNITY_5_3_OR_NEWER
namespace ExitGames.Client.GUI
{
    using UnityEngine;


    /// <summary>
    /// Draws gizmos of a built-in type.
    /// </summary>
    public class GizmoTypeDrawer
    {
        /// <summary>Draws the center of an object by a specific gizmo type and size.</summary>
        /// <param name="center">The World position to show the gizmo.</param>
        /// <param name="type">Type of the gizmo. A built-in type.</param>
        /// <param name="color">Color of the gizmo.</param>
        /// <param name="size">The size - often applied as radius - of the gizmo.</param>
        public static void Draw(Vector3 center, GizmoType type, Color color, float size)
        {
            Gizmos.color = color;

            switch (type)
            {
                case GizmoType.Cube:
                    Gizmos.DrawCube(center, Vector3.one * size);
                    break;
                case GizmoType.Sphere:
                    Gizmos.DrawSphere(center, size * 0.5f);
                    break;
                case GizmoType.WireCube:
                    Gizmos.DrawWireCube(center, Vector3.one * size);
                    break;
                case GizmoType.WireSphere:
                    Gizmos.DrawWireSphere(center, size * 0.5f);
                    break;
            }
        }
    }
}
#endif

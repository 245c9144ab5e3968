// Stand-in for Photon's ExitGames.Client.GUI.GizmoType, the built-in gizmo shapes GizmoTypeDrawer draws.
namespace ExitGames.Client.GUI
{
	public enum GizmoType { WireSphere, Sphere, WireCube, Cube }
}

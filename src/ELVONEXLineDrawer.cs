using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a squad's path as a row of point markers made from PointPrefab, one per valid vertex;
/// markers left over from a longer path are hidden.
/// </summary>
public class ELVONEXLineDrawer : MonoBehaviour {

    public class PathVertex {
        public Vector3 Position;
        public bool Correct;
    }

    public GameObject PointPrefab = null;

    private List<GameObject> Points = new List<GameObject>();

    public void SetPath(List<PathVertex> path) {
        int count = 0;
        foreach (var vertex in path) {
            if (!vertex.Correct) {
                continue;
            }
            if (count >= Points.Count) {
                GameObject point = Instantiate(PointPrefab);
                point.transform.SetParent(transform);
                Points.Add(point);
            }
            Points[count].SetActive(true);
            Points[count].transform.position = vertex.Position;
            ++count;
        }
        for (int i = count; i < Points.Count; ++i) {
            Points[i].SetActive(false);
        }
    }
}

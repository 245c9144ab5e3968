using UnityEngine;

/// <summary>
/// Throws its object along an arc in world space: from where Ini finds it (or SetStartPos puts the
/// start) to DestinationPlace, rising with the start velocity. The flight lasts TimeOfLife minus
/// StopBeforeEndTimeOfLife; the object then rests (or rolls) and is destroyed when TimeOfLife ends.
/// </summary>
public class ELVONEXParabolicMove : MonoBehaviour {

    public Vector2 MinDestinationPlace = Vector2.zero;
    public Vector2 MaxDestinationPlace = Vector2.zero;
    [HideInInspector]
    public Vector2 DestinationPlace = Vector2.zero;
    public Vector2 MinStartVelocity = Vector2.zero;
    public Vector2 MaxStartVelocity = Vector2.zero;
    [HideInInspector]
    public float TimeOfLife = 0f;
    public float MinTimeOfLife = 1f;
    public float MaxTimeOfLife = 1f;
    public float StopBeforeEndTimeOfLife = 0f;
    public bool RollAfterStop = false;
    public bool SetSorterToGroundAfterStop = false;

    private Vector3 StartPos;
    private Vector2 StartVelocity;
    private float Timer = 0f;
    private bool WasStop = false;
    private bool IsStarted = false;

    public void Ini() {
        DestinationPlace = new Vector2(Random.Range(MinDestinationPlace.x, MaxDestinationPlace.x), Random.Range(MinDestinationPlace.y, MaxDestinationPlace.y));
        StartVelocity = new Vector2(Random.Range(MinStartVelocity.x, MaxStartVelocity.x), Random.Range(MinStartVelocity.y, MaxStartVelocity.y));
        TimeOfLife = Random.Range(MinTimeOfLife, MaxTimeOfLife);
        StartPos = transform.position;
        Timer = 0f;
        WasStop = false;
        IsStarted = true;
    }

    public void SetStartPos(Vector3 startPos) {
        StartPos = startPos;
    }

    void Update() {
        if (!IsStarted) {
            return;
        }
        Timer += Time.deltaTime;
        float flightTime = Mathf.Max(TimeOfLife - StopBeforeEndTimeOfLife, 0.0001f);
        if (Timer < flightTime) {
            float t = Timer / flightTime;
            // The start velocity bends the straight line into an arc that is back on it at the end.
            Vector3 pos = Vector3.Lerp(StartPos, new Vector3(DestinationPlace.x, DestinationPlace.y, StartPos.z), t);
            pos.x += StartVelocity.x * Timer * (1f - t);
            pos.y += StartVelocity.y * Timer * (1f - t);
            transform.position = pos;
        } else if (!WasStop) {
            WasStop = true;
            transform.position = new Vector3(DestinationPlace.x, DestinationPlace.y, StartPos.z);
            if (SetSorterToGroundAfterStop) {
                ELVONEXSpriteSorter sorter = GetComponent<ELVONEXSpriteSorter>();
                if (sorter) {
                    sorter.SnapToGround = true;
                }
            }
        } else if (RollAfterStop) {
            // Rolls on in the direction it flew, slowing down to the end of its life.
            float roll = (TimeOfLife - Timer) / Mathf.Max(StopBeforeEndTimeOfLife, 0.0001f);
            Vector3 angles = transform.localEulerAngles;
            angles.z -= (DestinationPlace.x < StartPos.x ? -1f : 1f) * 360f * Mathf.Clamp(roll, 0f, 1f) * Time.deltaTime;
            transform.localEulerAngles = angles;
        }
        if (Timer >= TimeOfLife) {
            Destroy(gameObject);
        }
    }
}

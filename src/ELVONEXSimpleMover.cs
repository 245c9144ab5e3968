/*
 * Moves the object in a straight line on the x-y plane toward a target, with constant acceleration
 * between a start speed and an end speed. BeginMove records the start, target, direction and
 * duration. Update then advances the position each frame until the remaining time runs out and
 * snaps it onto the destination. DiagonalMoveSpeed is a standalone helper that returns a speed
 * factor for nearly diagonal moves.
 */
using UnityEngine;

public class ELVONEXSimpleMover : MonoBehaviour 
{
	float TimeToMove;
	float RemainingTimeToMove;
	[HideInInspector] public Vector3 StartPos;
	[HideInInspector] public Vector3 DestPos;
	[HideInInspector] public Vector3 Dir;
	[HideInInspector] public bool IsDuringMovement = false;

	float BeginSpeed;
	float EndSpeed;
	float Acceleration;

	float MovementSpeedMultiplier = 1.0f;


	void Start () {
		
	}

	void OnDisable ()
	{

	}

	void Update () 
	{
		float movementSpeedRatio = 1;

		if (IsDuringMovement)
		{
			// MovementSpeedMultiplier scales how fast the remaining time drains, so a value of 2
			// halves the move's duration.
			RemainingTimeToMove -= Time.deltaTime * movementSpeedRatio * MovementSpeedMultiplier;


			if (RemainingTimeToMove <= 0)
			{
				IsDuringMovement = false;
				RemainingTimeToMove = 0;
				transform.position = DestPos;
            }
			else
			{
				float elapsedTime = TimeToMove - RemainingTimeToMove;
                // Distance follows s = v0*t + a*t*t/2 along the normalized direction.
                transform.position = StartPos + Dir * (BeginSpeed * elapsedTime + Acceleration * elapsedTime * elapsedTime / 2);
            }
		}
	}

	public static float DiagonalMoveSpeed(Vector3 startPos, Vector3 destPos)
	{
		Vector2 startPosition = new Vector2(startPos.x, startPos.y);
		Vector2 destPosition = new Vector2(destPos.x, destPos.y);
		Vector2 diff = startPosition - destPosition;

		float movementSpeedRatio = 1;
		// A move counts as diagonal when the x and y distances differ by at most half a unit: (3,
		// 2.6) qualifies and (3, 2) does not.
		if (Mathf.Abs(Mathf.Abs(diff.x) - Mathf.Abs(diff.y)) <= 0.5f)
		{
			movementSpeedRatio = 1f /  (Mathf.Sqrt(2)); // 0.707f;
		}

		return movementSpeedRatio;
	}

	public void BeginMove(Vector3 destPos, float timeToMove, float beginSpeedMult = 1, float endSpeedMult = 1)
	{
		StartPos = gameObject.transform.position;
		DestPos = destPos;
		IsDuringMovement = true;

		Dir = DestPos - StartPos;
		Dir.z = 0;
		float distance = Dir.magnitude;
		Dir.Normalize();

		// timeToMove is time per unit of distance: 0.2 over 5 units gives a 1 second move. A zero
		// distance gives zero time, so the next Update snaps straight to the destination.
		TimeToMove = RemainingTimeToMove = timeToMove * distance;

		// One unit per timeToMove, so with equal multipliers the move covers the whole distance.
		float orginalSpeed = 1 / timeToMove;

		BeginSpeed = beginSpeedMult * orginalSpeed;
		EndSpeed = endSpeedMult * orginalSpeed;

		// Example: multipliers 0 and 2 on that move take the speed from 0 to 10 units per second,
		// giving an acceleration of 10, and the move still covers 5 units.
		Acceleration = (EndSpeed - BeginSpeed) / (TimeToMove);
	}

	public void SetMovementSpeedMultiplier(float new_speed_mult)
	{
		MovementSpeedMultiplier = new_speed_mult;
	}
}

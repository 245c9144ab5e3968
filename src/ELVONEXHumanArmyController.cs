/*
 * Holds the input controller assigned in the Inspector.
 */
using UnityEngine;

public class ELVONEXHumanArmyController : MonoBehaviour {
	public ELVONEXInputController InputController;
}

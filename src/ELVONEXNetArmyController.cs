using UnityEngine;

/// <summary>
/// The online match's link to the opponent, through the PhotonView on the same object. It exists
/// in online matches only.
/// </summary>
public class ELVONEXNetArmyController : MonoBehaviour {
	static ELVONEXNetArmyController Instance;
	public static ELVONEXNetArmyController Get() {
		if (!Instance) {
			Instance = FindObjectOfType(typeof(ELVONEXNetArmyController)) as ELVONEXNetArmyController;
		}
		return Instance;
	}

	public GameObject MultiWaitingBox;

	bool IsReady = false;
	bool IsOpponentReady = false;

	PhotonView MyPhotonView {
		get { return GetComponent<PhotonView>(); }
	}

	// This side finished its setup.
	public void OnSetupPhaseOpponentIsReady() {
		IsReady = true;
		MyPhotonView.RPC("SetupPhaseReadyRPC", PhotonTargets.Others);
		TryStartBattle();
	}

	void SetupPhaseReadyRPC() {
		IsOpponentReady = true;
		TryStartBattle();
	}

	void TryStartBattle() {
		if (IsReady && IsOpponentReady) {
			if (MultiWaitingBox) {
				MultiWaitingBox.SetActive(false);
			}
			Time.timeScale = ELVONEXMainConfig.Get().GameplaySettings.GameSpeed;
			ELVONEXMainSetupPhaseController.Get().SetupPhaseOpponentIsReady();
		}
	}

	public void OnDistantAttackBounceStart(ELVONEXSquadController squad, ELVONEXSquadController previousOwner, ELVONEXSquadController newTarget) {
		MyPhotonView.RPC("DistantAttackBounceStartRPC", PhotonTargets.Others, squad, previousOwner, newTarget);
	}

	public void OnDistantAttackBounceStop(ELVONEXSquadController squad) {
		MyPhotonView.RPC("DistantAttackBounceStopRPC", PhotonTargets.Others, squad);
	}

	// The opponent's squad mirrors the master's bounce: forced by the previous owner's attack onto the new target.
	void DistantAttackBounceStartRPC(ELVONEXSquadController squad, ELVONEXSquadController previousOwner, ELVONEXSquadController newTarget) {
		if (previousOwner) {
			squad.StartForcedDistantAttackBouncing(previousOwner.GetComponent<ELVONEXSquadDistantAttacks>(), newTarget);
		}
		squad.NewTargetSquadForDistantAttackBouncing(newTarget);
	}

	void DistantAttackBounceStopRPC(ELVONEXSquadController squad) {
		squad.StopForcedDistantAttackBouncing();
		squad.FinishDuringDistantAttackBouncing();
	}
}

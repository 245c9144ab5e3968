/*
 * Drives one player's input through mode objects, one for each CYEINPUTMODE value, which Awake
 * creates. Each controller adds itself to a static list in Awake and removes itself in OnDestroy,
 * so EnterModeForAllByPlayer can switch every controller of one player at once. Start picks the
 * first mode from what the scene holds, and each Update forwards to the current mode's UpdateMode.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXInputController : MonoBehaviour {
	private static List<ELVONEXInputController> AllInputControllers = new List<ELVONEXInputController>();

	public ELVONEX_PLAYER Player = ELVONEX_PLAYER.PLAYER1;

	public ELVONEX_PLAYER OwningPlayer {
		get { return Player; }
	}

	// One slot per CYEINPUTMODE value, ready before CreateInputModes fills them.
	protected ELVONEXInputMode[] InputModes = new ELVONEXInputMode[ System.Enum.GetValues( typeof( CYEINPUTMODE ) ).Length ];
	private ELVONEXInputMode CurrentInputMode;

	protected void Awake() {
		AllInputControllers.Add( this );
		CreateInputModes();
	}

	protected void OnDestroy() {
		AllInputControllers.Remove( this );
	}

	/// <summary>
	/// Subclasses may override this to put derived mode types in the slots; the base puts a plain
	/// mode in every slot, with the slot index as its Mode.
	/// </summary>
	protected virtual void CreateInputModes() {
		for ( int i = 0; i < InputModes.Length; i++ ) {
			InputModes[ i ] = new ELVONEXInputMode( (CYEINPUTMODE)i, this );
		}
	}

	protected ELVONEXInputMode GetInputMode( CYEINPUTMODE mode ) {
		for ( int i = 0; i < InputModes.Length; i++ ) {
			if ( InputModes[ i ] != null && InputModes[ i ].Mode == mode ) {
				return InputModes[ i ];
			}
		}

		return null;
	}

	protected virtual void Start() {
		// No world is the main menu; a battle opens in its setup phase.
		if ( ELVONEXWorldController.Get() == null ) {
			EnterMode( CYEINPUTMODE.MAIN_MENU );
		}
		else if ( ELVONEXMainSetupPhaseController.Get() != null ) {
			EnterMode( CYEINPUTMODE.SETUPPHASE );
		}
		else {
			EnterMode( CYEINPUTMODE.GAME );
		}
	}

	protected virtual void Update() {
		if ( CurrentInputMode != null ) {
			CurrentInputMode.UpdateMode();
		}
	}

	public void EnterMode( CYEINPUTMODE mode ) {
		// A mode with no matching object leaves CurrentInputMode null, and Update then does
		// nothing.
		CurrentInputMode = GetInputMode( mode );
	}

	public static void EnterModeForAllByPlayer( CYEINPUTMODE mode, ELVONEX_PLAYER player ) {
		// Destroyed controllers fail the bool test and are skipped.
		foreach ( ELVONEXInputController controller in AllInputControllers ) {
			if ( controller && controller.OwningPlayer == player ) {
				controller.EnterMode( mode );
			}
		}
	}
}

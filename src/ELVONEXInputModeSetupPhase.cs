using UnityEngine;

public class ELVONEXInputModeSetupPhase : ELVONEXInputMode {
	private bool WasSetInputMode;

	public ELVONEXInputModeSetupPhase( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	/// <summary>
	/// Hands a click at worldPos to the setup phase: begin on press, move while held, end on
	/// release. Only the player whose turn it is to set up clicks; its first click hands this mode
	/// to the setup phase. Once the battle has begun the owner's controllers go back to the game.
	/// </summary>
	protected void HandClick( Vector3 worldPos, bool begin, bool held, bool end ) {
		ELVONEXMainSetupPhaseController setup = ELVONEXMainSetupPhaseController.Get();

		if ( setup == null || ( setup.IsGameStarted && !setup.WaitForOpponent ) ) {
			ELVONEXInputController.EnterModeForAllByPlayer( CYEINPUTMODE.GAME, OwnerController.OwningPlayer );
			return;
		}

		if ( setup.CurrentPlayer != OwnerController.OwningPlayer ) {
			return;
		}

		if ( begin ) {
			if ( !WasSetInputMode ) {
				WasSetInputMode = true;
				setup.SetInputMode( this );
			}

			setup.OnClickBegin( worldPos );
		}
		else if ( held ) {
			setup.OnClickMove( worldPos );
		}
		else if ( end ) {
			setup.OnClickEnd( worldPos );
		}
	}
}

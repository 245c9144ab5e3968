/*
 * In setup-phase mode, moves the pad's virtual cursor and turns its snapped screen position into a
 * world point through the main camera. It then passes the A button's press, hold and release
 * states to HandClick.
 */
using UnityEngine;

public class ELVONEXInputModeSetupPhasePad : ELVONEXInputModeSetupPhase {
	public ELVONEXInputModeSetupPhasePad( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	public override void UpdateMode() {
		ELVONEXPadController pad = (ELVONEXPadController)OwnerController;

		pad.UpdateVirtualCursorPosition();

		HandClick( Camera.main.ScreenToWorldPoint( pad.SnappedCursorPosition ),
		           pad.GetButtonDown( ELVONEXPadController.PAD_BUTTON.A ),
		           pad.GetButton( ELVONEXPadController.PAD_BUTTON.A ),
		           pad.GetButtonUp( ELVONEXPadController.PAD_BUTTON.A ) );
	}
}

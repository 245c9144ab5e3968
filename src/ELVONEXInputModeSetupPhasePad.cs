using UnityEngine;

public class ELVONEXInputModeSetupPhasePad : ELVONEXInputModeSetupPhase {
	public ELVONEXInputModeSetupPhasePad( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	public override void UpdateMode() {
		ELVONEXPadController pad = (ELVONEXPadController)OwnerController;

		pad.UpdateVirtualCursorPosition();

		// A clicks on the map only where the shown cursor points.
		bool shown = pad.PadCursor && pad.PadCursor.GetActive();

		HandClick( Camera.main.ScreenToWorldPoint( pad.SnappedCursorPosition ),
		           shown && pad.GetButtonDown( ELVONEXPadController.PAD_BUTTON.A ),
		           shown && pad.GetButton( ELVONEXPadController.PAD_BUTTON.A ),
		           shown && pad.GetButtonUp( ELVONEXPadController.PAD_BUTTON.A ) );
	}
}

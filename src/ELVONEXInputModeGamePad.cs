using UnityEngine;

public class ELVONEXInputModeGamePad : ELVONEXInputModeGame {
	public ELVONEXInputModeGamePad( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	public override void UpdateMode() {
		ELVONEXPadController pad = (ELVONEXPadController)OwnerController;

		pad.UpdateVirtualCursorPosition();

		// A holds the own squad under the shown cursor; letting go drops it.
		if ( pad.GetButtonDown( ELVONEXPadController.PAD_BUTTON.A ) && pad.PadCursor && pad.PadCursor.GetActive() ) {
			BeginDrag( Camera.main.ScreenToWorldPoint( pad.SnappedCursorPosition ) );
		}
		else if ( pad.GetButtonUp( ELVONEXPadController.PAD_BUTTON.A ) ) {
			CancelDrag();
		}
	}
}

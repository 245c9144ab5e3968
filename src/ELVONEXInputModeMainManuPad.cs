/*
 * In main menu mode, moves the pad's cursor each frame onto the UI object the event system has
 * selected. The frame is skipped when the cursor, the event system or the selection is missing.
 */
using UnityEngine.EventSystems;

public class ELVONEXInputModeMainManuPad : ELVONEXInputMode {
	public ELVONEXInputModeMainManuPad( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	public override void UpdateMode() {
		ELVONEXPadController pad = (ELVONEXPadController)OwnerController;

		// The menu cursor marks the selected button.
		if ( pad.PadCursor && EventSystem.current && EventSystem.current.currentSelectedGameObject ) {
			pad.PadCursor.transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
		}
	}
}

public class ELVONEXInputModeItemsPad : ELVONEXInputMode {
	public ELVONEXInputModeItemsPad( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	public override void UpdateMode() {
		// An armed item is aimed with the same virtual cursor.
		( (ELVONEXPadController)OwnerController ).UpdateVirtualCursorPosition();
	}
}

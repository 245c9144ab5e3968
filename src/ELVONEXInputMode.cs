public class ELVONEXInputMode {
	public ELVONEXInputController OwnerController;
	internal readonly CYEINPUTMODE Mode;

	public ELVONEXInputMode( CYEINPUTMODE mode, ELVONEXInputController owner ) {
		Mode = mode;
		OwnerController = owner;
	}

	/// <summary>
	/// Called by the owner every frame while this mode is active. The plain mode (NONE) idles.
	/// </summary>
	public virtual void UpdateMode() {
	}
}

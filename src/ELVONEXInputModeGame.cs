using UnityEngine;

public class ELVONEXInputModeGame : ELVONEXInputMode {
	// x = -666 means no squad was taken by this player yet.
	public Vector3 MyLastP1SquadPosition = new Vector3( -666.0f, -666.0f, 0.0f );
	public Vector3 MyLastP2SquadPosition = new Vector3( -666.0f, -666.0f, 0.0f );

	private ELVONEXSquadController DraggedSquad;

	public ELVONEXInputModeGame( CYEINPUTMODE mode, ELVONEXInputController owner ) : base( mode, owner ) {
	}

	/// <summary>
	/// Takes hold of an own squad on the tile at worldPos; it stays selected while dragged.
	/// </summary>
	protected void BeginDrag( Vector3 worldPos ) {
		ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileControllerAt( worldPos );

		if ( !tile ) {
			return;
		}

		foreach ( ELVONEXSquadController squad in tile.SquadsList ) {
			if ( squad && squad.Player == OwnerController.OwningPlayer ) {
				DraggedSquad = squad;
				DraggedSquad.IsSelected = true;
				DraggedSquad.IsDuringControll = true;

				if ( OwnerController.OwningPlayer == ELVONEX_PLAYER.PLAYER2 ) {
					MyLastP2SquadPosition = squad.transform.position;
				}
				else {
					MyLastP1SquadPosition = squad.transform.position;
				}

				return;
			}
		}
	}

	public void CancelDrag() {
		if ( DraggedSquad ) {
			DraggedSquad.IsSelected = false;
			DraggedSquad.IsDuringControll = false;
		}

		DraggedSquad = null;
	}
}

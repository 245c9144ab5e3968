/*
 * Turns one gamepad's Unity Input Manager axes and buttons into menu, dialogue, map and in-game UI
 * actions, and drives an on-screen pad cursor. GetAxis and GetButtonString build input names from
 * the gamepad type, the platform and InputPrefix, and the GetButton helpers read from those names.
 * Each frame Update hands input to the first modal UI that is open and returns early, or else
 * falls through to the world, story map and main menu handlers and to selection navigation, and
 * finally stores this frame's axis values for edge detection on the next frame.
 * UpdateVirtualCursorPosition is called from outside and moves, clamps, jumps and tile-snaps the
 * cursor in screen space using the same shared state. CreateInputModes fills the base class's mode
 * slots.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class ELVONEXPadController : ELVONEXInputController {
	/// <summary>
	/// Fetched lazily from the in-game UI the first time the in-game D-pad item shortcuts run, then
	/// reused.
	/// </summary>
	private ELVONEXItemsController MyItemsController;

	/// <summary>
	/// Screen-space cursor position before tile snapping. Start treats an x of -666 as not yet
	/// placed.
	/// </summary>
	private Vector2 VirtualCursorPosition = new Vector2( -666f, -666f );
	/// <summary>
	/// Stick offset used in the current cursor step: first as raw axes, then as a screen-pixel
	/// delta once converted.
	/// </summary>
	private Vector2 CursorOffset = Vector2.zero;
	/// <summary>
	/// Last snapped screen position that UpdateVirtualCursorPosition copied back into
	/// VirtualCursorPosition, used to notice when snapping moved the cursor.
	/// </summary>
	private Vector2 LastCursorOffset = Vector2.zero;
	/// <summary>
	/// Ramp factor for continuous stick movement, clamped to 0..1. It is reset to 0 inside the dead
	/// zone so the next push counts as a fresh tap.
	/// </summary>
	private float TimeOfMove;
	/// <summary>
	/// Stick magnitude from the previous cursor step. A value of 0 means the stick was at rest, and
	/// the next push jumps the cursor by a fixed step.
	/// </summary>
	private float PrevMagnitude;

	/// <summary>
	/// Axis values from the previous Update, compared with the current ones to fire navigation and
	/// shortcuts once per press rather than every frame.
	/// </summary>
	private float PrevDPadXAxis;
	private float PrevDPadYAxis;
	private float PrevLSPadXAxis;
	private float PrevLSPadYAxis;
	/// <summary>
	/// True only on the frame the D-pad Y value crosses from zero or below to above zero;
	/// IsDPadDown is the mirror case. Other scripts can read both.
	/// </summary>
	[HideInInspector] public bool IsDPadUp;
	[HideInInspector] public bool IsDPadDown;

	/// <summary>
	/// Set for one frame whenever the hold timer passes RepeatButtonHoldTime, so a held stick keeps
	/// stepping the UI selection.
	/// </summary>
	private bool DoRepeatButton;
	private float RepeatButtonHoldTimer;
	/// <summary>
	/// Repeat interval in unscaled seconds. Because the timer restarts at -0.25, the first repeat
	/// comes after about 0.4 s of holding and later repeats come every 0.15 s.
	/// </summary>
	private float RepeatButtonHoldTime = 0.15f;

	/// <summary>
	/// Whether each trigger was past the 0.2 threshold last frame. IsLTPressed and IsRTPressed are
	/// true only on the frame it is first crossed.
	/// </summary>
	private bool WasDownAxisLT;
	private bool WasDownAxisRT;
	[HideInInspector] public bool IsLTPressed;
	[HideInInspector] public bool IsRTPressed;


	public int PadID;
	/// <summary>
	/// Prepended to every axis and button name, so "P1_" with "A" reads the input named "P1_A".
	/// </summary>
	public string InputPrefix = "P1_";
	/// <summary>
	/// Assigned by UpdatePadCursor from whichever UI singleton exists. Update dereferences it
	/// without a null check.
	/// </summary>
	public GameObject PadCursor;
	public Animator PadCursorAnimator;

	/// <summary>
	/// Tile-snapped screen position where the pad cursor was last placed.
	/// </summary>
	[HideInInspector] public Vector2 SnappedCursorPosition;

	/// <summary>
	/// Stays false until the cursor has been placed for the first time or the player has moved or
	/// pressed a jump input. Until then the cursor is not positioned or snapped.
	/// </summary>
	[HideInInspector] public bool WasFirstPadMove;
	/// <summary>
	/// Makes sure the story-map cursor is switched on automatically only once.
	/// </summary>
	private bool WasFirstCursorActivate;


	/// <summary>
	/// True until the end of the first Update. OnEnable uses it to fetch the cursor only once, and
	/// Update calls OnEnable on that frame.
	/// </summary>
	private bool IsFirstUpdate = true;
	/// <summary>
	/// macOS Xbox trigger latches. Until a trigger reports something other than 0 or 0.5, its value
	/// is forced to 0.
	/// </summary>
	private bool WasLTOnMacIni;
	private bool WasRTOnMacIni;
	
	/// <summary>
	/// Chooses which axis and button name table GetAxis and GetButtonString use. AMAZON_TV has no
	/// button table, so every button query returns false for it.
	/// </summary>
	public enum EGamepadType {
		GENERIC,
		XBOX360,
		AMAZON_TV
	};

	[HideInInspector] public EGamepadType GamepadType;

	/// <summary>
	/// Logical axes. For some pad types they are read from differently named inputs, or built from
	/// button pairs.
	/// </summary>
	public enum PAD_AXIS {
		LS_X_AXIS,
		LS_Y_AXIS,
		RS_X_AXIS,
		RS_Y_AXIS,
		D_X_AXIS,
		D_Y_AXIS,
		LT,
		RT,
		TRIGGERS
	};

	/// <summary>
	/// Logical buttons. B11 to B19 map to numbered input names on the Xbox and generic tables.
	/// </summary>
	public enum PAD_BUTTON {
		A,
		B,
		X,
		Y,
		LB,
		RB,
		BACK,
		START,
		LS,
		RS,
		SELECT,
		B11,
		B12,
		B13,
		B14,
		B15,
		B16,
		B17,
		B18,
		B19
	};

	/// <summary>
	/// Places the virtual cursor at the stored squad position for this player if the GAME input
	/// mode has one. Otherwise, if it is still unset, it goes to screen centre (for example 960,540
	/// on a 1920x1080 screen), unless a story map exists and is not yet initialized. In that case
	/// it stays unset, and UpdateVirtualCursorPosition later moves it onto the current squad.
	/// </summary>
	private void Start() {
		ELVONEXInputModeGame gameMode = GetInputMode( CYEINPUTMODE.GAME ) as ELVONEXInputModeGame;

		if ( gameMode != null &&
		     ( ( Player == ELVONEX_PLAYER.PLAYER2 && gameMode.MyLastP2SquadPosition.x != -666.0f ) ||
		       ( Player != ELVONEX_PLAYER.PLAYER2 && gameMode.MyLastP1SquadPosition.x != -666.0f ) ) ) {
			// The player 1 position is converted first and replaced for player 2, so only the
			// matching player's position is used.
			Vector3 lastSquadPos = Camera.main.WorldToScreenPoint( gameMode.MyLastP1SquadPosition );

			if ( Player == ELVONEX_PLAYER.PLAYER2 ) {
				lastSquadPos = Camera.main.WorldToScreenPoint( gameMode.MyLastP2SquadPosition );
			}

			VirtualCursorPosition.x = lastSquadPos.x;
			VirtualCursorPosition.y = lastSquadPos.y;

			Debug.LogError( VirtualCursorPosition.x );
		}
		else if ( VirtualCursorPosition.x == -666.0f ) {
			if ( ELVONEXWorldController.Get() == null ||
			     ELVONEXWorldController.Get().StoryMapController == null ||
			     ELVONEXWorldController.Get().StoryMapController.IsInitialized() ) {
				// Centring is skipped while a story map is still initializing, because the squad
				// it would start on is not available yet.
				VirtualCursorPosition = new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, 0.0f );
			}
		}

		// Keeps the snapped copy equal to the starting position until the first snap overwrites
		// it.
		SnappedCursorPosition = VirtualCursorPosition;

		base.Start();
	}

	/// <summary>
	/// Sets both the raw and the snapped position, so the next cursor step starts from exactly this
	/// point.
	/// </summary>
	public void SetVirtualCursorPosition( Vector3 newPos ) {
		VirtualCursorPosition = SnappedCursorPosition = newPos;
	}

	/// <summary>
	/// On the first enable it looks up the cursor object. It then shows the cursor except on a
	/// story map, where UpdateVirtualCursorPosition switches it on after the first pad move.
	/// Finally it syncs SnappedCursorPosition with where the cursor currently is.
	/// </summary>
	private void OnEnable() {
		if ( IsFirstUpdate ) {
			UpdatePadCursor();
		}

		if ( PadCursor != null && ELVONEXWorldController.Get() != null ) {
			if ( !PadCursor.GetActive() && ELVONEXWorldController.Get().StoryMapController == null ) {
				PadCursor.SetActive( true );
			}

			SnappedCursorPosition = PadCursor.transform.position;
		}
	}

	/// <summary>
	/// Update may have switched navigation events off for the setup phase, so they are turned back
	/// on here and the cursor is hidden.
	/// </summary>
	private void OnDisable() {
		if ( EventSystem.current ) {
			EventSystem.current.sendNavigationEvents = true;
		}

		if ( PadCursor != null && PadCursor.GetActive() ) {
			PadCursor.SetActive( false );
		}
	}

	/// <summary>
	/// The cursor object comes from the story map UI, from the in-game UI (one per player), or from
	/// the main menu UI, in that order. PadCursor keeps its old value if none of these exist.
	/// </summary>
	private void UpdatePadCursor() {
		if ( ELVONEXWorldController.Get() != null ) {
			if ( ELVONEXWorldController.IsStoryMap ) {
				PadCursor = ELVONEXStoryMapUI.Get().PadCursor;
			}
			else if ( Player == ELVONEX_PLAYER.PLAYER2 ) {
				PadCursor = ELVONEXIngameUI.Get().P2PadCursor;
			}
			else {
				PadCursor = ELVONEXIngameUI.Get().P1PadCursor;
			}
		}
		else if ( ELVONEXMainMenuUI.Get() != null ) {
			PadCursor = ELVONEXMainMenuUI.Get().PadCursor;
		}

		if ( PadCursor != null ) {
			PadCursorAnimator = PadCursor.GetComponent<Animator>();
		}
	}

	/// <summary>
	/// Resolves the logical axis to an input name for the current pad type and platform, then reads
	/// Input.GetAxis with InputPrefix applied. The AMAZON_TV and GENERIC tables read several
	/// logical axes from differently named inputs, and AMAZON_TV flips the sign of D_Y_AXIS. An
	/// unresolved name logs the axis and returns 0.
	/// </summary>
	public float GetAxis( PAD_AXIS axis ) {
		string axisName = string.Empty;
		float flip = 1.0f;

		if ( GamepadType == EGamepadType.AMAZON_TV ) {
			switch ( axis ) {
				case PAD_AXIS.LS_X_AXIS:
					axisName = "LS X Axis";
					break;

				case PAD_AXIS.LS_Y_AXIS:
					axisName = "LS Y Axis";
					break;

				case PAD_AXIS.RS_X_AXIS:
					axisName = "Triggers";
					break;

				case PAD_AXIS.RS_Y_AXIS:
					axisName = "RS X Axis";
					break;

				case PAD_AXIS.D_X_AXIS:
					axisName = "RS Y Axis";
					break;

				case PAD_AXIS.D_Y_AXIS:
					axisName = "D-Pad X Axis";
					flip = -1.0f;
					break;
					
				case PAD_AXIS.LT:
					axisName = "LT";
					break;

				case PAD_AXIS.RT:
					axisName = "RT";
					break;
					
				case PAD_AXIS.TRIGGERS:
					axisName = "Triggers";
					break;
			}
		}
		else if ( GamepadType == EGamepadType.XBOX360 ) {
			// On macOS the Xbox triggers and D-pad do not use the named axes. They are rebuilt
			// below from other axes and from button pairs, and the method returns early.
			if ( Application.platform == RuntimePlatform.OSXEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer ) {
				switch ( axis ) {
					case PAD_AXIS.LS_X_AXIS:
						axisName = "LS X Axis";
						break;
						
					case PAD_AXIS.LS_Y_AXIS:
						axisName = "LS Y Axis";
						break;
						
					case PAD_AXIS.RS_X_AXIS:
						axisName = "Triggers";
						break;
						
					case PAD_AXIS.RS_Y_AXIS:
						axisName = "RS X Axis";
						break;

					case PAD_AXIS.LT: {
						// Raw trigger range -1..1 is mapped to 0..1. For example, -1 gives 0, 0
						// gives 0.5 and 1 gives 1. A reading of exactly 0 or 0.5 returns 0 until
						// the first other reading sets the latch.
						float vLT = Input.GetAxis( InputPrefix + "RS Y Axis" );

						if ( vLT == 0.0f || vLT == 0.5f ) {
							if ( !WasLTOnMacIni ) {
								return 0.0f;
							}
						}

						WasLTOnMacIni = true;
						
						vLT = ( vLT + 1.0f ) / 2.0f;
						return vLT;
					}
					
					case PAD_AXIS.RT: {
						float vRT = Input.GetAxis( InputPrefix + "D-Pad X Axis" );

						if ( vRT == 0.0f || vRT == 0.5f ) {
							if ( !WasRTOnMacIni ) {
								return 0.0f;
							}
						}

						WasRTOnMacIni = true;
						
						vRT = ( vRT + 1.0f ) / 2.0f;
						return vRT;
					}

					// D-pad X is built from two buttons: Start alone gives -1, LS alone gives +1,
					// and both together or neither gives 0.
					case PAD_AXIS.D_X_AXIS: {
						bool buttonStart = Input.GetButton( InputPrefix + "Start" );
						bool buttonLS = Input.GetButton( InputPrefix + "LS" );

						if ( buttonStart && buttonLS ) {
							return 0.0f;
						}
						else if ( buttonStart ) {
							return -1.0f;
						}
						else if ( buttonLS ) {
							return 1.0f;
						}

						return 0.0f;
					}

					// D-pad Y: RB alone gives +1, Back alone gives -1, and both together or
					// neither gives 0.
					case PAD_AXIS.D_Y_AXIS: {
						bool buttonRB = Input.GetButton( InputPrefix + "RB" );
						bool buttonBack = Input.GetButton( InputPrefix + "Back" );
						
						if ( buttonRB && buttonBack ) {
							return 0.0f;
						}
						else if ( buttonRB ) {
							return 1.0f;
						}
						else if ( buttonBack ) {
							return -1.0f;
						}

						return 0.0f;
					}
						
					// The combined trigger axis always reads 0 on macOS Xbox.
					case PAD_AXIS.TRIGGERS:
						return 0.0f;
				}
			}
			else {
				// On non-macOS Xbox each logical axis reads the input of the same name.
				switch ( axis ) {
					case PAD_AXIS.LS_X_AXIS:
						axisName = "LS X Axis";
						break;
						
					case PAD_AXIS.LS_Y_AXIS:
						axisName = "LS Y Axis";
						break;
						
					case PAD_AXIS.RS_X_AXIS:
						axisName = "RS X Axis";
						break;
						
					case PAD_AXIS.RS_Y_AXIS:
						axisName = "RS Y Axis";
						break;
						
					case PAD_AXIS.D_X_AXIS:
						axisName = "D-Pad X Axis";
						break;
						
					case PAD_AXIS.D_Y_AXIS:
						axisName = "D-Pad Y Axis";
						break;
						
					case PAD_AXIS.LT:
						axisName = "LT";
						break;
						
					case PAD_AXIS.RT:
						axisName = "RT";
						break;
						
					case PAD_AXIS.TRIGGERS:
						axisName = "Triggers";
						break;
				}
			}
		}
		else if ( GamepadType == EGamepadType.GENERIC ) {
			// The GENERIC table, like AMAZON_TV, reads logical axes from inputs with other names.
			// LT and RT here come from the "LS" and "RS" inputs.
			switch ( axis ) {
				case PAD_AXIS.LS_X_AXIS:
					axisName = "LS X Axis";
					break;
					
				case PAD_AXIS.LS_Y_AXIS:
					axisName = "LS Y Axis";
					break;
					
				case PAD_AXIS.RS_X_AXIS:
					axisName = "Triggers";
					break;
					
				case PAD_AXIS.RS_Y_AXIS:
					axisName = "RS X Axis";
					break;
					
				case PAD_AXIS.D_X_AXIS:
					axisName = "RS Y Axis";
					break;
					
				case PAD_AXIS.D_Y_AXIS:
					axisName = "D-Pad X Axis";
					break;
					
				case PAD_AXIS.LT:
					axisName = "LS";
					break;
					
				case PAD_AXIS.RT:
					axisName = "RS";
					break;
					
				case PAD_AXIS.TRIGGERS:
					axisName = "D-Pad Y Axis";
					break;
			}
		}

		// Only reached for a value that no table case covers, since every case above assigns a
		// name or returns.
		if ( axisName.Length <= 0 ) {
			Debug.LogError( axis );
			return 0.0f;
		}

		return Input.GetAxis( InputPrefix + axisName ) * flip;
	}

	/// <summary>
	/// Returns the input name for a logical button, or an empty string when the pad type has no
	/// table (AMAZON_TV). The macOS Xbox table maps most buttons to numbered inputs, and the
	/// GENERIC table maps several buttons to other names.
	/// </summary>
	public string GetButtonString( PAD_BUTTON button ) {
		string buttonName = string.Empty;

		if ( GamepadType == EGamepadType.XBOX360 ) {
			if ( Application.platform == RuntimePlatform.OSXEditor ||
			     Application.platform == RuntimePlatform.OSXPlayer ) {
				switch ( button ) {
					case PAD_BUTTON.A:
						buttonName = "16";
						break;
						
					case PAD_BUTTON.B:
						buttonName = "17";
						break;
						
					case PAD_BUTTON.X:
						buttonName = "18";
						break;
						
					case PAD_BUTTON.Y:
						buttonName = "19";
						break;
						
					case PAD_BUTTON.LB:
						buttonName = "13";
						break;
						
					case PAD_BUTTON.RB:
						buttonName = "14";
						break;
						
					case PAD_BUTTON.BACK:
						buttonName = "Select";
						break;

					case PAD_BUTTON.START:
						buttonName = "RS";
						break;
						
					case PAD_BUTTON.LS:
						buttonName = "11";
						break;
						
					case PAD_BUTTON.RS:
						buttonName = "12";
						break;
						
					case PAD_BUTTON.SELECT:
						buttonName = "Select";
						break;
						
					case PAD_BUTTON.B11:
						buttonName = "11";
						break;
						
					case PAD_BUTTON.B12:
						buttonName = "12";
						break;
						
					case PAD_BUTTON.B13:
						buttonName = "13";
						break;
						
					case PAD_BUTTON.B14:
						buttonName = "14";
						break;
						
					case PAD_BUTTON.B15:
						buttonName = "15";
						break;
						
					case PAD_BUTTON.B16:
						buttonName = "16";
						break;
						
					case PAD_BUTTON.B17:
						buttonName = "17";
						break;
						
					case PAD_BUTTON.B18:
						buttonName = "18";
						break;
						
					case PAD_BUTTON.B19:
						buttonName = "19";
						break;
				}
			}
			else {
				switch ( button ) {
					case PAD_BUTTON.A:
						buttonName = "A";
						break;
						
					case PAD_BUTTON.B:
						buttonName = "B";
						break;
						
					case PAD_BUTTON.X:
						buttonName = "X";
						break;
						
					case PAD_BUTTON.Y:
						buttonName = "Y";
						break;
						
					case PAD_BUTTON.LB:
						buttonName = "LB";
						break;
						
					case PAD_BUTTON.RB:
						buttonName = "RB";
						break;
						
					case PAD_BUTTON.BACK:
						buttonName = "Back";
						break;
						
					case PAD_BUTTON.START:
						buttonName = "Start";
						break;
						
					case PAD_BUTTON.LS:
						buttonName = "LS";
						break;
						
					case PAD_BUTTON.RS:
						buttonName = "RS";
						break;
						
					case PAD_BUTTON.SELECT:
						buttonName = "Select";
						break;
						
					case PAD_BUTTON.B11:
						buttonName = "11";
						break;
						
					case PAD_BUTTON.B12:
						buttonName = "12";
						break;
						
					case PAD_BUTTON.B13:
						buttonName = "13";
						break;
						
					case PAD_BUTTON.B14:
						buttonName = "14";
						break;
						
					case PAD_BUTTON.B15:
						buttonName = "15";
						break;
						
					case PAD_BUTTON.B16:
						buttonName = "16";
						break;
						
					case PAD_BUTTON.B17:
						buttonName = "17";
						break;
						
					case PAD_BUTTON.B18:
						buttonName = "18";
						break;
						
					case PAD_BUTTON.B19:
						buttonName = "19";
						break;
				}
			}
		}
		else if ( GamepadType == EGamepadType.GENERIC ) {
			switch ( button ) {
				case PAD_BUTTON.A:
					buttonName = "A";
					break;

				case PAD_BUTTON.B:
					buttonName = "B";
					break;

				case PAD_BUTTON.X:
					buttonName = "Y";
					break;

				case PAD_BUTTON.Y:
					buttonName = "LB";
					break;

				case PAD_BUTTON.LB:
					buttonName = "Back";
					break;

				case PAD_BUTTON.RB:
					buttonName = "Start";
					break;

				case PAD_BUTTON.BACK:
					buttonName = "Select";
					break;

				case PAD_BUTTON.START:
					buttonName = "11";
					break;

				case PAD_BUTTON.LS:
					buttonName = "13";
					break;

				case PAD_BUTTON.RS:
					buttonName = "14";
					break;

				case PAD_BUTTON.SELECT:
					buttonName = "Select";
					break;

				case PAD_BUTTON.B11:
					buttonName = "11";
					break;

				case PAD_BUTTON.B12:
					buttonName = "12";
					break;

				case PAD_BUTTON.B13:
					buttonName = "13";
					break;

				case PAD_BUTTON.B14:
					buttonName = "14";
					break;

				case PAD_BUTTON.B15:
					buttonName = "15";
					break;

				case PAD_BUTTON.B16:
					buttonName = "16";
					break;

				case PAD_BUTTON.B17:
					buttonName = "17";
					break;

				case PAD_BUTTON.B18:
					buttonName = "18";
					break;

				case PAD_BUTTON.B19:
					buttonName = "19";
					break;
			}
		}

		return buttonName;
	}

	/// <summary>
	/// An empty name means the pad type has no binding, so the button reads as not held. The Down
	/// and Up variants below follow the same rule.
	/// </summary>
	public bool GetButton( PAD_BUTTON button ) {
		string buttonName = GetButtonString( button );

		if ( buttonName.Length > 0 ) {
			return Input.GetButton( InputPrefix + buttonName );
		}
		
		return false;
	}

	public bool GetButtonDown( PAD_BUTTON button ) {
		string buttonName = GetButtonString( button );

		if ( buttonName.Length > 0 ) {
			return Input.GetButtonDown( InputPrefix + buttonName );
		}
		
		return false;
	}

	public bool GetButtonUp( PAD_BUTTON button ) {
		string buttonName = GetButtonString( button );

		if ( buttonName.Length > 0 ) {
			return Input.GetButtonUp( InputPrefix + buttonName );
		}
		
		return false;
	}

	/// <summary>
	/// Per-frame input dispatch. It hides the cursor when appropriate, handles edge-triggered
	/// triggers and D-pad, then gives input to the first active modal (loading fade, UI locker,
	/// message box, premium summary, hint box, dialogue), which returns early. Otherwise it runs
	/// the in-game, story map and main menu handlers, then either selection navigation or in-game
	/// item shortcuts, and ends by storing axis history and advancing the repeat timer.
	/// </summary>
	private void Update() {
		// The first frame runs the enable logic so the cursor reference exists before it is used
		// below.
		if ( IsFirstUpdate ) {
			OnEnable();
		}
		
		// The cursor is hidden while time is stopped, after the game has finished, or while a
		// visible mouse cursor is present.
		if ( Time.timeScale <= 0.0f ||
		     ( ELVONEXWorldController.Get() != null && ELVONEXWorldController.Get().FinishedGame ) || ( Input.mousePresent && Cursor.visible ) ) {
			if ( PadCursor.GetActive() ) {
				PadCursor.SetActive( false );
			}
		}

		if ( ELVONEXStoryMapUI.Get() != null && ELVONEXStoryMapUI.Get().IsBattlePanelActive() ) {
			PadCursor.SetActive( false );
		}

		// A clicks the selected button directly, but only when the button is enabled, interactable
		// and active in the hierarchy.
		if ( EventSystem.current && EventSystem.current.currentSelectedGameObject && GetButtonDown( PAD_BUTTON.A ) ) {
			Button button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();

			if ( button && button.enabled && button.interactable && button.gameObject.activeInHierarchy ) {
				Debug.Log( "button.onClick.Invoke() " + button + ( button.transform.parent ? button.transform.parent.name : string.Empty ) );
				button.onClick.Invoke();
			}
		}

		// Refreshed every frame, so this player's in-game cursor hide timer never drops below 2
		// seconds while this controller runs.
		if ( ELVONEXIngameUI.Get() != null ) {
			if ( Player == ELVONEX_PLAYER.PLAYER2 ) {
				ELVONEXIngameUI.Get().TimeToHideP2PadCursor = 2.0f;
			}
			else {
				ELVONEXIngameUI.Get().TimeToHideP1PadCursor = 2.0f;
			}
		}

		// The triggers are treated as pressed above 0.2. For example, values 0.1 then 0.3 on the
		// next frame give IsLTPressed true on that frame only.
		bool isDownLT = GetAxis( PAD_AXIS.LT ) > 0.2f;
		bool isDownRT = GetAxis( PAD_AXIS.RT ) > 0.2f;
		IsLTPressed = isDownLT && !WasDownAxisLT;
		IsRTPressed = isDownRT && !WasDownAxisRT;
		WasDownAxisLT = isDownLT;
		WasDownAxisRT = isDownRT;
		
		float axisLSX = GetAxis( PAD_AXIS.LS_X_AXIS );
		// Both stick Y axes are negated before use. The D-pad Y axis is not.
		float axisLSY = -GetAxis( PAD_AXIS.LS_Y_AXIS );

		float axisRSX = GetAxis( PAD_AXIS.RS_X_AXIS );
		float axisRSY = -GetAxis( PAD_AXIS.RS_Y_AXIS );

		float axisDPadX = GetAxis( PAD_AXIS.D_X_AXIS );
		float axisDPadY = GetAxis( PAD_AXIS.D_Y_AXIS );
		// Uses PrevDPadYAxis from the last completed frame. Frames that return early below do not
		// update it.
		IsDPadUp = ( PrevDPadYAxis <= 0.0f && axisDPadY > 0.0f );
		IsDPadDown = ( PrevDPadYAxis >= 0.0f && axisDPadY < 0.0f );
		
		// During a loading fade the selection is cleared and nothing else runs. The axis history
		// and repeat timer are not advanced on this frame.
		if ( ELVONEXLoadingScreenUI.Get() != null && ELVONEXLoadingScreenUI.Get().IsFading() ) {
			EventSystem.current.SetSelectedGameObject( null );
			return;
		}

		// While a UI locker is up, only B is handled (once the locker is initialized), and every
		// later handler is skipped.
		ELVONEXGenericUILocker locker = ELVONEXGenericUILocker.GetCurrentUILocker();

		if ( locker != null ) {
			EventSystem.current.SetSelectedGameObject( null );

			if ( locker.IsInitialized() ) {
				if ( GetButtonDown( PAD_BUTTON.B ) ) {
					locker.OnClick();
				}
			}

			return;
		}

		// In a message box, B picks No when No is shown, A picks Yes, and Y picks the custom
		// button. The first match wins, and it is clicked only if interactable and active. The box
		// always ends this frame's handling.
		ELVONEXGenericMessageBox msgBox = ELVONEXGenericMessageBox.GetCurrentMessageBox();
		
		if ( msgBox != null ) {
			EventSystem.current.SetSelectedGameObject( null );
			
			if ( msgBox.IsInitialized() ) {
				bool done = false;
				bool positiveB = false;
				Selectable selectable = null;
				
				// positiveB is set here but is not read anywhere below in this method.
				if ( msgBox.NoButton && msgBox.NoButton.gameObject.GetActive() ) {
					positiveB = true;
					
					if ( GetButtonDown( PAD_BUTTON.B ) ) {
						selectable = msgBox.NoButton;
						done = true;
					}
				}

				if ( !done && GetButtonDown( PAD_BUTTON.A ) && msgBox.YesButton && msgBox.YesButton.gameObject.GetActive() ) {
					selectable = msgBox.YesButton;
					done = true;
				}

				if ( !done && GetButtonDown( PAD_BUTTON.Y ) && msgBox.CustomButton && msgBox.CustomButton.gameObject.GetActive() ) {
					selectable = msgBox.CustomButton;
					done = true;
				}

				if ( selectable != null && selectable.interactable && selectable.gameObject.GetActive() ) {
					EventSystem.current.SetSelectedGameObject( selectable.gameObject );

					Button button = selectable.GetComponent<Button>();

					if ( button ) {
						Debug.Log( "sel.onClick.Invoke() " + button + ( button.transform.parent ? button.transform.parent.name : string.Empty ) );
						button.onClick.Invoke();
					}
				}
			}

			return;
		}

		// The premium summary maps B, X, Y, RB and LB to its buttons. Only the first matching
		// press in that order is handled, and the frame ends there.
		ELVONEXPremiumSummaryMessage premMsg = ELVONEXPremiumSummaryMessage.Get();
		
		if ( premMsg != null && premMsg.gameObject.GetActive() ) {
			EventSystem.current.SetSelectedGameObject( null );
			
			if ( GetButtonDown( PAD_BUTTON.B ) && premMsg.NoButton && premMsg.NoButton.gameObject.activeInHierarchy ) {
				premMsg.NoButton.onClick.Invoke();
			}
			else if ( GetButtonDown( PAD_BUTTON.X ) && premMsg.RestoreButton && premMsg.RestoreButton.gameObject.activeInHierarchy ) {
				premMsg.RestoreButton.onClick.Invoke();
			}
			else if ( GetButtonDown( PAD_BUTTON.Y ) && premMsg.BuyButton && premMsg.BuyButton.gameObject.activeInHierarchy ) {
				premMsg.BuyButton.onClick.Invoke();
			}
			else if ( GetButtonDown( PAD_BUTTON.RB ) && premMsg.NextPageButton && premMsg.NextPageButton.gameObject.activeInHierarchy ) {
				premMsg.NextPageButton.onClick.Invoke();
			}
			else if ( GetButtonDown( PAD_BUTTON.LB ) ) {
				premMsg.ShowPrevPage();
			}
			
			return;
		}

		// The hint box is closed by Back, Start, Escape or Menu. Unlike the other modals, it does
		// not block later handling when none of these is pressed.
		ELVONEXHintBox hintBox = ELVONEXHintBox.GetCurrentHintBox();
		
		if ( hintBox != null && hintBox.IGetItButton && hintBox.IGetItButton.gameObject.GetActive() && hintBox.IsHintBoxActive() ) {
			if ( GetButtonDown( PAD_BUTTON.BACK ) ||
			     Input.GetKeyDown( KeyCode.Escape ) ||
			     Input.GetKeyDown( KeyCode.Menu ) ||
			     GetButtonDown( PAD_BUTTON.START ) ) {
				EventSystem.current.SetSelectedGameObject( null );
				hintBox.IGetItButton.onClick.Invoke();
				return;
			}
		}

		// In dialogue, X buys and B closes when those buttons are shown. If the acknowledge button
		// is shown, Y confirms. Otherwise A advances the panel and B skips, or finishes the text
		// when there is no skip button.
		if ( ELVONEXDialogueUI.Get() != null && ELVONEXDialogueUI.Get().IsDialoguePanelActive() ) {
			EventSystem.current.SetSelectedGameObject( null );
			
			if ( GetButtonDown( PAD_BUTTON.X ) &&
			     ELVONEXDialogueUI.Get().BuyButton && ELVONEXDialogueUI.Get().BuyButton.gameObject.activeInHierarchy ) {
				ELVONEXDialogueUI.Get().BuyButton.onClick.Invoke();
			}
			else if ( GetButtonDown( PAD_BUTTON.B ) &&
			          ELVONEXDialogueUI.Get().CloseButton && ELVONEXDialogueUI.Get().CloseButton.gameObject.activeInHierarchy ) {
				ELVONEXDialogueUI.Get().CloseButton.onClick.Invoke();
			}
			else if ( ELVONEXDialogueUI.Get().IUnderstandButton.gameObject.activeInHierarchy ) {
				if ( GetButtonDown( PAD_BUTTON.Y ) ) {
					ELVONEXDialogueUI.Get().OnIUnderstandClick();
				}
			}
			else {
				if ( GetButtonDown( PAD_BUTTON.A ) ) {
					ELVONEXDialogueUI.Get().OnPanelClick();
				}
				
				if ( GetButtonDown( PAD_BUTTON.B ) ) {
					if ( ELVONEXDialogueUI.Get().SkipButton && ELVONEXDialogueUI.Get().SkipButton.gameObject.activeInHierarchy ) {
						ELVONEXDialogueUI.Get().SkipButton.onClick.Invoke();
					}
					else {
						ELVONEXDialogueUI.Get().FinishWriting();
					}
				}
			}
			
			return;
		}

		// In-game handling. B closes splash screens or the pause panel, Back or Escape clicks
		// Exit, and Start or Menu toggles pause. These three branches are exclusive, so only one
		// runs per frame.
		if ( ELVONEXWorldController.Get() != null ) {
			if ( ELVONEXIngameUI.Get() != null ) {
				if ( GetButtonDown( PAD_BUTTON.B ) ) {
					if ( ELVONEXIngameUI.Get().IsPrepareSplashPanelActive() ) {
						ELVONEXIngameUI.Get().OnPrepareSplashButtonThingyClick();
					}
					else if ( ELVONEXIngameUI.Get().IsSuccessSplashActive() || ELVONEXIngameUI.Get().IsFailureSplashPanelActive() ) {
						ELVONEXIngameUI.Get().OnCloseSplashButtonClick();
					}
					else if ( ELVONEXIngameUI.Get().IsPausePanelActive() ) {
						if ( !ELVONEXWorldController.Get().FinishedGame ) {
							ELVONEXIngameUI.Get().SetPausePanelActive( false );
							ELVONEXIngameUI.Get().OnIngameMenuHide();
							ELVONEXIngameUI.Get().SetGamePanelActive( true );
						}
					}
				}
				else if ( GetButtonDown( PAD_BUTTON.BACK ) ||
				          Input.GetKeyDown( KeyCode.Escape ) ) {
					// Exit is ignored while the prepare splash is shown or after the game has
					// finished.
					if ( !ELVONEXWorldController.Get().FinishedGame &&
					     !ELVONEXIngameUI.Get().IsPrepareSplashPanelActive() &&
					     ELVONEXIngameUI.Get().ExitButton.activeInHierarchy ) {
						Button button = ELVONEXIngameUI.Get().ExitButton.GetComponent<Button>();
						
						if ( button != null ) {
							button.onClick.Invoke();
						}
					}
				}
				else if ( GetButtonDown( PAD_BUTTON.START ) || Input.GetKeyDown( KeyCode.Menu ) ) {
					if ( !ELVONEXWorldController.Get().FinishedGame &&
					     !ELVONEXIngameUI.Get().IsPrepareSplashPanelActive() ) {
						// Without a network army controller Start pauses or resumes. With one,
						// Start clicks Exit instead.
						if ( ELVONEXNetArmyController.Get() == null ) {
							if ( ELVONEXIngameUI.Get().PauseButton.activeInHierarchy ) {
								Button button = ELVONEXIngameUI.Get().PauseButton.GetComponent<Button>();
				
								if ( button != null ) {
									button.onClick.Invoke();
								}
							}
							else if ( ELVONEXIngameUI.Get().IsPausePanelActive() ) {
								ELVONEXIngameUI.Get().SetPausePanelActive( false );
								ELVONEXIngameUI.Get().OnIngameMenuHide();
								ELVONEXIngameUI.Get().SetGamePanelActive( true );
							}
						}
						else if ( ELVONEXIngameUI.Get().ExitButton.activeInHierarchy ) {
							Button button = ELVONEXIngameUI.Get().ExitButton.GetComponent<Button>();
							
							if ( button != null ) {
								button.onClick.Invoke();
							}
						}
					}
				}
			}
			else if ( ELVONEXWorldController.Get() != null &&
			          ELVONEXWorldController.Get().StoryMapController != null &&
			          ELVONEXStoryMapUI.Get() != null ) {
				// On the story map, an open UI-locking object swallows input. Start, Menu or B
				// deactivate it, and the frame ends.
				GameObject uiLockObj = ELVONEXStoryMapUI.Get().GetUILockingObject();

				if ( uiLockObj != null ) {
					if ( GetButtonDown( PAD_BUTTON.START ) ||
					     Input.GetKeyDown( KeyCode.Menu ) ||
					     GetButtonDown( PAD_BUTTON.B ) ) {
						uiLockObj.SetActive( false );
					}

					return;
				}

				// Start, Menu or B step from the epilogue to the credits, then close the credits.
				// Input ends here while either screen is shown.
				if ( ( ELVONEXStoryMapUI.Get().EpilogueScreen != null && ELVONEXStoryMapUI.Get().EpilogueScreen.gameObject.GetActive() ) ||
				     ( ELVONEXStoryMapUI.Get().CredtitsScreen != null && ELVONEXStoryMapUI.Get().CredtitsScreen.gameObject.GetActive() ) ) {
					if ( GetButtonDown( PAD_BUTTON.START ) ||
					     Input.GetKeyDown( KeyCode.Menu ) ||
					     GetButtonDown( PAD_BUTTON.B ) ) {
						if ( ELVONEXStoryMapUI.Get().EpilogueScreen != null && ELVONEXStoryMapUI.Get().EpilogueScreen.gameObject.GetActive() ) {
							ELVONEXStoryMapUI.Get().EpilogueScreen.SetActive( false );

							if ( ELVONEXStoryMapUI.Get().CredtitsScreen != null ) {
								ELVONEXStoryMapUI.Get().CredtitsScreen.SetActive( true );
							}
						}
						else if ( ELVONEXStoryMapUI.Get().CredtitsScreen != null && ELVONEXStoryMapUI.Get().CredtitsScreen.gameObject.GetActive() ) {
							ELVONEXStoryMapUI.Get().CredtitsScreen.SetActive( false );
						}
					}

					return;
				}

				// Start or Menu toggles between the game panel and the pause panel. Pausing
				// requires the game panel to be showing.
				if ( GetButtonDown( PAD_BUTTON.START ) || Input.GetKeyDown( KeyCode.Menu ) ) {
					if ( !ELVONEXStoryMapUI.Get().IsPausePanelActive() ) {
						if ( ELVONEXStoryMapUI.Get().IsGamePanelActive() ) {
							ELVONEXStoryMapUI.Get().SetPausePanelActive( true );
							ELVONEXStoryMapUI.Get().OnInStoryMapMenuShow();
							ELVONEXStoryMapUI.Get().SetGamePanelActive( false );
						}
					}
					else {
						ELVONEXStoryMapUI.Get().SetGamePanelActive( true );
						ELVONEXStoryMapUI.Get().OnInStoryMapMenuHide();
						ELVONEXStoryMapUI.Get().SetPausePanelActive( false );
					}
				}
				else if ( GetButtonDown( PAD_BUTTON.X ) ) {
					// X buys in the shop, but only when the buy button is active and interactable.
					if ( ELVONEXStoryMapUI.Get().IsShopPanelActive() &&
					     ELVONEXShopUI.Get() != null &&
					     ELVONEXShopUI.Get().BuyingPanelBuyButton &&
					     ELVONEXShopUI.Get().BuyingPanelBuyButton.gameObject.activeInHierarchy &&
					     ELVONEXShopUI.Get().BuyingPanelBuyButton.interactable ) {
						Button button = ELVONEXShopUI.Get().BuyingPanelBuyButton.GetComponent<Button>();
						
						if ( button != null ) {
							button.onClick.Invoke();
						}
					}
				}
				else if ( GetButtonDown( PAD_BUTTON.B ) ) {
					// B closes the first open layer in this order: pause, battle panel, shop, then
					// almanac.
					if ( ELVONEXStoryMapUI.Get().IsPausePanelActive() ) {
						ELVONEXStoryMapUI.Get().SetGamePanelActive( true );
						ELVONEXStoryMapUI.Get().OnInStoryMapMenuHide();
						ELVONEXStoryMapUI.Get().SetPausePanelActive( false );
					}
					else if ( ELVONEXStoryMapUI.Get().IsBattlePanelActive() ) {
						ELVONEXStoryMapUI.Get().OnInStoryMapMenuHide();
						ELVONEXStoryMapUI.Get().HideBattlePanel();
						ELVONEXStoryMapUI.Get().SetGamePanelActive( true );
					}
					else if ( ELVONEXStoryMapUI.Get().IsShopPanelActive() ) {
						ELVONEXStoryMapUI.Get().OnCloseShopButtonClick();
					}
					else if ( ELVONEXAlmanachUI.Get() != null && ELVONEXAlmanachUI.Get().IsAlmanachPanelActive() ) {
						ELVONEXAlmanachUI.Get().OnCloseClick();
					}
				}
				else if ( ELVONEXStoryMapUI.Get().IsBattlePanelActive() &&
				          !ELVONEXStoryMapUI.Get().NotEnoughRespect.GetActive() &&
				          EventSystem.current ) {
					// While the battle panel is open and has nothing selected, the fight button
					// gets the selection, so pad navigation has a starting point.
					if ( !EventSystem.current.currentSelectedGameObject || !EventSystem.current.currentSelectedGameObject.activeInHierarchy ) {
						EventSystem.current.SetSelectedGameObject( ELVONEXStoryMapUI.Get().BP_LetsFightButton );
					}
				}
			}
		}

		// In the main menu the credits panel clears the selection. Other panels get LB and RB
		// battle paging on the battle-choice panel, and the panel's default button is re-selected
		// whenever nothing active is selected.
		if ( ELVONEXMainMenuUI.Get() != null ) {
			if ( ELVONEXMainMenuUI.Get().IsCreditsPanelActive() ) {
				if ( EventSystem.current && EventSystem.current.currentSelectedGameObject ) {
					EventSystem.current.SetSelectedGameObject( null );
				}
			}
			else {
				if ( ELVONEXMainMenuUI.Get().CurrentPanel == ELVONEXMainMenuUI.Get().MultiChooseBattlePanel ) {
					if ( ELVONEXMainMenuUI.Get().MCBP_PrevBattleButton &&
					     ELVONEXMainMenuUI.Get().MCBP_PrevBattleButton.gameObject.activeInHierarchy &&
					     ELVONEXMainMenuUI.Get().MCBP_PrevBattleButton.interactable &&
					     GetButtonDown( PAD_BUTTON.LB ) ) {
						ELVONEXMainMenuUI.Get().MCBP_PrevBattleButton.onClick.Invoke();
					}

					if ( ELVONEXMainMenuUI.Get().MCBP_NextBattleButton &&
					     ELVONEXMainMenuUI.Get().MCBP_NextBattleButton.gameObject.activeInHierarchy &&
					     ELVONEXMainMenuUI.Get().MCBP_NextBattleButton.interactable &&
					     GetButtonDown( PAD_BUTTON.RB ) ) {
						ELVONEXMainMenuUI.Get().MCBP_NextBattleButton.onClick.Invoke();
					}
				}

				Button defButton = null;

				if ( !EventSystem.current || !EventSystem.current.currentSelectedGameObject || !EventSystem.current.currentSelectedGameObject.activeInHierarchy ) {
					GameObject defBtnObj = ELVONEXMainMenuUI.Get().GetDefaultButton();
					
					if ( defBtnObj ) {
						defButton = defBtnObj.GetComponent<Button>();
						
						if ( defButton && defButton.interactable ) {
							EventSystem.current.SetSelectedGameObject( defBtnObj );
							
							Debug.Log( "SetSelectedGameObject " + defBtnObj + ( defBtnObj.transform.parent ? defBtnObj.transform.parent.name : string.Empty ) );
						}
					}
				}
			}
		}

		// B, Back or Escape act as back in the main menu on every frame, whatever panel is open.
		if ( ELVONEXMainMenuUI.Get() != null ) {
			if ( GetButtonDown( PAD_BUTTON.B ) ||
			     GetButtonDown( PAD_BUTTON.BACK ) ||
			     Input.GetKeyDown( KeyCode.Escape ) ) {
				ELVONEXMainMenuUI.Get().OnBackButtonClick();
			}
		}

		// A non-interactable selection with navigation mode None cannot be navigated away from, so
		// it is cleared.
		if ( EventSystem.current && EventSystem.current.currentSelectedGameObject ) {
			Selectable sel = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

			if ( sel && !sel.interactable ) {
				if ( sel.navigation.mode == Navigation.Mode.None ) {
					EventSystem.current.SetSelectedGameObject( null );
				}
			}
		}

		// On Android, A clicks the selected enabled and interactable button.
		if ( Application.platform == RuntimePlatform.Android && GetButtonDown( PAD_BUTTON.A ) ) {
			GameObject selObj = EventSystem.current.currentSelectedGameObject;

			if ( selObj && selObj.activeInHierarchy ) {
				Button button = selObj.GetComponent<Button>();

				if ( button ) {
					if ( button.enabled && button.interactable ) {
						button.onClick.Invoke();
					}
				}
			}
		}

		// D-pad up on the in-game panel presses the speed button when it is shown.
		if ( ELVONEXIngameUI.Get() != null && ELVONEXIngameUI.Get().IsGamePanelActive() &&
		     IsDPadUp && ELVONEXIngameUI.Get().FasterButton && ELVONEXIngameUI.Get().FasterButton.GetActive() ) {
			ELVONEXIngameUI.Get().FasterButtonOnClick();
		}
		
		// Any stick or D-pad deflection, or any listed button press, resets the shared cursor hide
		// timer to 0.
		if ( axisDPadX != 0.0f || axisDPadY != 0.0f || axisLSX != 0.0f || axisLSY != 0.0f ||
		     GetButtonDown( PAD_BUTTON.START ) || Input.GetKeyDown( KeyCode.Menu ) ||
		     GetButtonDown( PAD_BUTTON.BACK ) ||
		     GetButtonDown( PAD_BUTTON.A ) || GetButtonDown( PAD_BUTTON.B ) || GetButtonDown( PAD_BUTTON.X ) || GetButtonDown( PAD_BUTTON.Y ) ||
		     GetButtonDown( PAD_BUTTON.LB ) || GetButtonDown( PAD_BUTTON.RB ) ||
		     GetButtonDown( PAD_BUTTON.LS ) || GetButtonDown( PAD_BUTTON.RS ) ) {
			ELVONEXMainConfig.Get().TimeToHideCursor = 0.0f;
		}

		// False only when a world controller and setup-phase controller exist, the setup panel is
		// active, and the main menu UI exists with its credits panel open. In every other case
		// this controller drives UI selection.
		bool alternateUIControl = ( ELVONEXWorldController.Get() == null || ELVONEXMainSetupPhaseController.Get() == null || !ELVONEXMainSetupPhaseController.Get().SetupPhasePanel.GetActive() ||
		                            ( ELVONEXMainMenuUI.Get() == null || !ELVONEXMainMenuUI.Get().IsCreditsPanelActive() ) );
		bool switchToCurrentPlayer = false;

		if ( EventSystem.current ) {
			if ( alternateUIControl ) {
				EventSystem.current.sendNavigationEvents = true;
			}
			else {
				EventSystem.current.sendNavigationEvents = false;
			}
		}
		
		// When false, the flag is set back to true for the player the setup phase reports as
		// current. Navigation events were already set from the earlier value above.
		if ( !alternateUIControl ) {
			if ( ELVONEXWorldController.Get() == null ||
			     ELVONEXMainSetupPhaseController.Get().CurrentPlayer == Player ) {
				alternateUIControl = true;
				switchToCurrentPlayer = true;
			}
		}

		// On the story map's game panel, D-pad right opens the shop and D-pad up opens the
		// almanac. Each fires every frame the D-pad is held, but is skipped while its panel is
		// already open.
		if ( ELVONEXStoryMapUI.Get() != null && ELVONEXStoryMapUI.Get().IsGamePanelActive() && Time.timeScale > 0.0f ) {
			if ( axisDPadX > 0.0f ) {
				if ( ELVONEXStoryMapUI.Get() != null && !ELVONEXStoryMapUI.Get().IsShopPanelActive() ) {
					ELVONEXStoryMapUI.Get().OnShopButtonClick();
				}
			}
			else if ( axisDPadY > 0.0f ) {
				if ( ELVONEXAlmanachUI.Get() != null && !ELVONEXAlmanachUI.Get().IsAlmanachPanelActive() ) {
					ELVONEXAlmanachUI.Get().ShowAlmanach( string.Empty );
				}
			}
		}

		// The right stick scrolls the almanac by setting velocity, for example RSX 0 and RSY 0.5
		// gives velocity (0, -400). It runs only when RSY is not zero.
		if ( axisRSY != 0.0f && ELVONEXStoryMapUI.Get() != null && ELVONEXAlmanachUI.Get() != null && ELVONEXAlmanachUI.Get().IsAlmanachPanelActive() ) {
			ELVONEXAlmanachUI.Get().ContentScrollView.velocity = new Vector2( axisRSX, -axisRSY ) * 800.0f;
		}

		// Selection navigation runs outside a world, while paused, after the game has finished, or
		// with the story map battle panel open. Otherwise, in a running world, the D-pad becomes
		// item shortcuts.
		if ( ( ELVONEXWorldController.Get() == null || Time.timeScale <= 0.0f ||
		       ( ELVONEXWorldController.Get() != null && ELVONEXWorldController.Get().FinishedGame ) ||
		       ( ELVONEXStoryMapUI.Get() != null && ELVONEXStoryMapUI.Get().IsBattlePanelActive() ) ) && alternateUIControl ) {
			bool alternativeNav = false;
			bool switchSelection = false;
			
			bool selLeft = false;
			bool selRight = false;
			bool selUp = false;
			bool selDown = false;
			// Stick threshold. Horizontal moves need more than 0.3 and vertical moves more than
			// 0.45 (0.3 * 1.5).
			float mag = 0.3f;
			
			// While the stick is near centre the repeat timer is pushed back, so the next hold
			// waits 0.4 s before repeating.
			if ( Mathf.Abs( axisLSX ) < mag && Mathf.Abs( axisLSY ) < mag ) {
				RepeatButtonHoldTimer = -0.25f;
			}
			
			// A stick move counts on the frame it crosses the threshold, or on a repeat frame
			// while held. A D-pad change counts on its own, because the final || clause is outside
			// the && group. Only the first direction in left, right, down, up order is taken.
			if ( axisLSX < -mag &&
			     ( ( axisLSX != PrevLSPadXAxis && PrevLSPadXAxis >= -mag ) || DoRepeatButton ) || ( axisDPadX != PrevDPadXAxis && axisDPadX < 0.0f ) ) {
				selLeft = true;
			}
			else if ( axisLSX > mag &&
			          ( ( axisLSX != PrevLSPadXAxis && PrevLSPadXAxis <= mag ) || DoRepeatButton ) || ( axisDPadX != PrevDPadXAxis && axisDPadX > 0.0f ) ) {
				selRight = true;
			}
			else if ( axisLSY < -mag * 1.5f &&
			          ( ( axisLSY != PrevLSPadYAxis && PrevLSPadYAxis >= -mag * 1.5f ) || DoRepeatButton ) || ( axisDPadY != PrevDPadYAxis && axisDPadY < 0.0f ) ) {
				selDown = true;
			}
			else if ( axisLSY > mag * 1.5f &&
			          ( ( axisLSY != PrevLSPadYAxis && PrevLSPadYAxis <= mag * 1.5f ) || DoRepeatButton ) || ( axisDPadY != PrevDPadYAxis && axisDPadY > 0.0f ) ) {
				selUp = true;
			}
			
			// Only one setup-phase action is taken per press: B clears the current choice or slot,
			// and Y readies and starts the phase. Both also dismiss a showing prepare splash.
			Selectable nextSel = null;
			
			if ( selLeft || selRight || selUp || selDown ||
			     GetButtonDown( PAD_BUTTON.START ) || Input.GetKeyDown( KeyCode.Menu ) ||
			     GetButtonDown( PAD_BUTTON.A ) || GetButtonDown( PAD_BUTTON.B ) || GetButtonDown( PAD_BUTTON.Y ) ) {
				if ( ELVONEXWorldController.Get() != null && ELVONEXIngameUI.Get() != null ) {
					if ( ELVONEXIngameUI.Get().IsPrepareSplashPanelActive() ) {
						ELVONEXIngameUI.Get().TryHidePrepareSlpash();
					}

					if ( ELVONEXMainSetupPhaseController.Get() != null && ELVONEXMainSetupPhaseController.Get().SetupPhasePanel.GetActive() ) {
						if ( ELVONEXMainSetupPhaseController.Get().ChoiceBox.GetActive() || ELVONEXMainSetupPhaseController.Get().CurrentSelectedSlot ) {
							if ( GetButtonDown( PAD_BUTTON.B ) ) {
								ELVONEXMainSetupPhaseController.Get().ClearCurrentSelection();
							}
						}

						if ( GetButtonDown( PAD_BUTTON.Y ) ) {
							ELVONEXMainSetupPhaseController.Get().ReadyAndStart( true );
						}
					}
				}
			}
			
			// With a live selection, Unity's navigation neighbours are used. With no selection,
			// the code scans all selectables instead.
			if ( selLeft || selRight || selUp || selDown ) {
				ELVONEXMainConfig.Get().WasSomeAlternativeUiNavigation = true;
				
				alternativeNav = true;
				
				GameObject selObj = EventSystem.current.currentSelectedGameObject;
				
				if ( selObj && selObj.GetComponent<Selectable>() && selObj.activeInHierarchy ) {
					if ( selLeft ) {
						nextSel = selObj.GetComponent<Selectable>().FindSelectableOnLeft();
					}
					else if ( selRight ) {
						nextSel = selObj.GetComponent<Selectable>().FindSelectableOnRight();
					}
					else if ( selUp ) {
						nextSel = selObj.GetComponent<Selectable>().FindSelectableOnUp();
					}
					else if ( selDown ) {
						nextSel = selObj.GetComponent<Selectable>().FindSelectableOnDown();
					}
				}
				else if ( Selectable.allSelectables.Count > 0 && Selectable.allSelectables[ 0 ] ) {
					// Without a selection it picks an extreme selectable that has navigation. Left
					// takes the largest x, right the smallest x, up the smallest y and down the
					// largest y. So pressing left lands on the rightmost entry.
					for ( int i = 0; i < Selectable.allSelectables.Count; i++ ) {
						Selectable sel = Selectable.allSelectables[ i ];
						
						if ( sel && sel.navigation.mode != Navigation.Mode.None ) {
							if ( !nextSel ) {
								nextSel = sel;
							}
							else {
								if ( selLeft ) {
									if ( sel.transform.position.x > nextSel.transform.position.x ) {
										nextSel = sel;
									}
								}
								else if ( selRight ) {
									if ( sel.transform.position.x < nextSel.transform.position.x ) {
										nextSel = sel;
									}
								}
								else if ( selUp ) {
									if ( sel.transform.position.y < nextSel.transform.position.y ) {
										nextSel = sel;
									}
								}
								else if ( selDown ) {
									if ( sel.transform.position.y > nextSel.transform.position.y ) {
										nextSel = sel;
									}
								}
							}
						}
					}
				}
			}
			else if ( !nextSel && Selectable.allSelectables.Count == 1 && Selectable.allSelectables[ 0 ] && Selectable.allSelectables[ 0 ].gameObject.activeInHierarchy && Selectable.allSelectables[ 0 ].interactable ) {
				// With no direction pressed, a lone active interactable selectable is selected
				// automatically.
				alternativeNav = true;
				nextSel = Selectable.allSelectables[ 0 ];
			}
			
			if ( alternativeNav && !switchSelection ) {
				if ( nextSel != null ) {
					nextSel.Select();
				}
			}
		}
		else if ( ELVONEXWorldController.Get() != null && Time.timeScale > 0.0f ) {
			// In a running world the UI selection is cleared, so pad input drives play rather than
			// menus.
			if ( EventSystem.current && EventSystem.current.currentSelectedGameObject ) {
				EventSystem.current.SetSelectedGameObject( null );
				
				ELVONEXMainConfig.Get().WasSomeAlternativeUiNavigation = true;
			}

			if ( !MyItemsController && ELVONEXIngameUI.Get() != null ) {
				MyItemsController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer( Player );
			}

			if ( MyItemsController && MyItemsController.AllInventoryItemControllers != null && MyItemsController.AllInventoryItemControllers.Length > 0 ) {
				int itemCount = MyItemsController.AllInventoryItemControllers.Length;

				// D-pad left, down and right click inventory items 0, 1 and 2, once per D-pad
				// change. Indices past the item count are skipped.
				if ( axisDPadX != PrevDPadXAxis && axisDPadX < 0.0f ) {
					if ( 0 < itemCount ) {
						MyItemsController.AllInventoryItemControllers[ 0 ].OnClick();
					}
				}
				else if ( axisDPadY != PrevDPadYAxis && axisDPadY < 0.0f ) {
					if ( 1 < itemCount ) {
						MyItemsController.AllInventoryItemControllers[ 1 ].OnClick();
					}
				}
				else if ( axisDPadX != PrevDPadXAxis && axisDPadX > 0.0f ) {
					if ( 2 < itemCount ) {
						MyItemsController.AllInventoryItemControllers[ 2 ].OnClick();
					}
				}

				// While an item is selected, any drag in progress in the GAME mode is cancelled.
				// If that mode is not an ELVONEXInputModeGame, this step is skipped.
				if ( MyItemsController.CurrentSelectedItem ) {
					ELVONEXInputModeGame gameMode = GetInputMode( CYEINPUTMODE.GAME ) as ELVONEXInputModeGame;

					if ( gameMode != null ) {
						gameMode.CancelDrag();
					}
				}
			}
		}

		// Drives the cursor animation: the Click trigger on press, Hold set to true while held,
		// and Hold cleared on release.
		if ( PadCursorAnimator && PadCursor.GetActive() ) {
			if ( GetButtonDown( PAD_BUTTON.A ) ) {
				PadCursorAnimator.SetTrigger( "Click" );
			}
			else if ( GetButton( PAD_BUTTON.A ) ) {
				PadCursorAnimator.SetBool( "Hold", true );
			}
			else if ( GetButtonUp( PAD_BUTTON.A ) ) {
				PadCursorAnimator.SetBool( "Hold", false );
			}
		}

		// History for the next frame's edge checks. It is only reached on frames that did not
		// return early above.
		PrevDPadXAxis = axisDPadX;
		PrevDPadYAxis = axisDPadY;
		PrevLSPadXAxis = axisLSX;
		PrevLSPadYAxis = axisLSY;
		DoRepeatButton = false;

		// Unscaled time is used, so the repeat still runs while paused.
		RepeatButtonHoldTimer += Time.unscaledDeltaTime;

		if ( RepeatButtonHoldTimer > RepeatButtonHoldTime ) {
			RepeatButtonHoldTimer -= RepeatButtonHoldTime;
			DoRepeatButton = true;
		}

		base.Update();

		IsFirstUpdate = false;
	}

	/// <summary>
	/// Advances the pad cursor for one step and returns its raw screen position, or zero when there
	/// is no cursor. The stick moves it by a fixed jump after rest and by accelerating steps while
	/// held. It is then clamped to the map or screen, optionally jumps to the next building, battle
	/// or squad on LT, RT, LB or RB, and is finally tile-snapped into PadCursor and
	/// SnappedCursorPosition.
	/// </summary>
	public Vector3 UpdateVirtualCursorPosition() {
		if ( PadCursor == null ) {
			return Vector3.zero;
		}
		
		if ( PadCursor != null ) {
			bool buttonLB = GetButtonDown( PAD_BUTTON.LB );
			bool buttonRB = GetButtonDown( PAD_BUTTON.RB );

			// The stick Y axis is negated, as in Update.
			Vector2 cOffset = new Vector2( GetAxis( PAD_AXIS.LS_X_AXIS ), -GetAxis( PAD_AXIS.LS_Y_AXIS ) );
			float magnitude = cOffset.magnitude;
			// Dead zone. Offsets below 0.04 in magnitude do not move the cursor.
			float maxMagnitude = 0.04f;
			
			// On a story map, the first placement waits until 0.25 s of unscaled time has passed
			// since awake, then puts the cursor on the current squad. Without a story map, it is
			// treated as placed at once.
			if ( !WasFirstPadMove ) {
				if ( ELVONEXWorldController.Get() != null ) {
					if ( ELVONEXWorldController.Get().StoryMapController != null ) {
						if ( ELVONEXWorldController.Get().UnscaledTimeSinceAwake > 0.25f ) {
							VirtualCursorPosition = Camera.main.WorldToScreenPoint( ELVONEXWorldController.Get().StoryMapController.CurrentSquad.transform.position );
							WasFirstPadMove = true;
						}
					}
					else {
						WasFirstPadMove = true;
					}
				}
				else {
					WasFirstPadMove = true;
				}
				
				// Any stick push, bumper or trigger press also counts as the first move, even
				// before the squad placement has happened.
				if ( buttonLB || buttonRB || IsLTPressed || IsRTPressed || magnitude >= maxMagnitude ) {
					WasFirstPadMove = true;
				}
			}

			// Only on a story map is the cursor switched on here, and only once.
			if ( !WasFirstCursorActivate && WasFirstPadMove ) {
				if ( !PadCursor.GetActive() && ELVONEXWorldController.Get() != null && ELVONEXWorldController.Get().StoryMapController != null ) {
					PadCursor.SetActive( true );
					WasFirstCursorActivate = true;
				}
			}
			
			if ( PadCursor.GetActive() ) {
				// The stick was at rest on the previous step, so this push is treated as a tap
				// that jumps a fixed distance.
				bool bClicked = PrevMagnitude == 0.0f;
				Vector2 prevOffset = CursorOffset;
				CursorOffset = cOffset;
				
				float mag = magnitude;
				
				bool updatedVC = false;
				
				// Inside the dead zone the ramp and previous magnitude reset, so the next push
				// counts as a tap again.
				if ( CursorOffset.magnitude < maxMagnitude ) {
					mag = 0.0f;
					PrevMagnitude = 0.0f;
					TimeOfMove = 0.0f;
				}
				else {
					// Directions between 18 and 72 degrees from horizontal snap to an exact
					// diagonal. For example, (0.5, 0.3) is about 31 degrees and becomes (0.5,
					// 0.5). Vertical input (x == 0) is left alone.
					if ( CursorOffset.x != 0.0f ) {
						float f = Mathf.Abs( CursorOffset.y / CursorOffset.x );
						float angle = Mathf.Atan( f ) * 57.29578f;
						
						if ( angle > 18.0f ) {
							if ( angle < 72.0f ) {
								bool wasNeg = CursorOffset.y < 0.0f;
								
								CursorOffset.y = Mathf.Abs( CursorOffset.x );
								
								if ( wasNeg ) {
									CursorOffset.y *= -1.0f;
								}
							}
						}
					}
					
					// A drop of more than 0.1 in magnitude advances the ramp, which stops the
					// condition below from treating this as a fresh flick.
					if ( PrevMagnitude - mag > 0.1f ) {
						TimeOfMove += Time.unscaledDeltaTime;
					}
					
					// A jump moves 0.75 world units in the stick direction from the cursor's
					// current position. The difference of two WorldToScreenPoint calls turns that
					// world vector into a screen-pixel delta.
					if ( bClicked || ( TimeOfMove <= 0.0f && mag > 0.0f && mag - PrevMagnitude > 0.1f ) ) {
						if ( CursorOffset != Vector2.zero ) {
							CursorOffset = CursorOffset.normalized * 0.75f;
						}

						CursorOffset = Camera.main.WorldToScreenPoint( CursorOffset ) - Camera.main.WorldToScreenPoint( Vector2.zero );
						
						VirtualCursorPosition = new Vector2( PadCursor.transform.position.x, PadCursor.transform.position.y ) + CursorOffset;
						
						// A small positive ramp makes the following frames use continuous movement
						// instead of jumping again.
						TimeOfMove = Time.unscaledDeltaTime * 0.1f;
						updatedVC = true;
					}
					else if ( mag > 0.0f ) {
						// Continuous movement scales with magnitude squared, 0.25 and the ramp.
						// For example, full deflection with the ramp at 0.5 moves 0.125 world
						// units per step, converted to pixels.
						TimeOfMove = Mathf.Clamp( TimeOfMove + Time.unscaledDeltaTime, 0.0f, 1.0f );
						
						float sqrMag = Mathf.Pow( CursorOffset.magnitude, 2.0f );
						CursorOffset = CursorOffset.normalized * sqrMag;

						CursorOffset = Camera.main.WorldToScreenPoint( CursorOffset * 0.25f * TimeOfMove ) - Camera.main.WorldToScreenPoint( Vector2.zero );
						
						VirtualCursorPosition += CursorOffset;
						
						updatedVC = true;
					}
					
					// Stored so the next step can detect a tap from rest or a sharp change in
					// magnitude.
					PrevMagnitude = mag;
				}

				// On an initialized story map, x is kept within the world bounds on screen. The
				// right edge is reduced to 1.5 units past MaxXVisiblePos when that value is set,
				// that is, not -666.
				if ( ELVONEXWorldController.Get() != null && ELVONEXWorldController.Get().StoryMapController != null && ELVONEXWorldController.Get().StoryMapController.IsInitialized() && WasFirstPadMove ) {
					float minX = Camera.main.WorldToScreenPoint( ELVONEXWorldController.Get().GlobalBounds.min ).x;
					float maxX = Camera.main.WorldToScreenPoint( ELVONEXWorldController.Get().GlobalBounds.max ).x;

					if ( ELVONEXWorldController.Get().StoryMapController.MaxXVisiblePos != -666.0f ) {
						float newMaxX = Camera.main.WorldToScreenPoint( new Vector3( ELVONEXWorldController.Get().StoryMapController.MaxXVisiblePos + 1.5f, 0.0f, 0.0f ) ).x;

						if ( maxX > newMaxX ) {
							maxX = newMaxX;
						}
					}

					VirtualCursorPosition.x = Mathf.Clamp( VirtualCursorPosition.x, minX, maxX );
					
					// A fresh target pins the cursor x to TargetPosX until the player moves the
					// stick, which clears the flag.
					if ( ELVONEXWorldController.Get().StoryMapController.IsSomeFreshTarget ) {
						if ( updatedVC ) {
							ELVONEXWorldController.Get().StoryMapController.IsSomeFreshTarget = false;
						}
						else {
							if ( ELVONEXWorldController.Get().StoryMapController.TargetPosX != -666.0f ) {
								Vector3 targetWorld = new Vector3( ELVONEXWorldController.Get().StoryMapController.TargetPosX, 0.0f, 0.0f );
								VirtualCursorPosition.x = Camera.main.WorldToScreenPoint( targetWorld ).x;
							}
						}
					}

					// When the cursor comes within one world unit of either screen edge, measured
					// in pixels, the story map target x is set to the world x of that edge limit.
					if ( !ELVONEXWorldController.Get().StoryMapController.IsSomeFreshTarget ) {
						Vector3 offsetH = Camera.main.WorldToScreenPoint( new Vector3( 1.0f, 0.0f, 0.0f ) ) - Camera.main.WorldToScreenPoint( new Vector3( 0.0f, 0.0f, 0.0f ) );
						
						float minClickArea = offsetH.x;
						
						float snappedScreenPos = Mathf.Clamp( VirtualCursorPosition.x, minClickArea, Screen.width - minClickArea );
						
						if ( snappedScreenPos != VirtualCursorPosition.x ) {
							if ( VirtualCursorPosition.x < snappedScreenPos ) {
								ELVONEXWorldController.Get().StoryMapController.TargetPosX = Camera.main.ScreenToWorldPoint( new Vector3( snappedScreenPos, 0.0f, 0.0f ) ).x;
							}
							else if ( VirtualCursorPosition.x > snappedScreenPos ) {
								ELVONEXWorldController.Get().StoryMapController.TargetPosX = Camera.main.ScreenToWorldPoint( new Vector3( snappedScreenPos, 0.0f, 0.0f ) ).x;
							}
						}
					}
				}
				else {
					// Outside a story map, x is simply kept on screen.
					VirtualCursorPosition.x = Mathf.Clamp( VirtualCursorPosition.x, 0.0f, Screen.width );
				}

				VirtualCursorPosition.y = Mathf.Clamp( VirtualCursorPosition.y, 0.0f, Screen.height );
				
				if ( ELVONEXWorldController.Get() != null ) {
					bool skipBattlesSnap = false;

					// Just after the battle panel closes, a squad jump runs even without LB or RB.
					// With no bumper pressed it moves to the closest squad without stepping.
					if ( ELVONEXStoryMapUI.Get() != null && ELVONEXStoryMapUI.Get().IsBattlePanelJustHidded ) {
						skipBattlesSnap = true;
					}
					
					bool isBLRT = IsLTPressed || IsRTPressed;
					bool isClicked = buttonLB || buttonRB || skipBattlesSnap;
					
					// LT and RT cycle through enterable building tiles and active battle tiles. LB
					// and RB cycle through this player's squads on enterable tiles. Triggers take
					// priority over bumpers.
					if ( isBLRT || isClicked ) {
						List<Vector3> tilePositions = new List<Vector3>();
						
						bool isLeft = false;
						bool isRight = false;
						
						if ( isBLRT ) {
							isLeft = IsLTPressed;
							isRight = IsRTPressed;
							
							foreach ( ELVONEXBuildingController bC in ELVONEXWorldController.Get().AllBuildings ) {
								if ( bC && bC.Tile && bC.Tile.Enterable ) {
									tilePositions.Add( bC.Tile.transform.position );
								}
							}
							
							if ( ELVONEXWorldController.Get().StoryMapController != null ) {
								foreach ( ELVONEXStoryMapBattleController bC in ELVONEXWorldController.Get().StoryMapController.AllStoryMapBattles ) {
									if ( bC && bC.Tile && bC.Tile.Enterable && bC.gameObject.GetActive() ) {
										tilePositions.Add( bC.Tile.transform.position );
									}
								}
							}
						}
						else if ( isClicked ) {
							isLeft = buttonLB;
							isRight = buttonRB;
							
							List<ELVONEXSquadController> ownedSquads = new List<ELVONEXSquadController>();
							
							foreach ( ELVONEXSquadController sC in ELVONEXWorldController.Get().AllSquads ) {
								if ( sC && sC.Player == Player && sC.SquadTile.Enterable ) {
									tilePositions.Add( sC.transform.position );
								}
							}
						}
						
						if ( tilePositions.Count > 0 ) {
							// Sorts mainly by x, with y breaking ties. For example, a = (2, 0) and
							// b = (1, 5) gives 10000 - 500 > 0, so b comes first.
							tilePositions.Sort( ( Vector3 a, Vector3 b ) => { return (int)( ( a.x - b.x ) * 10000.0f + ( a.y - b.y ) * 100.0f ); } );
							
							Vector3 selTilePos = Camera.main.ScreenToWorldPoint( VirtualCursorPosition );
							ELVONEXTileController selTile = ELVONEXWorldController.Get().GetTileControllerAt( Camera.main.ScreenToWorldPoint( VirtualCursorPosition ) );
							
							// The cursor's world position is nudged 0.05 units toward the pressed
							// direction, which biases the closest-target search that way.
							if ( isLeft ) {
								selTilePos -= new Vector3( 0.05f, 0.05f, 0.0f );
							}
							
							if ( isRight ) {
								selTilePos += new Vector3( 0.05f, 0.05f, 0.0f );
							}
							
							int closeIndex = -1;
							bool sameLine = false;
							int iterID = 0;
							
							float closestDist = 99999.0f;
							
							// Finds the target closest to the nudged cursor and notes whether any
							// target shares an x column with the tile under the cursor.
							foreach ( Vector3 pos in tilePositions ) {
								Vector3 diffPos = pos - selTilePos;
								diffPos.z = 0.0f;
								
								float dist = diffPos.magnitude;
								
								if ( closeIndex == -1 || dist < closestDist ) {
									closeIndex = iterID;
									closestDist = dist;
								}
								
								if ( !sameLine ) {
									ELVONEXTileController tileController = ELVONEXWorldController.Get().GetTileControllerAt( pos );

									if ( selTile && tileController ) {
										if ( selTile.transform.position.x == tileController.transform.position.x ) {
											sameLine = true;
										}
									}
								}
								
								iterID++;
							}
							
							if ( closeIndex >= 0 ) {
								// If the cursor is already on a target (within 0.15 units), it
								// steps to the next or previous entry in sorted order, wrapping
								// around. For example, with 3 targets, stepping right from index 2
								// gives index 0.
								if ( closestDist <= 0.15f ) {
									if ( isRight ) {
										closeIndex++;
										
										if ( closeIndex >= tilePositions.Count ) {
											closeIndex -= tilePositions.Count;
										}
									}
									else if ( isLeft ) {
										closeIndex--;
										
										if ( closeIndex < 0 ) {
											closeIndex += tilePositions.Count;
										}
									}
								}
								
								if ( closeIndex >= 0 && closeIndex < tilePositions.Count ) {
									Vector3 bestPos = tilePositions[ closeIndex ];
									
									// If no target shares the cursor tile's column and the chosen
									// one lies on the wrong side, the walk continues in the
									// pressed direction to the first target at or past the cursor
									// tile's x. If none is found, the choice stays as it was.
									if ( selTile && !sameLine ) {
										ELVONEXTileController tileController = ELVONEXWorldController.Get().GetTileControllerAt( bestPos );
	
										if ( selTile && tileController ) {
											if ( isLeft && tileController.transform.position.x > selTile.transform.position.x ) {
												for ( int i = closeIndex; ; ) {
													if ( isRight ) {
														i = i + 1;
													}
													else if ( isLeft ) {
														i = i - 1;
													}
													else {
														break;
													}
													
													if ( i < 0 || i >= tilePositions.Count ) {
														break;
													}
													
													ELVONEXTileController tC = ELVONEXWorldController.Get().GetTileControllerAt( tilePositions[ i ] );
													
													if ( tC && 
													     ( ( isLeft && tC.transform.position.x <= selTile.transform.position.x ) ||
													 	 ( isRight && tC.transform.position.x >= selTile.transform.position.x ) ) ) {
														closeIndex = i;
														bestPos = tilePositions[ i ];
														break;
													}
												}
											} else if ( isRight && tileController.transform.position.x < selTile.transform.position.x ) {
												for ( int i = closeIndex; ; ) {
													if ( isRight ) {
														i = i + 1;
													}
													else if ( isLeft ) {
														i = i - 1;
													}
													else {
														break;
													}

													if ( i < 0 || i >= tilePositions.Count ) {
														break;
													}
													
													ELVONEXTileController tC = ELVONEXWorldController.Get().GetTileControllerAt( tilePositions[ i ] );
													
													if ( tC && 
													    ( ( isLeft && tC.transform.position.x <= selTile.transform.position.x ) ||
													 	 ( isRight && tC.transform.position.x >= selTile.transform.position.x ) ) ) {
														closeIndex = i;
														bestPos = tilePositions[ i ];
														break;
													}
												}
											}
										}
									}
									
									// The chosen target becomes the cursor position and a fresh
									// story map target, which the clamping above then holds in
									// place until the stick moves.
									VirtualCursorPosition = Camera.main.WorldToScreenPoint( bestPos );

									if ( ELVONEXWorldController.Get().StoryMapController != null ) {
										ELVONEXWorldController.Get().StoryMapController.TargetPosX = bestPos.x;
										ELVONEXWorldController.Get().StoryMapController.IsSomeFreshTarget = true;
									}
								}
							}
						}
					}
					
					// Snapping waits for the first move and for an initialized story map, if there
					// is one.
					if ( WasFirstPadMove && PadCursor ) {
						if ( ELVONEXWorldController.Get().StoryMapController == null ||
						     ELVONEXWorldController.Get().StoryMapController.IsInitialized() ) {
							// The main camera's OffsetPosition, converted to screen pixels, is
							// taken off x before snapping.
							VirtualCursorPosition.x -= Camera.main.WorldToScreenPoint( ELVONEXWorldController.Get().MainCamera.OffsetPosition ).x - Camera.main.WorldToScreenPoint( Vector3.zero ).x;
							
							Vector3 newPCPos = new Vector3( VirtualCursorPosition.x, VirtualCursorPosition.y, 0.0f );
							newPCPos = Camera.main.ScreenToWorldPoint( newPCPos );
							// The screen position goes to world space, is snapped to a tile, and
							// comes back to screen space.
							newPCPos = ELVONEXWorldController.Get().SnapToEveryTile( newPCPos );
							newPCPos = Camera.main.WorldToScreenPoint( newPCPos );
							
							PadCursor.transform.position = newPCPos;
							SnappedCursorPosition = newPCPos;
							
							// When snapping moved the cursor and the stick did not move it this
							// step, the raw position adopts the snapped one and the cursor hide
							// timer is reset.
							if ( newPCPos.x != LastCursorOffset.x ||
							     newPCPos.y != LastCursorOffset.y ) {
								if ( !updatedVC ) {
									ELVONEXMainConfig.Get().TimeToHideCursor = 0.0f;
									VirtualCursorPosition = LastCursorOffset = new Vector2( newPCPos.x, newPCPos.y );
								}
							}
						}
					}
				}
			}
		}
		
		return VirtualCursorPosition;
    }
    
	/// <summary>
	/// Fills the base class's five mode slots in a fixed order. GetInputMode(GAME) in Start and
	/// Update returns slot 0's object, and their cast to ELVONEXInputModeGame gives null unless
	/// that object derives from it.
	/// </summary>
	protected override void CreateInputModes() {
		InputModes[ 0 ] = new ELVONEXInputModeGamePad( CYEINPUTMODE.GAME, this );
		InputModes[ 1 ] = new ELVONEXInputModeSetupPhasePad( CYEINPUTMODE.SETUPPHASE, this );
		InputModes[ 2 ] = new ELVONEXInputModeItemsPad( CYEINPUTMODE.ITEMS, this );
		InputModes[ 3 ] = new ELVONEXInputModeMainManuPad( CYEINPUTMODE.MAIN_MENU, this );
		InputModes[ 4 ] = new ELVONEXInputMode( CYEINPUTMODE.NONE, this );
	}

}

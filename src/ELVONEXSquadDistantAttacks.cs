using UnityEngine;

/// <summary>
/// A squad's distant attack, a component on the squad's object. A bounced attack is added to the
/// squad that was hit and removed with Destroy when the bouncing stops.
/// </summary>
public class ELVONEXSquadDistantAttacks : MonoBehaviour {

    /// <summary>
    /// Ends the attack: the soldiers of the squad holding it stop shooting.
    /// </summary>
    public void StopForcedAttacking() {
        ELVONEXSquadController squad = GetComponent<ELVONEXSquadController>();
        if (squad) {
            foreach (var person in squad.People) {
                person.SetDistantCombat(false);
            }
        }
    }

    /// <summary>
    /// The squad that fired before the bounce: the owner of the attack that forced this squad.
    /// </summary>
    public ELVONEXSquadController GetPreviousOwner() {
        ELVONEXSquadController squad = GetComponent<ELVONEXSquadController>();
        if (squad && squad.SourceDistantAttack) {
            return squad.SourceDistantAttack.GetComponent<ELVONEXSquadController>();
        }
        return null;
    }
}

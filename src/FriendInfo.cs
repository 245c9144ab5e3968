using System;
using UnityEngine;

/// <summary>
/// Used to store info about a friend's online state and in which room he/she is.
/// </summary>
public class FriendInfo
{
    /// <summary>The name of this player.</summary>
    public string Name { get; protected internal set; }

    /// <summary>Is this player online?</summary>
    public bool IsOnline { get; protected internal set; }

    /// <summary>The room this player is in.</summary>
    public string Room { get; protected internal set; }

    /// <summary>If this player is in a room.</summary>
    public bool IsInRoom
    {
        // A room name counts only while online, so a leftover room name on an offline friend gives
        // false.
        get { return this.IsOnline && !string.IsNullOrEmpty(this.Room); }
    }

    /// <summary>
    /// A string representation of this object.
    /// </summary>
    /// <returns>String representation of this object.</returns>
    public override string ToString()
    {
        // An online friend with no room shows "on master", and one in a room shows "playing".
        return string.Format("{0}\t is: {1}", this.Name, (!this.IsOnline) ? "offline" : (this.IsInRoom) ? "playing" : "on master");
    }
}

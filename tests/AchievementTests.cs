/*
 * Tests an achievement layer that keeps progress in a local store component and reports
 * percentages to Social, the status text of a PhotonNetwork friend, and the size and colour
 * GizmoTypeDrawer gives each gizmo kind. Each test begins with Host.Reset, so static engine state
 * such as Social.Reported and Gizmos.Drawn starts empty. The achievement test wires the store into
 * the methods component and runs one Host.Frame before making any calls. It then runs the same
 * calls again with the store unset.
 */
using System.Collections.Generic;
using ExitGames.Client.GUI;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// Builds a store entry that has only an id and the step count that completes it. All other
    /// fields keep their defaults.
    /// </summary>
    static ATAchievements.Achievement Ach(string id, int total)
    {
        ATAchievements.Achievement a = new ATAchievements.Achievement();
        a.Id = id;
        a.TotalSteps = total;
        return a;
    }

    [Fact]
    public void AchievementsProgressThroughTheLocalStore()
    {
        Host.Reset();
        GameObject go = new GameObject("Achievements");
        ATFakeSarver server = go.AddComponent<ATFakeSarver>();
        server.Achievements.Add(Ach("slayer", 12));
        server.Achievements.Add(Ach("brewer", 5));
        server.Achievements.Add(Ach("secret", 1));
        ATMacAppStoreMethods methods = go.AddComponent<ATMacAppStoreMethods>();
        methods.FakeServer = server;
        Host.Frame(0.02f);

        methods.IncrementAchievement("slayer", 3);
        methods.SetStepsAchievement("brewer", 7);
        methods.RevealAchievement("secret");
        methods.UnlockAchievement("secret");
        // The store does not hold this id. The asserts below show that it adds no entry and sends
        // no report.
        methods.IncrementAchievement("nobody", 2);
        methods.DisplayAchievements();

        Assert.Equal(3, methods.GetAllAchievements().Count);
        Assert.Null(methods.GetAchievement("nobody"));
        Assert.Equal(3, methods.GetAchievement("slayer").CurrentSteps);
        Assert.False(methods.GetAchievement("slayer").Unlocked);
        Assert.Equal(5, methods.GetAchievement("brewer").CurrentSteps);
        Assert.True(methods.GetAchievement("brewer").Unlocked);
        Assert.True(methods.GetAchievement("secret").Revealed && methods.GetAchievement("secret").Unlocked);
        // Each report is steps over total as a percentage. Slayer's 3 of 12 gives 25. Brewer's 7
        // is capped at its 5 steps, so it is unlocked and reports 100. The reveal and the unknown
        // id add no report.
        Assert.Equal(new List<(string, double)> { ("slayer", 25), ("brewer", 100), ("secret", 100) }, Social.Reported);
        Assert.Equal(1, Social.AchievementsUIShown);

        // With no local store assigned, nothing is kept and only the unlock is reported.
        methods.FakeServer = null;
        methods.IncrementAchievement("slayer", 1);
        methods.SetStepsAchievement("slayer", 2);
        methods.RevealAchievement("slayer");
        methods.UnlockAchievement("slayer");
        // With no store, lookups give null even for an id that was reported before.
        Assert.Null(methods.GetAchievement("slayer"));
        Assert.Equal(("slayer", 100.0), Social.Reported[3]);
        Assert.Equal(4, Social.Reported.Count);
    }

    [Theory]
    [InlineData(false, "room1", false, "offline")]
    [InlineData(true, "", false, "on master")]
    [InlineData(true, "room1", true, "playing")]
    public void FriendStatusFollowsOnlineAndRoom(bool online, string room, bool inRoom, string status)
    {
        Host.Reset();
        // The room counts only when the friend is online. Offline with room1 is still not in a
        // room, while online with an empty room reads as on master.
        FriendInfo friend = PhotonNetwork.AddFriend("Ann", online, room);

        Assert.Equal(inRoom, friend.IsInRoom);
        Assert.Equal("Ann\t is: " + status, friend.ToString());
    }

    [Fact]
    public void GizmoTypesDrawAtTheirSizeAndColour()
    {
        Host.Reset();
        Vector3 c = new Vector3(1, 2, 3);
        Color[] colors = { new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1), new Color(1, 1, 1, 0.5f) };
        GizmoTypeDrawer.Draw(c, GizmoType.Cube, colors[0], 2);
        GizmoTypeDrawer.Draw(c, GizmoType.WireCube, colors[1], 4);
        GizmoTypeDrawer.Draw(c, GizmoType.Sphere, colors[2], 2);
        GizmoTypeDrawer.Draw(c, GizmoType.WireSphere, colors[3], 6);

        Assert.Equal(new[] { "Cube", "WireCube", "Sphere", "WireSphere" }, Gizmos.Drawn.ConvertAll(r => r.Kind));
        Assert.True(Gizmos.Drawn.TrueForAll(r => r.Center == c));
        // Cubes use the size as the edge length on every axis. Spheres use half of it as the
        // radius, so 2 gives 1 and 6 gives 3.
        Assert.Equal(Vector3.one * 2, Gizmos.Drawn[0].Size);
        Assert.Equal(Vector3.one * 4, Gizmos.Drawn[1].Size);
        Assert.Equal(1f, Gizmos.Drawn[2].Radius);
        Assert.Equal(3f, Gizmos.Drawn[3].Radius);
        Assert.Equal(colors, Gizmos.Drawn.ConvertAll(r => r.Color));
    }
}

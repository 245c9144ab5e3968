using System;
using UnityEngine;
using Xunit;
public class ZzG4Snippet
{
    [Fact]
    public void Run()
    {
        Host.Reset();
        GameObject at = new GameObject("Achievements");
        ATFakeSarver store = at.AddComponent<ATFakeSarver>();
        store.Achievements.Add(new ATAchievements.Achievement { id = "first_battle", TotalSteps = 12 });
        ATMacAppStoreMethods ach = at.AddComponent<ATMacAppStoreMethods>();
        ach.FakeServer = store;
        ach.IncrementAchievement("first_battle", 3);
        ach.UnlockAchievement("first_battle");
        foreach (var r in Social.Reported) Console.WriteLine("achievement " + r.Id + ": " + r.Progress + "%");
        Console.WriteLine("unknown id -> " + (ach.GetAchievement("nope") == null ? "null" : "found"));
        Console.WriteLine(PhotonNetwork.AddFriend("Ann", true, "battle-1") + " | " + PhotonNetwork.AddFriend("Bob", true, "") + " | " + PhotonNetwork.AddFriend("Cid", false, ""));
        ExitGames.Client.GUI.GizmoTypeDrawer.Draw(Vector3.zero, ExitGames.Client.GUI.GizmoType.WireSphere, new Color(1, 0, 0, 1), 2);
        Console.WriteLine("gizmo " + Gizmos.Drawn[Gizmos.Drawn.Count - 1].Kind + " radius " + Gizmos.Drawn[Gizmos.Drawn.Count - 1].Radius);
    }
}

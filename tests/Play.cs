using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Drives the game through the engine stand-in's host API, as the example does.
static class Play
{
    public static readonly List<string> Logs = new List<string>();

    public static RashGame Boot(string prefs = null)
    {
        EngineHost.Reset(prefs ?? Path.Combine(Path.GetTempPath(), "rash-test-" + Guid.NewGuid() + ".json"));
        Logs.Clear();
        Debug.Logged = Logs.Add;
        EngineHost.Boot(typeof(RashGame).Assembly);
        return EngineHost.FindAll<RashGame>().Single();
    }

    public static void Run(float seconds, params KeyCode[] keys)
    {
        EngineHost.HoldKeys(keys);
        for (int i = Mathf.RoundToInt(seconds * 60); i > 0; i--) EngineHost.Frame(1f / 60f);
    }

    public static void Tap(params KeyCode[] keys) { Run(.05f, keys); Run(.05f); }

    /// Runs frames until done, failing past the limit.
    public static void Until(Func<bool> done, float limit, params KeyCode[] keys)
    {
        EngineHost.HoldKeys(keys);
        for (int i = Mathf.RoundToInt(limit * 60); !done(); i--)
        {
            Assert.True(i > 0, "timed out");
            EngineHost.Frame(1f / 60f);
        }
    }

    /// Boots, starts a race from the menu and waits for the start signal.
    public static RashGame Race()
    {
        var game = Boot();
        Tap(KeyCode.Return);
        Until(() => game.Race.State == RashRaceState.Phase.Running, 4);
        return game;
    }
}

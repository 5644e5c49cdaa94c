/*
 * Picks a post-race comment for a level, a country and an outcome from a JSON library that is
 * loaded once. One of the matching entries is chosen at random, and null is returned when none
 * match. A grudge can swap in a hostile adviser entry.
 */
using System;
using UnityEngine;

/// Post-race messages, chosen by level, country and outcome.
public static class RashPostRaceDialogue
{
    [Serializable] public class Comment
    {
        public int level, country, choice, table, message;
        public string outcome, portrait, name;
        public string[] lines;
    }
    [Serializable] private class Library { public Comment[] entries; }
    private static Library library;
    public static Comment Select(string country, string outcome, int level = 1, int adviserGrudge = 0)
    {
        if (library == null)
            library = JsonUtility.FromJson<Library>(Resources.Load<TextAsset>("RoadRash3/Dialogue/comments").text);
        int index = 0;
        // Country names are compared without case against catalog entries 0 to 6; an unknown name
        // falls back to index 0.
        for (int c = 0; c < 7; c++)
            if (string.Equals(RashCountryCatalog.Get(c).name, country, StringComparison.OrdinalIgnoreCase)) index = c;
        Comment[] matches = Array.FindAll(library.entries,
            c => c.level == level && c.country == index && c.outcome == outcome);
        if (matches.Length == 0) return null;
        Comment selected = matches[UnityEngine.Random.Range(0, matches.Length)];
        // The replacement is the first hostile_adviser entry for the same level and country, and
        // it is null if there is none.
        return adviserGrudge > 0 && selected.portrait == "portrait_1dc146"
            ? Array.Find(library.entries, c => c.level == level && c.country == index
                && c.outcome == "hostile_adviser") : selected;
    }
}

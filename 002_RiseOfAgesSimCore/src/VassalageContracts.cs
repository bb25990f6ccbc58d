/*
 * Vassalage event kinds and statuses; InSubjugation and Relocating are aliases of Vassal and
 * CapitalMigrating.
 */
namespace RiseOfAges.SimCore;

public enum SimVassalageEventKind
{
    OptIn = 0,
    Capture = 1,
    Tribute = 2,
    Rebellion = 3,
    Ransom = 4,
    CapitalMigration = 5
}

public enum SimVassalageStatus
{
    Free = 0,
    Vassal = 1,
    Suzerain = 2,
    CapitalMigrating = 3,
    InSubjugation = Vassal,
    Relocating = CapitalMigrating
}

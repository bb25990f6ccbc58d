/*
 * Relation statuses and diplomacy actions, each with alias names.
 */
namespace RiseOfAges.SimCore;

public enum WorldRelationStatus
{
    Neutral = 0,
    Allied = 1,
    Embargo = 2,
    War = 3,
    Alliance = Allied,
    Ally = Allied,
    Hostile = War
}

/// <summary>
/// Numbering starts at 1, so zero names no action; Embargo is 3 here but 2 in WorldRelationStatus.
/// </summary>
public enum WorldDiplomacyAction
{
    ImproveRelations = 1,
    FormAlliance = 2,
    Embargo = 3,
    DeclareWar = 4,
    MakePeace = 5,
    Improve = ImproveRelations,
    ImproveRelation = ImproveRelations,
    Alliance = FormAlliance,
    SignAlliance = FormAlliance,
    War = DeclareWar,
    Peace = MakePeace
}

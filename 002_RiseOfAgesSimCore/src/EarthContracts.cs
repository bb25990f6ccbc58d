/*
 * Kinds of land, citizenship, vote, tax, sanction and territory-war events, proposal kinds and war
 * status; each alias shares its target's number, so Embargo equals Sanction.
 */
namespace RiseOfAges.SimCore;

public enum SimEarthEventKind
{
    Land = 0,
    Citizenship = 1,
    Vote = 2,
    Tax = 3,
    Sanction = 4,
    TerritoryWar = 5,
    Territory = Land,
    Embargo = Sanction,
    War = TerritoryWar
}

public enum SimEarthProposalKind
{
    DeclareWar = 0,
    MakePeace = 1,
    Embargo = 2,
    LiftEmbargo = 3,
    CountryTax = 4,
    Subsidy = 5,
    Impeachment = 6,
    War = DeclareWar,
    Peace = MakePeace,
    NegotiatePeace = MakePeace,
    Impeach = Impeachment
}

public enum SimEarthWarStatus
{
    Gathering = 0,
    Resolved = 1
}

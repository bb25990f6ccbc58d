using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The client asks the balance about every kind its menus name and labels every resource it lists,
/// so each declared value must answer without throwing.
/// </summary>
public class ClientNamesTests
{
    [Fact]
    public void ClientKindsAnswerTheBalanceAndOnlyAliasesOfRealKindsUnlock()
    {
        var balance = EraOneBalance.CreateFallback();
        foreach (var kind in Enum.GetValues<BuildingKind>())
        {
            balance.IsBuildingUnlocked(kind);
            balance.CopyBuildingBuildCost(kind);
            balance.CanManuallyUpgrade(kind);
        }

        Assert.True(balance.IsBuildingUnlocked(BuildingKind.House));
        Assert.Equal(balance.CopyBuildingBuildCost(BuildingKind.Hut), balance.CopyBuildingBuildCost(BuildingKind.House));
        Assert.False(balance.IsBuildingUnlocked(BuildingKind.Tavern));
        Assert.All(balance.CopyBuildingBuildCost(BuildingKind.Tavern), amount => Assert.Equal(0, amount));
    }

    [Fact]
    public void EveryResourceSlotRoundTripsThroughItsCsvId()
    {
        for (var index = 0; index < ResourceIds.Count; index++)
        {
            var resource = (ResourceId)index;
            Assert.True(ResourceIds.TryFromCsvId(ResourceIds.ToCsvId(resource), out var parsed));
            Assert.Equal(resource, parsed);
        }

        Assert.Equal(ResourceIds.Count - 1, ResourceIds.ToIndex(ResourceId.Bandages));
    }
}

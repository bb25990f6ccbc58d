/*
 * Checks the CSV balance loader against the files in the project's Balance folder, which
 * FindBalanceRoot finds by climbing from the test binaries up to the solution file. One test loads
 * the six-era catalog, validates every era's production graph and the era chain, and compares era
 * 1 with the built-in fallback one field at a time. The other test copies era 1 into a temporary
 * folder, breaks one unit row, and expects the loader's exact error message.
 */
using System.Reflection;
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class BalanceCsvTests
{
    /// <summary>
    /// This is resolved once, when the class is first used, and throws if no folder above the test
    /// binaries holds the solution file.
    /// </summary>
    private static readonly string BalanceRoot = FindBalanceRoot();

    [Fact]
    public void CatalogLoadsSixChainedErasWithValidGraphsAndEraOneMatchesTheFallback()
    {
        EraOneBalance[] catalog = BalanceCsvLoader.LoadEraCatalog(BalanceRoot);

        Assert.Equal(6, catalog.Length);
        for (int i = 0; i < catalog.Length; i++)
        {
            int era = i + 1;
            Assert.Equal(era, catalog[i].EraIndex);
            Assert.Empty(ProductionGraphValidator.Validate(BalanceCsvLoader.LoadProductionGraph(era, BalanceRoot)).Errors);
            // Only era 6 has its transition disabled, with a ToEraIndex of 0; every other era
            // points to the next one, so era 2 leads to 3.
            Assert.Equal(era < 6, catalog[i].EraTransition.IsEnabled);
            Assert.Equal(era < 6 ? era + 1 : 0, catalog[i].EraTransition.ToEraIndex);
        }
        Assert.True(catalog[1].BattleUnits.IndexOf("bronze_spearman") >= 0);
        Assert.True(catalog[5].BattleUnits.IndexOf("steel_swordsman") >= 0);
        Assert.True(catalog[0].TryGetHeroItem("clockwork_seal", out _));

        // Era 1 differs from the fallback only in the added hero items: its transition is the
        // fallback's own, the real one the smoke's fast ladders ease.
        EraOneBalance fallback = EraOneBalance.CreateFallback();
        EraOneBalance stone = catalog[0];
        Assert.Equal(fallback.EraTransition, stone.EraTransition);
        // Reflection compares every public int, Fix and bool property; properties of other types,
        // such as lists, are skipped here and compared by the loops below.
        foreach (PropertyInfo property in typeof(EraOneBalance).GetProperties())
        {
            if (property.PropertyType == typeof(int) || property.PropertyType == typeof(Fix) || property.PropertyType == typeof(bool))
            {
                Assert.Equal(property.GetValue(fallback), property.GetValue(stone));
            }
        }
        // Only building kinds up to Spaceport in enum order are compared.
        foreach (BuildingKind kind in Enum.GetValues<BuildingKind>().Where(kind => kind <= BuildingKind.Spaceport))
        {
            Assert.Equal(fallback.CopyBuildingBuildCost(kind), stone.CopyBuildingBuildCost(kind));
            Assert.Equal(fallback.CopyResourceStorageCapacities(kind), stone.CopyResourceStorageCapacities(kind));
            Assert.Equal(
                (fallback.GetWorkerSlots(kind), fallback.GetFootprintWidth(kind), fallback.GetFootprintHeight(kind), fallback.GetServiceRadius(kind), fallback.IsBuildingUnlocked(kind)),
                (stone.GetWorkerSlots(kind), stone.GetFootprintWidth(kind), stone.GetFootprintHeight(kind), stone.GetServiceRadius(kind), stone.IsBuildingUnlocked(kind)));
        }
        foreach (ResourceId resource in Enum.GetValues<ResourceId>())
        {
            Assert.Equal(fallback.GetBasePrice(resource), stone.GetBasePrice(resource));
        }
        foreach (string profession in new[] { "farmer", "miller", "baker", "gatherer", "woodcutter", "carrier", "stonecutter", "toolmaker", "miner", "smelter", "potter", "forger", "weaver", "oil_worker", "refinery_worker", "engineer", "electrician", "chip_tech", "data_engineer", "vendor" })
        {
            Assert.Equal(fallback.GetWagePerMinute(profession), stone.GetWagePerMinute(profession));
        }
        // The fallback's hero items must form a prefix of era 1's list: the catalog only appends
        // items, such as clockwork_seal, after them.
        Assert.Equal(fallback.HeroItems, stone.HeroItems.Take(fallback.HeroItems.Count));
        // Battle units are compared by id and order only, not by their stats.
        Assert.Equal(
            Enumerable.Range(0, fallback.BattleUnits.Count).Select(index => fallback.BattleUnits.GetAt(index).Id),
            Enumerable.Range(0, stone.BattleUnits.Count).Select(index => stone.BattleUnits.GetAt(index).Id));
    }

    [Fact]
    public void MalformedRowIsRefusedWithTheLoadersMessage()
    {
        // A unique temporary folder keeps parallel or repeated runs from sharing files.
        string root = Path.Combine(Path.GetTempPath(), "roa-balance-" + Guid.NewGuid().ToString("N"));
        string era = Path.Combine(root, "era_1");
        Directory.CreateDirectory(era);
        try
        {
            // Every era 1 file is copied, so units.csv is the only difference from a valid
            // catalog.
            foreach (string file in Directory.GetFiles(Path.Combine(BalanceRoot, "era_1")))
            {
                File.Copy(file, Path.Combine(era, Path.GetFileName(file)));
            }
            string units = Path.Combine(era, "units.csv");
            // Dropping the ":1" leaves a resource entry without an amount, which the loader
            // rejects with the message asserted below.
            File.WriteAllText(units, File.ReadAllText(units).Replace("clubman,6,2,10,5,12,45,wood:1", "clubman,6,2,10,5,12,45,wood"));

            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => BalanceCsvLoader.LoadEraCatalog(root));
            Assert.Equal("Invalid resource capacity entry 'wood'.", error.Message);
        }
        finally
        {
            // The temporary folder is deleted recursively in finally, so it is removed even when
            // an assertion fails.
            Directory.Delete(root, true);
        }
    }

    private static string FindBalanceRoot()
    {
        DirectoryInfo? directory = new DirectoryInfo(AppContext.BaseDirectory);
        // The loop climbs parent folders until one contains RiseOfAges.sln; directory becomes null
        // once it passes the file system root.
        while (directory != null && !File.Exists(Path.Combine(directory.FullName, "RiseOfAges.sln")))
        {
            directory = directory.Parent;
        }
        if (directory == null)
        {
            throw new DirectoryNotFoundException("RiseOfAges.sln was not found above " + AppContext.BaseDirectory + ".");
        }
        // The Balance folder lies inside the Unity project folder that sits next to the solution.
        return Path.Combine(directory.FullName, "003_RiseOfAgesUnity", "Assets", "RiseOfAges", "Balance");
    }
}

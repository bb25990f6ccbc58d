/*
 * Reads the per-era balance CSV tables under a root directory's era_N folders and turns them into
 * simulation data: an EraOneBalance built by overwriting fallback values, a ProductionGraph of
 * resources, recipes, buildings, techs and deposits, and a BattleUnitCatalog. Every table goes
 * through ReadRows, which splits each line with SplitCsvLine and wraps it in a CsvRow so that
 * columns are looked up by header name. Small Parse helpers then turn cells into ints, Fix values,
 * flags, tiers, string lists and semicolon-separated id:amount lists. Required files and columns
 * throw when absent, while tech, deposits, worker priorities, era progression, nations, transport,
 * hero and cyber tables are skipped when their file is missing. All members are static and keep no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Loads balance assets from balance/era_{n}/*.csv into an EraOneBalance,
    /// starting from fallback values for assets a catalog does not carry.
    /// </summary>
    public static class BalanceCsvLoader
    {
        /// <summary>
        /// Checks that the root is not blank, then lets GetEraDirectory build and range-check the
        /// era_N path. The directory itself is not checked here; if it is missing, the first
        /// ReadRows call (economy.csv) throws FileNotFoundException.
        /// </summary>
        public static EraOneBalance LoadEra(int eraIndex, string balanceRootDirectory)
        {
            if (string.IsNullOrWhiteSpace(balanceRootDirectory)) {
                throw new ArgumentException("Balance root directory is required.", nameof(balanceRootDirectory));
            }

            return LoadEraBalance(eraIndex, GetEraDirectory(balanceRootDirectory, eraIndex));
        }

        /// <summary>
        /// Probes era_1, era_2 and onward, and stops at the first index whose directory does not
        /// exist. For example, with era_1, era_2 and era_4 present, two eras load and era_4 is
        /// never reached. The returned array holds era i+1 at index i.
        /// </summary>
        public static EraOneBalance[] LoadEraCatalog(string balanceRootDirectory)
        {
            if (string.IsNullOrWhiteSpace(balanceRootDirectory)) {
                throw new ArgumentException("Balance root directory is required.", nameof(balanceRootDirectory));
            }

            List<EraOneBalance> loaded = new List<EraOneBalance>();
            // Starts at 1 because GetEraDirectory rejects any index below 1.
            int eraIndex = 1;
            while (true) {
                string eraDirectory = GetEraDirectory(balanceRootDirectory, eraIndex);
                if (!Directory.Exists(eraDirectory)) {
                    break;
                }
                // Each era is fully loaded before the next directory is probed, so a bad file in
                // era 2 throws before era 3 is even checked.
                loaded.Add(LoadEraDirectory(eraIndex, eraDirectory));
                eraIndex++;
            }

            // A missing era_1 ends the loop at once, so this throws even when higher-numbered
            // folders exist.
            if (loaded.Count == 0) {
                throw new DirectoryNotFoundException("No era balance directories were found under " + balanceRootDirectory + ".");
            }
            return loaded.ToArray();
        }

        /// <summary>
        /// Always loads with era index 1, whatever folder is given. That index is what
        /// LoadEraProgression compares from_era against.
        /// </summary>
        public static EraOneBalance LoadEraOne(string eraDirectory)
        {
            return LoadEraBalance(1, eraDirectory);
        }

        /// <summary>
        /// Public entry point that takes an explicit index and folder. LoadEraCatalog uses it for
        /// every era it finds.
        /// </summary>
        public static EraOneBalance LoadEraDirectory(int eraIndex, string eraDirectory)
        {
            return LoadEraBalance(eraIndex, eraDirectory);
        }

        /// <summary>
        /// Builds the path to era_N/units.csv. Unlike LoadEra, it does not check the root for blank
        /// text first.
        /// </summary>
        public static BattleUnitCatalog LoadBattleUnits(int eraIndex, string balanceRootDirectory)
        {
            return LoadBattleUnits(Path.Combine(GetEraDirectory(balanceRootDirectory, eraIndex), "units.csv"));
        }

        /// <summary>
        /// Produces one definition per non-blank data row, in file order. The id, attack, defense,
        /// health, speed and cost columns are required. training_time_s defaults to 60 when blank
        /// or absent. resource_cost becomes a per-resource array that is all zeros when blank. A
        /// file with only a header gives an empty catalog.
        /// </summary>
        public static BattleUnitCatalog LoadBattleUnits(string unitsCsvPath)
        {
            List<CsvRow> rows = ReadRows(unitsCsvPath);
            BattleUnitDefinition[] units = new BattleUnitDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                units[i] = new BattleUnitDefinition(
                    row.Get("id"),
                    ParseWhole(row.Get("attack")),
                    ParseWhole(row.Get("defense")),
                    ParseWhole(row.Get("health")),
                    ParseWhole(row.Get("speed")),
                    ParseFix(row.Get("cost")),
                    ParseOptionalWhole(row.GetOptional("training_time_s"), 60),
                    ParseResourceStorageCapacities(row.GetOptional("resource_cost")));
            }
            return new BattleUnitCatalog(units);
        }

        /// <summary>
        /// Same root validation as LoadEra, then delegates to the directory form.
        /// </summary>
        public static ProductionGraph LoadProductionGraph(int eraIndex, string balanceRootDirectory)
        {
            if (string.IsNullOrWhiteSpace(balanceRootDirectory)) {
                throw new ArgumentException("Balance root directory is required.", nameof(balanceRootDirectory));
            }

            return LoadProductionGraphDirectory(eraIndex, GetEraDirectory(balanceRootDirectory, eraIndex));
        }

        /// <summary>
        /// Reads resources.csv, recipes.csv and buildings.csv again, this time keeping their raw
        /// string ids and extra columns. LoadEraBalance reads the same files but keeps only the
        /// values that map onto known enums. The resource, recipe and building files must exist;
        /// tech.csv and deposits.csv may be absent.
        /// </summary>
        public static ProductionGraph LoadProductionGraphDirectory(int eraIndex, string eraDirectory)
        {
            if (string.IsNullOrWhiteSpace(eraDirectory)) {
                throw new ArgumentException("Era balance directory is required.", nameof(eraDirectory));
            }

            // Arguments are evaluated left to right, so a missing or malformed resources.csv
            // throws before the recipe file is opened.
            return new ProductionGraph(
                eraIndex,
                LoadProductionResources(Path.Combine(eraDirectory, "resources.csv")),
                LoadProductionRecipes(Path.Combine(eraDirectory, "recipes.csv")),
                LoadProductionBuildings(Path.Combine(eraDirectory, "buildings.csv")),
                LoadProductionTechs(Path.Combine(eraDirectory, "tech.csv")),
                LoadProductionDeposits(Path.Combine(eraDirectory, "deposits.csv")));
        }

        /// <summary>
        /// For example, root "balance" and index 3 give balance/era_3, using the platform's path
        /// separator. The number is formatted with the invariant culture so the folder name does
        /// not depend on the machine's locale.
        /// </summary>
        public static string GetEraDirectory(string balanceRootDirectory, int eraIndex)
        {
            if (eraIndex < 1) {
                throw new ArgumentOutOfRangeException(nameof(eraIndex));
            }

            return Path.Combine(balanceRootDirectory, "era_" + eraIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The tier comes from the tier column, or is inferred from category when that cell is
        /// blank. era defaults to 1 and unit defaults to "unit". storable is read with Get, so the
        /// column must exist, but a blank cell still falls back to false. is_energy and is_abstract
        /// are optional flags.
        /// </summary>
        private static ProductionResourceNode[] LoadProductionResources(string path)
        {
            List<CsvRow> rows = ReadRows(path);
            ProductionResourceNode[] resources = new ProductionResourceNode[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                resources[i] = new ProductionResourceNode(
                    row.Get("id"),
                    row.GetOptional("name_en"),
                    row.GetOptional("category"),
                    ParseProductionTier(row.GetOptional("tier"), row.GetOptional("category")),
                    ParseOptionalWhole(row.GetOptional("era"), 1),
                    ParseFix(row.Get("base_price")),
                    ParseFlag(row.Get("storable"), false),
                    ParseOptionalText(row.GetOptional("unit"), "unit"),
                    ParseFlag(row.GetOptional("is_energy"), false),
                    ParseFlag(row.GetOptional("is_abstract"), false));
            }
            return resources;
        }

        /// <summary>
        /// inputs, outputs and energy_in are id:amount lists, and each is empty when blank.
        /// cycle_time_s is a required whole number. tech_required is passed through raw, as an
        /// empty string when the column is missing or blank.
        /// </summary>
        private static ProductionRecipeEdge[] LoadProductionRecipes(string path)
        {
            List<CsvRow> rows = ReadRows(path);
            ProductionRecipeEdge[] recipes = new ProductionRecipeEdge[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                recipes[i] = new ProductionRecipeEdge(
                    row.Get("id"),
                    row.Get("building_id"),
                    ParseProductionAmounts(row.GetOptional("inputs")),
                    ParseProductionAmounts(row.GetOptional("outputs")),
                    ParseProductionAmounts(row.GetOptional("energy_in")),
                    ParseWhole(row.Get("cycle_time_s")),
                    row.GetOptional("tech_required"));
            }
            return recipes;
        }

        /// <summary>
        /// Worker entries are collapsed into one total by ParseWorkerSlots. build_cost and power_in
        /// stay as raw id:amount pairs, so their resource ids are not checked here.
        /// </summary>
        private static ProductionBuildingNode[] LoadProductionBuildings(string path)
        {
            List<CsvRow> rows = ReadRows(path);
            ProductionBuildingNode[] buildings = new ProductionBuildingNode[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                // The sizes are read before the constructor call because the default footprint
                // text is built from them. For example, size_x 2, size_y 3 and a blank footprint
                // give "2x3"; blank sizes give "1x1".
                int sizeX = ParseOptionalWhole(row.GetOptional("size_x"), 1);
                int sizeY = ParseOptionalWhole(row.GetOptional("size_y"), 1);
                buildings[i] = new ProductionBuildingNode(
                    row.Get("id"),
                    row.GetOptional("name_en"),
                    row.GetOptional("category"),
                    ParseOptionalWhole(row.GetOptional("era"), 1),
                    sizeX,
                    sizeY,
                    ParseProductionAmounts(row.GetOptional("build_cost")),
                    ParseOptionalWhole(row.GetOptional("build_time_s"), 0),
                    ParseWorkerSlots(row.GetOptional("workers")),
                    ParseProductionAmounts(row.GetOptional("power_in")),
                    ParseOptionalText(row.GetOptional("footprint"), sizeX.ToString(CultureInfo.InvariantCulture) + "x" + sizeY.ToString(CultureInfo.InvariantCulture)),
                    row.GetOptional("requires_deposit"),
                    row.GetOptional("tech_required"));
            }
            return buildings;
        }

        /// <summary>
        /// prereq_techs and unlocks are semicolon lists with blank entries dropped. cost_research
        /// defaults to zero and era defaults to 1.
        /// </summary>
        private static ProductionTechNode[] LoadProductionTechs(string path)
        {
            // tech.csv is optional: a base-building era may not ship one.
            if (!File.Exists(path)) {
                // Returns an empty array rather than null, so graph code can iterate without a
                // null check.
                return Array.Empty<ProductionTechNode>();
            }
            List<CsvRow> rows = ReadRows(path);
            ProductionTechNode[] techs = new ProductionTechNode[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                techs[i] = new ProductionTechNode(
                    row.Get("id"),
                    row.GetOptional("name"),
                    ParseOptionalWhole(row.GetOptional("era"), 1),
                    ParseOptionalFix(row.GetOptional("cost_research"), Fix.Zero),
                    ParseStringList(row.GetOptional("prereq_techs")),
                    ParseStringList(row.GetOptional("unlocks")));
            }
            return techs;
        }

        /// <summary>
        /// resource_id is required. renewable defaults to false and stock defaults to 0. spawn_tag
        /// is passed through raw.
        /// </summary>
        private static ProductionDepositNode[] LoadProductionDeposits(string path)
        {
            // deposits.csv is optional: a fully base-building era may have no deposit catalog yet.
            if (!File.Exists(path)) {
                return Array.Empty<ProductionDepositNode>();
            }
            List<CsvRow> rows = ReadRows(path);
            ProductionDepositNode[] deposits = new ProductionDepositNode[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                deposits[i] = new ProductionDepositNode(
                    row.Get("id"),
                    row.Get("resource_id"),
                    ParseOptionalWhole(row.GetOptional("era"), 1),
                    ParseFlag(row.GetOptional("renewable"), false),
                    ParseOptionalWhole(row.GetOptional("stock"), 0),
                    row.GetOptional("spawn_tag"));
            }
            return deposits;
        }

        /// <summary>
        /// Starts from CreateFallback defaults, and each loader overwrites only what its rows name,
        /// so any value a table leaves out keeps its fallback. The call order matters: the era
        /// index and a disabled transition are stored before LoadEraProgression, which compares
        /// each row's from_era against that index. Every file here except worker_priorities,
        /// era_progression, nations, transport and the hero and cyber tables is required, and
        /// ReadRows throws if one is missing.
        /// </summary>
        private static EraOneBalance LoadEraBalance(int eraIndex, string eraDirectory)
        {
            if (string.IsNullOrWhiteSpace(eraDirectory)) {
                throw new ArgumentException("Era balance directory is required.", nameof(eraDirectory));
            }

            EraOneBalance balance = EraOneBalance.CreateFallback();
            balance.SetEraIndex(eraIndex);
            // If era_progression.csv is absent or has no row for this era, this disabled
            // transition is what remains.
            balance.SetEraTransition(EraTransitionBalance.Disabled(eraIndex));
            LoadEconomy(Path.Combine(eraDirectory, "economy.csv"), balance);
            LoadResources(Path.Combine(eraDirectory, "resources.csv"), balance);
            LoadProfessions(Path.Combine(eraDirectory, "professions.csv"), balance);
            LoadRecipes(Path.Combine(eraDirectory, "recipes.csv"), balance);
            LoadBuildings(Path.Combine(eraDirectory, "buildings.csv"), balance);
            LoadWorkerPriorities(Path.Combine(eraDirectory, "worker_priorities.csv"), balance);
            LoadCitizens(Path.Combine(eraDirectory, "citizens.csv"), balance);
            // needs.csv is only validated and nothing from it is stored; LoadHomes supplies the
            // requirements that are used.
            LoadNeeds(Path.Combine(eraDirectory, "needs.csv"));
            LoadHomes(Path.Combine(eraDirectory, "homes.csv"), balance);
            LoadEraProgression(Path.Combine(eraDirectory, "era_progression.csv"), balance);
            // In this path units.csv is required, because LoadBattleUnits goes straight to
            // ReadRows without an existence check.
            balance.SetBattleUnits(LoadBattleUnits(Path.Combine(eraDirectory, "units.csv")));
            LoadTradeNations(Path.Combine(eraDirectory, "nations.csv"), balance);
            LoadTradeTransports(Path.Combine(eraDirectory, "transport.csv"), balance);
            LoadHeroItems(Path.Combine(eraDirectory, "hero_items.csv"), balance);
            LoadHeroRecipes(Path.Combine(eraDirectory, "hero_recipes.csv"), balance);
            LoadHeroAbilities(Path.Combine(eraDirectory, "hero_abilities.csv"), balance);
            LoadCyberUpgrades(Path.Combine(eraDirectory, "cyber_upgrades.csv"), balance);
            return balance;
        }

        /// <summary>
        /// Each row passes one param/value pair to SetEconomyValue. The value goes through decimal
        /// parsing, so a blank or non-numeric value throws FormatException.
        /// </summary>
        private static void LoadEconomy(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                balance.SetEconomyValue(row.Get("param"), ParseFix(row.Get("value")));
            }
        }

        /// <summary>
        /// Only base_price is taken from resources.csv here; the descriptive columns are read by
        /// LoadProductionResources.
        /// </summary>
        private static void LoadResources(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                ResourceId resource;
                // Unknown resource ids are resources the game does not carry yet;
                // skip them rather than crash, so resource catalogs may lead the game.
                if (ResourceIds.TryFromCsvId(row.Get("id"), out resource)) {
                    balance.SetBasePrice(resource, ParseFix(row.Get("base_price")));
                }
            }
        }

        /// <summary>
        /// Builds the complete wage array and hands it over in one call. An empty file yields an
        /// empty array rather than leaving the fallback wages.
        /// </summary>
        private static void LoadProfessions(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            ProfessionWage[] wages = new ProfessionWage[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                wages[i] = new ProfessionWage(row.Get("id"), ParseFix(row.Get("wage_per_min")));
            }
            balance.SetWages(wages);
        }

        /// <summary>
        /// Cycle times are keyed by the recipe's raw id string, not mapped to an enum, so every row
        /// is passed on.
        /// </summary>
        private static void LoadRecipes(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                balance.SetRecipeCycle(row.Get("id"), ParseWhole(row.Get("cycle_time_s")));
            }
        }

        /// <summary>
        /// Rows whose id TryMapBuildingKind does not know are skipped without error. For a known
        /// building, a blank or missing storage_cap skips every setting on that row, including
        /// build cost, workers, footprint, era and service radius.
        /// </summary>
        private static void LoadBuildings(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                BuildingKind kind;
                if (TryMapBuildingKind(row.Get("id"), out kind)) {
                    string cap = row.GetOptional("storage_cap");
                    if (!string.IsNullOrWhiteSpace(cap)) {
                        int genericCap = ParseWhole(cap);
                        int[] specificCaps = ParseResourceStorageCapacities(row.GetOptional("resource_caps"));
                        balance.SetBuildingStorage(kind, genericCap, specificCaps);
                        // build_cost goes through ParseResourceStorageCapacities, so an unknown
                        // resource id throws here, whereas LoadProductionBuildings keeps the same
                        // cell as unchecked pairs.
                        balance.SetBuildingBuildCost(kind, ParseResourceStorageCapacities(row.GetOptional("build_cost")));
                        balance.SetBuildingWorkerSlots(kind, ParseWorkerSlots(row.GetOptional("workers")));
                        balance.SetBuildingFootprint(
                            kind,
                            ParseOptionalWhole(row.GetOptional("size_x"), 1),
                            ParseOptionalWhole(row.GetOptional("size_y"), 1));
                        // era and service_radius_m are only applied when present, so a blank cell
                        // keeps the fallback value rather than writing zero.
                        string era = row.GetOptional("era");
                        if (!string.IsNullOrWhiteSpace(era)) {
                            balance.SetBuildingUnlockEra(kind, ParseWhole(era));
                        }
                        string serviceRadius = row.GetOptional("service_radius_m");
                        if (!string.IsNullOrWhiteSpace(serviceRadius)) {
                            balance.SetBuildingServiceRadius(kind, ParseWhole(serviceRadius));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optional file. Unknown building ids are skipped, and priority must be a whole number.
        /// </summary>
        private static void LoadWorkerPriorities(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                BuildingKind kind;
                if (TryMapBuildingKind(row.Get("building_id"), out kind)) {
                    balance.SetBuildingWorkerPriority(kind, ParseWhole(row.Get("priority")));
                }
            }
        }

        /// <summary>
        /// Same param/value layout as economy.csv, applied through SetCitizenValue.
        /// </summary>
        private static void LoadCitizens(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                balance.SetCitizenValue(row.Get("param"), ParseFix(row.Get("value")));
            }
        }

        /// <summary>
        /// Each id must be a need ParseKnownNeedId accepts, and the type, satisfied_by and check
        /// columns must exist, or the load throws.
        /// </summary>
        private static void LoadNeeds(string path)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                // needs.csv remains the semantic catalog and is only validated here;
                // homes.csv carries the executable home requirement IDs.
                ParseKnownNeedId(row.Get("id"));
                // These results are discarded. The calls only force the columns to be present,
                // since Get throws for a column missing from the header.
                row.Get("type");
                row.Get("satisfied_by");
                row.Get("check");
            }
        }

        /// <summary>
        /// Every column is required. Because SplitCsvLine trims cells, a blank level, capacity or
        /// degrade_grace_s reaches int.Parse as an empty string and throws FormatException. A blank
        /// upgrade_needs gives an empty need set, and a blank upgrade_cost gives all zeros.
        /// </summary>
        private static void LoadHomes(string path, EraOneBalance balance)
        {
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                int level = ParseWhole(row.Get("level"));
                int capacity = ParseWhole(row.Get("capacity"));
                HomeNeedSet upgradeNeeds = ParseHomeNeeds(row.Get("upgrade_needs"));
                int[] upgradeCost = ParseResourceStorageCapacities(row.Get("upgrade_cost"));
                int graceSeconds = ParseWhole(row.Get("degrade_grace_s"));
                balance.SetHomeLevel(new HomeLevelBalance(
                    level,
                    capacity,
                    upgradeNeeds,
                    upgradeCost,
                    graceSeconds));
            }
        }

        /// <summary>
        /// Reads the optional era progression contract for the loaded era. A row whose
        /// to_era does not lie beyond from_era disables the transition.
        /// </summary>
        private static void LoadEraProgression(string path, EraOneBalance balance)
        {
            // Without the file, the disabled transition set in LoadEraBalance stays in place.
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                // Rows for other eras are skipped before to_era is read. Only the first row
                // matching the loaded era is used, because both branches below return. For
                // example, loading era 2 with rows 1→2 and 2→3 skips the first row and sets the
                // 2→3 transition. from_era is parsed on every row up to the match, so a malformed
                // earlier row throws.
                int fromEra = ParseWhole(row.Get("from_era"));
                if (fromEra != balance.EraIndex) {
                    continue;
                }
                int toEra = ParseWhole(row.Get("to_era"));
                // For example, a 3→3 or 3→2 row disables the transition instead of storing it.
                if (toEra <= fromEra) {
                    balance.SetEraTransition(EraTransitionBalance.Disabled(balance.EraIndex));
                    return;
                }
                // All six threshold columns are required on the matching row, and any blank value
                // throws FormatException.
                balance.SetEraTransition(new EraTransitionBalance(
                    fromEra,
                    toEra,
                    ParseWhole(row.Get("required_townhall_level")),
                    ParseWhole(row.Get("min_population")),
                    ParseWhole(row.Get("required_home_level")),
                    ParseWhole(row.Get("min_home_level_percent")),
                    ParseFix(row.Get("min_treasury")),
                    ParseWhole(row.Get("min_tools"))));
                return;
            }
        }

        /// <summary>
        /// Blank cells fall back as follows: start_era 1, development rate the ratio 3 to 10, price
        /// level 1, treasury 1000 and reserves 200. surplus and demand become per-resource arrays
        /// in which an unknown resource id throws.
        /// </summary>
        private static void LoadTradeNations(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            TradeNationDefinition[] nations = new TradeNationDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                nations[i] = new TradeNationDefinition(
                    row.Get("id"),
                    row.GetOptional("name"),
                    row.GetOptional("currency"),
                    row.GetOptional("specialization"),
                    ParseOptionalWhole(row.GetOptional("start_era"), 1),
                    ParseOptionalFix(row.GetOptional("development_rate_per_min"), Fix.FromRatio(3, 10)),
                    ParseOptionalFix(row.GetOptional("base_price_level"), Fix.One),
                    ParseOptionalFix(row.GetOptional("starting_treasury"), Fix.FromInt(1000)),
                    ParseOptionalFix(row.GetOptional("starting_reserves"), Fix.FromInt(200)),
                    ParseResourceStorageCapacities(row.GetOptional("surplus")),
                    ParseResourceStorageCapacities(row.GetOptional("demand")));
            }
            balance.SetTradeNations(nations);
        }

        /// <summary>
        /// Blank cells fall back to era 1, capacity 1, speed 6 and cost zero. Only id is required.
        /// </summary>
        private static void LoadTradeTransports(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            TradeTransportDefinition[] transports = new TradeTransportDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                transports[i] = new TradeTransportDefinition(
                    row.Get("id"),
                    row.GetOptional("name"),
                    ParseOptionalWhole(row.GetOptional("era"), 1),
                    ParseOptionalWhole(row.GetOptional("capacity"), 1),
                    ParseOptionalFix(row.GetOptional("speed_tiles_per_min"), Fix.FromInt(6)),
                    ParseOptionalFix(row.GetOptional("cost"), Fix.Zero));
            }
            balance.SetTradeTransports(transports);
        }

        /// <summary>
        /// slot is required and must be weapon, armor or accessory. Bonuses default to 0, level_req
        /// to 1 and cost to zero. rarity is passed through raw.
        /// </summary>
        private static void LoadHeroItems(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            HeroItemDefinition[] items = new HeroItemDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                items[i] = new HeroItemDefinition(
                    row.Get("id"),
                    ParseHeroItemSlot(row.Get("slot")),
                    ParseOptionalWhole(row.GetOptional("attack_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("defense_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("health_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("level_req"), 1),
                    row.GetOptional("rarity"),
                    ParseOptionalFix(row.GetOptional("cost"), Fix.Zero));
            }
            balance.SetHeroItems(items);
        }

        /// <summary>
        /// item_id is required, and inputs is a per-resource array in which an unknown id throws.
        /// </summary>
        private static void LoadHeroRecipes(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            HeroRecipeDefinition[] recipes = new HeroRecipeDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                // duration_ticks is preferred. When it is blank, zero or negative, duration_s is
                // used, and if that is blank too the duration becomes 1. For example,
                // duration_ticks 0 with duration_s 30 gives 30. Whichever column supplies it, the
                // number is passed on as read.
                int duration = ParseOptionalWhole(row.GetOptional("duration_ticks"), 0);
                if (duration <= 0) {
                    duration = ParseOptionalWhole(row.GetOptional("duration_s"), 1);
                }
                recipes[i] = new HeroRecipeDefinition(
                    row.Get("item_id"),
                    ParseResourceStorageCapacities(row.GetOptional("inputs")),
                    duration,
                    ParseOptionalWhole(row.GetOptional("required_building_level"), 1),
                    ParseOptionalWhole(row.GetOptional("required_era"), 1),
                    row.GetOptional("tech_required"));
            }
            balance.SetHeroRecipes(recipes);
        }

        /// <summary>
        /// type counts as active only when it equals "active" ignoring case; any other text,
        /// including blank, makes the ability passive. point_cost and level_req default to 1, and
        /// all bonuses and the cooldown default to 0.
        /// </summary>
        private static void LoadHeroAbilities(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            HeroAbilityDefinition[] abilities = new HeroAbilityDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                abilities[i] = new HeroAbilityDefinition(
                    row.Get("id"),
                    row.GetOptional("branch"),
                    string.Equals(row.GetOptional("type"), "active", StringComparison.OrdinalIgnoreCase),
                    ParseOptionalWhole(row.GetOptional("point_cost"), 1),
                    ParseOptionalWhole(row.GetOptional("level_req"), 1),
                    row.GetOptional("prereq"),
                    ParseOptionalWhole(row.GetOptional("attack_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("defense_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("health_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("camp_power_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("raid_defense_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("presence_bonus"), 0),
                    ParseOptionalWhole(row.GetOptional("cooldown_ticks"), 0));
            }
            balance.SetHeroAbilities(abilities);
        }

        /// <summary>
        /// branch is required and must name a known branch. The base costs default to 0,
        /// growth_percent to 40 and effect_per_level to 1.
        /// </summary>
        private static void LoadCyberUpgrades(string path, EraOneBalance balance)
        {
            if (!File.Exists(path)) {
                return;
            }
            List<CsvRow> rows = ReadRows(path);
            CyberUpgradeDefinition[] upgrades = new CyberUpgradeDefinition[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                CsvRow row = rows[i];
                upgrades[i] = new CyberUpgradeDefinition(
                    row.Get("id"),
                    row.GetOptional("display_name"),
                    ParseCyberUpgradeBranch(row.Get("branch")),
                    ParseOptionalWhole(row.GetOptional("base_data"), 0),
                    ParseOptionalWhole(row.GetOptional("base_chips"), 0),
                    ParseOptionalWhole(row.GetOptional("base_ai"), 0),
                    ParseOptionalWhole(row.GetOptional("growth_percent"), 40),
                    ParseOptionalWhole(row.GetOptional("effect_per_level"), 1),
                    row.GetOptional("prereq"));
            }
            balance.SetCyberUpgrades(upgrades);
        }

        /// <summary>
        /// Matches ignoring case. A blank or unknown value throws rather than picking a default
        /// branch.
        /// </summary>
        private static CyberUpgradeBranch ParseCyberUpgradeBranch(string value)
        {
            if (string.Equals(value, "economy", StringComparison.OrdinalIgnoreCase)) return CyberUpgradeBranch.Economy;
            if (string.Equals(value, "warfare", StringComparison.OrdinalIgnoreCase)) return CyberUpgradeBranch.Warfare;
            if (string.Equals(value, "influence", StringComparison.OrdinalIgnoreCase)) return CyberUpgradeBranch.Influence;
            throw new InvalidOperationException("Unknown cyber upgrade branch '" + value + "'.");
        }

        /// <summary>
        /// Ignores case, like the branch parser. Any other slot name, including a blank cell,
        /// throws InvalidOperationException.
        /// </summary>
        private static HeroItemSlot ParseHeroItemSlot(string value)
        {
            if (string.Equals(value, "weapon", StringComparison.OrdinalIgnoreCase)) {
                return HeroItemSlot.Weapon;
            }
            if (string.Equals(value, "armor", StringComparison.OrdinalIgnoreCase)) {
                return HeroItemSlot.Armor;
            }
            if (string.Equals(value, "accessory", StringComparison.OrdinalIgnoreCase)) {
                return HeroItemSlot.Accessory;
            }
            throw new InvalidOperationException("Unknown hero item slot '" + value + "'.");
        }

        /// <summary>
        /// The first line is always the header and later lines become rows. Blank or
        /// whitespace-only lines are skipped anywhere after the header. An empty file, or one with
        /// only a header, gives no rows. Every row shares the same header array.
        /// </summary>
        private static List<CsvRow> ReadRows(string path)
        {
            if (!File.Exists(path)) {
                throw new FileNotFoundException("Balance CSV file was not found.", path);
            }
            string[] lines = File.ReadAllLines(path);
            List<CsvRow> rows = new List<CsvRow>();
            if (lines.Length == 0) {
                return rows;
            }
            // Duplicate header names are not rejected; CsvRow lookups return the first match.
            string[] header = SplitCsvLine(lines[0]);
            // Strip a UTF-8 BOM from the first column (spreadsheet tools often
            // save with a signature). Without this, "era,..." became "\uFEFFera" and
            // GetOptional("era") returned empty, silently defaulting to era 1.
            if (header.Length > 0) {
                header[0] = header[0].TrimStart('\uFEFF');
            }
            for (int i = 1; i < lines.Length; i++) {
                // Whitespace-only lines are dropped so that trailing newlines or spacer lines do
                // not become rows of empty cells.
                if (!string.IsNullOrWhiteSpace(lines[i])) {
                    rows.Add(new CsvRow(header, SplitCsvLine(lines[i])));
                }
            }
            return rows;
        }

        /// <summary>
        /// A double quote toggles quoted mode, so commas inside quotes do not split, but the quote
        /// characters stay in the cell text. For example, a, "b,c" ,d gives a, "b,c" with its
        /// quotes, and d. Each cell is trimmed. A trailing comma yields an empty last cell, and an
        /// empty line yields one empty cell.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            List<string> cells = new List<string>();
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++) {
                char c = line[i];
                if (c == '"') {
                    quoted = !quoted;
                } else if (c == ',' && !quoted) {
                    // Trimming means padded cells such as " 12 " parse, and Get and GetOptional
                    // never return surrounding spaces.
                    cells.Add(line.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            // The last cell is added after the loop because no comma follows it.
            cells.Add(line.Substring(start).Trim());
            return cells.ToArray();
        }

        /// <summary>
        /// Parses as decimal with the invariant culture, so '.' is the decimal point whatever the
        /// machine's locale. NumberStyles.Number allows a sign and thousands separators but not
        /// exponents. A blank value throws FormatException.
        /// </summary>
        private static Fix ParseFix(string value)
        {
            return Fix.FromDecimal(decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture));
        }

        private static Fix ParseOptionalFix(string value, Fix fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : ParseFix(value);
        }

        /// <summary>
        /// NumberStyles.Integer accepts an optional sign but no decimals, so "1.5" throws
        /// FormatException and values beyond int range throw OverflowException.
        /// </summary>
        private static int ParseWhole(string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only a blank value takes the fallback; non-blank text that does not parse still throws.
        /// </summary>
        private static int ParseOptionalWhole(string value, int fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : ParseWhole(value);
        }

        private static string ParseOptionalText(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        /// <summary>
        /// Accepts 1, true or yes for true and 0, false or no for false, with the words matched
        /// ignoring case. Anything else, such as "Y", throws. A blank value returns the fallback.
        /// </summary>
        private static bool ParseFlag(string value, bool fallback)
        {
            if (string.IsNullOrWhiteSpace(value)) {
                return fallback;
            }
            string trimmed = value.Trim();
            if (string.Equals(trimmed, "1", StringComparison.Ordinal)
                || string.Equals(trimmed, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(trimmed, "yes", StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            if (string.Equals(trimmed, "0", StringComparison.Ordinal)
                || string.Equals(trimmed, "false", StringComparison.OrdinalIgnoreCase)
                || string.Equals(trimmed, "no", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            throw new InvalidOperationException("Invalid boolean flag '" + value + "'.");
        }

        /// <summary>
        /// T0 to T5 are matched ignoring case. A blank tier falls through to InferProductionTier,
        /// and any other text, such as "T6", throws.
        /// </summary>
        private static ProductionTier ParseProductionTier(string tier, string category)
        {
            if (string.Equals(tier, "T0", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T0;
            }
            if (string.Equals(tier, "T1", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T1;
            }
            if (string.Equals(tier, "T2", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T2;
            }
            if (string.Equals(tier, "T3", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T3;
            }
            if (string.Equals(tier, "T4", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T4;
            }
            if (string.Equals(tier, "T5", StringComparison.OrdinalIgnoreCase)) {
                return ProductionTier.T5;
            }
            if (string.IsNullOrWhiteSpace(tier)) {
                return InferProductionTier(category);
            }
            throw new InvalidOperationException("Invalid production tier '" + tier + "'.");
        }

        /// <summary>
        /// Unlike the tier, categories are compared case-sensitively, so "Food" does not match and
        /// gets T0. Blank or unrecognised categories also give T0.
        /// </summary>
        private static ProductionTier InferProductionTier(string category)
        {
            if (string.Equals(category, "intermediate", StringComparison.Ordinal)) {
                return ProductionTier.T1;
            }
            if (string.Equals(category, "goods", StringComparison.Ordinal)) {
                return ProductionTier.T4;
            }
            if (string.Equals(category, "abstract", StringComparison.Ordinal)) {
                return ProductionTier.T5;
            }
            if (string.Equals(category, "food", StringComparison.Ordinal)) {
                return ProductionTier.T2;
            }
            return ProductionTier.T0;
        }

        /// <summary>
        /// For example, "wood:2; stone:1" gives two amounts in that order. Empty entries, such as
        /// one after a trailing ';', are skipped. An entry without exactly one ':' throws. Ids are
        /// not checked against ResourceIds, and a repeated id stays as a separate entry.
        /// </summary>
        private static ProductionAmount[] ParseProductionAmounts(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) {
                return Array.Empty<ProductionAmount>();
            }
            string[] entries = value.Split(';');
            List<ProductionAmount> amounts = new List<ProductionAmount>();
            for (int i = 0; i < entries.Length; i++) {
                string trimmed = entries[i].Trim();
                if (trimmed.Length == 0) {
                    continue;
                }
                string[] pair = trimmed.Split(':');
                if (pair.Length != 2) {
                    throw new InvalidOperationException("Invalid production amount entry '" + trimmed + "'.");
                }
                amounts.Add(new ProductionAmount(pair[0].Trim(), ParseWhole(pair[1].Trim())));
            }
            return amounts.ToArray();
        }

        /// <summary>
        /// Splits on ';', trims each entry and drops empty ones, so "a; ;b;" gives a and b.
        /// </summary>
        private static string[] ParseStringList(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) {
                return Array.Empty<string>();
            }
            string[] entries = value.Split(';');
            List<string> list = new List<string>();
            for (int i = 0; i < entries.Length; i++) {
                string trimmed = entries[i].Trim();
                if (trimmed.Length > 0) {
                    list.Add(trimmed);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns an array of ResourceIds.Count zeros with each named resource's slot set. Unlike
        /// LoadResources, an unknown id throws here. A repeated id keeps the last value, so
        /// "wood:5;wood:8" stores 8.
        /// </summary>
        private static int[] ParseResourceStorageCapacities(string value)
        {
            int[] caps = new int[ResourceIds.Count];
            if (string.IsNullOrWhiteSpace(value)) {
                return caps;
            }
            string[] entries = value.Split(';');
            for (int i = 0; i < entries.Length; i++) {
                string trimmed = entries[i].Trim();
                if (trimmed.Length == 0) {
                    continue;
                }
                string[] pair = trimmed.Split(':');
                if (pair.Length != 2) {
                    throw new InvalidOperationException("Invalid resource capacity entry '" + trimmed + "'.");
                }
                ResourceId resource;
                if (!ResourceIds.TryFromCsvId(pair[0].Trim(), out resource)) {
                    throw new InvalidOperationException("Unknown resource id '" + pair[0] + "' in resource capacity entry.");
                }
                caps[ResourceIds.ToIndex(resource)] = ParseWhole(pair[1].Trim());
            }
            return caps;
        }

        /// <summary>
        /// Adds up the amounts and ignores the names before each ':'. For example,
        /// "farmer:2;miller:1" gives 3, and a blank value gives 0.
        /// </summary>
        private static int ParseWorkerSlots(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) {
                return 0;
            }
            string[] entries = value.Split(';');
            int count = 0;
            for (int i = 0; i < entries.Length; i++) {
                string trimmed = entries[i].Trim();
                if (trimmed.Length == 0) {
                    continue;
                }
                string[] pair = trimmed.Split(':');
                if (pair.Length != 2) {
                    throw new InvalidOperationException("Invalid worker entry '" + trimmed + "'.");
                }
                // checked makes a sum past int.MaxValue throw OverflowException instead of
                // wrapping to a negative count.
                count = checked(count + ParseWhole(pair[1].Trim()));
            }
            return count;
        }

        /// <summary>
        /// Turns semicolon tokens into need flags and a per-resource requirement array. food_any
        /// also raises the distinct-food minimum to at least 1, and food_types:N raises it to N.
        /// For example, "water;food_any;food_types:3" requires water and food with at least 3
        /// distinct foods. A token naming a known resource sets that resource's requirement to 1,
        /// and any other token is ignored.
        /// </summary>
        private static HomeNeedSet ParseHomeNeeds(string value)
        {
            bool requireWater = false;
            bool requireFoodAny = false;
            int minDistinctFoods = 0;
            bool requireMarketAccess = false;
            bool requireTools = false;
            bool requireHealerCoverage = false;
            bool requireFirewatchCoverage = false;
            // Gets the resource-indexed array from EraOneBalance with no entries, so every
            // requirement starts at zero before the tokens set them.
            int[] requirements = EraOneBalance.CreateResourceCapacities(Array.Empty<ResourceStorageCapacity>());
            string[] entries = value.Split(';');
            for (int i = 0; i < entries.Length; i++) {
                string trimmed = entries[i].Trim();
                if (trimmed.Length == 0) {
                    continue;
                }
                if (string.Equals(trimmed, "water", StringComparison.Ordinal)) {
                    requireWater = true;
                } else if (string.Equals(trimmed, "food_any", StringComparison.Ordinal)) {
                    requireFoodAny = true;
                    minDistinctFoods = Math.Max(minDistinctFoods, 1);
                } else if (trimmed.StartsWith("food_types:", StringComparison.Ordinal)) {
                    // Math.Max keeps the larger value whatever the order, so "food_types:0" after
                    // food_any still leaves 1. A non-numeric count throws.
                    minDistinctFoods = Math.Max(minDistinctFoods, ParseWhole(trimmed.Substring("food_types:".Length)));
                } else if (string.Equals(trimmed, "market_access", StringComparison.Ordinal)) {
                    requireMarketAccess = true;
                } else if (string.Equals(trimmed, "tools", StringComparison.Ordinal)) {
                    requireTools = true;
                } else if (string.Equals(trimmed, "healer_coverage", StringComparison.Ordinal)) {
                    requireHealerCoverage = true;
                } else if (string.Equals(trimmed, "firewatch_coverage", StringComparison.Ordinal)) {
                    requireFirewatchCoverage = true;
                } else {
                    ResourceId resource;
                    if (ResourceIds.TryFromCsvId(trimmed, out resource)) {
                        requirements[ResourceIds.ToIndex(resource)] = 1;
                    }
                }
            }
            return HomeNeedSet.Create(
                requireWater,
                requireFoodAny,
                minDistinctFoods,
                requireMarketAccess,
                requireTools,
                requireHealerCoverage,
                requireFirewatchCoverage,
                requirements);
        }

        /// <summary>
        /// Accepts the same words ParseHomeNeeds understands, plus any known resource id, and
        /// throws for anything else. Only the food_types: prefix is checked here, not the number
        /// after it. The returned id is discarded by LoadNeeds.
        /// </summary>
        private static string ParseKnownNeedId(string id)
        {
            ResourceId resource;
            if (string.Equals(id, "water", StringComparison.Ordinal)
                || string.Equals(id, "food_any", StringComparison.Ordinal)
                || string.Equals(id, "market_access", StringComparison.Ordinal)
                || string.Equals(id, "tools", StringComparison.Ordinal)
                || string.Equals(id, "healer_coverage", StringComparison.Ordinal)
                || string.Equals(id, "firewatch_coverage", StringComparison.Ordinal)
                || id.StartsWith("food_types:", StringComparison.Ordinal)
                || ResourceIds.TryFromCsvId(id, out resource)) {
                return id;
            }
            throw new InvalidOperationException("Unknown need id '" + id + "'.");
        }

        /// <summary>
        /// Exact, case-sensitive mapping from CSV building ids to BuildingKind. Several ids differ
        /// from the enum names, such as village_hall to TownHall, storehouse to Storage,
        /// gatherer_hut to ForagerCamp and wheat_farm to Field.
        /// </summary>
        private static bool TryMapBuildingKind(string id, out BuildingKind kind)
        {
            switch (id) {
                case "village_hall":
                    kind = BuildingKind.TownHall;
                    return true;
                case "hut":
                    kind = BuildingKind.Hut;
                    return true;
                case "storehouse":
                    kind = BuildingKind.Storage;
                    return true;
                case "gatherer_hut":
                    kind = BuildingKind.ForagerCamp;
                    return true;
                case "woodcutter":
                    kind = BuildingKind.Woodcutter;
                    return true;
                case "stone_pit":
                    kind = BuildingKind.StonePit;
                    return true;
                case "wheat_farm":
                    kind = BuildingKind.Field;
                    return true;
                case "mill":
                    kind = BuildingKind.Mill;
                    return true;
                case "bakery":
                    kind = BuildingKind.Bakery;
                    return true;
                case "toolmaker":
                    kind = BuildingKind.Toolmaker;
                    return true;
                case "bronze_smelter":
                    kind = BuildingKind.BronzeSmelter;
                    return true;
                case "copper_mine":
                    kind = BuildingKind.CopperMine;
                    return true;
                case "tin_mine":
                    kind = BuildingKind.TinMine;
                    return true;
                case "clay_pit":
                    kind = BuildingKind.ClayPit;
                    return true;
                case "pottery_workshop":
                    kind = BuildingKind.PotteryWorkshop;
                    return true;
                case "iron_mine":
                    kind = BuildingKind.IronMine;
                    return true;
                case "coal_mine":
                    kind = BuildingKind.CoalMine;
                    return true;
                case "steel_forge":
                    kind = BuildingKind.SteelForge;
                    return true;
                case "flax_field":
                    kind = BuildingKind.FlaxField;
                    return true;
                case "weaver":
                    kind = BuildingKind.Weaver;
                    return true;
                case "barracks":
                    kind = BuildingKind.Barracks;
                    return true;
                case "wall":
                    kind = BuildingKind.Wall;
                    return true;
                case "watch_tower":
                    kind = BuildingKind.WatchTower;
                    return true;
                case "hero_base":
                    kind = BuildingKind.HeroBase;
                    return true;
                case "parts_workshop":
                    kind = BuildingKind.PartsWorkshop;
                    return true;
                case "machine_factory":
                    kind = BuildingKind.MachineFactory;
                    return true;
                case "appliance_workshop":
                    kind = BuildingKind.ApplianceWorkshop;
                    return true;
                case "oil_well":
                    kind = BuildingKind.OilWell;
                    return true;
                case "refinery":
                    kind = BuildingKind.Refinery;
                    return true;
                case "power_plant":
                    kind = BuildingKind.PowerPlant;
                    return true;
                case "electronics_factory":
                    kind = BuildingKind.ElectronicsFactory;
                    return true;
                case "silicon_mine":
                    kind = BuildingKind.SiliconMine;
                    return true;
                case "chip_fab":
                    kind = BuildingKind.ChipFab;
                    return true;
                case "data_center":
                    kind = BuildingKind.DataCenter;
                    return true;
                case "ai_core":
                    kind = BuildingKind.AiCore;
                    return true;
                case "spaceport":
                    kind = BuildingKind.Spaceport;
                    return true;
                case "market":
                    kind = BuildingKind.Market;
                    return true;
                case "well":
                    kind = BuildingKind.Well;
                    return true;
                case "firewatch_post":
                    kind = BuildingKind.FirewatchPost;
                    return true;
                case "healer_hut":
                    kind = BuildingKind.HealerHut;
                    return true;
                default:
                    // Road is only assigned because the out parameter must be set. Callers check
                    // the false return and skip the row.
                    kind = BuildingKind.Road;
                    return false;
            }
        }

        /// <summary>
        /// Pairs one data line's cells with the header array shared by every row of its file, and
        /// looks columns up by name with a linear scan.
        /// </summary>
        private sealed class CsvRow
        {
            private readonly string[] _header;
            private readonly string[] _cells;

            public CsvRow(string[] header, string[] cells)
            {
                _header = header;
                _cells = cells;
            }

            /// <summary>
            /// The column must exist in the header or this throws. A row shorter than the header
            /// returns an empty string for its missing trailing cells instead of throwing. Names
            /// are matched case-sensitively, and the first matching column wins.
            /// </summary>
            public string Get(string column)
            {
                for (int i = 0; i < _header.Length; i++) {
                    if (string.Equals(_header[i], column, StringComparison.Ordinal)) {
                        // Guards against short rows, since SplitCsvLine returns only as many cells
                        // as the line has.
                        return i < _cells.Length ? _cells[i] : string.Empty;
                    }
                }
                throw new InvalidOperationException("Missing CSV column '" + column + "'.");
            }

            /// <summary>
            /// Same lookup as Get, but a column absent from the header gives an empty string, so
            /// callers cannot tell a missing column from a blank cell.
            /// </summary>
            public string GetOptional(string column)
            {
                for (int i = 0; i < _header.Length; i++) {
                    if (string.Equals(_header[i], column, StringComparison.Ordinal)) {
                        return i < _cells.Length ? _cells[i] : string.Empty;
                    }
                }
                return string.Empty;
            }
        }
    }
}

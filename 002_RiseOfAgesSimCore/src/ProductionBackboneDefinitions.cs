/*
 * Describes a production graph of resources, recipes, buildings, techs and deposits, and checks it
 * for broken references. Every node constructor turns null strings into empty strings and null
 * arrays into empty arrays, so the lookups and validators below never meet a null member.
 * ProductionGraph offers linear, ordinal, first-match lookups by id.
 * ProductionGraphValidator.Validate runs a fixed sequence of checks over one graph and collects
 * every problem as a message rather than stopping at the first. Errors mark broken references,
 * duplicates, non-positive amounts or unknown unlock tokens; warnings mark suspicious but
 * permitted data; only errors decide IsValid.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.SimCore
{
    /// <summary>
    /// Resource id and quantity pair, used for recipe inputs, outputs and energy, and for building
    /// cost and power. A null id becomes empty, and the validator requires Amount to be positive.
    /// </summary>
    public readonly struct ProductionAmount
    {
        public ProductionAmount(string resourceId, int amount)
        {
            ResourceId = resourceId ?? string.Empty;
            Amount = amount;
        }

        public string ResourceId { get; }
        public int Amount { get; }
    }

    /// <summary>
    /// Resource definition. IsEnergy is consulted when recipe energy inputs are checked, and
    /// IsAbstract exempts the resource from the source check.
    /// </summary>
    public sealed class ProductionResourceNode
    {
        public ProductionResourceNode(
            string id,
            string nameEn,
            string category,
            ProductionTier tier,
            int eraIndex,
            Fix basePrice,
            bool storable,
            string unit,
            bool isEnergy,
            bool isAbstract)
        {
            Id = id ?? string.Empty;
            NameEn = nameEn ?? string.Empty;
            Category = category ?? string.Empty;
            Tier = tier;
            EraIndex = eraIndex;
            BasePrice = basePrice;
            Storable = storable;
            Unit = unit ?? string.Empty;
            IsEnergy = isEnergy;
            IsAbstract = isAbstract;
        }

        public string Id { get; }
        public string NameEn { get; }
        public string Category { get; }
        public ProductionTier Tier { get; }
        public int EraIndex { get; }
        public Fix BasePrice { get; }
        public bool Storable { get; }
        public string Unit { get; }
        public bool IsEnergy { get; }
        public bool IsAbstract { get; }
    }

    /// <summary>
    /// A recipe ties one building to its inputs, outputs and energy inputs. The validator matches
    /// BuildingId and TechRequired against graph ids, and skips the tech check when TechRequired is
    /// blank.
    /// </summary>
    public sealed class ProductionRecipeEdge
    {
        public ProductionRecipeEdge(
            string id,
            string buildingId,
            ProductionAmount[] inputs,
            ProductionAmount[] outputs,
            ProductionAmount[] energyIn,
            int cycleTicks,
            string techRequired)
        {
            Id = id ?? string.Empty;
            BuildingId = buildingId ?? string.Empty;
            Inputs = inputs ?? Array.Empty<ProductionAmount>();
            Outputs = outputs ?? Array.Empty<ProductionAmount>();
            EnergyIn = energyIn ?? Array.Empty<ProductionAmount>();
            CycleTicks = cycleTicks;
            TechRequired = techRequired ?? string.Empty;
        }

        public string Id { get; }
        public string BuildingId { get; }
        public ProductionAmount[] Inputs { get; }
        public ProductionAmount[] Outputs { get; }
        public ProductionAmount[] EnergyIn { get; }
        public int CycleTicks { get; }
        public string TechRequired { get; }
    }

    /// <summary>
    /// Building definition. The category 'production' makes the validator expect at least one
    /// recipe naming this building. A blank RequiredDepositResourceId or TechRequired is not
    /// checked.
    /// </summary>
    public sealed class ProductionBuildingNode
    {
        public ProductionBuildingNode(
            string id,
            string nameEn,
            string category,
            int eraIndex,
            int sizeX,
            int sizeY,
            ProductionAmount[] buildCost,
            int buildTimeTicks,
            int workerSlots,
            ProductionAmount[] powerIn,
            string footprint,
            string requiredDepositResourceId,
            string techRequired)
        {
            Id = id ?? string.Empty;
            NameEn = nameEn ?? string.Empty;
            Category = category ?? string.Empty;
            EraIndex = eraIndex;
            SizeX = sizeX;
            SizeY = sizeY;
            BuildCost = buildCost ?? Array.Empty<ProductionAmount>();
            BuildTimeTicks = buildTimeTicks;
            WorkerSlots = workerSlots;
            PowerIn = powerIn ?? Array.Empty<ProductionAmount>();
            Footprint = footprint ?? string.Empty;
            RequiredDepositResourceId = requiredDepositResourceId ?? string.Empty;
            TechRequired = techRequired ?? string.Empty;
        }

        public string Id { get; }
        public string NameEn { get; }
        public string Category { get; }
        public int EraIndex { get; }
        public int SizeX { get; }
        public int SizeY { get; }
        public ProductionAmount[] BuildCost { get; }
        public int BuildTimeTicks { get; }
        public int WorkerSlots { get; }
        public ProductionAmount[] PowerIn { get; }
        public string Footprint { get; }
        public string RequiredDepositResourceId { get; }
        public string TechRequired { get; }
    }

    /// <summary>
    /// Tech definition. Each PrereqTechs entry must match a tech id. Each Unlocks entry is a token
    /// made of a 'building:', 'recipe:' or 'resource:' prefix followed by an id, checked by
    /// ValidateUnlock.
    /// </summary>
    public sealed class ProductionTechNode
    {
        public ProductionTechNode(
            string id,
            string name,
            int eraIndex,
            Fix costResearch,
            string[] prereqTechs,
            string[] unlocks)
        {
            Id = id ?? string.Empty;
            Name = name ?? string.Empty;
            EraIndex = eraIndex;
            CostResearch = costResearch;
            PrereqTechs = prereqTechs ?? Array.Empty<string>();
            Unlocks = unlocks ?? Array.Empty<string>();
        }

        public string Id { get; }
        public string Name { get; }
        public int EraIndex { get; }
        public Fix CostResearch { get; }
        public string[] PrereqTechs { get; }
        public string[] Unlocks { get; }
    }

    /// <summary>
    /// Deposit definition. Only ResourceId is checked, and any deposit naming a resource counts as
    /// a source for that resource.
    /// </summary>
    public sealed class ProductionDepositNode
    {
        public ProductionDepositNode(string id, string resourceId, int eraIndex, bool renewable, int stock, string spawnTag)
        {
            Id = id ?? string.Empty;
            ResourceId = resourceId ?? string.Empty;
            EraIndex = eraIndex;
            Renewable = renewable;
            Stock = stock;
            SpawnTag = spawnTag ?? string.Empty;
        }

        public string Id { get; }
        public string ResourceId { get; }
        public int EraIndex { get; }
        public bool Renewable { get; }
        public int Stock { get; }
        public string SpawnTag { get; }
    }

    /// <summary>
    /// Container for the five node arrays under a single EraIndex. The arrays are kept as passed,
    /// with null replaced by empty, so the lookups and the validator read the caller's arrays
    /// directly.
    /// </summary>
    public sealed class ProductionGraph
    {
        public ProductionGraph(
            int eraIndex,
            ProductionResourceNode[] resources,
            ProductionRecipeEdge[] recipes,
            ProductionBuildingNode[] buildings,
            ProductionTechNode[] techs,
            ProductionDepositNode[] deposits)
        {
            EraIndex = eraIndex;
            Resources = resources ?? Array.Empty<ProductionResourceNode>();
            Recipes = recipes ?? Array.Empty<ProductionRecipeEdge>();
            Buildings = buildings ?? Array.Empty<ProductionBuildingNode>();
            Techs = techs ?? Array.Empty<ProductionTechNode>();
            Deposits = deposits ?? Array.Empty<ProductionDepositNode>();
        }

        public int EraIndex { get; }
        public ProductionResourceNode[] Resources { get; }
        public ProductionRecipeEdge[] Recipes { get; }
        public ProductionBuildingNode[] Buildings { get; }
        public ProductionTechNode[] Techs { get; }
        public ProductionDepositNode[] Deposits { get; }

        /// <summary>
        /// Linear, ordinal, case-sensitive search that returns the first matching index, or -1 if
        /// none matches. With duplicate ids the earlier entry wins. Node ids are never null, so a
        /// null id returns -1, while an empty id matches a node built with a null or empty id. The
        /// other three lookups follow the same rules.
        /// </summary>
        public int FindResourceIndex(string id)
        {
            for (int index = 0; index < Resources.Length; index++)
            {
                if (string.Equals(Resources[index].Id, id, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Used here to resolve 'recipe:' unlock tokens.
        /// </summary>
        public int FindRecipeIndex(string id)
        {
            for (int index = 0; index < Recipes.Length; index++)
            {
                if (string.Equals(Recipes[index].Id, id, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }

        public int FindBuildingIndex(string id)
        {
            for (int index = 0; index < Buildings.Length; index++)
            {
                if (string.Equals(Buildings[index].Id, id, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }

        public int FindTechIndex(string id)
        {
            for (int index = 0; index < Techs.Length; index++)
            {
                if (string.Equals(Techs[index].Id, id, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }
    }

    public sealed class ProductionGraphValidationResult
    {
        public ProductionGraphValidationResult(string[] errors, string[] warnings)
        {
            Errors = errors ?? Array.Empty<string>();
            Warnings = warnings ?? Array.Empty<string>();
        }

        public string[] Errors { get; }
        public string[] Warnings { get; }
        /// <summary>
        /// Looks only at Errors, so a graph with warnings still passes.
        /// </summary>
        public bool IsValid => Errors.Length == 0;
    }

    public static class ProductionGraphValidator
    {
        /// <summary>
        /// Throws on a null graph. It then runs the duplicate checks for resources, recipes,
        /// buildings and techs, then the reference checks, then the resource-source scan, all
        /// appending to shared lists, so messages come out grouped in that order. One bad entry can
        /// yield several messages; for example, a recipe with a missing building and no outputs
        /// adds two errors.
        /// </summary>
        public static ProductionGraphValidationResult Validate(ProductionGraph graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            List<string> errors = new List<string>();
            List<string> warnings = new List<string>();
            ValidateUniqueResources(graph, errors);
            ValidateUniqueRecipes(graph, errors);
            ValidateUniqueBuildings(graph, errors);
            ValidateUniqueTechs(graph, errors);
            ValidateRecipes(graph, errors, warnings);
            ValidateBuildings(graph, errors, warnings);
            ValidateTechs(graph, errors);
            ValidateDeposits(graph, errors);
            ValidateResourceSources(graph, warnings);
            return new ProductionGraphValidationResult(errors.ToArray(), warnings.ToArray());
        }

        /// <summary>
        /// Compares every pair, so each duplicate pair is reported. An id that appears three times
        /// adds three errors (pairs 0-1, 0-2 and 1-2), and the work grows with the square of the
        /// count.
        /// </summary>
        private static void ValidateUniqueResources(ProductionGraph graph, List<string> errors)
        {
            for (int index = 0; index < graph.Resources.Length; index++)
            {
                for (int other = index + 1; other < graph.Resources.Length; other++)
                {
                    if (string.Equals(graph.Resources[index].Id, graph.Resources[other].Id, StringComparison.Ordinal))
                    {
                        errors.Add("Duplicate resource id '" + graph.Resources[index].Id + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// Same pairwise rule, applied to recipe ids.
        /// </summary>
        private static void ValidateUniqueRecipes(ProductionGraph graph, List<string> errors)
        {
            for (int index = 0; index < graph.Recipes.Length; index++)
            {
                for (int other = index + 1; other < graph.Recipes.Length; other++)
                {
                    if (string.Equals(graph.Recipes[index].Id, graph.Recipes[other].Id, StringComparison.Ordinal))
                    {
                        errors.Add("Duplicate recipe id '" + graph.Recipes[index].Id + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// Same pairwise rule, applied to building ids.
        /// </summary>
        private static void ValidateUniqueBuildings(ProductionGraph graph, List<string> errors)
        {
            for (int index = 0; index < graph.Buildings.Length; index++)
            {
                for (int other = index + 1; other < graph.Buildings.Length; other++)
                {
                    if (string.Equals(graph.Buildings[index].Id, graph.Buildings[other].Id, StringComparison.Ordinal))
                    {
                        errors.Add("Duplicate building id '" + graph.Buildings[index].Id + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// Same pairwise rule, applied to tech ids.
        /// </summary>
        private static void ValidateUniqueTechs(ProductionGraph graph, List<string> errors)
        {
            for (int index = 0; index < graph.Techs.Length; index++)
            {
                for (int other = index + 1; other < graph.Techs.Length; other++)
                {
                    if (string.Equals(graph.Techs[index].Id, graph.Techs[other].Id, StringComparison.Ordinal))
                    {
                        errors.Add("Duplicate tech id '" + graph.Techs[index].Id + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// Each recipe must name an existing building and have at least one output. Every amount
        /// list goes through ValidateAmounts, and a blank TechRequired is skipped.
        /// </summary>
        private static void ValidateRecipes(ProductionGraph graph, List<string> errors, List<string> warnings)
        {
            for (int index = 0; index < graph.Recipes.Length; index++)
            {
                ProductionRecipeEdge recipe = graph.Recipes[index];
                if (graph.FindBuildingIndex(recipe.BuildingId) < 0)
                {
                    errors.Add("Recipe '" + recipe.Id + "' references missing building '" + recipe.BuildingId + "'.");
                }

                if (recipe.Outputs.Length == 0)
                {
                    errors.Add("Recipe '" + recipe.Id + "' has no outputs.");
                }

                ValidateAmounts(graph, recipe.Id, "input", recipe.Inputs, errors);
                ValidateAmounts(graph, recipe.Id, "output", recipe.Outputs, errors);
                ValidateAmounts(graph, recipe.Id, "energy", recipe.EnergyIn, errors);
                // ValidateAmounts above already reported energy entries with an unknown resource,
                // so this loop only warns about known resources whose IsEnergy is false.
                for (int energyIndex = 0; energyIndex < recipe.EnergyIn.Length; energyIndex++)
                {
                    int resourceIndex = graph.FindResourceIndex(recipe.EnergyIn[energyIndex].ResourceId);
                    if (resourceIndex >= 0 && !graph.Resources[resourceIndex].IsEnergy)
                    {
                        warnings.Add("Recipe '" + recipe.Id + "' uses non-energy resource '" + recipe.EnergyIn[energyIndex].ResourceId + "' in energy_in.");
                    }
                }

                if (!string.IsNullOrWhiteSpace(recipe.TechRequired) && graph.FindTechIndex(recipe.TechRequired) < 0)
                {
                    errors.Add("Recipe '" + recipe.Id + "' references missing tech '" + recipe.TechRequired + "'.");
                }
            }
        }

        private static void ValidateBuildings(ProductionGraph graph, List<string> errors, List<string> warnings)
        {
            for (int index = 0; index < graph.Buildings.Length; index++)
            {
                ProductionBuildingNode building = graph.Buildings[index];
                ValidateAmounts(graph, building.Id, "build_cost", building.BuildCost, errors);
                ValidateAmounts(graph, building.Id, "power_in", building.PowerIn, errors);
                // A blank deposit requirement is skipped. A non-blank one must name a known
                // resource id, not a deposit id.
                if (!string.IsNullOrWhiteSpace(building.RequiredDepositResourceId) && graph.FindResourceIndex(building.RequiredDepositResourceId) < 0)
                {
                    errors.Add("Building '" + building.Id + "' requires missing deposit resource '" + building.RequiredDepositResourceId + "'.");
                }

                if (!string.IsNullOrWhiteSpace(building.TechRequired) && graph.FindTechIndex(building.TechRequired) < 0)
                {
                    errors.Add("Building '" + building.Id + "' references missing tech '" + building.TechRequired + "'.");
                }

                // Only an exact, case-sensitive 'production' category triggers this check, and a
                // building with no recipe gets a warning, not an error.
                if (string.Equals(building.Category, "production", StringComparison.Ordinal) && !HasRecipeForBuilding(graph, building.Id))
                {
                    warnings.Add("Production building '" + building.Id + "' has no recipe edge.");
                }
            }
        }

        /// <summary>
        /// Every prereq string, blank ones included, must match a tech id. Unlock tokens go to
        /// ValidateUnlock, which ignores blank ones.
        /// </summary>
        private static void ValidateTechs(ProductionGraph graph, List<string> errors)
        {
            for (int techIndex = 0; techIndex < graph.Techs.Length; techIndex++)
            {
                ProductionTechNode tech = graph.Techs[techIndex];
                for (int prereqIndex = 0; prereqIndex < tech.PrereqTechs.Length; prereqIndex++)
                {
                    if (graph.FindTechIndex(tech.PrereqTechs[prereqIndex]) < 0)
                    {
                        errors.Add("Tech '" + tech.Id + "' references missing prereq '" + tech.PrereqTechs[prereqIndex] + "'.");
                    }
                }

                for (int unlockIndex = 0; unlockIndex < tech.Unlocks.Length; unlockIndex++)
                {
                    ValidateUnlock(graph, tech.Id, tech.Unlocks[unlockIndex], errors);
                }
            }
        }

        /// <summary>
        /// Only the resource link is checked here; HasDepositSource later counts the deposit as a
        /// source for that resource.
        /// </summary>
        private static void ValidateDeposits(ProductionGraph graph, List<string> errors)
        {
            for (int index = 0; index < graph.Deposits.Length; index++)
            {
                ProductionDepositNode deposit = graph.Deposits[index];
                if (graph.FindResourceIndex(deposit.ResourceId) < 0)
                {
                    errors.Add("Deposit '" + deposit.Id + "' references missing resource '" + deposit.ResourceId + "'.");
                }
            }
        }

        /// <summary>
        /// Abstract resources are skipped. Any other resource that no recipe outputs and no deposit
        /// supplies gets a warning. Example: a resource used only as an input, with no producing
        /// recipe and no deposit, is flagged.
        /// </summary>
        private static void ValidateResourceSources(ProductionGraph graph, List<string> warnings)
        {
            for (int index = 0; index < graph.Resources.Length; index++)
            {
                ProductionResourceNode resource = graph.Resources[index];
                if (resource.IsAbstract)
                {
                    continue;
                }

                if (!HasRecipeOutput(graph, resource.Id) && !HasDepositSource(graph, resource.Id))
                {
                    warnings.Add("Resource '" + resource.Id + "' has no recipe output or deposit source.");
                }
            }
        }

        /// <summary>
        /// The two checks are independent, so one entry with a zero or negative amount and an
        /// unknown id adds two errors. Each message starts with the owner id and the field name, as
        /// in "mill: input amount for 'grain' must be positive."
        /// </summary>
        private static void ValidateAmounts(ProductionGraph graph, string ownerId, string fieldName, ProductionAmount[] amounts, List<string> errors)
        {
            for (int index = 0; index < amounts.Length; index++)
            {
                if (amounts[index].Amount <= 0)
                {
                    errors.Add(ownerId + ": " + fieldName + " amount for '" + amounts[index].ResourceId + "' must be positive.");
                }

                if (graph.FindResourceIndex(amounts[index].ResourceId) < 0)
                {
                    errors.Add(ownerId + ": " + fieldName + " references missing resource '" + amounts[index].ResourceId + "'.");
                }
            }
        }

        /// <summary>
        /// Blank tokens are ignored. Otherwise the prefix is matched ordinally and
        /// case-sensitively, and the rest of the string is looked up in that prefix's table. A
        /// token with none of the three prefixes is an unknown-token error. Example: 'recipe:bread'
        /// looks up 'bread' among recipes, while 'Recipe:bread' is unknown; a bare 'building:'
        /// looks up an empty id.
        /// </summary>
        private static void ValidateUnlock(ProductionGraph graph, string techId, string unlock, List<string> errors)
        {
            if (string.IsNullOrWhiteSpace(unlock))
            {
                return;
            }

            if (unlock.StartsWith("building:", StringComparison.Ordinal))
            {
                string id = unlock.Substring("building:".Length);
                if (graph.FindBuildingIndex(id) < 0)
                {
                    errors.Add("Tech '" + techId + "' unlocks missing building '" + id + "'.");
                }

                return;
            }

            if (unlock.StartsWith("recipe:", StringComparison.Ordinal))
            {
                string id = unlock.Substring("recipe:".Length);
                if (graph.FindRecipeIndex(id) < 0)
                {
                    errors.Add("Tech '" + techId + "' unlocks missing recipe '" + id + "'.");
                }

                return;
            }

            if (unlock.StartsWith("resource:", StringComparison.Ordinal))
            {
                string id = unlock.Substring("resource:".Length);
                if (graph.FindResourceIndex(id) < 0)
                {
                    errors.Add("Tech '" + techId + "' unlocks missing resource '" + id + "'.");
                }

                return;
            }

            errors.Add("Tech '" + techId + "' has unknown unlock token '" + unlock + "'.");
        }

        /// <summary>
        /// True if any recipe names this building, by ordinal match.
        /// </summary>
        private static bool HasRecipeForBuilding(ProductionGraph graph, string buildingId)
        {
            for (int index = 0; index < graph.Recipes.Length; index++)
            {
                if (string.Equals(graph.Recipes[index].BuildingId, buildingId, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every recipe's outputs for the resource id. Inputs and energy entries do not count
        /// as a source.
        /// </summary>
        private static bool HasRecipeOutput(ProductionGraph graph, string resourceId)
        {
            for (int recipeIndex = 0; recipeIndex < graph.Recipes.Length; recipeIndex++)
            {
                ProductionAmount[] outputs = graph.Recipes[recipeIndex].Outputs;
                for (int outputIndex = 0; outputIndex < outputs.Length; outputIndex++)
                {
                    if (string.Equals(outputs[outputIndex].ResourceId, resourceId, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True if any deposit supplies this resource id, whatever its Renewable or Stock values.
        /// </summary>
        private static bool HasDepositSource(ProductionGraph graph, string resourceId)
        {
            for (int index = 0; index < graph.Deposits.Length; index++)
            {
                if (string.Equals(graph.Deposits[index].ResourceId, resourceId, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

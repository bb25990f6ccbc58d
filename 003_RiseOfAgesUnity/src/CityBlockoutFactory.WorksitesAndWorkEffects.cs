using RiseOfAges.SimCore;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor.SceneManagement;
#endif

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        private static bool ShouldShowWorksiteTarget(BuildingKind kind)
        {
            return kind switch
            {
                BuildingKind.Farm => true,
                BuildingKind.Workshop => true,
                BuildingKind.Quarry => true,
                BuildingKind.Bronze => true,
                BuildingKind.CopperMine => true,
                BuildingKind.Woodcutter => true,
                BuildingKind.TinMine => true,
                BuildingKind.ClayPit => true,
                BuildingKind.KilnSmokehouse => true,
                BuildingKind.IronMine => true,
                BuildingKind.CoalMine => true,
                BuildingKind.Steel => true,
                BuildingKind.LinenField => true,
                BuildingKind.Loom => true,
                BuildingKind.MechanicalWorkshop => true,
                BuildingKind.MachineFactory => true,
                BuildingKind.InstrumentWorkshop => true,
                BuildingKind.OreWorksite => true,
                BuildingKind.WireMill => true,
                BuildingKind.WaterDitch => true,
                BuildingKind.LathePit => true,
                BuildingKind.DeepMine => true,
                BuildingKind.Foundry => true,
                BuildingKind.SteamEngine => true,
                BuildingKind.PowerPlant => true,
                BuildingKind.Generator => true,
                _ => false
            };
        }
        private static void SyncMarketCustomers(Transform workersRoot, SimWorld world, BuildingPrefabCatalog prefabCatalog, BlockoutMaterials materials)
        {
            var markets = world.GetBuildingReadModels();
            foreach (var market in markets)
            {
                if (market.Kind != BuildingKind.Market || market.AssignedWorkers <= 0)
                {
                    continue;
                }

                if (market.Status != SimBuildingStatus.Active && market.Status != SimBuildingStatus.WaitingInput)
                {
                    continue;
                }

                var customerCount = Mathf.Clamp(world.Citizens.Count / 10, 1, 3);
                for (var index = 0; index < customerCount; index++)
                {
                    var name = $"MarketCustomer_{market.BuildingId:00}_{index:00}";
                    var existing = workersRoot.Find(name);
                    if (existing == null)
                    {
                        var customer = CreateWorksiteWorker(workersRoot, name, prefabCatalog);
                        existing = customer.transform;
                    }

                    var side = index % 2 == 0 ? -1f : 1f;
                    var approachOffset = new Vector3(side * (2.8f + index * 0.22f), 0.03f, -2.6f + index * 0.55f);
                    var visitOffset = new Vector3(side * 0.95f, 0.03f, 0.82f);
                    var idleTarget = ToWorld(market.Position) + approachOffset;
                    var workTarget = ToWorld(market.Position) + visitOffset;
                    existing.gameObject.SetActive(true);
                    ConfigureWorksiteWorkerVisual(existing.gameObject, BuildingKind.Market, materials);

                    var walker = existing.GetComponent<WorksiteWalker>();
                    if (RoadPathPlanner.TryBuildBuildingPath(
                            world,
                            market.Kind,
                            market.Position,
                            market.Kind,
                            market.Position,
                            idleTarget,
                            workTarget,
                            out var marketRoute))
                    {
                        walker.ConfigurePath(marketRoute, market.BuildingId * 101 + index * 19, BuildingKind.Market, index);
                    }
                    else
                    {
                        walker.Configure(idleTarget, workTarget, market.BuildingId * 101 + index * 19, BuildingKind.Market, index);
                    }
                }
            }
        }
        private static bool ShouldShowWorksiteWorkers(SimBuildingReadModel model)
        {
            if (model.AssignedWorkers <= 0 || model.WorkerSlots <= 0)
            {
                return false;
            }

            return model.Kind switch
            {
                BuildingKind.TownHall => false,
                BuildingKind.Shack => false,
                BuildingKind.Well => false,
                BuildingKind.FireHouse => false,
                BuildingKind.MedicHouse => false,
                _ => true
            };
        }
        private static bool TryFindBuilding(SimWorld world, int buildingId, out SimBuilding building)
        {
            for (var i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Id != buildingId)
                {
                    continue;
                }

                building = world.Buildings[i];
                return true;
            }

            building = null;
            return false;
        }
        private static int CountActiveChildren(Transform root, string childName)
        {
            if (root == null)
            {
                return 0;
            }

            var child = root.Find(childName);
            if (child == null)
            {
                return 0;
            }

            var count = 0;
            for (var i = 0; i < child.childCount; i++)
            {
                if (child.GetChild(i).gameObject.activeInHierarchy)
                {
                    count++;
                }
            }

            return count;
        }
        private static Vector3 GetCommuterHomeOffset(int citizenId, int lane)
        {
            var side = lane % 2 == 0 ? -1f : 1f;
            var stack = lane / 2;
            return new Vector3(side * (0.72f + stack * 0.24f), 0.03f, -1.25f + citizenId % 3 * 0.26f);
        }
        private static Vector3 GetCommuterWorkOffset(BuildingKind kind, int index)
        {
            var side = index % 2 == 0 ? -1f : 1f;
            return kind switch
            {
                BuildingKind.Farm => new Vector3(side * 1.65f, 0.03f, 1.55f),
                BuildingKind.LinenField => new Vector3(side * 1.65f, 0.03f, 1.55f),
                BuildingKind.Woodcutter => new Vector3(-2.9f, 0.03f, side * 1.22f),
                BuildingKind.Quarry or BuildingKind.CopperMine or BuildingKind.TinMine or BuildingKind.ClayPit or BuildingKind.IronMine or BuildingKind.CoalMine or BuildingKind.OreWorksite or BuildingKind.DeepMine => new Vector3(side * 1.35f, 0.03f, 1.15f),
                BuildingKind.Well or BuildingKind.FireHouse or BuildingKind.MedicHouse => new Vector3(side * 1.05f, 0.03f, 1.45f),
                BuildingKind.Market => new Vector3(side * 1.15f, 0.03f, 0.98f),
                _ => new Vector3(side * 1.15f, 0.03f, 1.05f)
            };
        }
        private static void SyncWorkEffect(Transform root, SimBuildingReadModel model)
        {
            if (!ShouldShowWorkEffect(model))
            {
                return;
            }

            var name = $"WorkEffect_{model.BuildingId:00}";
            var existing = root.Find(name);
            if (existing == null)
            {
                existing = CreateWorkEffect(root, name, model.Kind).transform;
            }

            existing.gameObject.SetActive(true);
            existing.position = ToWorld(model.Position) + GetWorkEffectOffset(model.Kind);
        }
        private static bool ShouldShowWorkEffect(SimBuildingReadModel model)
        {
            if (model.AssignedWorkers <= 0 || model.Status != SimBuildingStatus.Active && model.Status != SimBuildingStatus.WaitingInput)
            {
                return false;
            }

            return model.Kind switch
            {
                BuildingKind.Bakery => true,
                BuildingKind.Workshop => true,
                BuildingKind.Bronze => true,
                BuildingKind.KilnSmokehouse => true,
                BuildingKind.Steel => true,
                BuildingKind.Loom => true,
                BuildingKind.MechanicalWorkshop => true,
                BuildingKind.MachineFactory => true,
                BuildingKind.InstrumentWorkshop => true,
                BuildingKind.WireMill => true,
                BuildingKind.WaterDitch => true,
                BuildingKind.LathePit => true,
                BuildingKind.Foundry => true,
                BuildingKind.SteamEngine => true,
                BuildingKind.PowerPlant => true,
                BuildingKind.Generator => true,
                _ => false
            };
        }
        private static GameObject CreateWorkEffect(Transform root, string name)
        {
            return CreateWorkEffect(root, name, BuildingKind.Bakery);
        }
        private static GameObject CreateWorkEffect(Transform root, string name, BuildingKind kind)
        {
            var effect = new GameObject(name);
            effect.transform.SetParent(root, false);
            var particle = effect.AddComponent<ParticleSystem>();
            var main = particle.main;
            main.loop = true;
            main.startLifetime = GetWorkEffectLifetime(kind);
            main.startSpeed = GetWorkEffectSpeed(kind);
            main.startSize = GetWorkEffectSize(kind);
            main.startColor = GetWorkEffectColor(kind);
            main.maxParticles = GetWorkEffectMaxParticles(kind);
            var emission = particle.emission;
            emission.rateOverTime = GetWorkEffectRate(kind);
            var shape = particle.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = IsSparkEffect(kind) ? 24f : 10f;
            shape.radius = IsEnergyEffect(kind) ? 0.18f : 0.08f;
            var renderer = effect.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            var particleShader = Shader.Find("Universal Render Pipeline/Particles/Lit") ?? Shader.Find("Universal Render Pipeline/Lit");
            if (particleShader != null)
            {
                renderer.material = new Material(particleShader);
            }

            if (IsEnergyEffect(kind) || IsSparkEffect(kind))
            {
                var light = effect.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = IsEnergyEffect(kind) ? new Color(0.42f, 0.82f, 1f) : new Color(1f, 0.55f, 0.22f);
                light.range = IsEnergyEffect(kind) ? 3.4f : 2.1f;
                light.intensity = IsEnergyEffect(kind) ? 0.55f : 0.38f;
                effect.AddComponent<ViewLoopAnimator>().Configure(Vector3.zero, 0.02f, 3.2f, 0.06f, 4.6f, (name.Length % 13) * 0.11f);
            }

            return effect;
        }
        private static float GetWorkEffectLifetime(BuildingKind kind)
        {
            if (IsSparkEffect(kind))
            {
                return 0.46f;
            }

            return IsEnergyEffect(kind) ? 0.82f : TileSize;
        }
        private static float GetWorkEffectSpeed(BuildingKind kind)
        {
            if (IsSparkEffect(kind))
            {
                return 1.25f;
            }

            return IsEnergyEffect(kind) ? 0.22f : 0.34f;
        }
        private static float GetWorkEffectSize(BuildingKind kind)
        {
            if (IsSparkEffect(kind))
            {
                return 0.08f;
            }

            return IsEnergyEffect(kind) ? 0.14f : 0.22f;
        }
        private static int GetWorkEffectMaxParticles(BuildingKind kind)
        {
            if (IsSparkEffect(kind))
            {
                return 72;
            }

            return IsEnergyEffect(kind) ? 96 : 32;
        }
        private static float GetWorkEffectRate(BuildingKind kind)
        {
            if (IsSparkEffect(kind))
            {
                return 18f;
            }

            return IsEnergyEffect(kind) ? 13f : kind == BuildingKind.Bakery ? 5f : 4f;
        }
        private static Color GetWorkEffectColor(BuildingKind kind)
        {
            if (IsEnergyEffect(kind))
            {
                return new Color(0.36f, 0.86f, 1f, 0.68f);
            }

            if (IsSparkEffect(kind))
            {
                return new Color(1f, 0.55f, 0.18f, 0.82f);
            }

            return kind == BuildingKind.KilnSmokehouse || kind == BuildingKind.Bakery ? new Color(0.86f, 0.74f, 0.58f, 0.42f) : new Color(0.78f, 0.74f, 0.66f, 0.42f);
        }
        private static bool IsSparkEffect(BuildingKind kind)
        {
            return kind switch
            {
                BuildingKind.Workshop => true,
                BuildingKind.Bronze => true,
                BuildingKind.Steel => true,
                BuildingKind.MechanicalWorkshop => true,
                BuildingKind.MachineFactory => true,
                BuildingKind.LathePit => true,
                BuildingKind.Foundry => true,
                _ => false
            };
        }
        private static bool IsEnergyEffect(BuildingKind kind)
        {
            return kind == BuildingKind.WaterDitch || kind is BuildingKind.SteamEngine or BuildingKind.PowerPlant or BuildingKind.Generator;
        }
        private static Vector3 GetWorkEffectOffset(BuildingKind kind)
        {
            return kind switch
            {
                BuildingKind.Bakery => new Vector3(0.30f, TileSize, 0.35f),
                BuildingKind.Bronze or BuildingKind.KilnSmokehouse or BuildingKind.Steel or BuildingKind.Loom or BuildingKind.MechanicalWorkshop or BuildingKind.InstrumentWorkshop => new Vector3(-0.25f, 1.5f, 0.2f),
                BuildingKind.MachineFactory => new Vector3(1.35f, 2.9f, 0.72f),
                BuildingKind.WireMill => new Vector3(1.92f, 3.15f, -1.08f),
                BuildingKind.WaterDitch => new Vector3(1.85f, 2.55f, -0.42f),
                BuildingKind.LathePit or BuildingKind.Foundry => new Vector3(-1.42f, 2.15f, 0.72f),
                BuildingKind.SteamEngine => new Vector3(1.55f, 2.05f, 0.75f),
                BuildingKind.PowerPlant => new Vector3(0f, 3.34f, 0.34f),
                BuildingKind.Generator => new Vector3(1.35f, 3.08f, -0.35f),
                BuildingKind.Workshop => new Vector3(0.15f, 1.25f, 0.15f),
                _ => new Vector3(0f, 1.4f, 0f)
            };
        }
        private static string GetWorksiteWorkerName(int buildingId, int slot)
        {
            return $"Worksite_{buildingId:00}_{slot:00}";
        }
        private static Vector3 GetWorksiteHomeOffset(BuildingKind kind, int slot)
        {
            var side = slot == 0 ? -1f : 1f;
            return kind switch
            {
                BuildingKind.Woodcutter => new Vector3(0.65f, 0.03f, side * 0.7f),
                BuildingKind.Farm => new Vector3(side * TileSize, 0.03f, -1.7f),
                BuildingKind.Quarry or BuildingKind.CopperMine or BuildingKind.TinMine or BuildingKind.ClayPit or BuildingKind.IronMine or BuildingKind.CoalMine or BuildingKind.OreWorksite or BuildingKind.DeepMine => new Vector3(side * 1.2f, 0.03f, -0.7f),
                BuildingKind.Well or BuildingKind.FireHouse or BuildingKind.MedicHouse => new Vector3(side * 0.75f, 0.03f, -0.85f),
                _ => new Vector3(side * 0.95f, 0.03f, -1.05f)
            };
        }
        private static Vector3 GetWorksiteTargetOffset(BuildingKind kind, int slot)
        {
            var side = slot == 0 ? -1f : 1f;
            return kind switch
            {
                BuildingKind.Woodcutter => new Vector3(-3.35f, 0.03f, side * 1.35f),
                BuildingKind.Farm => new Vector3(side * TileSize, 0.03f, 1.75f),
                BuildingKind.Quarry or BuildingKind.CopperMine or BuildingKind.TinMine or BuildingKind.ClayPit or BuildingKind.IronMine or BuildingKind.CoalMine or BuildingKind.OreWorksite or BuildingKind.DeepMine => new Vector3(side * 1.45f, 0.03f, 0.75f),
                BuildingKind.Mill => new Vector3(side * 1.1f, 0.03f, 1.2f),
                BuildingKind.Bakery or BuildingKind.Workshop or BuildingKind.Bronze or BuildingKind.KilnSmokehouse or BuildingKind.Steel or BuildingKind.Loom or BuildingKind.MechanicalWorkshop or BuildingKind.MachineFactory or BuildingKind.InstrumentWorkshop or BuildingKind.WireMill or BuildingKind.WaterDitch or BuildingKind.LathePit or BuildingKind.Foundry or BuildingKind.SteamEngine or BuildingKind.PowerPlant or BuildingKind.Generator => new Vector3(side * 1.05f, 0.03f, 0.85f),
                _ => new Vector3(side * 0.95f, 0.03f, 1.05f)
            };
        }
        private static bool TryInstantiateCargoPrefab(BuildingPrefabCatalog prefabCatalog, ResourceId resource, Transform parent)
        {
            if (!TryGetCargoSlot(resource, out var slot))
            {
                return false;
            }

            return TryInstantiateGeneralChild(prefabCatalog, slot, "Cargo", new Vector3(0f, 1.05f, 0f), Quaternion.Euler(0f, 45f, 0f), parent);
        }
        private static string GetRouteName(SimLogisticsJob job)
        {
            return $"RouteJob_{job.Id:000000}";
        }
        private static string GetServiceRouteName(SimServiceWalker walker)
        {
            return $"ServiceRoute_{walker.ServiceKind}_{walker.Id:000000}";
        }
        private static bool TryGetCargoSlot(ResourceId resource, out GeneralPrefabSlot slot)
        {
            switch (resource)
            {
                case ResourceId.Wheat:
                    slot = GeneralPrefabSlot.WheatCargo;
                    return true;
                case ResourceId.Flour:
                    slot = GeneralPrefabSlot.FlourCargo;
                    return true;
                case ResourceId.Bread:
                    slot = GeneralPrefabSlot.BreadCargo;
                    return true;
                default:
                    slot = GeneralPrefabSlot.WheatCargo;
                    return false;
            }
        }
        private static Material GetCargoMaterial(ResourceId resource, BlockoutMaterials materials)
        {
            return resource switch
            {
                ResourceId.Wheat => materials.Crop,
                ResourceId.Flax => materials.Crop,
                ResourceId.Flour => materials.Marker,
                ResourceId.Bread => materials.Bread,
                ResourceId.Water => materials.Water,
                ResourceId.Wood => materials.Wood,
                ResourceId.Stone => materials.Stone,
                ResourceId.Coal or ResourceId.Iron or ResourceId.Copper or ResourceId.Tin or ResourceId.Ore or ResourceId.Bronze => materials.Marker,
                ResourceId.Pottery or ResourceId.Linen or ResourceId.Coke or ResourceId.Steel or ResourceId.Tools => materials.Bread,
                ResourceId.Clay or ResourceId.BuildPlan => materials.Grass,
                _ => materials.Marker
            };
        }
        private static bool TryInstantiateBuildingPrefab(Transform root, SimBuilding building, BuildingPrefabCatalog prefabCatalog)
        {
            if (prefabCatalog == null || !prefabCatalog.TryGetBuildingPrefab(building.Kind, building.Level, out var binding))
            {
                return false;
            }

            var go = new GameObject($"{building.Kind}_{building.Id:00}");
            go.transform.SetParent(root, false);
            go.transform.position = ToWorld(building.Position);
            go.AddComponent<ArtSourceTag>().Apply(binding.SourceAssetId, binding.Address, binding.Status);

            var instance = Object.Instantiate(binding.Prefab, go.transform);
            instance.name = $"{building.Kind}_Prefab";
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localScale = ApplyLevelSilhouetteScale(ApplyBuildingVisualPadding(binding.LocalScale), building.Kind, building.Level);
            ConfigureRendererShadows(instance, UnityEngine.Rendering.ShadowCastingMode.On, true);

            var label = GetBuildingLabel(building.Kind);
            Label(label, new Vector3(0f, 2.2f, 0f), go.transform);
            CreateStatusMarker(go.transform);
            RegisterBuildingView(go, building, new Vector3(3.4f, 2.6f, 3.4f));
            return true;
        }
        private static Vector3 ApplyLevelSilhouetteScale(Vector3 scale, BuildingKind kind, int level)
        {
            if (level <= 1 || kind == BuildingKind.WallSegment)
            {
                return scale;
            }

            var heightBoost = level >= 3 ? 1.20f : 1.10f;
            var horizontalBoost = level >= 3 ? 1.08f : 1.03f;
            return kind switch
            {
                BuildingKind.Shack or BuildingKind.Mill or BuildingKind.Bakery or BuildingKind.MedicHouse or BuildingKind.Workshop =>
                    new Vector3(scale.x * horizontalBoost, scale.y * heightBoost, scale.z * horizontalBoost),
                _ =>
                    new Vector3(scale.x * Mathf.Lerp(1f, horizontalBoost, 0.55f), scale.y * Mathf.Lerp(1f, heightBoost, 0.75f), scale.z * Mathf.Lerp(1f, horizontalBoost, 0.55f))
            };
        }
        private static Vector3 ApplyBuildingVisualPadding(Vector3 scale)
        {
            return new Vector3(scale.x * 0.92f, scale.y, scale.z * 0.92f);
        }
        private static string GetBuildingLabel(BuildingKind kind)
        {
            return kind switch
            {
                BuildingKind.TownHall => "Ратуша",
                BuildingKind.Shack => "Хижина",
                BuildingKind.Storage => "Склад",
                BuildingKind.Warehouse => "Собиратели",
                BuildingKind.Woodcutter => "Лесоруб",
                BuildingKind.Quarry => "Каменоломня",
                BuildingKind.Farm => "Поле",
                BuildingKind.Mill => "Мельница",
                BuildingKind.Bakery => "Пекарня",
                BuildingKind.Workshop => "Мастерская",
                BuildingKind.Market => "Рынок",
                BuildingKind.Well => "Колодец",
                BuildingKind.FireHouse => "Пожарные",
                BuildingKind.MedicHouse => "Лекарь",
                BuildingKind.Barracks => "Казармы",
                BuildingKind.WallSegment => "Стена",
                BuildingKind.HeroHQ => "База героев",
                BuildingKind.Tower => "Башня",
                BuildingKind.CopperMine => "Медный рудник",
                BuildingKind.TinMine => "Оловянный рудник",
                BuildingKind.Bronze => "Бронза",
                BuildingKind.ClayPit => "Глиняный карьер",
                BuildingKind.KilnSmokehouse => "Гончарня",
                BuildingKind.IronMine => "Железный рудник",
                BuildingKind.CoalMine => "Угольная шахта",
                BuildingKind.Steel => "Сталь",
                BuildingKind.LinenField => "Лен",
                BuildingKind.Loom => "Ткацкая",
                BuildingKind.MechanicalWorkshop => "Мех. мастерская",
                BuildingKind.MachineFactory => "Машинная фабрика",
                BuildingKind.InstrumentWorkshop => "Мастерская приборов",
                _ => kind.ToString()
            };
        }
        private static bool TryInstantiateGeneral(BuildingPrefabCatalog prefabCatalog, GeneralPrefabSlot slot, string name, Vector3 position, Quaternion rotation, Transform parent)
        {
            return TryInstantiateGeneral(prefabCatalog, slot, name, position, rotation, parent, out _);
        }
    }
}

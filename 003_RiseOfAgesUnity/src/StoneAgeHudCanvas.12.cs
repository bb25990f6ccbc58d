using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        private void CreateWorldMapPanel()
        {
            // PENDING(issue 19): world nodes, routes, POIs, the alliance and the Earth globe.
        }

        private void CreatePossessionPanel()
        {
            // PENDING(issue 19): the possessed body's actions and release.
        }

        /// <summary>
        /// Called from RefreshHud, so the world panels follow the world with the rest of the HUD.
        /// </summary>
        private void RefreshWorldPanels(SimWorld world, bool force)
        {
            // PENDING(issue 19): world map, possession, alliance and Earth panels.
        }

        private void HandleEarthGlobeShortcuts(SimWorld world)
        {
            // PENDING(issue 19): the globe's keys for layer, zoom and pan.
        }

        private static string FormatHeroInventory(SimWorld world)
        {
            // PENDING(issue 19): the hero inventory in one line.
            return string.Empty;
        }

        private static string FormatHeroCraftJobs(SimWorld world)
        {
            // PENDING(issue 19): the running craft jobs in one line.
            return string.Empty;
        }

        private static string FormatHeroItemCompare(SimHero hero, string itemId)
        {
            // PENDING(issue 19): the item against what the hero wears in its slot.
            return string.Empty;
        }

        private static string FormatHeroItemRarity(string itemId)
        {
            // PENDING(issue 19): the item's rarity label.
            return string.Empty;
        }

        private static string FormatHeroSetSummary(string summary)
        {
            // PENDING(issue 19): the world's set summary as the card shows it.
            return string.Empty;
        }

        private static Color FormatHeroSetColor(string summary)
        {
            // PENDING(issue 19): the colour of the set line.
            return default;
        }

        private static Color GetHeroItemPanelColor(string itemId)
        {
            // PENDING(issue 19): the panel colour of the item's rarity.
            return default;
        }

        private static HeroItemSlot GetHeroItemSlot(string itemId)
        {
            // PENDING(issue 19): the slot the item is worn in.
            return default;
        }

        public void ShowAlliancePanelForSmokeProof()
        {
            // PENDING(issue 19): open the alliance panel and refresh.
        }

        public void ShowWorldMapNodeForSmokeProof(string nodeId)
        {
            // PENDING(issue 19): open the world map on the node and refresh.
        }

        public void ShowEarthPanelForSmokeProof()
        {
            // PENDING(issue 19): open the Earth panel and refresh.
        }

        public void ShowEarthGlobeForSmokeProof(string squareId, int layer)
        {
            // PENDING(issue 19): open the Earth globe on the square and layer, and refresh.
        }
    }
}

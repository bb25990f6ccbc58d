using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        private void CreateEconomyPanel()
        {
            // PENDING(issue 18): resources with their rates and the advisor's hint.
        }

        private void CreateTradePanel()
        {
            // PENDING(issue 18): trade nations, routes and escorts.
        }

        private void CreateEraPanel()
        {
            // PENDING(issue 18): the era advance, cyber upgrades and high stakes.
        }

        private void CreateSingularityPanel()
        {
            // PENDING(issue 18): the singularity milestone.
        }

        private void CreateVictoryPanel()
        {
            // PENDING(issue 18): the victory overlay and its dismiss button.
        }

        /// <summary>
        /// Called from RefreshHud, so the city panels follow the world with the rest of the HUD.
        /// </summary>
        private void RefreshCityPanels(SimWorld world, bool force)
        {
            // PENDING(issue 18): economy, trade, era, singularity and victory panels.
        }

        public void ShowPrestigePanelForSmokeProof()
        {
            // PENDING(issue 18): open the prestige panel and refresh.
        }
    }
}

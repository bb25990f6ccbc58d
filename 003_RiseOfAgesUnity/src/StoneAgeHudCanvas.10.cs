using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        private void CreateTopBar()
        {
            // PENDING(issue 17): resources, cohorts, pause, speed 1/2/3, overlays, road tool,
            // economy and world map buttons.
        }

        private void CreateRaidPanel()
        {
            // PENDING(issue 17): the raid warning line.
        }

        private void CreateTutorialPanel()
        {
            // PENDING(issue 17): the tutorial title, instruction and hint.
        }

        private void CreateAlarmPanel()
        {
            // PENDING(issue 17): the alarm list, each entry focusing its alarm.
        }

        private void CreateBuildPanel()
        {
            // PENDING(issue 17): the build categories, cards and footer.
        }

        private void CreateBuildingCard()
        {
            // PENDING(issue 17): the selected building's card.
        }

        private void CreateMainMenu()
        {
            // PENDING(issue 17): new game, continue, save, load, replay, fullscreen, quit.
        }

        private void RefreshHud(SimWorld world, bool force)
        {
            // PENDING(issue 17): the top bar, build panel, card, alarms and tutorial refreshed
            // from the world. The city and world panels refresh in their own pieces.
            RefreshCityPanels(world, force);
            RefreshWorldPanels(world, force);
        }

        private List<HudAlarm> BuildAlarms(SimWorld world)
        {
            // PENDING(issue 17): an alarm for each building or tile that needs the player.
            return new List<HudAlarm>();
        }

        private void FocusAlarm(SimWorld world, HudAlarm alarm)
        {
            // PENDING(issue 17): select the alarm's building or move the camera to its tile.
        }

        private void FocusCameraOnGrid(Int2 grid)
        {
            // PENDING(issue 17): the camera moved over the tile.
        }

        private void UpdateEraBanner(SimWorld world)
        {
            // PENDING(issue 17): the banner shown when the era changes and hidden when it expires.
        }

        private void ShowEraBanner(int eraIndex)
        {
            // PENDING(issue 17): the banner filled for the era and shown.
        }

        private TutorialDatabase LoadTutorialDatabase()
        {
            // PENDING(issue 17): the steps read from the JSON database under StreamingAssets.
            return new TutorialDatabase();
        }

        private void AdvanceTutorial(SimWorld world)
        {
            // PENDING(issue 17): the next step once the current one's condition holds.
        }

        private bool IsTutorialTarget(string target)
        {
            // PENDING(issue 17): whether the current step points at this target.
            return false;
        }

        private bool IsTutorialTargetBuild(BuildingKind kind)
        {
            // PENDING(issue 17): whether the current step asks to build this kind.
            return false;
        }

        private bool IsTutorialTargetCategory(BuildCategory category)
        {
            // PENDING(issue 17): whether the current step's build target is in this category.
            return false;
        }

        private bool IsUpgradeAvailableInUi(SimWorld world, SimBuilding building, SimBuildingReadModel read)
        {
            // PENDING(issue 17): whether the world would accept an upgrade of this building now.
            return false;
        }

        private bool ShouldShowResource(SimWorld world, ResourceId resource)
        {
            // PENDING(issue 17): whether the resource belongs on the bar in this era.
            return false;
        }

        private static bool HasStoredResource(SimWorld world, ResourceId resource)
        {
            // PENDING(issue 17): whether any building stores the resource.
            return false;
        }

        private static string GetBuildingRoleText(BuildingKind kind)
        {
            // PENDING(issue 17): one line on what the kind does.
            return string.Empty;
        }
    }
}

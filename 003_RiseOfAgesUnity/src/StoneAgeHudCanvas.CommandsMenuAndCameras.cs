/*
 * Turns HUD button and key actions into simulation commands, and manages the menus, panels, camera
 * modes and placement ghosts that go with them. Almost every action follows one pattern: check the
 * current world read-side, enqueue a SimCommand through _bootstrap, show a timed status message,
 * then force a HUD refresh. Nothing here changes the world directly, so any checks made before
 * enqueuing read the state from before the command runs. The hero and resident camera modes share
 * _lastHeroMoveTick and hand off to HandleControlledBodyCamera whenever a body is possessed. The
 * main menu remembers the pause state it found, so that closing it can restore that state.
 */
using System;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity;

public sealed partial class StoneAgeHudCanvas : MonoBehaviour
{
    private void QueueRansomFreedom(SimWorld world, string suzerainNodeId)
    {
        // The world is not checked before queuing, so whether the ransom can be paid is left to
        // the command. The message presents 12000 as 12 coins, which matches 1000 units per coin.
        _bootstrap!.EnqueueCommand(SimCommand.RansomFreedom(suzerainNodeId, 12000));
        SetTransientMessage("Выкуп свободы поставлен в очередь: 12 монет из казны.", 3.8f);
        RefreshHud(world, force: true);
    }

    private void QueueCapitalMigration(SimWorld world)
    {
        // Queued without any check of the current world; the world argument is only used for the
        // refresh.
        _bootstrap!.EnqueueCommand(SimCommand.CapitalMigrationResult("old_capital", 600000));
        SetTransientMessage("Перенос столицы поставлен в очередь. Это аварийный выход после тяжёлого подчинения.", 4.2f);
        RefreshHud(world, force: true);
    }

    private void QueueSendHeroToWorld(SimWorld world, string targetId)
    {
        // The failure message depends on whether hero RPG is active: if it is, the hero is treated
        // as busy; if not, the hero base is what is missing.
        if (!CanSendHeroToWorld(world))
        {
            SetTransientMessage(
                world.IsHeroRpgActive
                    ? "Герой сейчас недоступен: он лечится или уже в пути."
                    : "Нужна база героев, затем можно отправлять героя в мир.",
                3.8f);
            return;
        }

        // Only world.Hero is sent, whatever other heroes the world holds.
        _bootstrap!.EnqueueCommand(SimCommand.SendHeroToWorld(world.Hero.Id, targetId));
        SetTransientMessage($"Герой отправится в мир: {targetId}. Пока он в пути, он не защищает город от налета.", 4.4f);
        RefreshHud(world, force: true);
    }

    private void QueueRecallHeroFromWorld(SimWorld world, int heroId)
    {
        _bootstrap!.EnqueueCommand(SimCommand.RecallHeroFromWorld(heroId));
        SetTransientMessage("Герой возвращается в город.", 3.4f);
        RefreshHud(world, force: true);
    }

    private void QueueEquipHeroItem(SimWorld world, int heroId, string itemId, HeroItemSlot slot)
    {
        // Bad input returns silently, with no message and no refresh.
        if (heroId <= 0 || string.IsNullOrEmpty(itemId))
            return;

        _bootstrap!.EnqueueCommand(SimCommand.EquipHeroItem(heroId, itemId, slot));
        SetTransientMessage($"Герой {heroId}: экипировка {FormatHeroItem(itemId)} поставлена в очередь.", 3f);
        RefreshHud(world, force: true);
    }

    private void QueueCraftHeroItem(SimWorld world, string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
            return;

        // An empty string means the craft is allowed; any other text is shown to the player as the
        // reason it is refused.
        string failure = world.GetHeroCraftFailure(itemId);
        if (failure.Length > 0)
        {
            SetTransientMessage($"Крафт недоступен: {failure}", 4f);
            // The refresh also runs on refusal, so the panel redraws with the current state next
            // to the message.
            RefreshHud(world, force: true);
            return;
        }

        _bootstrap!.EnqueueCommand(SimCommand.CraftHeroItem(itemId));
        SetTransientMessage($"Кузница героя: {FormatHeroItem(itemId)} поставлен в работу.", 3.2f);
        RefreshHud(world, force: true);
    }

    private void QueueLearnHeroAbility(SimWorld world, int heroId, string abilityId)
    {
        if (heroId <= 0 || string.IsNullOrEmpty(abilityId))
            return;

        // Same convention as crafting: an empty failure text means the ability can be learned.
        string failure = world.GetHeroAbilityFailure(heroId, abilityId);
        if (failure.Length > 0)
        {
            SetTransientMessage($"Способность недоступна: {failure}", 4f);
            RefreshHud(world, force: true);
            return;
        }

        _bootstrap!.EnqueueCommand(SimCommand.LearnHeroAbility(heroId, abilityId));
        SetTransientMessage($"Герой {heroId}: способность {FormatHeroAbility(abilityId)} изучается.", 3f);
        RefreshHud(world, force: true);
    }

    private void QueueUseHeroAbility(SimWorld world, int heroId, string abilityId)
    {
        if (heroId <= 0 || string.IsNullOrEmpty(abilityId))
            return;

        // Unlike learning, using an ability is not checked first; any rejection happens inside the
        // simulation.
        _bootstrap!.EnqueueCommand(SimCommand.UseHeroAbility(heroId, abilityId));
        SetTransientMessage($"Герой {heroId}: активная способность {FormatHeroAbility(abilityId)} применена.", 3.2f);
        RefreshHud(world, force: true);
    }

    private void QueueHeroStation(SimWorld world, int heroId, Int2 station)
    {
        _bootstrap!.EnqueueCommand(SimCommand.SetHeroStation(heroId, station));
        SetTransientMessage($"Герой {heroId}: стоянка {station.X},{station.Y}.", 2.8f);
        RefreshHud(world, force: true);
    }

    private void QueueHeroCamp(SimWorld world, int heroId, int difficulty)
    {
        // Picks the first camp, in array order, whose difficulty is at least the requested one. If
        // none is hard enough, it falls back to the first camp. Example: difficulties [1, 3, 5]
        // with a request of 2 give 3; a request of 9 gives 1.
        var camps = world.GetHeroCampReadModels();
        // When there are no camps this gives the default value, which is then passed unchanged to
        // the overload below.
        var camp = camps.Length == 0 ? default : camps[0];
        for (int i = 0; i < camps.Length; i++)
        {
            if (camps[i].Difficulty >= difficulty)
            {
                camp = camps[i];
                break;
            }
        }

        QueueHeroCamp(world, heroId, camp);
    }

    private void QueueHeroCamp(SimWorld world, int heroId, SimHeroCampReadModel camp)
    {
        _bootstrap!.EnqueueCommand(SimCommand.ExploreHeroCamp(heroId, camp.Difficulty, camp.Position));
        SetTransientMessage($"Герой {heroId}: поход к лагерю \"{camp.Name}\" сложн. {camp.Difficulty}.", 3f);
        // Marks the chosen camp as selected so the HUD highlights it after the refresh.
        _selectedHeroCampId = camp.Id;
        RefreshHud(world, force: true);
    }

    private void QueueReviveHero(SimWorld world, int heroId)
    {
        if (heroId <= 0)
            return;

        _bootstrap!.EnqueueCommand(SimCommand.ReviveHero(heroId));
        SetTransientMessage($"Возрождение героя {heroId} поставлено в очередь.", 3f);
        RefreshHud(world, force: true);
    }

    private void QueueHeroPossession(SimWorld world, int heroId)
    {
        // Acts as a toggle: if any body is possessed, even one that is not this hero, the command
        // releases it instead of possessing heroId.
        if (world.Possession.IsActive)
        {
            _bootstrap!.EnqueueCommand(SimCommand.ReleasePossession());
            SetTransientMessage("Управление телом отпущено.", 2.6f);
        }
        else
        {
            _bootstrap!.EnqueueCommand(SimCommand.PossessHero(heroId));
            SetTransientMessage($"Вселение в героя {heroId}: камера героя доступна кнопкой Герой.", 3.4f);
        }

        RefreshHud(world, force: true);
    }

    private void QueueControlledPickup(SimWorld world, int sourceBuildingId, ResourceId resource)
    {
        // A pickup needs a source building and empty hands; the carried load is limited to one
        // item.
        if (sourceBuildingId <= 0 || world.Possession.HasHeldCargo)
        {
            SetTransientMessage("Нет доступного груза для ручной переноски.", 2.6f);
            return;
        }

        // Always picks up a quantity of 1.
        _bootstrap!.EnqueueCommand(SimCommand.ControlledPickup(sourceBuildingId, resource, 1));
        SetTransientMessage($"Тело возьмет {FormatResource(resource)} x1.", 2.6f);
        RefreshHud(world, force: true);
    }

    private void QueueControlledDeliver(SimWorld world, int targetBuildingId)
    {
        // Delivery is the mirror of pickup: it needs a target building and cargo already in hand.
        if (targetBuildingId <= 0 || !world.Possession.HasHeldCargo)
        {
            SetTransientMessage("Некуда доставить текущий груз.", 2.6f);
            return;
        }

        _bootstrap!.EnqueueCommand(SimCommand.ControlledDeliver(targetBuildingId));
        SetTransientMessage("Доставка поставлена в очередь.", 2.6f);
        RefreshHud(world, force: true);
    }

    private void QueueControlledConsume(SimWorld world)
    {
        _bootstrap!.EnqueueCommand(SimCommand.ControlledConsume());
        SetTransientMessage("Тело поест и попьет при следующем тике.", 2.6f);
        RefreshHud(world, force: true);
    }

    private void QueueControlledWorkShift(SimWorld world, int buildingId)
    {
        // A building id of 0 or below is how the caller signals that no nearby workplace was
        // found.
        if (buildingId <= 0)
        {
            SetTransientMessage("Нет свободного рабочего места рядом с городом.", 2.6f);
            return;
        }

        _bootstrap!.EnqueueCommand(SimCommand.ControlledWorkShift(buildingId));
        SetTransientMessage("Ручная смена работы поставлена в очередь.", 2.6f);
        RefreshHud(world, force: true);
    }

    private void QueueReleasePossession(SimWorld world)
    {
        _bootstrap!.EnqueueCommand(SimCommand.ReleasePossession());
        // Both camera flags are cleared here. Otherwise HandleHeroCamera or HandleNpcCamera would
        // take over the camera again on the next frame.
        _heroCameraMode = false;
        _npcCameraMode = false;
        ApplyOverviewCamera();
        SetTransientMessage("Тело отпущено.", 2.6f);
        RefreshHud(world, force: true);
    }

    private void QueueEscortRoute(SimWorld world, SimTradeRouteReadModel route)
    {
        // Makes sure _selectedUnitId names a unit that is available before it is checked against
        // the garrison below.
        EnsureSelectedUnitAvailable(world);

        if (route.EscortCount > 0)
        {
            // An escorted route is toggled off by assigning a count of 0, using the unit already
            // on the route rather than the selected one.
            _bootstrap!.EnqueueCommand(SimCommand.AssignCaravanEscort(route.Id, route.EscortUnitId, 0));
            SetTransientMessage($"Охрана маршрута #{route.Id:00} будет снята.", 3f);
        }
        else
        {
            // Adding an escort takes one soldier of the selected type, so at least one must be in
            // the garrison.
            if (world.GetGarrisonCount(_selectedUnitId) <= 0)
            {
                SetTransientMessage($"Нужен солдат в гарнизоне: {FormatUnit(_selectedUnitId)}.", 3.2f);
                return;
            }

            _bootstrap!.EnqueueCommand(SimCommand.AssignCaravanEscort(route.Id, _selectedUnitId, 1));
            SetTransientMessage($"Охрана маршрута #{route.Id:00}: {FormatUnit(_selectedUnitId)} 1.", 3.2f);
        }

        RefreshHud(world, force: true);
    }

    /// <summary>
    /// Returns the first nation, in array order, whose era is at or before the current era. Failing
    /// that it returns the first nation, and an empty string when there are no nations.
    /// </summary>
    private string GetFirstAvailableNationId(SimWorld world)
    {
        var nations = world.Trade.Nations;
        for (int i = 0; i < nations.Length; i++)
        {
            if (nations[i].EraIndex <= world.CurrentEraIndex)
                return nations[i].Id;
        }

        return nations.Length > 0 ? nations[0].Id : string.Empty;
    }

    private void EnsureSelectedUnitAvailable(SimWorld world)
    {
        // Keeps the current choice when it is still available. Otherwise it takes the first
        // available entry in UnitIds, and if none is available it leaves the selection unchanged.
        if (world.IsBattleUnitAvailable(_selectedUnitId))
            return;

        for (int i = 0; i < UnitIds.Length; i++)
        {
            if (world.IsBattleUnitAvailable(UnitIds[i]))
            {
                _selectedUnitId = UnitIds[i];
                return;
            }
        }
    }

    private void QueueAdvanceEra(SimWorld world)
    {
        // The target era is read before the command is queued, so the message names the era the
        // world expects next. Unlike the other actions, no HUD refresh follows.
        int target = world.EraTransitionProgress.NextEraIndex;
        _bootstrap!.EnqueueCommand(SimCommand.AdvanceEra());
        SetTransientMessage($"Переход в эпоху {target} поставлен в очередь.", 3.2f);
    }

    private void QueueTradeRoute(SimWorld world, string nationId, ResourceId resource, TradeDirection direction)
    {
        // Trade routes need the city road joined to the trunk road; without that, nothing is
        // queued.
        if (!world.IsTradeArteryConnected())
        {
            SetTransientMessage("Торговля закрыта: сначала соедини городскую дорогу с трактом.", 4f);
            return;
        }

        // Exports are sized at 20 per route and imports at 4.
        int quantity = direction == TradeDirection.Export ? 20 : 4;
        _bootstrap!.EnqueueCommand(SimCommand.CreateTradeRoute(nationId, resource, direction, quantity, 1));
        SetTransientMessage($"{FormatTradeDirection(direction)}: {FormatResource(resource)} — маршрут поставлен в очередь.", 4f);
        RefreshHud(world, force: true);
    }

    private void QueueCancelTradeRoute(SimWorld world, int routeId)
    {
        _bootstrap!.EnqueueCommand(SimCommand.CancelTradeRoute(routeId));
        SetTransientMessage($"Торговый маршрут #{routeId:00} будет остановлен.", 3.2f);
        RefreshHud(world, force: true);
    }

    private void TogglePause()
    {
        // Flips the bootstrap's own pause flag rather than keeping a copy here.
        _bootstrap!.SetPaused(!_bootstrap.IsPaused);
        RefreshHud(_bootstrap.World, force: true);
    }

    private void SetSpeed(int speed)
    {
        _bootstrap!.SetSimSpeed(speed);
        RefreshHud(_bootstrap.World, force: true);
    }

    private void ToggleEconomyPanel()
    {
        _economyPanelVisible = !_economyPanelVisible;
        if (_economyPanelVisible)
        {
            _worldMapPanelVisible = false;
            _alliancePanelVisible = false;
            _earthPanelVisible = false;
        }

        // Building and camp selection are cleared whether the panel opens or closes.
        _selectedBuildingId = 0;
        _selectedHeroCampId = 0;
        if (_bootstrap != null && _bootstrap.World != null)
            RefreshHud(_bootstrap.World, force: true);
    }

    private void ToggleWorldMapPanel()
    {
        _worldMapPanelVisible = !_worldMapPanelVisible;
        // Opening the world map closes only the economy panel. The build and road tools are
        // cancelled so that clicks on the map do not place anything.
        if (_worldMapPanelVisible)
            _economyPanelVisible = false;

        _selectedBuildingId = 0;
        _selectedHeroCampId = 0;
        CancelBuildSelection();
        CancelRoadTool();
        if (_bootstrap != null && _bootstrap.World != null)
            RefreshHud(_bootstrap.World, force: true);
    }

    private void OpenMainMenu()
    {
        // Stores the pause state found on opening so that CloseMainMenu can restore it rather than
        // always resuming.
        _pauseStateBeforeMainMenu = _bootstrap != null && _bootstrap.IsPaused;
        _mainMenuVisible = true;
        if (_mainMenuRoot != null)
            _mainMenuRoot.gameObject.SetActive(true);

        if (_bootstrap != null)
            _bootstrap.SetPaused(true);
    }

    private void CloseMainMenu()
    {
        _mainMenuVisible = false;
        if (_mainMenuRoot != null)
            _mainMenuRoot.gameObject.SetActive(false);

        if (_bootstrap != null)
        {
            // Goes back to whatever pause state was stored when the menu opened.
            _bootstrap.SetPaused(_pauseStateBeforeMainMenu);
            RefreshHud(_bootstrap.World, force: true);
        }
    }

    private void CloseMainMenuAndRun()
    {
        // Overwrites the stored state so that closing the menu always leaves the simulation
        // running.
        _pauseStateBeforeMainMenu = false;
        CloseMainMenu();
    }

    private void DismissVictoryOverlay()
    {
        // Sets _victoryDismissed, hides the overlay and unpauses, whatever the pause state was
        // before.
        _victoryDismissed = true;
        if (_victoryRoot != null)
            _victoryRoot.gameObject.SetActive(false);

        if (_bootstrap != null)
        {
            _bootstrap.SetPaused(false);
            RefreshHud(_bootstrap.World, force: true);
        }
    }

    private void CreateNewGameFromMenu()
    {
        // Selection, victory flags and tools are reset before the new game is built, so no stale
        // state from the old world carries over.
        _selectedBuildingId = 0;
        _victoryDismissed = false;
        _victoryPauseApplied = false;
        CancelBuildSelection();
        CancelRoadTool();
        _bootstrap!.CreateNewGame();
        SetTransientMessage("Новая игра создана.", 3f);
        CloseMainMenuAndRun();
    }

    private void SaveGameFromMenu()
    {
        // The save and the authority session are written one after the other, and both results are
        // shown together in the menu status.
        string result = _bootstrap!.SaveGame();
        string replayStatus = _bootstrap.SaveAuthoritySession();
        if (_mainMenuStatusText != null)
            _mainMenuStatusText.text = $"Сохранено: {result}\nРеплей: {replayStatus}";
        SetTransientMessage($"Игра сохранена: {result}", 4f);
    }

    private void ReplayGameFromMenu()
    {
        string result = string.Empty;
        try
        {
            // The recorded session is verified first. A replay is only attempted when verification
            // passes; otherwise the verification result text is shown.
            AuthorityVerificationResult verification = _bootstrap!.VerifyAuthoritySession();
            if (!verification.IsVerified)
                result = verification.ToString();
            else
                _bootstrap.TryReplayLastAuthoritySession(out result);
        }
        catch (Exception ex)
        {
            // Any exception from verifying or replaying is turned into a status message instead of
            // escaping the menu handler.
            result = $"Реплей не открыт: {ex.Message}";
        }

        if (_mainMenuStatusText != null)
            _mainMenuStatusText.text = result;

        SetTransientMessage(result, 4f);
    }

    private void LoadGameFromMenu()
    {
        // On success this clears state the same way as a new game and resumes play. On failure the
        // menu stays open and shows the reason.
        if (_bootstrap!.TryLoadGame(out string result))
        {
            _selectedBuildingId = 0;
            _victoryDismissed = false;
            _victoryPauseApplied = false;
            CancelBuildSelection();
            CancelRoadTool();
            SetTransientMessage(result, 3f);
            CloseMainMenuAndRun();
        }
        else
        {
            if (_mainMenuStatusText != null)
                _mainMenuStatusText.text = result;
            SetTransientMessage(result, 3.2f);
        }
    }

    private void ToggleFullscreen()
    {
        // The mode is set to borderless full-screen window before the flag is flipped, so
        // switching on uses that mode.
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        Screen.fullScreen = !Screen.fullScreen;
        string message = Screen.fullScreen ? "Полный экран включён." : "Оконный режим включён.";
        if (_mainMenuStatusText != null)
            _mainMenuStatusText.text = message;
        SetTransientMessage(message, 2.8f);
    }

    private static void QuitGame()
    {
        Application.Quit();
    }

    private static bool IsSmokeScreenshotMode()
    {
        // Smoke-screenshot mode is on if the environment variable holds any non-blank text, or if
        // the command-line flag is present in any letter case.
        if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCREENSHOT")))
            return true;

        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (string.Equals(args[i], "--riseofages-smoke-screenshot", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    private void RefreshMainMenu()
    {
        // Makes the menu root active again if something has hidden it, and leaves it alone
        // otherwise.
        if (_mainMenuRoot != null && !_mainMenuRoot.gameObject.activeSelf)
            _mainMenuRoot.gameObject.SetActive(true);
    }

    private static void ApplyOverviewCamera()
    {
        // Does nothing if there is no main camera or it has no CityCameraController.
        Camera? camera = Camera.main;
        CityCameraController? controller = camera != null ? camera.GetComponent<CityCameraController>() : null;
        if (controller != null)
            controller.ApplyOverviewPreset();
    }

    private static void ApplyWorkingCamera()
    {
        Camera? camera = Camera.main;
        CityCameraController? controller = camera != null ? camera.GetComponent<CityCameraController>() : null;
        if (controller != null)
            controller.ApplyWorkingPreset();
    }

    private void ToggleHeroCamera()
    {
        _heroCameraMode = !_heroCameraMode;
        // Entering hero mode turns resident mode off, clears the building selection and cancels
        // building placement.
        if (_heroCameraMode)
        {
            _npcCameraMode = false;
            _selectedBuildingId = 0;
            CancelBuildSelection();
            // The body is only taken automatically when hero RPG is active and nothing is
            // possessed yet. The first hero in Heroes is used, or world.Hero when that list is
            // empty.
            if (_bootstrap != null && _bootstrap.World != null && _bootstrap.World.IsHeroRpgActive && !_bootstrap.World.Possession.IsActive)
            {
                SimHero hero = _bootstrap.World.Heroes.Count > 0 ? _bootstrap.World.Heroes[0] : _bootstrap.World.Hero;
                _bootstrap.EnqueueCommand(SimCommand.PossessHero(hero.Id));
            }

            SetTransientMessage("Режим героя: WASD - шаг, Esc - отпустить тело и вернуться к городу.", 4f);
        }
        else
        {
            // Leaving releases any possessed body, not only the hero's.
            if (_bootstrap != null && _bootstrap.World != null && _bootstrap.World.Possession.IsActive)
                _bootstrap.EnqueueCommand(SimCommand.ReleasePossession());

            ApplyOverviewCamera();
            SetTransientMessage("Режим героя выключен.", 2.4f);
        }

        if (_bootstrap != null && _bootstrap.World != null)
            RefreshHud(_bootstrap.World, force: true);
    }

    private void ToggleNpcCamera()
    {
        _npcCameraMode = !_npcCameraMode;
        if (_npcCameraMode)
        {
            _heroCameraMode = false;
            _selectedBuildingId = 0;
            CancelBuildSelection();
            // Resetting the focus forces a fresh search. Setting _lastNpcCameraTick to -999 makes
            // the first status message in HandleNpcCamera appear at once, because tick - (-999) is
            // at least 120 for any tick from -879 upward.
            _npcFocusCitizenId = 0;
            _lastNpcCameraTick = -999;
            if (_bootstrap != null && _bootstrap.World != null && !_bootstrap.World.Possession.IsActive)
            {
                // If no resident is found, no body is taken; HandleNpcCamera then reports this and
                // leaves the mode.
                SimCitizen? focus = FindNpcFocusCitizen(_bootstrap.World);
                if (focus != null)
                {
                    _npcFocusCitizenId = focus.Id;
                    _bootstrap.EnqueueCommand(SimCommand.PossessCitizen(focus.Id));
                }
            }

            SetTransientMessage("Режим жителя: WASD - шаг, действия тела в панели, Esc - отпустить.", 4f);
        }
        else
        {
            if (_bootstrap != null && _bootstrap.World != null && _bootstrap.World.Possession.IsActive)
                _bootstrap.EnqueueCommand(SimCommand.ReleasePossession());

            ApplyOverviewCamera();
            SetTransientMessage("Режим жителя выключен.", 2.4f);
        }

        if (_bootstrap != null && _bootstrap.World != null)
            RefreshHud(_bootstrap.World, force: true);
    }

    private void HandleHeroCamera(SimWorld world)
    {
        if (!_heroCameraMode)
            return;

        // While any body is possessed, that method handles both camera and movement, and the free
        // hero camera below is skipped.
        if (HandleControlledBodyCamera(world))
            return;

        Camera? camera = Camera.main;
        if (camera != null)
        {
            Vector3 heroPosition = CityBlockoutFactory.ToWorld(world.Hero.TargetPosition);
            camera.orthographic = false;
            // Perspective camera placed 4.1 up and 5.2 back from the hero's target cell, pitched
            // down 42 degrees.
            camera.transform.position = heroPosition + new Vector3(0f, 4.1f, -5.2f);
            camera.transform.rotation = Quaternion.Euler(42f, 0f, 0f);
            camera.fieldOfView = 42f;
        }

        // Moves are limited to one per 18 ticks. The timer is shared with the controlled-body
        // camera, so switching between them does not reset it.
        if (world.Tick - _lastHeroMoveTick < 18)
            return;

        int dx = 0;
        int dy = 0;
        // W/Up beats S/Down and D/Right beats A/Left when both are held, and one axis of each can
        // combine into a diagonal step.
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            dy++;
        else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            dy--;

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            dx++;
        else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            dx--;

        if (dx == 0 && dy == 0)
            return;

        // Each move asks for one step from the current target cell. Example: target (10, 5) with W
        // and D held gives (11, 6).
        Int2 target = new(world.Hero.TargetPosition.X + dx, world.Hero.TargetPosition.Y + dy);
        _bootstrap!.EnqueueCommand(SimCommand.MoveHero(target));
        _lastHeroMoveTick = world.Tick;
    }

    private bool HandleControlledBodyCamera(SimWorld world)
    {
        // Returns false only when nothing is possessed. True tells the caller that the camera and
        // input were handled, even when the move was throttled or no key was pressed.
        if (!world.Possession.IsActive)
            return false;

        Camera? camera = Camera.main;
        if (camera != null)
        {
            Vector3 controlledPosition = CityBlockoutFactory.ToWorld(world.Possession.TargetPosition);
            camera.orthographic = false;
            // Slightly closer and lower than the hero camera: 3.8 up, 4.8 back, pitch and field of
            // view 40.
            camera.transform.position = controlledPosition + new Vector3(0f, 3.8f, -4.8f);
            camera.transform.rotation = Quaternion.Euler(40f, 0f, 0f);
            camera.fieldOfView = 40f;
        }

        if (world.Tick - _lastHeroMoveTick < 18)
            return true;

        int dx = 0;
        int dy = 0;
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            dy++;
        else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            dy--;

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            dx++;
        else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            dx--;

        if (dx != 0 || dy != 0)
        {
            Int2 target = new(world.Possession.TargetPosition.X + dx, world.Possession.TargetPosition.Y + dy);
            _bootstrap!.EnqueueCommand(SimCommand.MoveControlled(target));
            _lastHeroMoveTick = world.Tick;
        }

        return true;
    }

    private void HandleNpcCamera(SimWorld world)
    {
        if (!_npcCameraMode)
            return;

        if (HandleControlledBodyCamera(world))
            return;

        // A missing resident ends the mode and restores the overview camera, so the warning is not
        // repeated every frame.
        SimCitizen? focus = FindNpcFocusCitizen(world);
        if (focus == null)
        {
            SetTransientMessage("В городе пока нет жителей для наблюдения.", 2.6f);
            _npcCameraMode = false;
            ApplyOverviewCamera();
            return;
        }

        _npcFocusCitizenId = focus.Id;
        // The camera follows the workplace if the resident has one, otherwise the home. With
        // neither building found, the camera is left where it is.
        int activeBuildingId = focus.WorkBuildingId > 0 ? focus.WorkBuildingId : focus.HomeBuildingId;
        SimBuilding? activeBuilding = FindBuilding(world, activeBuildingId);
        if (activeBuilding != null)
            FocusCameraOnGrid(activeBuilding.Position);

        // The resident's status line is refreshed at most once every 120 ticks.
        if (world.Tick - _lastNpcCameraTick >= 120)
        {
            string location = activeBuilding == null ? "город" : FormatBuildingKind(activeBuilding.Kind);
            SetTransientMessage($"Житель #{focus.Id}: {FormatProfession(focus.ProfessionId)}, счастье {FormatFix(focus.Happiness)}, деньги {FormatFix(focus.Coins)}. Сейчас: {location}.", 4f);
            _lastNpcCameraTick = world.Tick;
        }
    }

    private void UpdateBuildPreview(SimWorld world)
    {
        // Road mode has its own ghost and skips the building preview entirely.
        if (_placementMode == PlacementMode.Road)
        {
            UpdateRoadPreview(world);
            return;
        }

        if (!_hasBuildSelection)
        {
            DestroyBuildPreview();
            return;
        }

        // An armed mobile placement cell takes priority over the mouse. A mouse miss only hides
        // the ghost when there is no smoke-test cell to fall back on.
        if (_mobilePlacementPreviewArmed)
            _hoverGrid = _mobilePlacementPreviewGrid;
        else if (!TryGetMouseGrid(out _hoverGrid) && !_hasSmokePreviewGrid)
        {
            _hasHoverGrid = false;
            if (_buildPreview != null)
                _buildPreview.SetActive(false);
            return;
        }

        if (_hasSmokePreviewGrid)
            _hoverGrid = _smokePreviewGrid;

        _hasHoverGrid = true;
        // Validity is recomputed every update, and it decides which material
        // UpdateBuildPreviewTransform applies.
        _hoverGridValid = world.CanPlaceBuilding(_selectedBuildKind, _hoverGrid);
        EnsureBuildPreview();
        UpdateBuildPreviewTransform();
    }

    private void UpdateRoadPreview(SimWorld world)
    {
        // The building ghost is removed so that only the road ghost is visible in road mode.
        DestroyBuildPreview();

        if (!TryGetMouseGrid(out _hoverGrid))
        {
            _hasHoverGrid = false;
            if (_roadPreview != null)
                _roadPreview.SetActive(false);
            return;
        }

        _hasHoverGrid = true;
        // Before a start cell is set, the path runs from the hover cell to itself, so validity
        // reflects a single cell.
        _hoverGridValid = CanPlaceRoadPath(
            world,
            _hasRoadStartGrid ? _roadStartGrid : _hoverGrid,
            _hoverGrid);
        EnsureRoadPreview();
        _roadPreview!.SetActive(true);
        // Raised to 0.11, above the building ghost's 0.08, and flattened to a thin 1.6 by 1.6
        // tile.
        _roadPreview.transform.position = CityBlockoutFactory.ToWorld(_hoverGrid) + new Vector3(0f, 0.11f, 0f);
        _roadPreview.transform.localScale = new Vector3(1.6f, 0.04f, 1.6f);
        Renderer renderer = _roadPreview.GetComponent<Renderer>();
        if (renderer != null)
            renderer.sharedMaterial = _hoverGridValid ? _roadGhostMaterial : _previewInvalidMaterial;
    }

    private void UpdateBuildPreviewTransform()
    {
        if (_buildPreview == null)
            return;

        _buildPreview.SetActive(_hasHoverGrid);
        _buildPreview.transform.position = CityBlockoutFactory.ToWorld(_hoverGrid) + new Vector3(0f, 0.08f, 0f);
        // The ghost is scaled to the footprint of the selected building kind.
        _buildPreview.transform.localScale = GetPreviewScale(_selectedBuildKind);
        Renderer renderer = _buildPreview.GetComponent<Renderer>();
        if (renderer != null)
            renderer.sharedMaterial = _hoverGridValid ? _previewValidMaterial : _previewInvalidMaterial;
    }

    private bool TryGetMouseGrid(out Int2 grid)
    {
        // Converts the current mouse position into a grid cell. The same screen-to-grid path
        // serves any screen point.
        return TryGetScreenGrid(Input.mousePosition, out grid);
    }
}

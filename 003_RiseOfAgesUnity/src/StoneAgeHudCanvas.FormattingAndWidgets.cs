/*
 * Turns simulation enums, unit and stage ids, and English placement messages into Russian HUD
 * text, and builds the uGUI pieces the canvas is made of: panels, wrapped text, progress bars and
 * buttons. It also handles pointer-over-UI checks, event-system and font setup, preview materials
 * and safe-area fitting. The formatters are static switch tables that fall back to the raw enum
 * name or id, so an unmapped value still shows something. FormatPlacementFailure parses a few
 * known message shapes and hands building references to FormatBuildingReference, which maps enum
 * names back through FormatBuildingKind. The widget builders copy the instance field _font and the
 * TextColor value when each widget is created, so later changes do not reach widgets already
 * built. UpdateSafeArea keeps the last safe area and screen size between calls.
 */
using System;
using System.Linq;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Returns a suffix of two spaces plus a bracketed era tag for buildings from later eras.
        /// Every other kind, such as Hut or TownHall, gets an empty string, so callers can append
        /// the result to a name without checking the kind first.
        /// </summary>
        private static string GetBuildingEraBadge(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.BronzeFoundry:
                case BuildingKind.CopperMine:
                case BuildingKind.TinMine:
                case BuildingKind.ClayPit:
                case BuildingKind.Pottery:
                    return "  [Бронза]";
                case BuildingKind.IronMine:
                case BuildingKind.CoalMine:
                case BuildingKind.Steelworks:
                case BuildingKind.FlaxField:
                case BuildingKind.Weaver:
                    return "  [Железо]";
                case BuildingKind.MechanicalWorkshop:
                case BuildingKind.MachineFactory:
                case BuildingKind.InstrumentShop:
                    return "  [Индустрия]";
                case BuildingKind.OilWell:
                case BuildingKind.Refinery:
                case BuildingKind.PowerPlant:
                case BuildingKind.ElectronicsFactory:
                    return "  [Нефть]";
                case BuildingKind.SiliconMine:
                case BuildingKind.ChipFabrication:
                case BuildingKind.DataCenter:
                case BuildingKind.AiCore:
                case BuildingKind.Spaceport:
                    return "  [ИИ]";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each mapped kind gets its Russian display name. An unmapped kind returns its enum
        /// identifier, which keeps FormatBuildingReference working for every value it finds in the
        /// enum.
        /// </summary>
        private static string FormatBuildingKind(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.TownHall:
                    return "Ратуша";
                case BuildingKind.Hut:
                    return "Хижина";
                case BuildingKind.Storehouse:
                    return "Склад";
                case BuildingKind.Gatherer:
                    return "Собиратели";
                case BuildingKind.WheatField:
                    return "Поле";
                case BuildingKind.Windmill:
                    return "Мельница";
                case BuildingKind.Bakery:
                    return "Пекарня";
                case BuildingKind.Market:
                    return "Рынок";
                case BuildingKind.Well:
                    return "Колодец";
                case BuildingKind.FireBrigade:
                    return "Пожарные";
                case BuildingKind.Healer:
                    return "Лекарь";
                case BuildingKind.Woodcutter:
                    return "Лесоруб";
                case BuildingKind.Quarry:
                    return "Каменоломня";
                case BuildingKind.Workshop:
                    return "Мастерская";
                case BuildingKind.Barracks:
                    return "Казармы";
                case BuildingKind.HeroBase:
                    return "База героев";
                case BuildingKind.Wall:
                    return "Стена";
                case BuildingKind.Tower:
                    return "Башня";
                case BuildingKind.CopperMine:
                    return "Медный рудник";
                case BuildingKind.BronzeFoundry:
                    return "Бронзолитейня";
                case BuildingKind.TinMine:
                    return "Оловянный рудник";
                case BuildingKind.ClayPit:
                    return "Глиняный карьер";
                case BuildingKind.Pottery:
                    return "Гончарня";
                case BuildingKind.IronMine:
                    return "Железный рудник";
                case BuildingKind.CoalMine:
                    return "Угольная шахта";
                case BuildingKind.Steelworks:
                    return "Сталелитейня";
                case BuildingKind.FlaxField:
                    return "Льняное поле";
                case BuildingKind.Weaver:
                    return "Ткацкая";
                case BuildingKind.MechanicalWorkshop:
                    return "Механическая мастерская";
                case BuildingKind.MachineFactory:
                    return "Машинная фабрика";
                case BuildingKind.InstrumentShop:
                    return "Мастерская приборов";
                case BuildingKind.OilWell:
                    return "Нефтяная скважина";
                case BuildingKind.Refinery:
                    return "НПЗ";
                case BuildingKind.PowerPlant:
                    return "Электростанция";
                case BuildingKind.ElectronicsFactory:
                    return "Завод электроники";
                case BuildingKind.SiliconMine:
                    return "Кремниевый карьер";
                case BuildingKind.ChipFabrication:
                    return "Фабрика чипов";
                case BuildingKind.DataCenter:
                    return "Дата-центр";
                case BuildingKind.AiCore:
                    return "ИИ-ядро";
                case BuildingKind.Spaceport:
                    return "Космопорт";
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Names are lowercase. An unlisted resource falls back to ResourceIds.ToCsvId rather than
        /// ToString, so the fallback is the CSV id and not the C# member name.
        /// </summary>
        private static string FormatResource(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Water:
                    return "вода";
                case ResourceId.Wheat:
                    return "пшеница";
                case ResourceId.Flour:
                    return "мука";
                case ResourceId.Bread:
                    return "хлеб";
                case ResourceId.Meat:
                    return "мясо";
                case ResourceId.Berries:
                    return "ягоды";
                case ResourceId.Wood:
                    return "дерево";
                case ResourceId.Stone:
                    return "камень";
                case ResourceId.Tools:
                    return "инструменты";
                case ResourceId.Copper:
                    return "медь";
                case ResourceId.Bronze:
                    return "бронза";
                case ResourceId.Tin:
                    return "олово";
                case ResourceId.BronzeTools:
                    return "бронзовые орудия";
                case ResourceId.Clay:
                    return "глина";
                case ResourceId.Pottery:
                    return "посуда";
                case ResourceId.Iron:
                    return "железо";
                case ResourceId.Coal:
                    return "уголь";
                case ResourceId.Steel:
                    return "сталь";
                case ResourceId.SteelTools:
                    return "стальные орудия";
                case ResourceId.Flax:
                    return "лен";
                case ResourceId.Cloth:
                    return "ткань";
                case ResourceId.MechanicalParts:
                    return "детали";
                case ResourceId.Machinery:
                    return "машины";
                case ResourceId.Instruments:
                    return "приборы";
                case ResourceId.Oil:
                    return "нефть";
                case ResourceId.Fuel:
                    return "топливо";
                case ResourceId.Plastic:
                    return "пластик";
                case ResourceId.Electricity:
                    return "электричество";
                case ResourceId.Electronics:
                    return "электроника";
                case ResourceId.Silicon:
                    return "кремний";
                case ResourceId.Chips:
                    return "чипы";
                case ResourceId.Data:
                    return "данные";
                case ResourceId.AiCore:
                    return "ИИ-ядро";
                case ResourceId.SpaceModule:
                    return "космический модуль";
                default:
                    return ResourceIds.ToCsvId(resource);
            }
        }

        /// <summary>
        /// A Hut reporting InputMissing gets a specific "no fresh food" text instead of the generic
        /// "no raw materials". Every other kind and status pair goes through the general overload.
        /// </summary>
        private static string FormatStatus(BuildingKind kind, SimBuildingStatus status)
        {
            if (kind == BuildingKind.Hut && status == SimBuildingStatus.InputMissing)
                return "нет свежей еды";
            return FormatStatus(status);
        }

        /// <summary>
        /// Covers each listed status. Any other value prints its enum name through ToString.
        /// </summary>
        private static string FormatStatus(SimBuildingStatus status)
        {
            switch (status)
            {
                case SimBuildingStatus.Working:
                    return "работает";
                case SimBuildingStatus.Slowed:
                    return "работает медленнее";
                case SimBuildingStatus.NoRoad:
                    return "нет дороги";
                case SimBuildingStatus.NoWater:
                    return "нет воды";
                case SimBuildingStatus.NoWorker:
                    return "нет рабочих";
                case SimBuildingStatus.InputMissing:
                    return "нет сырья";
                case SimBuildingStatus.OutputFull:
                    return "выход заполнен";
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Only Low and High have their own labels. Every other value falls into the default branch
        /// and shows the "normal" label, including any unlisted or out-of-range value.
        /// </summary>
        private static string FormatPriority(SimBuildingPriority priority)
        {
            switch (priority)
            {
                case SimBuildingPriority.Low:
                    return "низкий";
                case SimBuildingPriority.High:
                    return "высокий";
                default:
                    return "обычный";
            }
        }

        /// <summary>
        /// Attacker, Defender and Draw are mapped. Any other winner value shows its enum name.
        /// </summary>
        private static string FormatBattleWinner(BattleWinner winner)
        {
            switch (winner)
            {
                case BattleWinner.Attacker:
                    return "победа налетчиков";
                case BattleWinner.Defender:
                    return "победа защитников";
                case BattleWinner.Draw:
                    return "ничья";
                default:
                    return winner.ToString();
            }
        }

        /// <summary>
        /// Leader, Officer and Member are mapped. Every other value, including an unset one, shows
        /// the "no role" label rather than an enum name.
        /// </summary>
        private static string FormatAllianceRole(SimAllianceRole role)
        {
            switch (role)
            {
                case SimAllianceRole.Leader:
                    return "лидер";
                case SimAllianceRole.Officer:
                    return "офицер";
                case SimAllianceRole.Member:
                    return "боец";
                default:
                    return "без роли";
            }
        }

        /// <summary>
        /// Any status other than the three listed reads as a free city, so the default branch also
        /// covers the unset value.
        /// </summary>
        private static string FormatVassalageStatus(SimVassalageStatus status)
        {
            switch (status)
            {
                case SimVassalageStatus.InSubjugation:
                    return "город в подданстве";
                case SimVassalageStatus.Suzerain:
                    return "город-сюзерен";
                case SimVassalageStatus.Relocating:
                    return "перенос столицы";
                default:
                    return "свободный город";
            }
        }

        /// <summary>
        /// Proposal kinds with no mapping show their enum identifier unchanged.
        /// </summary>
        private static string FormatEarthProposalKind(SimEarthProposalKind kind)
        {
            switch (kind)
            {
                case SimEarthProposalKind.War:
                    return "объявление войны";
                case SimEarthProposalKind.Peace:
                    return "мирный договор";
                case SimEarthProposalKind.Embargo:
                    return "эмбарго";
                case SimEarthProposalKind.LiftEmbargo:
                    return "снять эмбарго";
                case SimEarthProposalKind.CountryTax:
                    return "налог страны";
                case SimEarthProposalKind.Subsidy:
                    return "субсидия";
                case SimEarthProposalKind.Impeach:
                    return "импичмент";
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Event kinds with no mapping show their enum identifier unchanged.
        /// </summary>
        private static string FormatEarthEventKind(SimEarthEventKind kind)
        {
            switch (kind)
            {
                case SimEarthEventKind.Territory:
                    return "земля";
                case SimEarthEventKind.Citizenship:
                    return "гражданство";
                case SimEarthEventKind.Vote:
                    return "голосование";
                case SimEarthEventKind.Tax:
                    return "налог";
                case SimEarthEventKind.Embargo:
                    return "санкции";
                case SimEarthEventKind.War:
                    return "война";
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Battle kinds with no mapping show their enum identifier unchanged.
        /// </summary>
        private static string FormatBattleKind(SimBattleEventKind kind)
        {
            switch (kind)
            {
                case SimBattleEventKind.Raid:
                    return "Налет";
                case SimBattleEventKind.March:
                    return "Поход";
                case SimBattleEventKind.Ambush:
                    return "Засада на караван";
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Stage ids are matched exactly and case-sensitively against lowercase strings. An
        /// unmatched id, including null, is returned unchanged.
        /// </summary>
        private static string FormatBattleStage(string stageId)
        {
            switch (stageId)
            {
                case "approach":
                    return "подход";
                case "clash":
                    return "схватка";
                case "pursuit":
                    return "преследование";
                case "scouting":
                    return "разведка";
                case "waves":
                    return "волны";
                case "boss":
                    return "вождь";
                case "rout":
                    return "разгром";
                default:
                    return stageId;
            }
        }

        /// <summary>
        /// Rewrites known English placement-failure messages into Russian. The checks run in order:
        /// blank input, the road-tool message, the coin-cost message, the road-crossing message,
        /// the overlap message, then the spacing message. Anything else passes through
        /// untranslated.
        /// </summary>
        private static string FormatPlacementFailure(string failure)
        {
            if (string.IsNullOrWhiteSpace(failure))
                return "нельзя поставить здесь.";
            // The whole message must match, ignoring case.
            if (failure.Equals("Roads use the road tool.", StringComparison.OrdinalIgnoreCase))
                return "дороги строятся отдельным инструментом.";

            const string needPrefix = "Need ";
            const string needSuffix = " coins.";
            // Both the prefix and the suffix must match before the middle section is taken as the
            // cost.
            if (failure.StartsWith(needPrefix, StringComparison.OrdinalIgnoreCase) &&
                failure.EndsWith(needSuffix, StringComparison.OrdinalIgnoreCase))
            {
                // The cost is the text between the prefix and the suffix. For "Need 120 coins."
                // the length is 15, so Substring(5, 15 - 5 - 7 = 3) gives "120".
                string cost = failure.Substring(needPrefix.Length, failure.Length - needPrefix.Length - needSuffix.Length);
                return "нужно " + cost + " монет.";
            }

            const string roadBlockedPrefix = "Blocked: footprint crosses road at ";
            // Everything after the prefix is kept as the tile text. TrimEnd removes every trailing
            // dot, so "Blocked: footprint crosses road at (3, 4)." yields "(3, 4)", and the
            // Russian sentence adds its own single dot.
            if (failure.StartsWith(roadBlockedPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string tile = failure.Substring(roadBlockedPrefix.Length).TrimEnd('.');
                return "нельзя: место пересекает дорогу " + tile + ".";
            }

            const string overlapPrefix = "Blocked: overlaps ";
            // The rest of the message is treated as a building reference. For example, "Blocked:
            // overlaps Hut #2." becomes "Hut #2", which FormatBuildingReference turns into the Hut
            // display name followed by " #2".
            if (failure.StartsWith(overlapPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string reference = failure.Substring(overlapPrefix.Length).TrimEnd('.');
                return "нельзя: пересекается с " + FormatBuildingReference(reference) + ".";
            }

            const string spacingPrefix = "Blocked: leave 1 tile gap from ";
            // Uses the same reference handling as the overlap case, but with a "too close to"
            // sentence.
            if (failure.StartsWith(spacingPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string reference = failure.Substring(spacingPrefix.Length).TrimEnd('.');
                return "нельзя: слишком близко к " + FormatBuildingReference(reference) + ".";
            }

            // Unrecognized messages are shown in their original English.
            return failure;
        }

        /// <summary>
        /// Scans every BuildingKind in the order Enum.GetValues returns them and looks for a
        /// reference that starts with the enum name followed by " #", ignoring case. The first
        /// match wins. Because " #" must come right after the name, a shorter name cannot match
        /// part of a longer one. The text from the end of the name onward is kept, so "Barracks #7"
        /// becomes the Barracks display name plus " #7". A reference with no match is returned as
        /// it is.
        /// </summary>
        private static string FormatBuildingReference(string reference)
        {
            BuildingKind[] kinds = (BuildingKind[])Enum.GetValues(typeof(BuildingKind));
            for (int index = 0; index < kinds.Length; index += 1)
            {
                BuildingKind kind = kinds[index];
                string raw = kind.ToString();
                if (reference.StartsWith(raw + " #", StringComparison.OrdinalIgnoreCase))
                    return FormatBuildingKind(kind) + reference.Substring(raw.Length);
            }

            return reference;
        }

        /// <summary>
        /// Unit ids are lowercase snake_case and matched exactly. An unknown id is shown as the raw
        /// id.
        /// </summary>
        private static string FormatUnit(string unitId)
        {
            switch (unitId)
            {
                case "clubman":
                    return "Дубинщик";
                case "slinger":
                    return "Пращник";
                case "spearman":
                    return "Копейщик";
                case "archer":
                    return "Лучник";
                case "bronze_spearman":
                    return "Бронзовый копейщик";
                case "bronze_swordsman":
                    return "Бронзовый мечник";
                case "steel_spearman":
                    return "Стальной копейщик";
                case "steel_swordsman":
                    return "Стальной мечник";
                case "rifleman":
                    return "Стрелок";
                case "steam_guard":
                    return "Паровой гвардеец";
                case "motor_rifle":
                    return "Моторизованный стрелок";
                case "armored_car":
                    return "Бронеавтомобиль";
                case "drone_guard":
                    return "Дрон-страж";
                default:
                    return unitId;
            }
        }

        /// <summary>
        /// Gives the ghost-preview box size. X and Z are the footprint width and depth, and Y is a
        /// thin slab height. WheatField is the largest at 5.8 by 5.8. TownHall and Storehouse are
        /// 3.2 square. Three kinds get 2.8 by 2.4. Every other kind uses the default 2.2 by 2.
        /// </summary>
        private static Vector3 GetPreviewScale(BuildingKind kind)
        {
            if (kind == BuildingKind.WheatField)
                return new Vector3(5.8f, 0.12f, 5.8f);
            if (kind == BuildingKind.TownHall || kind == BuildingKind.Storehouse)
                return new Vector3(3.2f, 0.16f, 3.2f);
            if (kind == BuildingKind.BronzeFoundry || kind == BuildingKind.CopperMine || kind == BuildingKind.Barracks)
                return new Vector3(2.8f, 0.16f, 2.4f);
            return new Vector3(2.2f, 0.16f, 2f);
        }

        /// <summary>
        /// Builds a see-through material for placement previews, so the alpha of color controls how
        /// transparent the ghost looks.
        /// </summary>
        private static Material CreatePreviewMaterial(Color color)
        {
            // Tries the Universal Render Pipeline Lit shader first and falls back to the built-in
            // Standard shader when URP is not present.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null) shader = Shader.Find("Standard");
            var material = new Material(shader);
            // The color is set both through material.color and, when the shader has it, through
            // _BaseColor, because URP Lit takes its tint from _BaseColor.
            material.color = color;
            if (material.HasProperty("_BaseColor"))
                material.SetColor("_BaseColor", color);

            // These URP surface settings switch the material to transparent: alpha blending of
            // SrcAlpha over OneMinusSrcAlpha, no alpha clipping, no depth writes, the transparent
            // keyword, and the Transparent render queue so it draws after opaque geometry.
            material.SetFloat("_Surface", 1f);
            material.SetFloat("_AlphaClip", 0f);
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0f);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            return material;
        }

        /// <summary>
        /// Returns false when the scene has no EventSystem, so world input is not blocked in that
        /// case.
        /// </summary>
        private bool IsPointerOverUi()
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// This is the touch version. It asks the same question for a single finger id, because the
        /// no-argument overload only checks the mouse pointer.
        /// </summary>
        private static bool IsTouchOverUi(int fingerId)
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(fingerId);
        }

        /// <summary>
        /// Creates an EventSystem with a StandaloneInputModule only when none is current. uGUI
        /// buttons cannot receive clicks without one, and creating a second EventSystem is avoided.
        /// </summary>
        private static void EnsureEventSystem()
        {
            if (EventSystem.current != null)
                return;

            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();
        }

        /// <summary>
        /// Asks the operating system for the first available font in the list at size 14. If that
        /// returns null, it tries two built-in font resource names in turn, so text gets a font on
        /// systems that have none of the listed fonts.
        /// </summary>
        private static Font LoadFont()
        {
            Font font = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Arial", "Tahoma" }, 14);
            if (font != null)
                return font;

            font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            if (font != null)
                return font;

            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        /// <summary>
        /// Returns the CanvasScaler reference size. The mobile profile picks portrait or landscape
        /// from the current screen: a 1080 by 2340 screen is taller than wide, so it gets 720 by
        /// 1280. Desktop always uses 1600 by 900.
        /// </summary>
        private static Vector2 GetCanvasReferenceResolution()
        {
            if (MobilePlatformTuner.UseMobileProfile)
            {
                return Screen.height > Screen.width
                    ? new Vector2(720f, 1280f)
                    : new Vector2(1280f, 720f);
            }
            return new Vector2(1600f, 900f);
        }

        /// <summary>
        /// Direct alias of CreateLayoutPanel with no extra setup.
        /// </summary>
        private RectTransform CreatePanel(string name, Transform parent, Color color)
        {
            return CreateLayoutPanel(name, parent, color);
        }

        /// <summary>
        /// Creates a RectTransform child with local layout kept (worldPositionStays false). An
        /// Image is added only when alpha is above zero, so a fully transparent container has no
        /// graphic and no raycast target.
        /// </summary>
        private RectTransform CreateLayoutPanel(string name, Transform parent, Color color)
        {
            GameObject panel = new GameObject(name);
            panel.transform.SetParent(parent, false);
            var rect = panel.AddComponent<RectTransform>();
            if (color.a > 0f)
            {
                var image = panel.AddComponent<Image>();
                image.color = color;
            }
            return rect;
        }

        /// <summary>
        /// Same as the full overload, using the HUD's default TextColor.
        /// </summary>
        private Text CreateText(string name, Transform parent, string value, int size, FontStyle style, TextAnchor alignment)
        {
            return CreateText(name, parent, value, size, style, alignment, TextColor);
        }

        /// <summary>
        /// Creates a wrapping label with a LayoutElement so layout groups can size it. The height
        /// rules are: minHeight is the larger of 22 and size + 7 (22 for size 14), preferredHeight
        /// comes from EstimateTextHeight, and flexibleWidth 1 lets the label fill the row.
        /// </summary>
        private Text CreateText(string name, Transform parent, string value, int size, FontStyle style, TextAnchor alignment, Color color)
        {
            GameObject textObject = new GameObject(name);
            textObject.transform.SetParent(parent, false);
            textObject.AddComponent<RectTransform>();
            var text = textObject.AddComponent<Text>();
            text.font = _font;
            text.text = value;
            text.fontSize = size;
            text.fontStyle = style;
            text.alignment = alignment;
            text.color = color;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Wraps horizontally and lets vertical overflow spill, so a wrong height estimate
            // shows as text overlapping the next row rather than being cut off.
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.resizeTextForBestFit = false;

            var layout = textObject.AddComponent<LayoutElement>();
            layout.minHeight = Mathf.Max(22f, size + 7f);
            layout.preferredHeight = EstimateTextHeight(value, size);
            layout.flexibleWidth = 1f;
            return text;
        }

        /// <summary>
        /// Draws a fixed 30-pixel-high bar with a dark background, a fill child and a centered
        /// label.
        /// </summary>
        private void CreateProgressBar(string name, Transform parent, float value, Color fillColor, string label)
        {
            RectTransform progress = CreateLayoutPanel(name, parent, new Color(0.035f, 0.042f, 0.046f, 0.92f));
            LayoutElement progressLayout = progress.gameObject.AddComponent<LayoutElement>();
            progressLayout.minHeight = 30f;
            progressLayout.preferredHeight = 30f;
            RectTransform fill = CreateLayoutPanel(name + "Fill", progress, fillColor);
            // The value is written straight into anchorMax.x and sizeDelta is zero, so the fill
            // spans exactly that fraction of the width. A value of 0.25 covers the left quarter of
            // the bar.
            SetAnchor(fill, new Vector2(0f, 0f), new Vector2(value, 1f), new Vector2(0f, 0.5f), Vector2.zero, Vector2.zero);
            // The label is created after the fill, so as a later sibling it draws on top of the
            // fill.
            Text text = CreateText(name + "Text", progress, label, 12, FontStyle.Bold, TextAnchor.MiddleCenter);
            SetAnchor(text.rectTransform, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        }

        /// <summary>
        /// Builds a tinted button with a bold centered label and a LayoutElement. A width or height
        /// of zero or less leaves that dimension unset in the LayoutElement, so the layout group
        /// decides it.
        /// </summary>
        private Button CreateButton(string name, Transform parent, string label, float width, float height, UnityEngine.Events.UnityAction action, Color color, int fontSize = 14)
        {
            // On the mobile profile, any positive width or height is raised to at least 44 so
            // buttons stay large enough to tap. A requested width of 30 becomes 44, while 0 stays
            // unset.
            if (MobilePlatformTuner.UseMobileProfile)
            {
                if (width > 0f)
                    width = Mathf.Max(width, 44f);
                if (height > 0f)
                    height = Mathf.Max(height, 44f);
            }
            GameObject buttonObject = new GameObject(name);
            buttonObject.transform.SetParent(parent, false);
            var rect = buttonObject.AddComponent<RectTransform>();
            var image = buttonObject.AddComponent<Image>();
            image.color = color;
            var button = buttonObject.AddComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            colors.normalColor = color;
            // The hover color is 12% toward white and the pressed color is 20% toward black.
            // Selected reuses the hover color. SetButtonColor applies the same tints when the
            // color changes later.
            colors.highlightedColor = Color.Lerp(color, Color.white, 0.12f);
            colors.pressedColor = Color.Lerp(color, Color.black, 0.2f);
            colors.selectedColor = colors.highlightedColor;
            colors.disabledColor = ButtonDisabledColor;
            button.colors = colors;
            // A null action gives a button with no listener, which a caller can wire up later.
            if (action != null)
                button.onClick.AddListener(action);

            LayoutElement layoutElement = buttonObject.AddComponent<LayoutElement>();
            if (width > 0f)
            {
                layoutElement.preferredWidth = width;
                layoutElement.minWidth = width;
            }
            if (height > 0f)
            {
                layoutElement.preferredHeight = height;
                layoutElement.minHeight = height;
            }

            GameObject textObject = new GameObject("Text");
            textObject.transform.SetParent(buttonObject.transform, false);
            RectTransform textRect = textObject.AddComponent<RectTransform>();
            // The label stretches over the button. A sizeDelta of -12 and -8 insets it by 6 pixels
            // on each side horizontally and 4 vertically.
            SetAnchor(textRect, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(-12f, -8f));
            var text = textObject.AddComponent<Text>();
            text.font = _font;
            text.text = label;
            text.fontSize = fontSize;
            text.fontStyle = FontStyle.Bold;
            text.color = TextColor;
            text.alignment = TextAnchor.MiddleCenter;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            // Best fit shrinks long labels down to the larger of 9 and fontSize - 4. A size 14
            // label ranges from 10 to 14, and a size 11 label from 9 to 11.
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = Mathf.Max(9, fontSize - 4);
            text.resizeTextMaxSize = fontSize;
            return button;
        }

        /// <summary>
        /// Estimates the height of wrapped text without measuring glyphs. It counts lines from
        /// newlines and starts a new line every 48 characters, then returns the larger of 22 and
        /// lines * (fontSize + 7) + 4.
        /// </summary>
        private static float EstimateTextHeight(string value, int fontSize)
        {
            // Null or empty text returns the larger of 22 and fontSize + 8, for example 22 at size
            // 14.
            if (string.IsNullOrEmpty(value))
                return Mathf.Max(22f, fontSize + 8f);

            int lines = 1;
            int lineLength = 0;
            for (int index = 0; index < value.Length; index += 1)
            {
                if (value[index] == '\n')
                {
                    lines += 1;
                    lineLength = 0;
                    continue;
                }

                lineLength += 1;
                // A new line starts when the count reaches 48, so a line of exactly 48 characters
                // already counts as two. With 100 characters and no newlines, the line breaks
                // after the 48th and the 96th characters, giving 3 lines. At size 14 that is 3 *
                // 21 + 4 = 67.
                if (lineLength >= 48)
                {
                    lines += 1;
                    lineLength = 0;
                }
            }
            return Mathf.Max(22f, lines * (fontSize + 7f) + 4f);
        }

        /// <summary>
        /// Call this after changing the text of a label built by CreateText, so its LayoutElement
        /// height matches the new content. It does nothing for a null Text or one without a
        /// LayoutElement.
        /// </summary>
        private static void UpdateTextLayout(Text text)
        {
            if (text == null)
                return;

            LayoutElement layout = text.GetComponent<LayoutElement>();
            if (layout == null)
                return;

            layout.preferredHeight = EstimateTextHeight(text.text, text.fontSize);
            // The minimum height is capped at the preferred height and is otherwise the larger of
            // 20 and size + 6. One line at size 14 gives a preferred height of 25 and a minimum of
            // 20.
            layout.minHeight = Mathf.Min(layout.preferredHeight, Mathf.Max(20f, text.fontSize + 6f));
        }

        /// <summary>
        /// Recolors the button image and its state colors with the same tints as CreateButton.
        /// disabledColor is left unchanged, and a null button is ignored.
        /// </summary>
        private static void SetButtonColor(Button button, Color color)
        {
            if (button == null)
                return;

            Image image = button.targetGraphic as Image;
            if (image != null)
                image.color = color;
            var colors = button.colors;
            colors.normalColor = color;
            colors.highlightedColor = Color.Lerp(color, Color.white, 0.12f);
            colors.pressedColor = Color.Lerp(color, Color.black, 0.2f);
            colors.selectedColor = colors.highlightedColor;
            button.colors = colors;
        }

        /// <summary>
        /// Sets anchors and pivot before anchoredPosition and sizeDelta, because those last two are
        /// measured relative to the anchors.
        /// </summary>
        private static void SetAnchor(RectTransform rect, Vector2 min, Vector2 max, Vector2 pivot, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.pivot = pivot;
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Returns the safe-area container when there is one, so new UI avoids notches; otherwise
        /// it parents straight to the canvas.
        /// </summary>
        private Transform GetUiRoot()
        {
            return _safeAreaRoot != null ? _safeAreaRoot : _canvas.transform;
        }

        /// <summary>
        /// Fits _safeAreaRoot to Screen.safeArea using normalized anchors with zero offsets. It
        /// skips work when neither the safe area nor the screen size has changed, unless force is
        /// true.
        /// </summary>
        private void UpdateSafeArea(bool force)
        {
            if (_safeAreaRoot == null || Screen.width <= 0 || Screen.height <= 0)
                return;

            Rect safe = Screen.safeArea;
            // A safe area with zero or negative size is replaced by the full screen, so the root
            // never collapses to nothing.
            if (safe.width <= 0f || safe.height <= 0f)
                safe = new Rect(0f, 0f, Screen.width, Screen.height);

            var screenSize = new Vector2Int(Screen.width, Screen.height);
            if (!force && safe == _lastSafeArea && screenSize == _lastScreenSize)
                return;

            _lastSafeArea = safe;
            _lastScreenSize = screenSize;

            // The anchors are pixel edges divided by the screen size. On a 2400-wide screen with a
            // safe area from x 100 to x 2300, anchorMin.x is about 0.042 and anchorMax.x is about
            // 0.958.
            Vector2 min = new Vector2(safe.xMin / Screen.width, safe.yMin / Screen.height);
            Vector2 max = new Vector2(safe.xMax / Screen.width, safe.yMax / Screen.height);
            _safeAreaRoot.anchorMin = min;
            _safeAreaRoot.anchorMax = max;
            _safeAreaRoot.pivot = new Vector2(0.5f, 0.5f);
            _safeAreaRoot.anchoredPosition = Vector2.zero;
            _safeAreaRoot.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Walks the children from last to first and destroys each one. Object.Destroy is deferred
        /// to the end of the frame, so the old children still count in childCount during the frame
        /// in which this runs.
        /// </summary>
        private static void ClearChildren(Transform parent)
        {
            for (int index = parent.childCount - 1; index >= 0; index -= 1)
                UnityEngine.Object.Destroy(parent.GetChild(index).gameObject);
        }
    }
}

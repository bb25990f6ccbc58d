namespace RiseOfAges.SimCore;

/// <summary>
/// Era progress and advance, the social core with prestige, cyber upgrades bought with data, and
/// the singularity victory.
/// </summary>
public sealed partial class SimWorld
{
    private readonly List<SimCyberUpgradeState> _cyberUpgrades = new List<SimCyberUpgradeState>();
    private bool _singularityVictoryAchieved;
    private int _singularityVictoryTick;
    private bool _socialCoreActive;
    private int _prestigeRating;

    public int SingularityVictoryTick => _singularityVictoryTick;

    public EraTransitionProgress EraTransitionProgress
    {
        get
        {
            // PENDING(issue 9)
            return new EraTransitionProgress(CurrentEraIndex, CurrentEraIndex, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, Fix.Zero, Fix.Zero, 0, 0);
        }
    }

    public SimSocialPrestigeReadModel SocialPrestige
    {
        get
        {
            // PENDING(issue 9)
            return new SimSocialPrestigeReadModel(false, 0, 0, 0, 0, 0, null, null);
        }
    }

    private void TickEras()
    {
        // PENDING(issue 9)
    }

    private bool ApplyAdvanceEra(SimCommand command)
    {
        // PENDING(issue 9)
        return false;
    }

    private bool ApplyActivateSocialCore(SimCommand command)
    {
        // PENDING(issue 9)
        return false;
    }

    private bool ApplyBuyCyberUpgrade(SimCommand command)
    {
        // PENDING(issue 9)
        return false;
    }

    /// <summary>
    /// The summed bonus of every economy-branch upgrade the city owns, at its current level.
    /// </summary>
    private int GetCyberEconomyBonusPercent()
    {
        var total = 0;
        for (var index = 0; index < _cyberUpgrades.Count; index++)
        {
            var upgrade = _cyberUpgrades[index];
            if (_balance.TryGetCyberUpgrade(upgrade.Id, out var definition) && definition.Branch == CyberUpgradeBranch.Economy)
            {
                total = checked(total + definition.GetEffectiveBonus(upgrade.Level));
            }
        }

        return total;
    }

    private SimCyberUpgradeSnapshot[] CaptureCyberUpgradeSnapshots()
    {
        var snapshots = new SimCyberUpgradeSnapshot[_cyberUpgrades.Count];
        for (var index = 0; index < snapshots.Length; index++)
        {
            snapshots[index] = new SimCyberUpgradeSnapshot(_cyberUpgrades[index].Id, _cyberUpgrades[index].Level);
        }

        return snapshots;
    }

    private void RestoreEras(SimWorldSnapshot snapshot)
    {
        _singularityVictoryAchieved = snapshot.SingularityVictoryAchieved;
        _singularityVictoryTick = snapshot.SingularityVictoryTick;
        _socialCoreActive = snapshot.SocialCoreActive;
        _prestigeRating = snapshot.PrestigeRating;
        _cyberUpgrades.Clear();
        foreach (var s in snapshot.CyberUpgrades)
        {
            _cyberUpgrades.Add(new SimCyberUpgradeState(s.Id, s.Level));
        }
    }
}

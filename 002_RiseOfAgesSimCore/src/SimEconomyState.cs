/*
 * Tracks the economy one minute at a time. While a minute runs, callers report resource amounts
 * produced and consumed and money paid as wages or received as tax, rent or market income.
 * EndMinute then combines these with the treasury, citizen money, stock levels and worker counts
 * to produce per-minute figures and a smoothed price level. The first EndMinute records a baseline
 * of money supply and goods value, and each later call moves the price level one eighth of the way
 * toward the money-to-goods growth ratio. GetLocalPrice and CreateReadModel read the minute that
 * has just closed. CaptureSnapshot and Restore carry all of the state as raw values, including the
 * minute still in progress.
 */
using System;

namespace RiseOfAges.SimCore;

internal sealed class SimEconomyState
{
    /// <summary>
    /// The current arrays collect the open minute's totals per resource index, and EndMinute zeroes
    /// them. The last arrays hold the minute that has just closed and feed GetLocalPrice and the
    /// read model.
    /// </summary>
    private readonly int[] _currentProduced = new int[ResourceIds.Count];
    private readonly int[] _currentConsumed = new int[ResourceIds.Count];
    private readonly int[] _lastProduced = new int[ResourceIds.Count];
    private readonly int[] _lastConsumed = new int[ResourceIds.Count];
    private readonly int[] _lastStored = new int[ResourceIds.Count];
    private Fix _currentWagesPaid;
    private Fix _currentTaxIncome;
    private Fix _currentRentIncome;
    private Fix _currentMarketIncome;
    /// <summary>
    /// The baseline is set by the first EndMinute. While it is zero or below, the next EndMinute
    /// records a new baseline instead of updating prices.
    /// </summary>
    private Fix _referenceMoneySupply;
    private Fix _referenceGoodsValue;

    public Fix MoneySupply { get; private set; }

    public Fix CitizenMoney { get; private set; }

    public Fix StoredGoodsValue { get; private set; }

    public Fix GrossOutputValuePerMinute { get; private set; }

    public Fix PriceLevel { get; private set; } = Fix.One;

    public Fix InflationPerMinute { get; private set; }

    public Fix WagesPaidPerMinute { get; private set; }

    public Fix TaxIncomePerMinute { get; private set; }

    public Fix RentIncomePerMinute { get; private set; }

    public Fix MarketIncomePerMinute { get; private set; }

    public Fix UnemploymentRate { get; private set; }

    public int Workers { get; private set; }

    public int UnemployedWorkers { get; private set; }

    /// <summary>
    /// The amount is in whole units and must not be negative. The checked addition throws
    /// OverflowException instead of wrapping if a minute's total passes int.MaxValue.
    /// </summary>
    public void RecordProduced(ResourceId resource, int amount)
    {
        if (amount < 0)
            throw new ArgumentOutOfRangeException(nameof(amount));

        _currentProduced[ResourceIds.ToIndex(resource)] =
            checked(_currentProduced[ResourceIds.ToIndex(resource)] + amount);
    }

    public void RecordConsumed(ResourceId resource, int amount)
    {
        if (amount < 0)
            throw new ArgumentOutOfRangeException(nameof(amount));

        _currentConsumed[ResourceIds.ToIndex(resource)] =
            checked(_currentConsumed[ResourceIds.ToIndex(resource)] + amount);
    }

    /// <summary>
    /// Money flows are added with no sign check, so a negative amount lowers the running total.
    /// </summary>
    public void RecordWagesPaid(Fix amount)
    {
        _currentWagesPaid += amount;
    }

    public void RecordTaxIncome(Fix amount)
    {
        _currentTaxIncome += amount;
    }

    public void RecordRentIncome(Fix amount)
    {
        _currentRentIncome += amount;
    }

    public void RecordMarketIncome(Fix amount)
    {
        _currentMarketIncome += amount;
    }

    /// <summary>
    /// Closes the open minute. storedAmounts must be indexed the same way as the resource arrays,
    /// and a wrong length throws before any state changes. After this call, the Record methods
    /// start filling a fresh minute.
    /// </summary>
    public void EndMinute(
        EraOneBalance balance,
        Fix treasury,
        Fix citizenMoney,
        int[] storedAmounts,
        int workers,
        int unemployedWorkers)
    {
        if (storedAmounts.Length != ResourceIds.Count)
            throw new ArgumentException("Stored resource amount length does not match resource count.", nameof(storedAmounts));

        MoneySupply = treasury + citizenMoney;
        CitizenMoney = citizenMoney;
        Workers = workers;
        UnemployedWorkers = unemployedWorkers;
        // For example, 3 unemployed out of 12 workers gives 0.25. With zero workers the rate is
        // zero, which avoids dividing by zero.
        UnemploymentRate = workers > 0 ? Fix.FromRatio(unemployedWorkers, workers) : Fix.Zero;
        StoredGoodsValue = Fix.Zero;
        GrossOutputValuePerMinute = Fix.Zero;

        // Each resource is valued at its base price, not its local price. The open minute's counts
        // then become the closed minute's, and the open counts are reset to zero.
        for (int i = 0; i < ResourceIds.Count; i++)
        {
            ResourceId resource = (ResourceId)i;
            Fix basePrice = balance.GetBasePrice(resource);
            StoredGoodsValue += basePrice * Fix.FromInt(storedAmounts[i]);
            GrossOutputValuePerMinute += basePrice * Fix.FromInt(_currentProduced[i]);
            _lastProduced[i] = _currentProduced[i];
            _lastConsumed[i] = _currentConsumed[i];
            _lastStored[i] = storedAmounts[i];
            _currentProduced[i] = 0;
            _currentConsumed[i] = 0;
        }

        WagesPaidPerMinute = _currentWagesPaid;
        TaxIncomePerMinute = _currentTaxIncome;
        RentIncomePerMinute = _currentRentIncome;
        MarketIncomePerMinute = _currentMarketIncome;
        _currentWagesPaid = Fix.Zero;
        _currentTaxIncome = Fix.Zero;
        _currentRentIncome = Fix.Zero;
        _currentMarketIncome = Fix.Zero;

        // Baseline case. Taking Max with One keeps both references positive, so this branch runs
        // once unless Restore brings back a reference of zero or below.
        if (_referenceMoneySupply <= Fix.Zero)
        {
            _referenceMoneySupply = Fix.Max(MoneySupply, Fix.One);
            _referenceGoodsValue = Fix.Max(StoredGoodsValue + GrossOutputValuePerMinute, Fix.One);
            PriceLevel = Fix.One;
            InflationPerMinute = Fix.Zero;
            return;
        }

        Fix goodsValue = Fix.Max(StoredGoodsValue + GrossOutputValuePerMinute, Fix.One);
        // For example, with baseline money 100 and goods 100, a current money supply of 150 with
        // goods still at 100 gives a target of 150/100 / (100/100) = 1.5.
        Fix rawTarget = MoneySupply / _referenceMoneySupply / (goodsValue / _referenceGoodsValue);
        // The clamp keeps a single minute's target between a quarter and four times the baseline
        // price level.
        Fix target = Clamp(rawTarget, Fix.FromRatio(1, 4), Fix.FromInt(4));
        Fix oldPriceLevel = PriceLevel;
        // Weighted average on the raw values: seven parts old to one part target. From 1.0 toward
        // 1.5 this gives (7 × 1.0 + 1.5) / 8 = 1.0625.
        PriceLevel = new Fix((checked(oldPriceLevel.Raw * 7L + target.Raw)) / 8L);
        // Relative change over the minute. In the example above, (1.0625 − 1.0) / 1.0 = 0.0625.
        InflationPerMinute = oldPriceLevel > Fix.Zero ? (PriceLevel - oldPriceLevel) / oldPriceLevel : Fix.Zero;
    }

    /// <summary>
    /// Scales the balance's market price by the price level and by a scarcity factor taken from the
    /// minute that has just closed. A market price of zero or below returns zero, so that resource
    /// has no local price.
    /// </summary>
    public Fix GetLocalPrice(ResourceId resource, EraOneBalance balance)
    {
        Fix marketPrice = balance.GetMarketPrice(resource);
        if (marketPrice <= Fix.Zero)
            return Fix.Zero;

        int index = ResourceIds.ToIndex(resource);
        // Both sides are floored at 1 so the ratio never divides by zero. For example, with 10
        // stored, 0 produced and 15 consumed, the factor is 1 + 5/10 = 1.5. It is capped at 2 once
        // demand reaches twice the supply.
        int supply = Math.Max(1, _lastStored[index] + _lastProduced[index]);
        int demand = Math.Max(1, _lastConsumed[index]);
        Fix pressure = Fix.One;
        if (demand > supply)
            pressure += Fix.Min(Fix.One, Fix.FromRatio(demand - supply, supply));

        return marketPrice * PriceLevel * pressure;
    }

    /// <summary>
    /// Builds one entry per resource index, using the same closed-minute figures as GetLocalPrice,
    /// together with the current aggregate values.
    /// </summary>
    public SimEconomyReadModel CreateReadModel(EraOneBalance balance, Fix treasury)
    {
        SimResourceEconomyReadModel[] resources = new SimResourceEconomyReadModel[ResourceIds.Count];
        for (int i = 0; i < ResourceIds.Count; i++)
        {
            ResourceId resource = (ResourceId)i;
            resources[i] = new SimResourceEconomyReadModel(
                resource,
                balance.GetBasePrice(resource),
                GetLocalPrice(resource, balance),
                _lastStored[i],
                _lastProduced[i],
                _lastConsumed[i]);
        }

        return new SimEconomyReadModel(
            MoneySupply,
            treasury,
            CitizenMoney,
            StoredGoodsValue,
            GrossOutputValuePerMinute,
            PriceLevel,
            InflationPerMinute,
            WagesPaidPerMinute,
            TaxIncomePerMinute,
            RentIncomePerMinute,
            MarketIncomePerMinute,
            UnemploymentRate,
            Workers,
            UnemployedWorkers,
            resources);
    }

    /// <summary>
    /// The arrays are copied, so later recording does not change a snapshot already taken.
    /// </summary>
    public SimEconomySnapshot CaptureSnapshot()
    {
        return new SimEconomySnapshot(
            MoneySupply.Raw,
            CitizenMoney.Raw,
            StoredGoodsValue.Raw,
            GrossOutputValuePerMinute.Raw,
            PriceLevel.Raw,
            InflationPerMinute.Raw,
            WagesPaidPerMinute.Raw,
            TaxIncomePerMinute.Raw,
            RentIncomePerMinute.Raw,
            MarketIncomePerMinute.Raw,
            UnemploymentRate.Raw,
            Workers,
            UnemployedWorkers,
            _currentWagesPaid.Raw,
            _currentTaxIncome.Raw,
            _currentRentIncome.Raw,
            _currentMarketIncome.Raw,
            _referenceMoneySupply.Raw,
            _referenceGoodsValue.Raw,
            Copy(_currentProduced),
            Copy(_currentConsumed),
            Copy(_lastProduced),
            Copy(_lastConsumed),
            Copy(_lastStored));
    }

    /// <summary>
    /// Copies into the existing arrays instead of replacing them, and restores the open-minute
    /// accumulators and the baseline, so a minute restored partway through closes as it would have
    /// done.
    /// </summary>
    public void Restore(SimEconomySnapshot snapshot)
    {
        MoneySupply = new Fix(snapshot.MoneySupplyRaw);
        CitizenMoney = new Fix(snapshot.CitizenMoneyRaw);
        StoredGoodsValue = new Fix(snapshot.StoredGoodsValueRaw);
        GrossOutputValuePerMinute = new Fix(snapshot.GrossOutputValuePerMinuteRaw);
        PriceLevel = new Fix(snapshot.PriceLevelRaw);
        InflationPerMinute = new Fix(snapshot.InflationPerMinuteRaw);
        WagesPaidPerMinute = new Fix(snapshot.WagesPaidPerMinuteRaw);
        TaxIncomePerMinute = new Fix(snapshot.TaxIncomePerMinuteRaw);
        RentIncomePerMinute = new Fix(snapshot.RentIncomePerMinuteRaw);
        MarketIncomePerMinute = new Fix(snapshot.MarketIncomePerMinuteRaw);
        UnemploymentRate = new Fix(snapshot.UnemploymentRateRaw);
        Workers = snapshot.Workers;
        UnemployedWorkers = snapshot.UnemployedWorkers;
        _currentWagesPaid = new Fix(snapshot.CurrentWagesPaidRaw);
        _currentTaxIncome = new Fix(snapshot.CurrentTaxIncomeRaw);
        _currentRentIncome = new Fix(snapshot.CurrentRentIncomeRaw);
        _currentMarketIncome = new Fix(snapshot.CurrentMarketIncomeRaw);
        _referenceMoneySupply = new Fix(snapshot.ReferenceMoneySupplyRaw);
        _referenceGoodsValue = new Fix(snapshot.ReferenceGoodsValueRaw);
        RestoreArray(snapshot.CurrentProduced, _currentProduced);
        RestoreArray(snapshot.CurrentConsumed, _currentConsumed);
        RestoreArray(snapshot.LastProduced, _lastProduced);
        RestoreArray(snapshot.LastConsumed, _lastConsumed);
        RestoreArray(snapshot.LastStored, _lastStored);
    }

    private static Fix Clamp(Fix value, Fix min, Fix max)
    {
        return Fix.Max(min, Fix.Min(max, value));
    }

    private static int[] Copy(int[] source)
    {
        int[] copy = new int[source.Length];
        Array.Copy(source, copy, copy.Length);
        return copy;
    }

    /// <summary>
    /// A snapshot whose arrays differ in length from the resource count throws ArgumentException.
    /// This call may leave earlier fields of Restore already overwritten.
    /// </summary>
    private static void RestoreArray(int[] source, int[] target)
    {
        if (source.Length != target.Length)
            throw new ArgumentException("Economy array length does not match resource count.", nameof(source));
        Array.Copy(source, target, target.Length);
    }
}

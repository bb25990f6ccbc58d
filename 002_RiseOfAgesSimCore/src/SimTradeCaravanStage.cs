namespace RiseOfAges.SimCore;

/// <summary>
/// Names which leg of its trip a trade caravan is on.
/// </summary>
public enum SimTradeCaravanStage
{
    ToCity = 0,
    ToNation = 1,
    ReturningPayment = 2,
    ReturningGoods = 3
}

namespace RiseOfAges.SimCore;

/// <summary>
/// Names which leg of its trip a trade caravan is on.
/// </summary>
public enum SimTradeCaravanStage
{
    ToCity = 0,
    ToNation = 1,
    // Both return legs run from the artery back to town; Direction tells them apart.
    ReturningPayment = ToCity,
    ReturningGoods = ToCity,
    Departing = ToNation,
    ArteryToTown = ToCity
}

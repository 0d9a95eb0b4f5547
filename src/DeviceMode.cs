/// <summary>
/// How the board's readings become a position. The number goes to the board service and to the
/// server, so the order is fixed: Force, Tandem, Tilt; None is no mode chosen.
/// </summary>
public enum DeviceMode
{
    None = -1,
    Force = 0,
    Tandem = 1,
    Tilt = 2
}

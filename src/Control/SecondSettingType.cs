namespace Control
{
    /// <summary>
    /// Which second setting a game offers.
    /// </summary>
    public enum SecondSettingType
    {
        None = 0,
        MemoryTheme = 1,
        MovementShape = 2,
        PictureTheme = 3
    }
}

namespace Games.Racer
{
    /// <summary>
    /// Registry of the Racer scene's controller. RacerMain writes itself here from its Awake; the
    /// spawner and the car add score through it, and the road chunks read the speed through it.
    /// </summary>
    public static class RacerLocationPointer
    {
        public static RacerMain mainScript;
    }
}

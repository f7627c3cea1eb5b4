namespace DPhysX.Utils
{
    /// <summary>
    /// The car's travel direction as the rotation-direction id that PhysicsCar.OnCarDirectionChanged
    /// hands to ObjectRotatorAuto's legacy switch: SAME keeps the wheels on the first axis (0,
    /// forward, the id's default), OPPOSITE turns them the other way (5, back).
    /// </summary>
    public static class Direction
    {
        public const int SAME = 0;
        public const int OPPOSITE = 5;
    }
}

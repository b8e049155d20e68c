public enum PTSQuality
{
    eHigh,
    eLow
}

public enum InputMode
{
    eTilt,
    eButtons,
    eAxis
}

public enum GearboxType
{
    eNone = -1,
    eAutomatic,
    eSemiAutomatic,
    eManual
}

public enum MenuMode
{
    eStart,
    eCompleted
}

public enum GameMode
{
    eFreedrive,
    eBus,
    eTaxi,
    eRace,
    eRoute,
    eStory,
    ePPK
}

public static class GameVehicle
{
    public enum Type
    {
        Taxi_City = 1,
        Taxi_Gazoon = 9,
        Articulated = 13,
        ArticulatedGreen = 16,
        Electric = 18,
        ArticulatedFire = 25,
        ArticulatedGhost = 30,
        BiArticulated = 42
    }
}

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
    eStory,
    ePPK,
    // The bus route missions: the menu and the missions' data name them eBus, the levels eRoute.
    eRoute = eBus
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

// The layers that NPC skeletons move between.
public enum LayerTable
{
    FIGHTER = 10,
    KILLED = 14
}

public enum TurnDirection
{
    None,
    Left,
    Right,
    Hazards
}

// A streamed cell's sides, as bits: a set of them is a lane's entries or exits.
[System.Flags]
public enum IWDirection
{
    IWNorth = 1,
    IWSouth = 2,
    IWEast = 4,
    IWWest = 8
}

// What a cell's destination serves: a bus stop or a taxi stand.
public enum IWDestinationType
{
    IWDestination1,
    IWDestination2
}

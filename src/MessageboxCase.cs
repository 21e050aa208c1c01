/// <summary>
/// What a Yes on the message box acts on.
/// </summary>
public enum MessageboxCase
{
    ExitGame,
    FirstBuyTruck,
    IAP3100,
    IAP6800,
    IAP16300,
    IAP34500,
    IAP85000,
    IAP25Gems,
    IAP150Gems,
    IAP3Trucks,
    Sound,
    Music,
    Tilt
}

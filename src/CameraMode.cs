/// <summary>
/// Enumerates five camera modes; the default value, zero, is City.
/// </summary>
public enum CameraMode
{
    City,
    Highway,
    FollowModel,
    FireFight,
    TaxiCutscene
}

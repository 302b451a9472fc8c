/// <summary>
/// Adds no members, so it acts exactly as CameraFilterPack_Lut_TestMode.
/// </summary>
public class CameraFilterPack_Lut_TestModeDuplicate : CameraFilterPack_Lut_TestMode
{
}

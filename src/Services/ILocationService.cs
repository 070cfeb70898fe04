/// <summary>
/// Contract with one method that creates GPS handling, with isManual defaulting to false.
/// </summary>
public interface ILocationService
{
    void CreateGps(bool isManual = false);
}

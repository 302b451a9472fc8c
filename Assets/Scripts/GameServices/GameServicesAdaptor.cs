/// <summary>
/// The platform back end that GameServices forwards submissions and resets to.
/// </summary>
public abstract class GameServicesAdaptor 
{
	public abstract void SubmitAchievement(Achievement achievement);
	public abstract void Reset();
}

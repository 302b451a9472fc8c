/// <summary>
/// Contract: Init from a level entity's data, plus an attachment update.
/// </summary>
public interface IEnityAttachment
{
	void Init(Level.Entity entityData, bool immediate);
	void UpdateAttachment();
}

/*
 * Contract for worker sections; unlike the occupant version, the default Init also re-initialises
 * the navigator after disabling it.
 */
using UnityEngine;

public abstract class DetailDisplaySectionWorker : DetailDisplaySection
{
	public abstract bool ShouldBeVisible(World world, Worker worker);
	public abstract void UpdateUi(World world, Worker worker);

	public virtual void Init(World world, Worker worker)
	{
		if (Navigator != null)
		{
			Navigator.enabled = false;
			Navigator.Init();
		}
	}
}

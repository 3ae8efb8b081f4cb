namespace Spawning
{
	// Told by a SpawnedElement when the object it spawned goes away (Behaviour_Queen counts her jumpers with it).
	public interface ISpawnedElementNotification
	{
		void NotifyOfDeath();
	}
}

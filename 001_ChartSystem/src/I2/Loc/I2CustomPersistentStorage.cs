/*
 * Declares a persistent storage type that adds nothing to I2BasePersistentStorage, so all of its
 * behaviour is inherited.
 */
namespace I2.Loc
{
	public class I2CustomPersistentStorage : I2BasePersistentStorage
	{
	}
}

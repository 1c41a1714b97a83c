/*
 * Holds one BlockedUserCache shared by the whole process; the private constructor blocks
 * instantiation from outside.
 */
namespace RalsaTec
{
	public class GlobalData
	{
		private GlobalData()
		{
			++instances;
		}
		~GlobalData()
		{
			--instances;
		}
		public static int instances = 0;

		public static BlockedUserCache blockedUserCache = new BlockedUserCache(100);
	}
}

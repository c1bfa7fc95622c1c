/*
 * An achievement backend contract: Init prepares the backend and Unlock unlocks an achievement by
 * its integer id.
 */
using System;
namespace Storybook
{
	public interface IAchievementSystemModule
	{
		void Init();
		void Unlock(Int32 id);
	}
}

/*
 * Contract for a badge setter that also names the launchers it supports.
 */
using System.Collections.Generic;

namespace Xamarin.ShortcutBadger.Infrastructure
{
	public interface IShortcutBadger
	{
		IEnumerable<string> SupportLaunchers { get; }
		void ExecuteBadge(int badgeCount);
	}
}

/*
 * Two ways to react to a failure: log in again (0) or retry (1).
 */
namespace Drasania.Net
{
	public enum FailureAction {
		LoginAgain,
		Retry
	}
}

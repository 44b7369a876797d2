/*
 * Friend manager with no state: Load ignores its inputs, Save and Poll do nothing, and
 * GetFriendIds returns an empty list.
 */
using System.Collections.Generic;

namespace Drasania.Net {

public class DummyFriendManager : Pollable {

	public DummyFriendManager (User user) {
	}
	
	public void Poll () {
	}

	public static DummyFriendManager Load (string friendsFile, User user) {
		return new DummyFriendManager (user);
	}

	public void Save (string friendsFile) {
	}

	public IList<string> GetFriendIds () {
		return new List<string> ();
	}
}
}

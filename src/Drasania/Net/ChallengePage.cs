/*
 * Pairs a list of challenges with a next-page cursor string and holds no logic.
 */
using System.Collections.Generic;

namespace Drasania.Net
{
    public class ChallengePage
    {
        public string nextPageCursor;
        public List<Challenge> challenges;
    }
}

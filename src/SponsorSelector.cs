/*
 * Chooses a sponsor at random, weighted per display context, and stores it in the static
 * currentSponsor. The static constructor fills the Default weights, copies them for Billboards
 * without RedBull, normalizes each set to sum to 1, and makes an initial Default pick.
 * SelectSponsor then walks the cumulative weights against a random draw.
 */
using System;
using System.Collections.Generic;

public class SponsorSelector
{
    public enum Context
    {
        Default,
        Billboards
    };

    private class SponsorWeights
    {
        // May not be normalized
        public Dictionary<Sponsor, float> weights;

        public SponsorWeights()
        {
            weights = new Dictionary<Sponsor, float>();
        }

        public SponsorWeights(SponsorWeights other)
        {
            // Copy construct
            weights = new Dictionary<Sponsor, float>(other.weights);
        }

        /// <summary>
        /// Sums the weights of keys that are Sponsor enum values and divides each weight by that
        /// sum. Default weights add up to 100, giving 0.15 and 0.125; Billboards add up to 85,
        /// giving about 0.176 and 0.147. An empty set divides nothing.
        /// </summary>
        public void Normalize()
        {
            float sum = 0;
            Array sponsors = Enum.GetValues(typeof(Sponsor));
            foreach (object sponsor in sponsors)
            {
                if (weights.ContainsKey((Sponsor)sponsor))
                {
                    sum += weights[(Sponsor)sponsor];
                }
            }
            foreach(object sponsor in sponsors)
            {
                if (weights.ContainsKey((Sponsor)sponsor))
                {
                    weights[(Sponsor)sponsor] = weights[(Sponsor)sponsor] / sum;
                }
            }
        }
    };

    public static Sponsor currentSponsor;
    private static Dictionary<Context, SponsorWeights> sponsorContexts;

    static SponsorSelector()
    {
        sponsorContexts = new Dictionary<Context, SponsorWeights>();

        // First, setup the default context
        SponsorWeights defaultContext = new SponsorWeights();
        defaultContext.weights[Sponsor.Suzuki] = 15f;
        defaultContext.weights[Sponsor.FlyRacing] = 15f;
        defaultContext.weights[Sponsor.Motosport] = 15f;
        defaultContext.weights[Sponsor.RacerX] = 12.5f;
        defaultContext.weights[Sponsor.RedBull] = 15f;
        defaultContext.weights[Sponsor.GoPro] = 15f;
        defaultContext.weights[Sponsor.Drasania] = 12.5f;


        // Copy context
        SponsorWeights billboardContext = new SponsorWeights(defaultContext);

        // Modifications
        billboardContext.weights.Remove(Sponsor.RedBull);

        // Both sets are normalized only after the copy, so Billboards is rescaled over its own
        // remaining sponsors.
        defaultContext.Normalize();
        billboardContext.Normalize();


        // Add to Dictionary
        sponsorContexts[Context.Default] = defaultContext;
        sponsorContexts[Context.Billboards] = billboardContext;

        SponsorSelector.SelectSponsor(Context.Default);
    }

    public static void SelectSponsor(Context context)
    {
        if (DebugSettings.instance.recordMovie || DebugSettings.instance.screenshotMode)
        {
            // Set no sponsor for recording movies
            currentSponsor = Sponsor.None;
            return;
        }
        var weights = sponsorContexts[context].weights;

        float rng = UnityEngine.Random.Range(0f, 1f);
        float aggregate = 0;

        // Keys are visited in the dictionary's enumeration order. With a draw of 0.2 and a first
        // weight of 0.15, the first key fails and the second is chosen once the running sum
        // reaches 0.30.
        foreach (Sponsor sponsor in weights.Keys)
        {
            float weight = weights[sponsor];

            aggregate += weight;

            if (rng <= aggregate)
            {
                currentSponsor = sponsor;
                return;
            }

        }

        // If we got this far then no weights exist for the given context
        currentSponsor = Sponsor.None;
        return;
    }

}

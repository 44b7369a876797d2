/// <summary>
/// Items that each wrap one preset effect: every concrete item subclass has a fixed display name
/// and passes a newly built effect to the EffectItem constructor. The time extensions build
/// PvPTimeBoost with 60, 180 or 300, matching their one, three and five minute names, so the value
/// is in seconds. The XP items build XPBoost with factors 1.5, 2 and 3. ItemConsumer declares only
/// the check of whether an item can be consumed.
/// </summary>
public abstract class Effect {
    public abstract string name { get; }
}

class PvPTimeBoost : Effect {
    public override string name { get { return "PvP Time Boost"; } }
    public float time { get; private set; }
    public PvPTimeBoost(float time) {
        this.time = time;
    }
}

class XPBoost : Effect {
    public override string name { get { return "Experience Boost"; } }
    public float factor { get; private set; }
    public XPBoost(float factor) {
        this.factor = factor;
    }
}

public abstract class Item {
    public abstract string name { get; }
}

public abstract class EffectItem : Item {
    public Effect effect;
    public EffectItem(Effect effect) {
        this.effect = effect;
    }

    /// <summary>
    /// Because this constructor is private, subclasses must call the one that takes an effect.
    /// </summary>
    private EffectItem() { }
}

public class PvPTimeBoost1MinItem : EffectItem {
    public override string name { get { return "Time Extension 1 min"; } }

    public PvPTimeBoost1MinItem() : base(new PvPTimeBoost(60)) { }
}

public class PvPTimeBoost3MinItem : EffectItem {
    public override string name { get { return "Time Extension 3 min"; } }

    public PvPTimeBoost3MinItem() : base(new PvPTimeBoost(180)) { }
}

public class PvPTimeBoost5MinItem : EffectItem {
    public override string name { get { return "Time Extension 5 min"; } }

    public PvPTimeBoost5MinItem() : base(new PvPTimeBoost(300)) { }
}

public class XPBoost1_5xItem : EffectItem {
    public override string name { get { return "XP Boost 1.5x"; } }

    public XPBoost1_5xItem() : base(new XPBoost(1.5f)) { }
}

public class XPBoost2xItem : EffectItem {
    public override string name { get { return "XP Boost 2x"; } }

    public XPBoost2xItem() : base(new XPBoost(2f)) { }
}

public class XPBoost3xItem : EffectItem {
    public override string name { get { return "XP Boost 3x"; } }

    public XPBoost3xItem() : base(new XPBoost(3f)) { }
}

public abstract class ItemConsumer {
    public abstract bool CanConsumeItem(Item item);
}

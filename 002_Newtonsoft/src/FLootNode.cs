/*
 * Builds and runs a loot table: a tree of nodes loaded from XML that, when evaluated against a
 * context, appends results to a shared list. Each node first checks its Require conditions, then
 * repeats its own EvaluateOnce a random number of times between MinCount and MaxCount. Result
 * nodes add one item, Empty adds null, And runs every child, Or picks one child by weight, Include
 * runs another table's root fetched by name, and Script runs its children into a private list that
 * a handler may alter before it is appended. The manager supplies the requirement, node and result
 * instances during loading.
 */
using System;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Base node; subclasses supply EvaluateOnce and may extend XML parsing through ParseXmlElement and
/// PostLoadXml.
/// </summary>
public abstract class FLootNode<ContextType, ResultType> where ResultType : class
{
    /// <summary>
    /// Inclusive bounds on how many times EvaluateOnce runs per Evaluate, set from XML by LoadXml.
    /// </summary>
    public int MinCount = 1;
    public int MaxCount = 1;
    public List<FRequirement<ContextType>> Requirements = new List<FRequirement<ContextType>>();

    protected ILootTableManager<ContextType, ResultType> mManager;

    public FLootNode(ILootTableManager<ContextType, ResultType> manager)
    {
        mManager = manager;
    }

    /// <summary>Given an item in the node, allocates a corresponding FLootNode for it.</summary>
    public static FLootNode<ContextType, ResultType> AllocateNodeForXmlElement(XmlElement xmlNode, ILootTableManager<ContextType, ResultType> manager)
    {
        // Element names are matched case-sensitively; any other name, including Require, yields
        // null.
        switch (xmlNode.Name)
        {
            case "Result":
                return new FLootNodeResult<ContextType, ResultType>(manager);

            case "Empty":
                return new FLootNodeEmpty<ContextType, ResultType>(manager);

            case "And":
                return new FLootNodeAnd<ContextType, ResultType>(manager);

            case "Or":
                return new FLootNodeOr<ContextType, ResultType>(manager);

            case "Include":
                return new FLootNodeInclude<ContextType, ResultType>(manager);

            case "Script":
                return new FLootNodeScript<ContextType, ResultType>(manager);
                
            default:
                return null;
        }
    }

    public virtual bool CheckRequirements(ContextType context)
    {
        // All requirements must pass; checking stops at the first failure, and a node with no
        // requirements always passes.
        for (int i = Requirements.Count, j = 0; j < i; j++)
        {
            bool success = Requirements[j].Evaluate(context);
            if (!success)
            {
                return false;
            }
        }

        return true;
    }

    public virtual void Evaluate(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // Requirements are checked once per Evaluate, not once per repetition.
        if (!CheckRequirements(context))
        {
            return;
        }

        // RangeInt is inclusive at both ends, so MinCount 1 and MaxCount 3 runs EvaluateOnce one,
        // two or three times, each appending to the same resultItems list.
        int howMany = random.RangeInt(MinCount, MaxCount, "FLootNode.Evaluate string count");

        for (int i = 0; i < howMany; i++)
        {
            EvaluateOnce(context, resultItems, random);
        }
    }

    #region Xml data loaders

    public virtual bool LoadXml(XmlElement root)
    {
        // Handle count
        int count;
        // Count sets both bounds; otherwise MinCount and MaxCount are read with -1 marking a
        // missing attribute.
        if (FParse.TryParseInt(root.GetAttribute("Count"), out count, 0))
        {
            MinCount = count;
            MaxCount = count;
        }
        else
        {
            MinCount = root.GetAttrib("MinCount", -1);
            MaxCount = root.GetAttrib("MaxCount", -1);
        }
        // Missing bounds are filled in from each other: no attributes gives 1..1, MinCount="2"
        // alone gives 2..2, and MaxCount="4" alone gives 4..4.
        if (MinCount < 0)
        {
            if (MaxCount < 0)
            {
                MaxCount = 1;
            }

            MinCount = MaxCount;
        }
        if (MaxCount < 0)
        {
            MaxCount = MinCount;
        }

        // Reversed bounds are swapped, so MinCount="5" MaxCount="2" becomes 2..5.
        if (MaxCount < MinCount)
        {
            FCoreUtil.Swap(ref MinCount, ref MaxCount);
        }

        // Parse children
        bool good = true;

        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.NodeType == XmlNodeType.Element)
            {
                XmlElement childElement = childNode as XmlElement;
                if (childElement != null)
                {
                    // Elements that no override recognises return false and are ignored. Only a
                    // Require element that fails to load marks the whole load as failed, and
                    // parsing still continues through the remaining children.
                    if (!ParseXmlElement(childElement) && childElement.Name == "Require")
                    {
                        good = false;
                    }
                }
            }
        }

        // Post load
        if (!PostLoadXml())
        {
            good = false;
        }

        return good;
    }

    /// <summary>
    /// Handles Require children by asking the manager for a requirement, calling Init before
    /// LoadXml, and keeping it only if both allocation and loading succeed. Returns false for every
    /// other element so subclasses can try them.
    /// </summary>
    protected virtual bool ParseXmlElement(XmlElement element)
    {
        if (element.Name == "Require")
        {
            FRequirement<ContextType> requirement = mManager.AllocateRequirementForXmlElement(element);
            if (requirement == null)
            {
                return false;
            }

            requirement.Init();

            bool load = requirement.LoadXml(element);
            if (!load)
            {
                return false;
            }

            Requirements.Add(requirement);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Hook run after all children are parsed; returning false fails LoadXml.
    /// </summary>
    protected virtual bool PostLoadXml()
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Produces one repetition's output by appending to resultItems. Evaluate calls it
    /// MinCount..MaxCount times, and only after the requirements pass.
    /// </summary>
    protected abstract void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random);
}

public class FLootNodeResult<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
    public ResultType Result = null;

    public FLootNodeResult(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // A null result from the manager fails the load.
        Result = mManager.GetResultForXmlElement(root);
        if (Result == null)
        {
            return false;
        }

        return true;
    }

    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        if (Result == null)
        {
            return;
        }

        resultItems.Add(Result);
    }
}

public class FLootNodeEmpty<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
    public FLootNodeEmpty(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // Adds a null placeholder, so result lists can hold null entries; as an Or option it takes
        // its weighted share of rolls while yielding no item.
        resultItems.Add(null);
    }
}

/// <summary>
/// Wraps a child node of a list node; subclasses read per-child XML attributes in LoadXml.
/// </summary>
public class FLootNodeListEntry<ContextType, ResultType> where ResultType : class
{
    public FLootNode<ContextType, ResultType> Node;

    public virtual bool LoadXml(XmlElement root)
    {
        return true;
    }
}

public abstract class FLootNodeList<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
    public List<FLootNodeListEntry<ContextType, ResultType>> Entries = new List<FLootNodeListEntry<ContextType, ResultType>>();

    public FLootNodeList(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    /// <summary>
    /// Non-Require children are turned into nodes by the manager. A child that fails to load, or
    /// whose entry fails to load, is dropped, yet true is still returned, so a bad child never
    /// fails the parent's load.
    /// </summary>
    protected override bool ParseXmlElement(XmlElement element)
    {
        if (base.ParseXmlElement(element))
        {
            return true;
        }

        // Try subclasses
        FLootNode<ContextType, ResultType> node = mManager.AllocateNodeForXmlElement(element);
        if (node == null)
        {
            return false;
        }

        bool load = node.LoadXml(element);
        if (load)
        {
            FLootNodeListEntry<ContextType, ResultType> entry = AllocateListEntry();
            entry.Node = node;

            load = entry.LoadXml(element);

            if (load)
            {
                Entries.Add(entry);
            }
        }

        return true;
    }

    /// <summary>
    /// FLootNodeOr overrides this so that every entry carries a Weight.
    /// </summary>
    protected virtual FLootNodeListEntry<ContextType, ResultType> AllocateListEntry()
    {
        return new FLootNodeListEntry<ContextType, ResultType>();
    }

    /// <summary>
    /// Does nothing here; FLootNodeAnd and FLootNodeOr override it.
    /// </summary>
    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
    }
}

public class FLootNodeAnd<ContextType, ResultType> : FLootNodeList<ContextType, ResultType> where ResultType : class
{
    public FLootNodeAnd(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        return base.LoadXml(root);
    }

    /// <summary>
    /// Each child runs its own full Evaluate in document order, with its own requirement check and
    /// count roll.
    /// </summary>
    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        for (int i= Entries.Count, j=0; j<i; j++)
        {
            Entries[j].Node.Evaluate(context, resultItems, random);
        }
    }
}

public class FLootNodeListEntryOr<ContextType, ResultType> : FLootNodeListEntry<ContextType, ResultType> where ResultType : class
{
    public int Weight { get; protected set; }

    public override bool LoadXml(XmlElement root)
    {
        // Weight defaults to 1 when the attribute is absent.
        Weight = root.GetAttrib("Weight", 1);

        return true;
    }
}

public class FLootNodeOr<ContextType, ResultType> : FLootNodeList<ContextType, ResultType> where ResultType : class
{
    public FLootNodeOr(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        return base.LoadXml(root);
    }

    /// <summary>
    /// Picks at most one child per repetition. Children whose requirements fail are left out of
    /// both the total and the walk below, so the roll only lands on eligible children.
    /// </summary>
    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // Sum up weights
        int weightSum = ComputeTotalWeight(context);
        // With no eligible children, or only zero weights, nothing is added.
        if (weightSum <= 0)
        {
            return;
        }

        // Main roll
        int weightRoll = random.RangeInt(0, weightSum - 1, "FSimLootNodeOr string main roll");
        int weightAccumulation = 0;

        // Example: eligible weights 3 and 1 give a sum of 4 and a roll in 0..3; rolls 0 to 2 pick
        // the first child and roll 3 picks the second. A zero-weight child never raises the
        // accumulation, so it is never picked.
        for (int i= Entries.Count, j=0; j<i; j++)
        {
            // The cast holds because AllocateListEntry is overridden to create
            // FLootNodeListEntryOr entries.
            FLootNodeListEntryOr<ContextType, ResultType> entry = Entries[j] as FLootNodeListEntryOr<ContextType, ResultType>;

            if (entry.Node.CheckRequirements(context))
            {
                weightAccumulation += entry.Weight;

                if (weightRoll < weightAccumulation)
                {
                    // Item of interest
                    entry.Node.Evaluate(context, resultItems, random);
                    
                    // Early out
                    return;
                }
            }
        }
    }

    protected override FLootNodeListEntry<ContextType, ResultType> AllocateListEntry()
    {
        return new FLootNodeListEntryOr<ContextType, ResultType>();
    }

    /// <summary>
    /// Sums the weights of the children whose requirements pass for this context.
    /// </summary>
    protected int ComputeTotalWeight(ContextType context)
    {
        int weightSum = 0;

        for (int i=Entries.Count, j=0; j<i; j++)
        {
            FLootNodeListEntryOr<ContextType, ResultType> entry = Entries[j] as FLootNodeListEntryOr<ContextType, ResultType>;

            if (entry.Node.CheckRequirements(context))
            {
                weightSum += entry.Weight;
            }
        }

        return weightSum;
    }
}

public class FLootNodeInclude<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
    public string IncludeName;

    public FLootNodeInclude(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // The LootTable attribute names the table to include; an empty or missing value fails the
        // load.
        IncludeName = root.GetAttribute("LootTable");
        if (string.IsNullOrEmpty(IncludeName))
        {
            return false;
        }

        return true;
    }

    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // The name is resolved through the manager on every evaluation, not at load time; an
        // unknown name adds nothing.
        FLootNode<ContextType, ResultType> include = mManager.GetRootNode(IncludeName);
        if (include == null)
        {
            return;
        }

        include.Evaluate(context, resultItems, random);
    }
}

/// <summary>
/// An And node whose results pass through a handler chosen by the ScriptName attribute.
/// </summary>
public class FLootNodeScript<ContextType, ResultType> : FLootNodeAnd<ContextType, ResultType> where ResultType : class
{
    public FLootNodeScriptHandler<ContextType, ResultType> Handler = null;

    public FLootNodeScript(ILootTableManager<ContextType, ResultType> manager)
        : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Handlers are searched among the public nested types of the manager's runtime type. The
        // first subclass of FLootNodeScriptHandler whose FLootNodeScriptMethod attribute matches
        // ScriptName is created with its parameterless constructor.
        Type[] types = mManager.GetType().GetNestedTypes();
        string scriptName = root.GetAttrib("ScriptName", "");
        // A missing ScriptName fails the load without the error log below.
        if (string.IsNullOrEmpty(scriptName))
        {
            return false;
        }

        for (int i = 0; i < types.Length; i++)
        {
            if (types[i].IsSubclassOf(typeof(FLootNodeScriptHandler<ContextType, ResultType>)))
            {
                FLootNodeScriptMethod handlerAttribute = Attribute.GetCustomAttribute(types[i], typeof(FLootNodeScriptMethod)) as FLootNodeScriptMethod;
                if (handlerAttribute != null)
                {
                    if (handlerAttribute.ScriptName == scriptName)
                    {
                        Handler = (FLootNodeScriptHandler<ContextType, ResultType>)Activator.CreateInstance(types[i]);
                        break;
                    }
                }
            }
        }

        // A missing handler, or one whose own LoadXml fails, fails the load.
        if (Handler == null || !Handler.LoadXml(root))
        {
            FCoreUtil.Error("Failed to load Script node with scriptName <{0}>", scriptName);
            return false;
        }

        return true;
    }

    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // Children write into a fresh list, so the handler sees and may change only this
        // repetition's results before they are appended to the caller's list.
        List<ResultType> scopedResults = new List<ResultType>();
        base.EvaluateOnce(context, scopedResults, random);

        if (Handler != null)
        {
            Handler.Apply(this, scopedResults, random);
        }

        resultItems.AddRange(scopedResults);
    }
}

public abstract class FLootNodeScriptHandler<ContextType, ResultType> where ResultType : class
{
    public abstract bool LoadXml(XmlElement root);
    /// <summary>
    /// Apply receives the script node and the scoped list, and may add, remove or change entries in
    /// scopedResults before they are appended.
    /// </summary>
    public abstract void Apply(FLootNodeScript<ContextType, ResultType> scriptNode, List<ResultType> scopedResults, FRandom random);
}

/// <summary>
/// If FLootNodeScript encounters a nested type of the manager's type
/// with this attribute, with a matching xml scriptName, it will use it as its Handler. 
/// XML will fail to load without a Handler for a Script node.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class FLootNodeScriptMethod : Attribute
{
    public FLootNodeScriptMethod(string scriptName) { ScriptName = scriptName; }
    public string ScriptName { get; private set; }
}

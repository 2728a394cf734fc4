/*
 * A negatable condition checked against a caller-supplied context. CreateFromXml picks the
 * concrete subclass from the element's Type attribute through a factory, then calls Init before
 * LoadXml so defaults are set before attributes override them, and returns null if either step
 * fails. Evaluate asks the overridable EvaluateCore for a three-way result: NA, the base default,
 * always yields false whatever Negate says, while True or False is flipped when Negate is set. In
 * the base, the XML, copy and save/load hooks handle only Negate.
 */
using System;
using System.Xml;

public enum EvaluateReturnCode
{
    NA,
    True,
    False
}

[SaveVersion(0)]
public class FRequirement<ContextType> : ISaveRef
{
    public bool Negate { get; protected set; }


    /// Statics
    public static FRequirement<ContextType> CreateFromXml(XmlElement element)
    {
        FRequirement<ContextType> req = FDerivedTypeFactory<FRequirement<ContextType>>.Create(element.GetAttribute("Type"));

        if (req == null)
        {
            return null;
        }

        req.Init();

        bool loadSuccess = req.LoadXml(element);
        if (!loadSuccess)
        {
            return null;
        }

        return req;
    }

    /// Virtuals
    public virtual void Init()
    {
        Negate = false;
    }


    public virtual bool DeepCopy(FRequirement<ContextType> other)
    {
        // Copies only Negate; the base CreateDeepCopy returns null, so copying depends on
        // subclasses overriding both.
        Negate = other.Negate;
        return true;
    }

    public virtual FRequirement<ContextType> CreateDeepCopy()
    {
        return null;
    }

    public virtual bool LoadXml(XmlElement root)
    {
        // The current value, just reset by Init when coming from CreateFromXml, is passed as the
        // fallback for a missing attribute.
        Negate = root.GetAttrib("Negate", Negate);
        return true;
    }

    public virtual void ToXml(XmlElement root)
    {
        root.AddAttribute("Negate", Negate);
    }

    /// <summary>
    ///     Converts the operator (==, !=, >, >=, <, <=) into a MathOperator enum value
    /// </summary>
    /// <param name="operatorString">The operator to convert</param>
    /// <param name="op">The Mathoperator enum value representing operatorString</param>
    /// <returns>True if we successfully mapped a MathOperator from operatorString, False otherwise</returns>
    public bool GetMathOperator(string operatorString, out MathOperator op)
    {
        MathOperator temp = MathOperator.None;
        // Goes through FEnum.TryParse, so operatorString must be an exact MathOperator member name
        // such as "GTE"; anything else, including null, yields None and false.
        if (!FEnum.TryParse<MathOperator>(operatorString, ref temp))
        {
            op = MathOperator.None;
            return false;
        }

        op = temp;
        return true;
    }

    public bool Evaluate(ContextType context)
    {
        EvaluateReturnCode code = EvaluateCore(context);
        // If we return NA, we aren't really implementing this requirement 
        if (code == EvaluateReturnCode.NA)
        {
            return false;
        }


        //Now we're sure the requirement has been correctly implemented, check the result
        bool res = false;
        if (code == EvaluateReturnCode.True)
        {
            res = true;
        }
        // Example: EvaluateCore returns False with Negate set, so res goes from false to true.
        if (Negate)
        {
            res = !res;
        }
        return res;
    }

    protected virtual EvaluateReturnCode EvaluateCore(ContextType context)
    {
        return EvaluateReturnCode.NA;
    }

    protected virtual EvaluateReturnCode EvaluateCore(bool result)
    {
        // Helper for subclasses turning a plain bool into True or False; it never returns NA.
        return result ? EvaluateReturnCode.True : EvaluateReturnCode.False;
    }

    protected virtual EvaluateReturnCode EvaluateCount(int currentCount, MathOperator mathOperator, int compareCount1, int compareCount2 = 0)
    {
        switch (mathOperator)
        {
        case MathOperator.LT:
            return currentCount < compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.LTE:
            return currentCount <= compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.EQ:
            return currentCount == compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.NEQ:
            return currentCount != compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.GT:
            return currentCount > compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.GTE:
            return currentCount >= compareCount1 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        // BET is inclusive at both ends and NBT is its complement: with currentCount 5 and bounds
        // 3..5, BET gives True and NBT False. compareCount2 is read only by these two cases.
        case MathOperator.BET:
            return currentCount >= compareCount1 && currentCount <= compareCount2 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        case MathOperator.NBT:
            return currentCount < compareCount1 || currentCount > compareCount2 ? EvaluateReturnCode.True : EvaluateReturnCode.False;
        // Any other operator, such as None, gives NA, which Evaluate turns into false.
        default:
            return EvaluateReturnCode.NA;
        }
    }

    /// Save/load
    public virtual void SaveInternal(FSavegameWriter writer)
    {
        // LoadInternal must read exactly what SaveInternal writes, in the same order; the base
        // writes one bool.
        writer.Write(Negate);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        Negate = reader.ReadBool();
    }

    public virtual string DebugInfo(ContextType world)
    {
        return "No requirement data";
    }

    public void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + indent + ToString());
    }


    public override string ToString()
    {
        // The class name is shortened by FTypeUtils relative to the base type, and a negated
        // requirement gets a leading "!".
        string ret = FTypeUtils.StripBaseTypeName(GetType().Name, typeof(FRequirement<ContextType>));

        if (Negate)
        {
            ret = "!" + ret;
        }
        return ret;
    }
    

}

using UnityEngine;
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Base class for all effects that can be defined in assets (FEffectList).
/// An effect is parameterized by its Apply function. Subclasses can define whatever data they like on creation.
/// Each subclass of FEffect will automatically be able to load/create itself by its name.
/// </summary>
/// <typeparam name="ContextType">any type to apply this effect on (such as FContext)</typeparam>
public class FEffect<ContextType> : ISaveRef
{
    /// <summary>
    /// required default constructor that will set the effect to no operation (an empty EffectName will indicate that).
    /// </summary>
    public FEffect()
    {
        EffectName = String.Empty;
    }

    /// <summary>
    /// the name of the effect, which is usually the type of the class to instantiate, and can be used
    /// by de-serialization or debugging frameworks. It could also be the name of an external function that is invoked to execute the effect.
    /// </summary>
    protected string EffectName
    {
        get;
        set;
    }
    #region Loading
    /// <summary>
    /// Loading EffectList from XML happens on a GameObject (<see cref="FEffectListHolder"/>), which has the list serialized as file (or XML node) via
    /// <seealso cref="FEffectList.CreateFromXml"/>. From there, individual nodes are all translated into <see cref="LoadXml"/> calls with the node of the individual Effect.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public static FEffect<ContextType> AllocateForXmlNode(XmlElement root)
    {
        string type = root.GetAttrib("Type");
        if (type == null)
        {
            return null;
        }

        // Get the type of the effect to instantiate (so simple!)
        FEffect<ContextType> newEffect = FDerivedTypeFactory<FEffect<ContextType>>.Create(type);
        if (newEffect == null)
        {
            return null;
        }

        return newEffect;
    }

    /// <summary>
    /// Creates a instance of an FEffect sub-type by name, and directly loads the xml node into it.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public static FEffect<ContextType> CreateFromXmlNode(XmlElement root)
    {
        FEffect<ContextType> effect = FEffect<ContextType>.AllocateForXmlNode(root);
        if (effect == null)
        {
            return null;
        }

        // load the state of the object from xml
        bool success = effect.LoadXml(root);
        if (!success)
        {
            return null;
        }

        return effect;
    }
    #endregion

    #region DeepCopy
    /// <summary>
    /// Again, not tested a lot: intended to create a copy of the effect that is in the list,
    /// and which can then be parameterized (copy-construction). Likely more code will need to be written,
    /// and there might be semantic problems with properties that cannot be DeepCopied at all (state objects).
    /// <para />
    /// For instance, to parameterize a <see cref="FSetPropertyEffect"/> out of a timeline event, you will
    /// want to override the target property name and the value of the property to set (e.g. pick the last keyframe value
    /// and apply that as end state).
    /// </summary>
    /// <returns></returns>
    public FEffect<ContextType> DeepCopy()
    {
        FEffect<ContextType> newEffect = (FEffect<ContextType>)(Activator.CreateInstance(GetType()));
        DeepCopyData(newEffect);
        return newEffect;
    }

    /// <summary>
    /// This function is overridden in subclasses: it should copy the internal data of the FEffect objects
    /// so it'd be possible to create a changed Copy of it.
    /// </summary>
    protected virtual void DeepCopyData(FEffect<ContextType> e)
    {
        e.EffectName = EffectName;
    }
    #endregion

    #region Apply
    /// <summary>
    /// Central function that needs to be overridden in FEffects that do something.
    /// </summary>
    public virtual bool Apply(ContextType context)
    {
        return true;
    }
    #endregion

    #region Xml
    /// <summary>
    /// this callback is triggered by <see cref="CreateFromXmlNode"/>: derived effects should read
    /// all parameters from the node and store them and create any children data necessary/optional.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
        return true;
    }

    /// <summary>
    /// Might be used for editor tooling, but mostly this function isn't connected to anything at this point.
    /// </summary>
    public virtual void ToXml(XmlElement root)
    {
        // no-op for abstract base.
    }
    #endregion

    #region Factory
    /// <summary>
    /// Not sure this does ever get used, it would create any FEffect instance (base or derived)
    /// directly by name.
    /// </summary>
    public static T CreateInstance<T>(string typeName) where T : FEffect<ContextType>
    {
        return FDerivedTypeFactory<T>.Create(typeName);
    }
    #endregion

    /// <summary>
    /// (incompletely) implemented serialization frame.
    /// The EffectList objects themselves never get serialized into
    /// savegames, but effects that are executed in game will need
    /// a custom parameterized version of their prototype, and this would
    /// possibly be saved here.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        // nothing base-class specific to save.
        writer.Write(EffectName);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        EffectName = reader.ReadString();
    }

    /// <summary>
    /// debugging utility, returning the name of the class (name of effect)
    /// </summary>
    public override string ToString()
    {
        return FTypeUtils.StripBaseTypeName(GetType().Name, typeof(FEffect<ContextType>));
    }
}

/// <summary>
/// Scriptable list of effects. Each element in the FEffectList is an FEffect.
/// <para />
/// Each FEffect can be in one TargetGroup (usually not terribly useful to model more than one by default),
/// each TargetGroup can have it's tags ("Tags") to restrict itself to particular contexts. The effect <see cref="Insert"/>ed
/// and <see cref="Add"/>ed to the respective first and last TargetGroup which is fully unconstrained (all tags accepted).
/// </summary>
public class FEffectList : ISaveRef
{
    /// <summary>
    /// the target groups of this list, each holding its effects
    /// </summary>
    protected List<TargetGroup> mTargetGroups = new List<TargetGroup>();

    /// <summary>
    /// Clears all effects in the list.
    /// </summary>
    public void Clear()
    {
        mTargetGroups.Clear();
    }

    /// <summary>
    /// Quick debugging helper that will allow logging the activation of effect,
    /// together with an indention and indent string (defaults in calls all over the place),
    /// and the log callback (either Console.WriteLine or <see cref="FDebug.DebugLog"/>.
    /// </summary>
    public void Dump(string indention, string indent, System.Action<string> log)
    {
        foreach (var grp in mTargetGroups)
        {
            grp.Dump(indention, indent, log);
        }
    }

    /// <summary>
    /// In an odd combination of constructor and something-else, DeepCopies another EffectList.
    /// Useful for setting up cutscenes, where you can copy all effects out of an activated timeline,
    /// and then GoTo to the end, only modifying the end jump, etc.
    /// </summary>
    /// <param name="copyFrom"></param>
    public void DeepCopyInto(FEffectList copyFrom)
    {
        for (int i = 0; i < copyFrom.mTargetGroups.Count; ++i)
        {
            mTargetGroups.Add(copyFrom.mTargetGroups[i].DeepCopy());
        }
    }

    /// <summary>
    /// Inserts an effect at the start of the effect-list (on the first target group). This is usually done after a DeepCopy,
    /// so more than one effect can be part of each list.
    /// </summary>
    /// <param name="effect"></param>
    public void Insert(FEffect<FContext> effect)
    {
        TargetGroup group;
        if (mTargetGroups.Count == 0 || mTargetGroups[0].TargetTags.Count > 0)
        {
            group = new TargetGroup();
            mTargetGroups.Insert(0, group);
        }
        else
        {
            group = mTargetGroups[0];
        }

        group.mEffects.Insert(0, effect);
    }

    /// <summary>
    /// Appends an effect to the end of the effect-list. Usually done after a copy or generally rarely used,
    /// as most effect lists come preconfigured in the assets.
    /// </summary>
    /// <param name="effect"></param>
    public void Add(FEffect<FContext> effect)
    {
        TargetGroup group;
        if (mTargetGroups.Count == 0 || mTargetGroups[mTargetGroups.Count - 1].TargetTags.Count > 0)
        {
            group = new TargetGroup();
            mTargetGroups.Add(group);
        }
        else
        {
            group = mTargetGroups[mTargetGroups.Count - 1];
        }

        group.mEffects.Add(effect);
    }

    /// <summary>
    /// returns the size of all groups summed up (effects with no tags and ones in the same group as those will be applied in the context)
    /// </summary>
    /// <returns></returns>
    public int GetNumEffects()
    {
        return mTargetGroups.Select(g => g.EffectCount).Sum();
    }

    /// <summary>
    /// Gets an effect by its index in the effect list, ignoring the tags and grouping.
    /// </summary>
    public FEffect<FContext> GetEffect(int index)
    {
        int curIndex = 0;
        for (int i = 0; i < mTargetGroups.Count; ++i)
        {
            var grp = mTargetGroups[i];
            int effectCount = grp.EffectCount;
            if (curIndex <= index && curIndex + effectCount > index)
            {
                return grp.GetEffect(index - curIndex);
            }
            curIndex += effectCount;
        }

        return null;
    }

    /// <summary>
    /// Loads the target groups. Target-groups
    /// will contain a list of target tags and the effects applying in this context
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            XmlElement elem = node as XmlElement;
            if (elem.Name == "Target")
            {
                var group = new TargetGroup();
                if (group.LoadXml(elem))
                    mTargetGroups.Add(group);
            }
        }

        return true;
    }

    /// <summary>
    /// Creates an effect list and loads it from the given XML node.
    /// </summary>
    public static FEffectList CreateFromXml(XmlElement root)
    {
        var result = new FEffectList();
        bool success = result.LoadXml(root);
        if (!success)
        {
            return null;
        }
        return result;
    }

    #region Saving
    public void SaveInternal(FSavegameWriter writer)
    {
        FSaveRef.WriteRefList(writer, mTargetGroups);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        mTargetGroups = FSaveRef.ReadRefList<TargetGroup>(reader);
    }
    #endregion

    /// <summary>
    /// A <see cref="TargetGroup"/> can have tags, and there will not automatically be any application of
    /// effects that are in tags unless the <see cref="FContext"/> supplied has the
    /// exact same set of tags.
    /// </summary>
    protected class TargetGroup : ISaveRef
    {
        public FTargetTags TargetTags = new FTargetTags();
        public List<FEffect<FContext>> mEffects = new List<FEffect<FContext>>();

        public int EffectCount
        {
            get
            {
                return mEffects.Count;
            }
        }

        public FEffect<FContext> GetEffect(int index)
        {
            if (index < 0 || index >= mEffects.Count)
            {
                return null;
            }

            return mEffects[index];
        }

        public bool LoadXml(XmlElement root)
        {
            // grab target tags
            string tags = root.GetAttrib("Tags", String.Empty);
            if (!TargetTags.ParseTags(tags))
            {
                return false;
            }

            // create the effect nodes
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement elem = node as XmlElement;
                if (elem == null || elem.Name != "Effect")
                    continue;

                var effect = FEffect<FContext>.CreateFromXmlNode(elem);
                if (effect != null)
                    mEffects.Add(effect);
            }

            return true;
        }

        public void Dump(string indention, string indent, System.Action<string> log)
        {
            if (TargetTags.Count > 0)
            {
                log(indention + indent + "Target Tags=" + TargetTags);
            }
            else
            {
                log(indention + indent + "(No Target Tags)");
            }

            foreach (var effect in mEffects)
            {
                log(indention + indent + indent + effect);
            }
        }

        /// <summary>
        /// Deep copy implementation
        /// </summary>
        public TargetGroup DeepCopy()
        {
            var result = new TargetGroup();
            var effectsSource = mEffects;

            for (int i = 0; i < effectsSource.Count; ++i)
            {
                result.mEffects.Add(effectsSource[i].DeepCopy());
            }

            // copy effect tags
            result.TargetTags = TargetTags.DeepCopy();
            return result;
        }
        #region Saving
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRefList(writer, mEffects);
        }

        public void LoadInternal(FSavegameReader reader)
        {
            mEffects = FSaveRef.ReadRefList<FEffect<FContext>>(reader);
        }
        #endregion
    }
}

/*
 * Collects named game statistics as FStatItem objects in a dictionary keyed by name, and saves and
 * loads them as XML. Init uses reflection to register every public FStatItem field under its field
 * name and forwards its change event to StatChangeEvent. PreInit or Init must therefore run before
 * GetStat, LevelStart, Log or SaveXml can see those counters. LoadXml can add further items when
 * the saved type is one it recognises.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml;
using System;
using System.Reflection;
using System.Runtime;

public class FStat
{
	// Server requests.
	public FStatItemCounterInt ServerRequests = new FStatItemCounterInt();	

	// Session stats.
	public FStatItemCounterInt WinGame = new FStatItemCounterInt();
	public FStatItemCounterInt WinCoOp = new FStatItemCounterInt();
	public FStatItemCounterInt WinPvP = new FStatItemCounterInt();
	public FStatItemCounterInt RabbitSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PirateSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PeasantKills = new FStatItemCounterInt();
	public FStatItemCounterInt HeroKills = new FStatItemCounterInt();
	public FStatItemCounterInt TotemKills = new FStatItemCounterInt();
	public FStatItemCounterInt CardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt CheapCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt ExpensiveCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt SpellsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt StepsWalked = new FStatItemCounterInt();
	public FStatItemCounterInt DamageDone = new FStatItemCounterInt();
	public FStatItemCounterInt DamageReceived = new FStatItemCounterInt();

	/// <summary>
	/// Setting either property raises StatChangeEvent. PreInit and LoadXml write the backing fields
	/// directly, so they raise nothing.
	/// </summary>
	[JsonProperty]
	public int SessionCount
	{
		get
		{
			return mSessionCount;
		}
		protected set
		{
			mSessionCount = value;
			OnStatChange();
		}
	}
	[JsonProperty]
	public int LifetimeSessionTime
	{
		get
		{
			return mLifetimeSessionTime;
		}
		protected set
		{
			mLifetimeSessionTime = value;
			OnStatChange();
		}
	}

	protected int mSessionCount						= 0;
	protected int mLifetimeSessionTime				= 0;

	protected Dictionary<string, FStatItem> mItems	= new Dictionary<string, FStatItem>();

	public event Action StatChangeEvent;

	/// <summary>
	/// Only the dictionary is cleared; Init then re-adds the same field objects, so the counters
	/// keep the values they already hold.
	/// </summary>
	public void PreInit()
	{
		mItems.Clear();
		mSessionCount		= 0;
		mLifetimeSessionTime= 0;

		Init();
	}
	public void Init()
	{
		// Reflects over FStat itself rather than the runtime type, so public fields declared on a
		// subclass are not registered.
		var fieldInfos = typeof(FStat).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
		for (int i = 0; i < fieldInfos.Length; ++i)
		{
			FieldInfo fieldInfo = fieldInfos[i];
			if(typeof(FStatItem).IsAssignableFrom(fieldInfo.FieldType))
			{
				var obj = fieldInfo.GetValue( this ) as FStatItem;
				mItems[fieldInfo.Name] = obj;
				obj.Name = fieldInfo.Name;
				// Removing the handler before adding it keeps a single subscription when Init runs
				// more than once, as it does through PreInit.
				obj.ChangeEvent -= OnStatChange;
				obj.ChangeEvent += OnStatChange;
			}
		}
	}

	/// <summary>
	/// Returns any existing item under the name, whatever its type, even if it is not a T. Only
	/// items registered by Init forward their changes to StatChangeEvent.
	/// </summary>
	public FStatItem GetOrCreateStat<T>(string name) where T: FStatItem,new()
	{
		FStatItem s = GetStat(name);
		if(s != null)
		{
			return s;
		}
		s = new T();
		mItems[name] = s;
		s.Name = name;
		return s;
	}

	public FStatItem GetStat(string name)
	{
		FStatItem s = null;
		mItems.TryGetValue(name, out s);
		return s;
	}

	public void LevelStart()
	{
		foreach(var statKP in mItems)
		{
			statKP.Value.LevelStart();
		}
	}

	public void SessionStart()
	{

	}

	public void Log()
	{
		foreach(var statKP in mItems)
		{
			statKP.Value.Log();
		}
	}

	public void SaveXml(XmlElement root)
	{
		root = root.AddChild("Stats");
		root.AddAttribute("SessionCount", mSessionCount);
		root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime);
		foreach(var statKP in mItems)
		{
			// Each item becomes a Stat child that carries its key as Name and its runtime type
			// name as Type. LoadXml maps the type name back through GetTypeFromName, which
			// recognises only FStatItemCounterInt.
			var element = root.AddChild("Stat", null, "Name", statKP.Key);
			element.AddAttribute("Type", statKP.Value.GetType().ToString());
			statKP.Value.SaveXml(element);
		}
	}

	public Type GetTypeFromName(string typeName)
	{
		switch(typeName)
		{
			case "FStatItemCounterInt":
				return typeof(FStatItemCounterInt);
		}
		return null;
	}

	public void LoadXml(XmlElement root)
	{
		root = root.GetChild("Stats");
		if(root == null)
			return;

		mSessionCount			= root.GetAttrib("SessionCount", mSessionCount);
		mLifetimeSessionTime	= root.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime);

		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			var element = node as XmlElement;
			var name = element.GetAttrib("Name");
			if(name == null)
			{
				continue;
			}
			var typeName = element.GetAttrib("Type");
			if(typeName == null)
			{
				continue;
			}

			var type = GetTypeFromName(typeName);
			if(type == null)
			{
				continue;
			}
			// An existing item whose type differs from the saved one is left untouched. An unknown
			// name gets a new item of the saved type, which then loads its values.
			var stat = GetStat(name);
			if(stat != null)
			{
				if(type != stat.GetType())
				{
					continue;
				}
			}
			else
			{
				stat = Activator.CreateInstance(type) as FStatItem;
				mItems[name] = stat;
				stat.Name = name;
			}
			stat.LoadXml(element);
		}
	}

	protected void OnStatChange()
	{
		if(StatChangeEvent != null)
		{
			StatChangeEvent();
		}
	}


	public void TrackStepsWalked(int count)
	{
		StepsWalked.Add(count);
	}

	public void TrackDamageDone(int count)
	{
		DamageDone.Add(count);
	}

	public void TrackDamageReceived(int count)
	{
		DamageReceived.Add(count);
	}
}

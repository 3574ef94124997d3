// Stand-in for the game's map-maker API (the game is not here): the plug-in's settings, as the
// game's settings dialog shows and sets them. Every value is held as a string.
using System;
using System.Collections.Generic;
using System.Globalization;
using com.kbs.empire.common.game.hints;
using com.kbs.empire.common.util.xml;

namespace com.kbs.empire.common.game.hints
{
	public class CDLLInfo
	{
		public readonly string id_;
		public readonly string name_;
		public readonly string description_;
		public readonly string version_;

		public CDLLInfo(string id, string name, string description, string version)
		{
			id_ = id;
			name_ = name;
			description_ = description;
			version_ = version;
		}
	}

	/// <summary>
	/// One setting: its attribute, name, value (null for a container) and child hints.
	/// </summary>
	public abstract class CDLLHintInfo
	{
		public readonly string attr_;
		public readonly string name_;
		public string value_;
		public readonly List<CDLLHintInfo> children_ = new List<CDLLHintInfo>();

		protected CDLLHintInfo(string attr, string name, string value, List<CDLLHintInfo> children)
		{
			attr_ = attr;
			name_ = name;
			value_ = value;
			if (children != null) children_.AddRange(children);
		}

		protected static string boolString(bool value)
		{
			return value ? "true" : "false";
		}

		protected static string intString(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The hint with this attribute here or below, or null.
		/// </summary>
		public CDLLHintInfo find(string attr)
		{
			if (attr_ == attr) return this;
			foreach (CDLLHintInfo child in children_)
			{
				CDLLHintInfo found = child.find(attr);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// The current value of the attribute here or below, or null.
		/// </summary>
		public virtual string getValue(string attr)
		{
			if (attr_ == attr) return value_;
			foreach (CDLLHintInfo child in children_)
			{
				string value = child.getValue(attr);
				if (value != null) return value;
			}
			return null;
		}
	}

	public class CDLLHints
	{
		private readonly CDLLInfo info_;
		private readonly List<CDLLHintInfo> hints_ = new List<CDLLHintInfo>();

		public CDLLHints(CDLLInfo info)
		{
			info_ = info;
		}

		public void addInfo(CDLLHintInfo hint)
		{
			hints_.Add(hint);
		}

		public CDLLInfo getInfo()
		{
			return info_;
		}

		public List<CDLLHintInfo> getHints()
		{
			return hints_;
		}

		public string getValue(string attr)
		{
			foreach (CDLLHintInfo hint in hints_)
			{
				string value = hint.getValue(attr);
				if (value != null) return value;
			}
			return null;
		}

		/// <summary>
		/// Sets the value of the hint with this attribute; an attribute the hints don't hold is an error.
		/// </summary>
		public void setValue(string attr, string value)
		{
			foreach (CDLLHintInfo hint in hints_)
			{
				CDLLHintInfo found = hint.find(attr);
				if (found == null) continue;
				found.value_ = value;
				return;
			}
			throw new ArgumentException("No setting with attribute " + attr);
		}
	}
}

namespace EmpireCommon.com.kbs.empire.common.game.hints
{
	public class CDLLBoolHintInfo : CDLLHintInfo
	{
		public CDLLBoolHintInfo(string attr, string name, string description, bool value)
			: base(attr, name, boolString(value), null)
		{
		}
	}

	public class CDLLNumericRangeValueHintInfo : CDLLHintInfo
	{
		public CDLLNumericRangeValueHintInfo(string attr, string name, string description, int low, int high,
			int value)
			: base(attr, name, intString(value), null)
		{
		}
	}

	public class CDLLNumericValueHintInfo : CDLLHintInfo
	{
		public CDLLNumericValueHintInfo(string attr, string name, string description, int value, bool editable)
			: base(attr, name, intString(value), null)
		{
		}
	}

	/// <summary>
	/// Child hints behind a randomise flag, which is this hint's own value.
	/// </summary>
	public class CDLLLockableHintInfo : CDLLHintInfo
	{
		public CDLLLockableHintInfo(string attr, string name, string description, bool randomise,
			List<CDLLHintInfo> children, string randomiseDescription, uint id)
			: base(attr, name, boolString(randomise), children)
		{
		}
	}

	/// <summary>
	/// A group of child hints with no value of its own.
	/// </summary>
	public class CDLLContainerHintInfo : CDLLHintInfo
	{
		public CDLLContainerHintInfo(string attr, string name, string description, uint id,
			List<CDLLHintInfo> children)
			: base(attr, name, null, children)
		{
		}
	}

	/// <summary>
	/// One set of hints per switch attribute; its value is the selected index. A switch attribute
	/// reads true only for the selected set, and an index that names no set selects none.
	/// </summary>
	public class CDLLRadioContainerHintInfo : CDLLHintInfo
	{
		public readonly List<string> switchAttrs_;
		public readonly List<string> switchNames_;

		public CDLLRadioContainerHintInfo(string attr, string name, string description, uint id,
			List<List<CDLLHintInfo>> hintSets, List<string> switchAttrs, List<string> switchNames,
			List<string> switchHints, int selected)
			: base(attr, name, intString(selected), null)
		{
			foreach (List<CDLLHintInfo> set in hintSets) children_.AddRange(set);
			switchAttrs_ = switchAttrs;
			switchNames_ = switchNames;
		}

		public override string getValue(string attr)
		{
			int index = switchAttrs_.IndexOf(attr);
			if (index < 0) return base.getValue(attr);
			return boolString(index == EncodeUtil.parseInt(value_));
		}
	}
}

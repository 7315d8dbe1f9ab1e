// Stand-in for Unity's inspector and component attributes: plain attribute classes (no editor here).
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }

	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;
		/// <summary>
		/// Unity also has a parameterless constructor that gives a height of 8; this stub has none.
		/// </summary>
		public SpaceAttribute(float height) { this.height = height; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		/// <summary>
		/// Unity also has constructors that take two or three types; this stub takes only one.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public string componentMenu { get; }
		public int componentOrder { get; }
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		public AddComponentMenu(string menuName, int order) : this(menuName) { componentOrder = order; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public string oldName { get; }
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
	}
}

/*
 * A Unity PropertyAttribute that tags a single field; it is not inherited.
 */
using UnityEngine;

namespace OBTAVEL.Localization
{
	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple=false, Inherited=false)]
	public class LocalizedTextKeyAttribute : PropertyAttribute
	{
		public LocalizedTextKeyAttribute(){}
	}
}

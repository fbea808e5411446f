/*
 * Holds enabled, visible and required flags plus a label, and may be applied many times to almost
 * any target. The constructor sets every flag to true and loads the label from a resource string.
 * All four values change only through Get/Set methods.
 */
using System;
using System.Runtime.InteropServices;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, Inherited = false, AllowMultiple = true)]
[ComVisible(true)]
internal sealed class FeatureAttribute : Attribute
{
	private bool enabled;
	
	private bool visible;
	
	private string label;
	
	private bool required;
	
	public FeatureAttribute()
	{
		enabled = true;
		visible = true;
		label = ResourceStrings.GetString(-921618262);
		required = true;
	}
	
	/// <summary>
	/// C# named arguments in attribute usage need public fields or properties, so these values can
	/// only be changed on an instance obtained at run time.
	/// </summary>
	public bool GetEnabled()
	{
		return enabled;
	}
	
	public void SetEnabled(bool value)
	{
		enabled = value;
	}
	
	public bool GetVisible()
	{
		return visible;
	}
	
	public void SetVisible(bool value)
	{
		visible = value;
	}
	
	public string GetLabel()
	{
		return label;
	}
	
	public void SetLabel(string value)
	{
		label = value;
	}
	
	public bool GetRequired()
	{
		return required;
	}
	
	public void SetRequired(bool value)
	{
		required = value;
	}
}

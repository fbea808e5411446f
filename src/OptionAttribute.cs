/*
 * Assembly-only, single-use attribute with an enabled flag fixed by its constructor and an
 * optional flag that starts true.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
internal sealed class OptionAttribute : Attribute
{
	private bool enabled;
	
	private bool optional;
	
	public OptionAttribute(bool value)
	{
		enabled = value;
		optional = true;
	}
	
	public bool GetEnabled()
	{
		return enabled;
	}
	
	public bool GetOptional()
	{
		return optional;
	}
	
	public void SetOptional(bool value)
	{
		optional = value;
	}
}

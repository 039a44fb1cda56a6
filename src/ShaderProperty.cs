/*
 * Plain record pairing a shader property's name and ID with a type code and value.
 */
using UnityEngine;

public class ShaderProperty {
	public string	name;
	public int		propertyID;
	public int		type;

	public float	floatVal;
	public Vector4	vec4Val;
}

/*
 * Holds a mask texture, shader and material as serialized references, with no behaviour of its
 * own.
 */
using UnityEngine;

public class SpriteMaskHelper : MonoBehaviour 
{
	public Texture _mask;
	public Shader _shader;
	public Material _mat;
}
